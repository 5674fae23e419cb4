/*
 * Builds a fixed-size Windows Forms window whose combo boxes hold the serial port, baud rate, bit
 * framing, slave address, timeout and retry count. It restores these choices from a config file
 * keyed by the object's name and copies them, decoded, into one SerialDrv_Config. The constructor
 * must run Gui_Create before Config_Load, because loading selects items in the combo boxes that
 * creation fills. Config_UpdateLocalVariables is the one place that rewrites cfg and notifies the
 * parent; it runs after loading and each time the window is hidden. Closing only hides the window,
 * so one instance lives until Dispose, which saves the selections before freeing the controls.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

public class SerialDriverConfigForm : IDisposable
{
	/// <summary>
	/// Created once in Gui_Create. Form_Closing cancels every close and hides it instead, so this
	/// form and all its controls stay valid until Dispose.
	/// </summary>
	private Custom_Form form;
	private Custom_TableLayoutPanel tlp;

	private Custom_Label label1;
	private Custom_Label label2;
	private Custom_Label label3;
	private Custom_Label label4;
	private Custom_Label label5;
	private Custom_Label label6;
	private Custom_PictureBox baudrate_lock_image;
	private Custom_PictureBox bit_protocol_lock_image;
	private Custom_PictureBox slave_addr_lock_image;
	private Custom_PictureBox timeout_lock_image;
	private Custom_PictureBox retries_lock_image;	

	private Custom_ComboBox comport_comboBox;
	private Custom_ComboBox baudrate_comboBox;
	private Custom_ComboBox bit_protocol_comboBox;
	private Custom_ComboBox slave_addr_comboBox;
	private Custom_ComboBox timeout_comboBox;
	private Custom_ComboBox retries_comboBox;

	private Custom_Button future_button1;
	private Custom_Button future_button2;
	private Custom_Button future_button3;
	private Custom_Button future_button4;
	private Custom_Button future_button5;
	private Custom_Button future_button6;
	private Custom_Button close_button;

	private Utils utils;
	private ConfigFile cfg_file;
	private StatusLog status_log;

	/// <summary>
	/// Holds the decoded settings. Config_UpdateLocalVariables rewrites it in place, and Config_Get
	/// hands out this same instance.
	/// </summary>
	private SerialDrv_Config cfg;
	private string name;
	/// <summary>
	/// Raised with CONFIG_OR_STATUS_CHANGED each time cfg is refreshed. This includes once inside
	/// the constructor, before a caller can attach a handler.
	/// </summary>
	public CallBackEvent1 callback_to_parent; 
//-----------------------------------------------------------------------------
	private void Form_Closing(object sender, FormClosingEventArgs e)
	{
		// Do not allow window to close but instead hide it
		e.Cancel = true;
		form.Hide();
		// The form is hidden first and then the selections are published, so the parent always
		// gets the final choices whenever the window goes away.
		Config_UpdateLocalVariables();
	}
//-----------------------------------------------------------------------------
	private void Any_Button_Click(object sender, EventArgs e)
	{
		// Only close_button is wired to this handler. It does the same hide-and-publish as a
		// title-bar close.
		if (sender == close_button)
		{
			form.Hide();
			Config_UpdateLocalVariables();

		}
	}
//-----------------------------------------------------------------------------
	private void Any_ComboBox_DropDown(object sender, EventArgs e)
	{
		string item = null;
	
		if (sender == comport_comboBox)
		{
			// The current text is kept before the list is rebuilt, because Comports_UpdateList
			// clears all items. It is then reselected by exact match, so a port that is still
			// present stays chosen after the rescan.
			item = comport_comboBox.GetItemText(comport_comboBox.SelectedItem);
			Comports_UpdateList();
			comport_comboBox.Custom_SelectItem_ByExactString(item);
		}
	}
//-----------------------------------------------------------------------------
	private void Gui_Create()
	{
		int width=300, height=240; // start off small, but will Auto_Resize when all controls are added
		// Form-----------------------------------------------------------------
		form = new Custom_Form(new Size(width,height),new Size(width,height));
		form.Name = "Serial Port Config";
		form.Text = "Serial Port Config";
		// Closing is intercepted so the window can be shown again later with its selections
		// intact.
		form.FormClosing += new FormClosingEventHandler(Form_Closing);
		// Table Layout Panel---------------------------------------------------
		tlp = new Custom_TableLayoutPanel(form,10,5);
		// rows
		tlp.Custom_Row_AdjustSizes(new Custom_Tlp_Size_Item[]
				{
				new Custom_Tlp_Size_Item(0,SizeType.Absolute,5),					
				new Custom_Tlp_Size_Item(7,SizeType.Absolute,5),					
				new Custom_Tlp_Size_Item(9,SizeType.Absolute,5)					
				});				
		// columns
		tlp.Custom_Col_AdjustSizes(new Custom_Tlp_Size_Item[]
				{
				new Custom_Tlp_Size_Item(0,SizeType.Absolute,100),
				new Custom_Tlp_Size_Item(1,SizeType.Absolute,80),
				new Custom_Tlp_Size_Item(2,SizeType.Absolute,30),
				new Custom_Tlp_Size_Item(3,SizeType.Absolute,30),
				new Custom_Tlp_Size_Item(4,SizeType.Absolute,70)
				});

		// Labels---------------------------------------------------------------
		label1 = new Custom_Label("Comport",tlp,1,0,1,1,ContentAlignment.MiddleRight);
		// Each label shares a row with its combo box, which sits in the next column. The panel is
		// 10 rows by 5 columns, and rows 0, 7 and 9 are fixed 5-unit gaps holding no control.
		label2 = new Custom_Label("Baudrate",tlp,2,0,1,1,ContentAlignment.MiddleRight);
		label3 = new Custom_Label("Bit protocol",tlp,3,0,1,1,ContentAlignment.MiddleRight);
		label4 = new Custom_Label("Slave address",tlp,4,0,1,1,ContentAlignment.MiddleRight);
		label5 = new Custom_Label("Timeout (ms)",tlp,5,0,1,1,ContentAlignment.MiddleRight);
		label6 = new Custom_Label("Retries",tlp,6,0,1,1,ContentAlignment.MiddleRight);
		// ComboBoxes ----------------------------------------------------------
		comport_comboBox   = new Custom_ComboBox("comport",tlp,1,1,1,1);		
		baudrate_comboBox  = new Custom_ComboBox("baudrate",tlp,2,1,1,1);		
		bit_protocol_comboBox = new Custom_ComboBox("bit_protocol",tlp,3,1,1,1);
		slave_addr_comboBox   = new Custom_ComboBox("slave_addr",tlp,4,1,1,1);
		timeout_comboBox   = new Custom_ComboBox("timeout",tlp,5,1,1,1);
		retries_comboBox   = new Custom_ComboBox("retries",tlp,6,1,1,1);
		// set drop down combos to preset values				
		baudrate_comboBox.Items.AddRange(new object[]{"9600","19200","38400","57600","115200","230400","460800"});

		// Config_UpdateLocalVariables reads the second character of these strings as parity and
		// the third as stop bits. Any entry here must therefore be at least three characters long.
		bit_protocol_comboBox.Items.AddRange(new object[]{"7E1","8N1","8N2","8E1","8E2","8O2"});

		// Addresses are added as ints from 1 to 255, so each index is the address minus one:
		// address 1 is index 0 and address 255 is index 254.
		for(int i=1; i<256; i++) slave_addr_comboBox.Items.Add(i);

		// Timeouts are ints, while baud rates and retries are strings. Config_UpdateLocalVariables
		// reads every field through GetItemText and Convert.ToInt32, so both kinds parse.
		timeout_comboBox.Items.AddRange(new object[]{100,200,300,400,500,1000,2000,3000,5000,8000,10000,15000,20000});
		retries_comboBox.Items.AddRange(new object[]{"0","1","2","3"});

		// update 'comport_comboBox' with list of comports --- when user clicks it
		comport_comboBox.DropDown += new EventHandler(Any_ComboBox_DropDown);

		// Lock Images ---------------------------------------------------------
		baudrate_lock_image = new Custom_PictureBox("VELMERIX_MSVS_Library","lock_locked_256x256_1",tlp,2,2,1,1,6);
		// Each lockable field gets a lock icon in column 2, hidden until Config_Load finds that
		// field's flag in the lock mask. The comport row has no icon because it cannot be locked.
		bit_protocol_lock_image = new Custom_PictureBox("VELMERIX_MSVS_Library","lock_locked_256x256_1",tlp,3,2,1,1,6);
		slave_addr_lock_image = new Custom_PictureBox("VELMERIX_MSVS_Library","lock_locked_256x256_1",tlp,4,2,1,1,6);
		timeout_lock_image = new Custom_PictureBox("VELMERIX_MSVS_Library","lock_locked_256x256_1",tlp,5,2,1,1,6);
		retries_lock_image = new Custom_PictureBox("VELMERIX_MSVS_Library","lock_locked_256x256_1",tlp,6,2,1,1,6);
		baudrate_lock_image.Visible  = false;
		bit_protocol_lock_image.Visible = false;
		slave_addr_lock_image.Visible = false;
		timeout_lock_image.Visible = false;
		retries_lock_image.Visible  = false;

		// Buttons --------------------------------------------------------------
		future_button1  = new Custom_Button("future1",tlp,1,4,1,1);
		// These placeholder buttons are created but hidden and have no click handler attached.
		future_button2  = new Custom_Button("future2",tlp,2,4,1,1);
		future_button3  = new Custom_Button("future3",tlp,3,4,1,1);
		future_button4  = new Custom_Button("future4",tlp,4,4,1,1);
		future_button5  = new Custom_Button("future5",tlp,5,4,1,1);
		future_button6  = new Custom_Button("future6",tlp,6,4,1,1);
		close_button  = new Custom_Button("Close",tlp,8,1,1,1);
		close_button.Click += new EventHandler(Any_Button_Click);

		future_button1.Visible=false;
		future_button2.Visible=false;
		future_button3.Visible=false;
		future_button4.Visible=false;
		future_button5.Visible=false;
		future_button6.Visible=false;
		// auto size form to tlp size
		form.Custom_ClientSize_Set(tlp.Custom_Size_GetOverall(),CF_SIZE_TYPE.FIXED);
		// Resume auto-layout of tlp
		tlp.Custom_ResumeLayout();
		form.Custom_ResumeLayout();
	}
//-----------------------------------------------------------------------------
	private void Config_Load(SerialDrv_Config cfg_defaults, SD_CFG_LOCKS cfg_locks)
	{
		int int_idx = 0;
		string str_idx = null;

		cfg_file.ReadKeysForm(form);
	
		// comport	
		str_idx = cfg_file.ReadKeyStr("cfg_comport","None");
		// The port list is rebuilt before the saved name is matched. If that port is gone, index 0
		// is chosen, and that index always exists because Comports_UpdateList adds "None" when no
		// ports are found.
		Comports_UpdateList();
		if(comport_comboBox.Custom_SelectItem_ByExactString(str_idx) == false)
		{
			comport_comboBox.SelectedIndex = 0;
		}
	
		// baudrate
		int_idx = baudrate_comboBox.Items.IndexOf(Convert.ToString(cfg_defaults.baudrate));
		// Every field follows the same pattern. The default's position in the list, or 0 if the
		// default is absent, is the fallback for the stored index. A locked field is then forced
		// back to that default index whatever was stored. For example, a default bit protocol of
		// "8N1" gives index 1.
		if(int_idx == -1) int_idx =0;			
		baudrate_comboBox.SelectedIndex = cfg_file.ReadKeyInt("cfg_baudrate",int_idx);
		// Each field is tested against the mask on its own, so any combination of flags locks
		// exactly those fields. A locked field is disabled, and its icon is shown.
		if((cfg_locks & SD_CFG_LOCKS.BAUDRATE) == SD_CFG_LOCKS.BAUDRATE)
		{
			baudrate_comboBox.SelectedIndex = int_idx;
			baudrate_comboBox.Enabled = false;
			baudrate_lock_image.Visible = true;
		}	

		// bit_protocol	
		int_idx = bit_protocol_comboBox.Items.IndexOf(cfg_defaults.bit_protocol);
		if(int_idx == -1) int_idx =0;			
		bit_protocol_comboBox.SelectedIndex = cfg_file.ReadKeyInt("cfg_bit_protocol",int_idx);
		if((cfg_locks & SD_CFG_LOCKS.BIT_PROTOCOL) == SD_CFG_LOCKS.BIT_PROTOCOL)
		{
			bit_protocol_comboBox.SelectedIndex = int_idx;
			bit_protocol_comboBox.Enabled = false;
			bit_protocol_lock_image.Visible = true;
		}
	
		// slave_addr
		int_idx = slave_addr_comboBox.Items.IndexOf(cfg_defaults.slave_addr);
		if(int_idx == -1) int_idx =0;			
		slave_addr_comboBox.SelectedIndex = cfg_file.ReadKeyInt("cfg_slave_addr",int_idx);
		if((cfg_locks & SD_CFG_LOCKS.SLAVE_ADDR) == SD_CFG_LOCKS.SLAVE_ADDR)
		{
			slave_addr_comboBox.SelectedIndex = int_idx;
			slave_addr_comboBox.Enabled = false;
			slave_addr_lock_image.Visible = true;
		}
		// timeout	
		int_idx = timeout_comboBox.Items.IndexOf(cfg_defaults.timeout_ms);
		if(int_idx == -1) int_idx =0;			
		timeout_comboBox.SelectedIndex = cfg_file.ReadKeyInt("cfg_timeout",int_idx);
		if((cfg_locks & SD_CFG_LOCKS.TIMEOUT) == SD_CFG_LOCKS.TIMEOUT)
		{
			timeout_comboBox.SelectedIndex = int_idx;
			timeout_comboBox.Enabled = false;
			timeout_lock_image.Visible = true;
		}

		// retries	
		int_idx = retries_comboBox.Items.IndexOf(Convert.ToString(cfg_defaults.retries));
		if(int_idx == -1) int_idx =0;			
		retries_comboBox.SelectedIndex = cfg_file.ReadKeyInt("cfg_retries",int_idx);
		if((cfg_locks & SD_CFG_LOCKS.RETRIES) == SD_CFG_LOCKS.RETRIES)
		{
			retries_comboBox.SelectedIndex = int_idx;
			retries_comboBox.Enabled = false;
			retries_lock_image.Visible = true;
		}	

		// Publishes the loaded values. During construction this is the first time the parent
		// callback is raised.
		Config_UpdateLocalVariables();
	}
//-----------------------------------------------------------------------------
	private void Config_Save()
	{	
		cfg_file.WriteKeysForm(form);		
		// The port is stored by name because the port list can change between runs. The other
		// fields are stored as list positions, which Config_Load reads back as SelectedIndex
		// values.
		cfg_file.WriteKeyStr("cfg_comport",comport_comboBox.GetItemText(comport_comboBox.SelectedItem));
		cfg_file.WriteKeyInt("cfg_baudrate",baudrate_comboBox.SelectedIndex);
		cfg_file.WriteKeyInt("cfg_bit_protocol",bit_protocol_comboBox.SelectedIndex);
		cfg_file.WriteKeyInt("cfg_slave_addr",slave_addr_comboBox.SelectedIndex);
		cfg_file.WriteKeyInt("cfg_timeout",timeout_comboBox.SelectedIndex);
		cfg_file.WriteKeyInt("cfg_retries",retries_comboBox.SelectedIndex);			
		// Nothing reaches the disk until this call. Config_Save is called only from Dispose, so
		// selections are saved when the object is disposed.
		cfg_file.SaveToFile();
	}
//-----------------------------------------------------------------------------
	private void Config_UpdateLocalVariables()
	{
		// comport
		cfg.comport = comport_comboBox.GetItemText(comport_comboBox.SelectedItem);
		// baudrate
		cfg.baudrate = Convert.ToInt32(baudrate_comboBox.GetItemText(baudrate_comboBox.SelectedItem));
		// bit_protocol
		cfg.bit_protocol = bit_protocol_comboBox.GetItemText(bit_protocol_comboBox.SelectedItem);
		// parity
		switch(cfg.bit_protocol[1])
		{
			// Examples: "8E1" gives Even parity and one stop bit, and "8O2" gives Odd parity and
			// two stop bits. Any other second character falls back to None, and any third
			// character other than '1' or '2' falls back to one stop bit.
			case('E'): cfg.parity=System.IO.Ports.Parity.Even;break;
			case('N'): cfg.parity=System.IO.Ports.Parity.None;break;
			case('O'): cfg.parity=System.IO.Ports.Parity.Odd;break;
			default:   cfg.parity=System.IO.Ports.Parity.None;break;
		}
		// stop_bits
		switch(cfg.bit_protocol[2])
		{
			case('1'): cfg.stop_bits=System.IO.Ports.StopBits.One;break;
			case('2'): cfg.stop_bits=System.IO.Ports.StopBits.Two;break;
			default:   cfg.stop_bits=System.IO.Ports.StopBits.One;break;
		}
		// slave_addr
		cfg.slave_addr = Convert.ToInt32(slave_addr_comboBox.GetItemText(slave_addr_comboBox.SelectedItem));
		// timeout_ms
		cfg.timeout_ms = Convert.ToInt32(timeout_comboBox.GetItemText(timeout_comboBox.SelectedItem));
		// retries
		cfg.retries = Convert.ToInt32(retries_comboBox.GetItemText(retries_comboBox.SelectedItem));
		// The parent is notified only after every field of cfg has been set, so a handler calling
		// Config_Get sees a complete set of values.
		callback_to_parent.raise_EventHandler(SD_CFG_CALLBACK_CMD.CONFIG_OR_STATUS_CHANGED);
	}
//-----------------------------------------------------------------------------
	private void Comports_UpdateList()
	{
		string[] comports = null;		
		// Clearing drops the current selection. The drop-down handler and Config_Load both
		// reselect by name after this returns.
		comport_comboBox.Items.Clear();
		comports =  Utils.Comports_GetCurrent();
		if(comports != null && comports.Length>0)
		{
			comport_comboBox.Items.AddRange(comports);		
		}
		else
		{
			// The placeholder keeps the list non-empty, so index 0 is always selectable. It also
			// equals the "None" default that Config_Load uses for a missing cfg_comport key.
			comport_comboBox.Items.Add("None");
		}
	}
//-----------------------------------------------------------------------------
	public SerialDriverConfigForm(string parent_name, SerialDrv_Config cfg_defaults, SD_CFG_LOCKS cfg_locks)
	{
		// This name keys both the status log and the config file, so owners with different parent
		// names keep separate saved settings.
		name = parent_name + "-Serial Config";
		utils = new Utils();
		
		cfg = new SerialDrv_Config();	
		status_log = new StatusLog(name,100);
		status_log.Add("Log Started");
		// Created before Config_Load, because loading ends by raising this event.
		callback_to_parent = new CallBackEvent1();
		
		Gui_Create();
		
		cfg_file = new ConfigFile(name);
		// A null argument is replaced with built-in defaults, so Config_Load can always read from
		// cfg_defaults.
		if(cfg_defaults == null) cfg_defaults = new SerialDrv_Config(9600,"8N1",1,1000,0);
		Config_Load(cfg_defaults, cfg_locks);

		// Scaling is applied last, after Gui_Create has fixed the client size from the panel
		// layout.
		utils.AutoScale_Form(form);
	}
//-----------------------------------------------------------------------------
	// Public member functions
	// -----------------------	
	public SerialDrv_Config Config_Get()
	{
		// Returns the held cfg instance itself. Later refreshes of cfg are therefore visible
		// through the returned reference.
		SerialDrv_Config SerialDrv_Config = cfg;
		return SerialDrv_Config;
	}
//-----------------------------------------------------------------------------
	public void Gui_Show()
	{
		// A hidden form is shown where it was. An already visible one is moved to the top-left
		// corner instead. In both cases it is then restored from minimised and brought to the
		// front.
		if(form.Visible == false) form.Show();
		else form.Location = new Point(0,0);
		form.WindowState = FormWindowState.Normal;
		form.BringToFront();	
	}
//-----------------------------------------------------------------------------
	public void Gui_Show_Log()
	{
		status_log.Gui_Show();
	}
	
//-----------------------------------------------------------------------------
	// Dispose Stuff
	// -------------
	protected virtual void Dispose(bool disposing)
	{
		
		// Only the disposing branch does any work. The class declares no finalizer, so nothing
		// calls Dispose(false).
		if (disposing)
		{
			// Saving must come first, because it reads the combo boxes' selections and the
			// window's own keys before they are disposed below.
			Config_Save();
			ConfigFile cfg_file_ = cfg_file;
			if (cfg_file_ != null)
			{
				cfg_file_.Dispose();
			}	
			Utils utils_ = utils;
			if (utils_ != null)
			{
				utils_.Dispose();
			}
			Custom_ComboBox baudrate_comboBox_ = baudrate_comboBox;
			if (baudrate_comboBox_ != null)
			{
				baudrate_comboBox_.Dispose();
			}
			Custom_PictureBox baudrate_lock_image_ = baudrate_lock_image;
			if (baudrate_lock_image_ != null)
			{
				baudrate_lock_image_.Dispose();
			}
			Custom_ComboBox bit_protocol_comboBox_ = bit_protocol_comboBox;
			if (bit_protocol_comboBox_ != null)
			{
				bit_protocol_comboBox_.Dispose();
			}
			Custom_PictureBox bit_protocol_lock_image_ = bit_protocol_lock_image;
			if (bit_protocol_lock_image_ != null)
			{
				bit_protocol_lock_image_.Dispose();
			}
			Custom_Button close_button_ = close_button;
			if (close_button_ != null)
			{
				close_button_.Dispose();
			}
			Custom_ComboBox comport_comboBox_ = comport_comboBox;
			if (comport_comboBox_ != null)
			{
				comport_comboBox_.Dispose();
			}
			Custom_Button future_button1_ = future_button1;
			if (future_button1_ != null)
			{
				future_button1_.Dispose();
			}
			Custom_Button future_button2_ = future_button2;
			if (future_button2_ != null)
			{
				future_button2_.Dispose();
			}
			Custom_Button future_button3_ = future_button3;
			if (future_button3_ != null)
			{
				future_button3_.Dispose();
			}
			Custom_Button future_button4_ = future_button4;
			if (future_button4_ != null)
			{
				future_button4_.Dispose();
			}
			Custom_Button future_button5_ = future_button5;
			if (future_button5_ != null)
			{
				future_button5_.Dispose();
			}
			Custom_Button future_button6_ = future_button6;
			if (future_button6_ != null)
			{
				future_button6_.Dispose();
			}
			Custom_Label label1_ = label1;
			if (label1_ != null)
			{
				label1_.Dispose();
			}
			Custom_Label label2_ = label2;
			if (label2_ != null)
			{
				label2_.Dispose();
			}
			Custom_Label label3_ = label3;
			if (label3_ != null)
			{
				label3_.Dispose();
			}
			Custom_Label label4_ = label4;
			if (label4_ != null)
			{
				label4_.Dispose();
			}
			Custom_Label label5_ = label5;
			if (label5_ != null)
			{
				label5_.Dispose();
			}
			Custom_Label label6_ = label6;
			if (label6_ != null)
			{
				label6_.Dispose();
			}
			Custom_ComboBox retries_comboBox_ = retries_comboBox;
			if (retries_comboBox_ != null)
			{
				retries_comboBox_.Dispose();
			}
			Custom_PictureBox retries_lock_image_ = retries_lock_image;
			if (retries_lock_image_ != null)
			{
				retries_lock_image_.Dispose();
			}
			Custom_ComboBox slave_addr_comboBox_ = slave_addr_comboBox;
			if (slave_addr_comboBox_ != null)
			{
				slave_addr_comboBox_.Dispose();
			}
			Custom_PictureBox slave_addr_lock_image_ = slave_addr_lock_image;
			if (slave_addr_lock_image_ != null)
			{
				slave_addr_lock_image_.Dispose();
			}
			Custom_ComboBox timeout_comboBox_ = timeout_comboBox;
			if (timeout_comboBox_ != null)
			{
				timeout_comboBox_.Dispose();
			}
			Custom_PictureBox timeout_lock_image_ = timeout_lock_image;
			if (timeout_lock_image_ != null)
			{
				timeout_lock_image_.Dispose();
			}
			Custom_TableLayoutPanel tlp_ = tlp;
			if (tlp_ != null)
			{
				tlp_.Dispose();
			}
			Custom_Form form_ = form;
			if (form_ != null)
			{
				form_.Dispose();
			}	
			StatusLog status_log_ = status_log;
			if (status_log_ != null)
			{
				status_log_.Dispose();
			}
		}
	}
//-----------------------------------------------------------------------------
	
	// this code added to correctly implement the disposable pattern
	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}
}
