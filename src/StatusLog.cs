/*
 * Keeps a rolling log of text messages for a parent tool, shown in a virtual-mode DataGridView on
 * a form that hides instead of closing. Each Add call strips status markers in StatusMsg_SaveAny,
 * queues the text in added_data and writes it to the log file. A BackgroundWorker ticks about
 * every 250 ms, and on each tick Table_Update moves queued lines into table_data for display. On
 * the same tick, ParentStatus_Update pushes the latest status text and the pointed-to STATUS value
 * onto the parent's controls. Init builds the form, loads saved settings into it, then lays out
 * the table and buttons from the form's resulting client size.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;

public partial class StatusLog : IDisposable
{

	/// <summary>
	/// Parent name plus " - Status Log". It also names the config file and log file, and becomes
	/// the header line of clipboard copies.
	/// </summary>
	private string name;
	private System.ComponentModel.IContainer components;

	private Form form;
	private DataGridView table;
	private DataGridViewTextBoxColumn column1;
	private Button pause_button;
	private Button clear_button;
	private Button c2c_button;

	private Array log_strings;
	/// <summary>
	/// Capacity of both the table (its fixed RowCount) and the pending queue added_data.
	/// </summary>
	private int log_size;
	/// <summary>
	/// When true, Table_Update leaves queued lines in added_data, while Add keeps logging to the
	/// file and queuing.
	/// </summary>
	private Boolean paused;
	private DebugLogFile debug_log_file;

	/// <summary>
	/// Lines added since the last table refresh, oldest first. Add appends and Table_Update drains
	/// them, both under lock(added_data).
	/// </summary>
	private ArrayList added_data;
	/// <summary>
	/// Lines currently backing the table rows: row i shows table_data[i], and the list never holds
	/// more entries than table.RowCount.
	/// </summary>
	private ArrayList table_data;
	/// <summary>
	/// Set when StatusMsg_SaveAny changes status_msg, and cleared once ParentStatus_Update has
	/// copied it to the parent label.
	/// </summary>
	private Boolean status_msg_changed;
	/// <summary>
	/// Hidden label holding the latest status text and colour. It is never shown itself; it is
	/// copied to the parent label or returned by SpecialStatusLabel_GetLatest.
	/// </summary>
	private Label status_msg;
	/// <summary>
	/// True after a pass or fail message. While set, ordinary status messages no longer change
	/// status_msg until a clear marker arrives.
	/// </summary>
	private Boolean is_latched;

	private ConfigFile cfg_file;
	private Point cfg_form_location;
	private Size cfg_form_size;

	/// <summary>
	/// Its loop only raises ProgressChanged, and the handler for that event does the actual
	/// refresh.
	/// </summary>
	private System.ComponentModel.BackgroundWorker Thread1;

	private Button parent_status_indicator;
	private Label parent_status_msg;

    private Utils utils;
	
	/// <summary>
	/// Points at the parent's STATUS value, read on every tick to colour parent_status_indicator.
	/// If it is null, the colouring is skipped.
	/// </summary>
	public unsafe STATUS* parent_status;

	/// <summary>
	/// Static, so these re-entry counters are shared by every StatusLog instance. Each is 0 when
	/// idle and 1 while an update runs.
	/// </summary>
	private static int table_update_busy;
	private static int parent_status_update_busy;

	// ============================================================================

	private void Init(String _parent_name, int _log_size, Status _parent_status, Button _parent_status_indicator, Label _parent_status_msg)
	{
		parent_status_indicator = _parent_status_indicator;
		parent_status_msg = _parent_status_msg;

		name = _parent_name + " - Status Log";
		log_size = _log_size;

		// temp for startup only, will be initialized after the table widget is created
		is_latched = false;
		status_msg = new Label();
		status_msg.Visible = false;

		Thread1 = new System.ComponentModel.BackgroundWorker();
		Thread1.DoWork += new System.ComponentModel.DoWorkEventHandler(this.Thread1_DoWork);
		Thread1.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.Thread1_ProgressChanged);
		Thread1.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.Thread1_RunWorkerCompleted);
		Thread1.WorkerSupportsCancellation = true;
		Thread1.WorkerReportsProgress = true;

        utils = new Utils();

		// The form must exist before Config_Load, because ReadKeysForm applies the saved settings
		// to it.
		Gui_Create_FormOnly();

		// files
		cfg_file = new ConfigFile(name);
		Config_Load();

		// initialize table
		table_data     = new ArrayList();
		added_data     = new ArrayList();
		paused         = false;

		// disk resource for logging messages into a file 
		debug_log_file = new DebugLogFile(name, true);

		// Runs after Config_Load, so table and button positions are computed from the form's
		// client size after settings were applied.
		Gui_Create_Remaining();

		// Reopens the window if Config_Save recorded it as visible.
		if(cfg_file.ReadKeyBool("StatusLogWindowVisible", false) == true)
			Gui_Show();

		utils.Control_DoubleBuffering_Enable(form);
		utils.Control_DoubleBuffering_Enable(table);

		// Starts the periodic refresh. The two Add calls below only queue their lines, which
		// appear on the first tick at which the form is visible.
		Thread1.RunWorkerAsync();


		Add("Log path = " + debug_log_file.Logs_Path_Get());
		Add("Log filename = " + "\"" + debug_log_file.Logs_Filename_Get() + ".log\"");

		return;
	}

	// ============================================================================
	
	private void form_FormClosing(Object sender, FormClosingEventArgs e)
	{
		// Do not let the user close the window, simply 'hide' it so it feels like it was closed, 
		// while still allow the debugger thread to update the table strings.
		e.Cancel = true;
		
		form.Hide();
		return;
	}
	
	private void form_FormClosed(Object sender, FormClosedEventArgs e)
	{
	}
	
	// ============================================================================	
		
	private void pause_button_Click(Object sender, EventArgs e)
	{
		// Pausing toggles display updates only; messages are still written to the file and queued.
		if(paused == true)
		{
			paused = false;
			this.pause_button.Text = "Pause";
		}
		else
		{
			paused = true;
			this.pause_button.Text = "Run";
		}
		
		this.pause_button.Refresh();
		return;
	}
	
	// ============================================================================	
	
	private void clear_button_Click(Object sender, EventArgs e)
	{
		// Discards both the shown lines and those still pending; the log file is not touched.
		lock(table_data)
		lock(added_data)
		{
			table_data.Clear();
			added_data.Clear();
			table.Invalidate();
		}
		return;
	}
	
	// ============================================================================	

	private void c2c_button_Click(object sender, EventArgs e)
	{
		String string_to_copy = null;
		string_to_copy = null;

		// A dashed header with the window name, followed by one line per table_data entry. Lines
		// still waiting in added_data, for example while paused or hidden, are not included.
		string_to_copy += new String('-', 50) + Environment.NewLine;
		string_to_copy += name + Environment.NewLine; 
		string_to_copy += new String('-', 50) + Environment.NewLine;

		foreach(String line in table_data)
			string_to_copy += line + Environment.NewLine;

		Clipboard.SetText(string_to_copy);
		
		return;
	}

	// ============================================================================	

	String StatusMsg_SaveAny(String string_model)
	{
		// Only messages containing +s affect the status label; any other message is returned
		// unchanged.
		if(string_model.Contains("+s") == true) 
		{
			// +c resets the latch first, so a clear message always replaces a latched pass or
			// fail.
			if(string_model.Contains("+c")) 
			{
				status_msg.ForeColor = Color.Black;
				is_latched = false;
			}
			
			// Example: "Flashing+s" sets black text "Flashing". "Done+s+p" then sets green "Done"
			// and latches, and a later "Busy+s" is only stripped, leaving the label green until a
			// message with "+s+c" arrives.
			if(is_latched == false)
			{
				status_msg.ForeColor = Color.Black;
				
				if(string_model.Contains("+f"))
				{
					status_msg.ForeColor = Color.Red;
					is_latched = true;
				}
				
				// Checked after +f, so a message carrying both ends up green.
				if(string_model.Contains("+p"))
				{
					status_msg.ForeColor = Color.Green;
					is_latched = true;
				}

				// Markers are removed anywhere in the text, so a literal "+c" inside a message is
				// stripped too.
				string_model = string_model.Replace("+s", "");
				string_model = string_model.Replace("+c", "");
				string_model = string_model.Replace("+f", "");
				string_model = string_model.Replace("+p", "");

				// Set before Add replaces CR and LF, so the label receives the raw line breaks.
				status_msg.Text = string_model;
				status_msg_changed = true;
			}
			else
			{
				// Don't overwrite because the message has been latched to a higher order priority.
				// instead, discard the message.

				string_model = string_model.Replace("+s", "");
				string_model = string_model.Replace("+c", "");
				string_model = string_model.Replace("+f", "");
				string_model = string_model.Replace("+p", "");
			}
		}
		
		return string_model;
	}

	// ============================================================================	

	private void Table_Update()
	{ 
		// While hidden or paused nothing moves, so lines wait in added_data, where Add already
		// caps them at log_size.
		if(paused == true || form.Visible != true)
		{
			return;
		}
		
		// Infinite loop prevention: a nested call, such as a tick pumped by an error box, leaves
		// the outer call's guard set.
		if(table_update_busy++ == 1){
		table_update_busy = 1;
		return;
		}

		lock(added_data)
		lock(table_data)
		{
			if(added_data.Count > 0)
			{
				// Moves lines oldest first, and each overflow drops the oldest shown line.
				// Example: with 100 rows already full, adding 3 lines drops the first 3.
				while(added_data.Count > 0)
				{
					table_data.Add(added_data[0]);

					if(table_data.Count > table.RowCount)
						table_data.RemoveAt(0);
						
					added_data.RemoveAt(0);
				}
				
				// Scrolling and Invalidate run once per batch, not once per line.
				Table_AutoScrollToLatest();
				table.Invalidate();
			}
		}

		// Infinite loop prevention
		table_update_busy = 0;
		return;
	}
	
	// ============================================================================	

	private void Gui_Create_FormOnly()
	{
		this.form = new Form();
		this.components = new System.ComponentModel.Container();
		this.table = new DataGridView();
		this.column1 = new DataGridViewTextBoxColumn();
		this.pause_button = new Button();
		this.clear_button = new Button();
		this.c2c_button = new Button();

		this.form.Name = "log_form";
		this.form.Text = utils.ToolName_ReturnLast_X_Parts(name, 2);
		this.form.Visible = false;
		this.form.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
		this.form.AutoScaleMode       = System.Windows.Forms.AutoScaleMode.Font;
		this.form.MinimumSize         = new Size(350, 190);
		this.form.MaximumSize         = new Size(1000, 900);
		this.form.Size                = new Size(cfg_form_size.Width, cfg_form_size.Height);
		this.form.Font                = new Font("Consolas", 12, FontStyle.Regular, GraphicsUnit.Pixel);
		this.form.ShowIcon            = false;
		this.form.StartPosition       = FormStartPosition.CenterScreen;
		this.form.ControlBox          = true;
		// FormClosing cancels the close and hides the window, so the form and its controls live as
		// long as this instance.
		this.form.FormClosing        += new FormClosingEventHandler(this.form_FormClosing);
		this.form.FormClosed         += new FormClosedEventHandler(this.form_FormClosed);
		this.form.Shown              += new EventHandler(this.StatusLog_Shown);

		// Controls are only added here; their layout is set in Gui_Create_Remaining, after
		// settings are loaded.
		this.form.Controls.Add(this.table);
		this.form.Controls.Add(this.pause_button);
		this.form.Controls.Add(this.clear_button);
		this.form.Controls.Add(this.c2c_button);
	}
	
	// ============================================================================	

	private void Gui_Create_Remaining()
	{
		// Table with a single column
		
		((System.ComponentModel.ISupportInitialize)(this.table)).BeginInit();
		this.table.Columns.AddRange(new DataGridViewColumn[] {this.column1});
		this.table.Name            = "log_table";
		this.table.Location        = new Point(0, 0);
		// The table fills the client area except for a 40-pixel strip at the bottom, where the
		// buttons sit 30 pixels up; the anchors keep this layout on resize.
		this.table.Size            = new Size(this.form.ClientSize.Width, this.form.ClientSize.Height-40);
		this.table.ReadOnly        = true;
		this.table.BorderStyle     = BorderStyle.None;
		this.table.GridColor       = Color.Gainsboro;
		this.table.ColumnHeadersVisible = false;
		// The row count is fixed at log_size; rows with no entry in table_data render empty.
		this.table.RowCount             = this.log_size;
		this.table.RowHeadersVisible    = false;
		
		this.table.RowTemplate.Resizable = DataGridViewTriState.False;
		this.table.RowTemplate.ReadOnly  = true;
		this.table.AllowUserToAddRows    = false;
		this.table.AllowUserToResizeRows = false;
		
		this.table.AutoSizeColumnsMode   = DataGridViewAutoSizeColumnsMode.Fill;
		// With wrapping enabled on the column, long lines make their rows taller.
		this.table.AutoSizeRowsMode      = DataGridViewAutoSizeRowsMode.AllCells;		
		
		// In virtual mode cells hold no values: table_CellValueNeeded reads them from table_data
		// on demand, so Invalidate is enough to show new data.
		this.table.VirtualMode          = true;
		this.table.CellValueNeeded     += new DataGridViewCellValueEventHandler(this.table_CellValueNeeded);
		this.table.CellFormatting      += new DataGridViewCellFormattingEventHandler(this.table_CellFormatting);
		this.table.MouseEnter          += new EventHandler(this.table_MouseEnter);
		this.table.Anchor               = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
		
		this.column1.AutoSizeMode  = DataGridViewAutoSizeColumnMode.Fill;
		this.column1.DefaultCellStyle.WrapMode = DataGridViewTriState.True;
		this.column1.ReadOnly      = true;
		this.column1.Resizable     = DataGridViewTriState.True;

		// buttons ---------------------------------------------------------
		
		this.pause_button.Anchor   = AnchorStyles.Bottom | AnchorStyles.Left;
		this.pause_button.Location = new Point(3, this.form.ClientSize.Height - 30);
		this.pause_button.Name     = "log_pause_button";
		this.pause_button.Size     = new Size(75, 23);
		this.pause_button.Text     = "Pause";
		this.pause_button.UseVisualStyleBackColor = true;
		this.pause_button.Click   += new System.EventHandler(this.pause_button_Click);

		this.clear_button.Anchor   = AnchorStyles.Bottom | AnchorStyles.Left;
		this.clear_button.Location = new Point(84, this.form.ClientSize.Height - 30);
		this.clear_button.Name     = "log_clear_button";
		this.clear_button.Size     = new Size(75, 23);
		this.clear_button.Text     = "Clear";
		this.clear_button.UseVisualStyleBackColor = true;
		this.clear_button.Click   += new System.EventHandler(this.clear_button_Click);

		this.c2c_button.Anchor   = AnchorStyles.Bottom | AnchorStyles.Left;
		this.c2c_button.Location = new Point(165, this.form.ClientSize.Height - 30);
		this.c2c_button.Name     = "copy_to_clipboard_button";
		this.c2c_button.Size     = new Size(120, 23);
		this.c2c_button.Text     = "Copy->Clipboard";
		this.c2c_button.UseVisualStyleBackColor = true;
		this.c2c_button.Click   += new System.EventHandler(this.c2c_button_Click);

		((System.ComponentModel.ISupportInitialize)(this.table)).EndInit();
	}
	
	// ============================================================================	
	
	private void Config_Load()
	{
		cfg_file.ReadKeysForm(this.form);

		return;
	}
	
	// ============================================================================	
	
	private void Config_Save()
	{
		cfg_file.WriteKeysForm(this.form);
		// Init reads this flag back to decide whether to show the window at startup.
		cfg_file.WriteKeyBool("StatusLogWindowVisible", form.Visible == true);
		cfg_file.SaveToFile();
		
		return;
	}
	
	// ============================================================================	
	
	private void Thread1_DoWork(Object sender, System.ComponentModel.DoWorkEventArgs e)
	{		
		System.Threading.Thread.CurrentThread.Priority = System.Threading.ThreadPriority.BelowNormal;
		
		// The loop ends only when CancellationPending is set.
		while(true)
		{
			// ReportProgress raises ProgressChanged through the synchronization context captured
			// by RunWorkerAsync, and that handler is where the controls are updated.
			Thread1.ReportProgress(0);

			// 25 × 10 ms gives about 250 ms between ticks, slept in short steps so cancellation is
			// noticed within about 10 ms.
			int i = 25;
			while(i-- != 0 && Thread1.CancellationPending != true)
				System.Threading.Thread.Sleep(10);
			
			if(Thread1.CancellationPending == true)
			{
				e.Cancel = true;
				break;
			}
   		}

		return;
	}
	
	// ============================================================================	
	
	private void Thread1_ProgressChanged(Object sender, System.ComponentModel.ProgressChangedEventArgs e)
	{
		Table_Update();
		ParentStatus_Update();
	}
	
	// ============================================================================	
	
	private void Thread1_RunWorkerCompleted(Object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
	{
		int thread_status;

		// An exception thrown in DoWork ends the refresh loop and is reported in a message box.
		if(e.Error != null)
		{
			MessageBox.Show("An exception occured in StatusLog::Thread1_DoWork", "Exception", MessageBoxButtons.OK, MessageBoxIcon.Error);
			thread_status = 1;
		}
		else if(e.Cancelled)
		{
			thread_status = 2;
		}
		else
		{
			thread_status = 3;
		}
		return;
	}

	// ============================================================================	

	private void table_CellValueNeeded(Object sender, DataGridViewCellValueEventArgs e)
	{
		// Rows past the end of table_data get no value and show blank; only column 0 carries text.
		if(e.RowIndex >= table_data.Count)
		{
			return;
		}
		
		if(e.ColumnIndex != 0) 
		{
			return;
		}
		
		e.Value = table_data[e.RowIndex];
		
		return;
	}

	// ============================================================================	

	private void table_CellFormatting(Object sender, DataGridViewCellFormattingEventArgs e)
	{
		// sanity check?
		if(e.RowIndex >= table_data.Count)
		{
			return;
		}
		
		int i = e.ColumnIndex;
		
		return;
	}

	// ============================================================================	

	private void Table_AutoScrollToLatest()
	{
		// RowCount doesn't count the partially displayed rows, so allow 10% more rows plus one
		int visible_rows = (int)((float)(table.Size.Height / (table.RowTemplate.Height+1)) * (double)1.1f + 1d);
		
		// Example: a table height of 200 and a row height of 22 give 200/23 = 8 by integer
		// division, and 8 × 1.1 + 1 = 9.8, which truncates to 9 visible rows.
		if(visible_rows < 1)
			visible_rows = 1;
		
		if(table_data.Count > 0) 
		{
			// With fewer lines than visible rows the view stays at the top; otherwise the first
			// shown row is Count − visible_rows, so 30 lines and 9 rows start at row 21.
			if(table_data.Count < visible_rows) 
			{
				table.FirstDisplayedScrollingRowIndex = 0;
			}
			else
			{ 
				// Any exception from setting the scroll index is shown in a message box and not
				// passed on.
				try{
					table.FirstDisplayedScrollingRowIndex = table_data.Count - visible_rows;  // this causes an exception with DeviceTool, use a try catch block
				}
				catch(Exception e) {
					String exception_type = "this->table->FirstDisplayedScrollingRowIndex = this->table->RowCount - visible_rows";  
					MessageBox.Show(e.Message, exception_type, MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
		}
		return;
	}
	
	// ============================================================================	
	
	private void table_MouseEnter(Object sender, EventArgs e)
	{
		this.table.Focus();
		return;	
	}
	
	// ============================================================================
	
	private void StatusLog_Shown(Object sender, EventArgs e)
	{
		this.utils.AutoScale_Form(this.form);
	}
	
	// ============================================================================	
	
	private unsafe void ParentStatus_Update()
	{
		// Copies the hidden status label to the parent label only when StatusMsg_SaveAny has
		// changed it, then clears the flag.
		if(parent_status_msg != null && status_msg_changed == true)
		{
			parent_status_msg.Text = status_msg.Text;
			parent_status_msg.ForeColor = status_msg.ForeColor;
			status_msg_changed = false;
		}
		
		if(parent_status_indicator != null && parent_status != null)
		{
			// Infinite loop prevention
			if(parent_status_update_busy++ == 1){
			parent_status_update_busy = 0;
			return;
			}
			// A STATUS value outside these four cases leaves the indicator colour as it was.
			switch(*parent_status)
			{
				case STATUS.STATUS_UNINITIALIZED:
				
					parent_status_indicator.BackColor = Color.Transparent;
					break;

				case STATUS.STATUS_IDLE:

					parent_status_indicator.BackColor = Color.LightGreen;
					break;

				case STATUS.STATUS_BUSY:

					parent_status_indicator.BackColor = Color.Green;
					break;

				case STATUS.STATUS_FAULT:
				
					parent_status_indicator.BackColor = Color.Red;
					break;
			}
			
			// Infinite loop prevention
			parent_status_update_busy = 0;
		}
	
		return;
	}

	// ============================================================================	

	public unsafe StatusLog(STATUS* _parent_status) 
	{	
		status_msg_changed = false;
		
		// Uses a fixed name and a 100-line log, and sets the pointer only after Init; the
		// indicator and message label stay null.
		Init("Dummy", 100, null, null, null);
		
		parent_status = _parent_status;
	}
	
	// ============================================================================	

	public StatusLog(String _parent_name, int _log_size, Status _parent_status, Button _parent_status_indicator, Label _parent_status_msg) 
	{
		status_msg_changed = false;
		
		Init(_parent_name, _log_size, _parent_status, _parent_status_indicator, _parent_status_msg);
	}
	
	// ============================================================================
	
	public StatusLog(String _parent_name, int _log_size) 
	{
		// Messages are logged and shown, but no parent label or indicator is updated.
		status_msg_changed = false;
		
		Init(_parent_name, _log_size, null, null, null);
	}

	// ============================================================================	
	
	public void Gui_Show()
	{
		if(!this.form.Visible)
            this.form.Show();
		
		this.form.WindowState = FormWindowState.Normal;
        this.form.BringToFront();
		return;	
	}
	
	// ============================================================================	

	public void Gui_Hide()
	{
        // Close passes through form_FormClosing, which cancels it, so this only hides the window.
        form.Close();
		return;
	}
	
	// ============================================================================	

	public Label SpecialStatusLabel_GetLatest() 
	{ 
		// Returns the live hidden label, whose text and colour keep changing with later status
		// messages.
		return status_msg; 
	}
	
	// ============================================================================	
	
	public void Add(String string_model, STATUSLOG_LABEL_TYPE type) 
	{ 
		// Other type values add no marker, so the message is logged without touching the status
		// label. Example: ("Flash OK", PASS) becomes "Flash OK+s+p", which shows "Flash OK" in
		// green and latches.
		switch(type) 
		{		
			case STATUSLOG_LABEL_TYPE.GENERAL: string_model += "+s";       break; // special
			case STATUSLOG_LABEL_TYPE.PASS:    string_model += "+s" + "+p"; break; // success
            case STATUSLOG_LABEL_TYPE.FAIL:    string_model += "+s" + "+f"; break; // fail
			case STATUSLOG_LABEL_TYPE.CLEAR:   string_model += "+s" + "+c"; break; // clear
		}

		this.Add(string_model); 
		
		return; 
	}

	// ============================================================================
	
	public void Add(String string_model)
	{
        // Must come first: it strips the markers, so the table and the log file never see them.
        string_model = StatusMsg_SaveAny(string_model);

        // Replacing all instances of "\r" or "linefeed" character
        // with the hex equivalent, which will display the "[0D]"
        // string instead of moving the cursor to the first character 
        // position within current position line and overwriting characters
        string_model = string_model.Replace("\r", "[0D]");
        string_model = string_model.Replace("\n", "[0A]");

		// Once the queue exceeds log_size the oldest pending line is dropped; with log_size 100
		// the 101st pending line evicts the first. Only the table loses it, because the file write
		// below still receives every line.
		lock(added_data)
		{
			added_data.Add(string_model);

			if(added_data.Count > log_size)
				added_data.RemoveAt(0);
		}
		
		debug_log_file.Add(string_model);  // assigns a timestamp with the string
		
		return;
	}

	// ============================================================================	

	public void Add_AsAsciiComms(String string_model)
	{
		String tmp = null;
		String ascii_model = null;
		char model;
		int i;
		
		tmp = "";
		// Null or empty input is logged as the text "No Data".
		if(string_model == null || string_model.Length == 0)
			string_model = "No Data";

		for(i = 0; i < string_model.Length; i++)
		{
			model = string_model[i];
			
			// Printable characters pass through. Others become a bracketed name if
			// Ascii_ControlChar_To_Name returns one, or else two hex digits, so a character of
			// value 0x9F with no name becomes "[0x9F]".
			if(Utils.Ascii_IsCharPrintable(model))
			{
				tmp += model;
			}
			else
			{
				// try getting the literal name of the control-character
				ascii_model = Utils.Ascii_ControlChar_To_Name(model);

				if(!ascii_model.Equals(""))
				{
					tmp += "[" + ascii_model + "]";
				}
				else
				{
					// retreive the hex value of the control-character instead
					int data_model = Convert.ToInt32(model);
					tmp += "[0x" + string.Format("{0:X2}", data_model) + "]";
				}
			}
				
		}
		
		Add(tmp);

		return;
	}
		
	// ============================================================================	
	
	public void Add_AsHex(byte[] data)
	{
		String data_string = null;
		int i;
		
		data_string = "";
		// Null or empty arrays log "No Data". Otherwise each byte becomes two uppercase hex digits
		// with no separator, so {0x0F, 0xA0} gives "0FA0".
		if(data == null || data.Length == 0)
		{
			data_string = "No Data";
		}
		else 
		{
            for(i = 0; i < data.Length; i++)
            {
                Int32 data_model = Convert.ToInt32(data[i]);
                data_string += string.Format("{0:X2}", data_model);   // formatted to "0F" instead of "F" so final string length equals 2*byte_model_buffer_size
            }
		}
		Add(data_string);
		
		return;
	}

	// ============================================================================	

	public void CloseLogFile()
	{
		debug_log_file.CloseLogFile();
		return;
	}

	// ============================================================================	

	public void DeleteAllFiles()
	{
		debug_log_file.DeleteAllFiles();
		return;
	}
	
	// ============================================================================	

	public String Logs_Path_Get()
	{	
		String logs_path = debug_log_file.Logs_Path_Get();
		return logs_path;
	}

	// ============================================================================	

	private void DisposeResources()
	{
		// The window state is saved before the form goes, since Config_Save reads it.
		Thread1.CancelAsync();
		Config_Save();
		debug_log_file.Dispose();
		cfg_file.Dispose();
		form.Dispose();
	}

	// ============================================================================	

	protected virtual void Dispose(bool disposing)
	{
		if(disposing)
			DisposeResources();
	}

	// ============================================================================	

	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}
}
