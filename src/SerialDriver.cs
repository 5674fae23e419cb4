/*
 * Drives one serial port for callers that send a message and wait for a reply, or that stream
 * replies as chunks or as maintenance records. Public setters and the settings window keep port,
 * baud rate and framing in the cfg_ fields. Port_Open applies these to the SerialPort, and Dispose
 * saves them through Config_Save. A send runs Tx_Mode, one or more Tx_Load calls and then
 * Tx_Trigger, which starts a BackgroundWorker whose loop paces out the bytes in 10 ms steps and
 * then gathers reply bytes until a terminator, a timeout or the size limit sets the status. The
 * caller polls Status until it leaves NOT_READY and then reads rx_buf, while chunk and maintenance
 * modes queue results that the caller drains through the getters and the parent callback.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.IO.Ports;
using System.Threading;
using System.Windows.Forms;

/// <summary>
/// SHS (Serial High Speed) Serial driver for jalraTia intelligent boards
/// </summary>
/// <remarks>
/// Provides a composition object for the serial port :-
/// Standard routines
/// Rx processing on a background thread, returning data as an array or as a list of chunks
/// Tx load of messages with start and character delays
/// Debug Log Window with timestamp as gui window
/// Debug Serial port definition
/// COM port selection
/// BAUD rate selection 
/// Bit Protocol selection
/// </remarks>

partial class SerialDriver : IDisposable
{
  SerialPort         serial_port;
  /// <summary>
  /// Holds an SD_TX_MODE value cast to byte. Tx_Manager on the worker advances it, and the worker
  /// loop only looks at replies once it is back at READY_TO_USE.
  /// </summary>
  byte               tx_mode;
  /// <summary>
  /// The send buffer is 4096 bytes. tx_head is the count loaded so far, tx_tail is the next byte to
  /// pace out, and tx_head_copy keeps the length of the last triggered message for Tx_Retry.
  /// </summary>
  byte[]             tx_buf;
  UInt16             tx_head, tx_head_copy, tx_tail;
  /// <summary>
  /// Both counters are in worker ticks, where one tick is one 10 ms sleep of the worker loop;
  /// Tx_Trigger and Tx_Manager derive them from the millisecond values cfg_tx_startdelay and
  /// cfg_tx_chardelay.
  /// </summary>
  UInt16             tx_startdelay, tx_chardelay;
  /// <summary>
  /// Counts ErrorReceived events. Reset and Rx_Prepare clear it, and the maintenance processing
  /// clears it after writing it into each finished record.
  /// </summary>
  int                rx_errors;
  bool               status_log_in_ascii;
  int                diags_cnt;
  string             name;
  SD_GUI_ONLY gui_only;
  /// <summary>
  /// A single worker serves sends, chunk streams and maintenance streams, so only one of these can
  /// run at a time.
  /// </summary>
  private System.ComponentModel.BackgroundWorker Thread1;
  bool               debug_thread1_dowork_one_shot;
  private System.Windows.Forms.Timer ui_update_timer;
  /// <summary>
  /// Flags raised by setters on any thread; UI_Update_TimerOneShot applies them to the combo boxes
  /// on the UI thread and then clears them.
  /// </summary>
  UI_Update_Triggers ui_update_triggers;
  System.ComponentModel.IContainer components;
  private System.Windows.Forms.Form form;
  private System.Windows.Forms.TableLayoutPanel tableLayoutPanel;

  private System.Windows.Forms.Label label_com_select;
  private System.Windows.Forms.ComboBox com_select;
  private System.Windows.Forms.Button refresh_button;
  private System.Windows.Forms.Button open_close_button;
  private System.Windows.Forms.Label label_baud_select;
  private System.Windows.Forms.ComboBox baud_select;
  private System.Windows.Forms.Button show_log_button;
  private System.Windows.Forms.Label label_bitprotocol_select;
  private System.Windows.Forms.ComboBox bitprotocol_select;
  private System.Windows.Forms.Button ok_button;

  Utils              utils;
  ConfigFile         cfg_file;
  string             cfg_comport;
  int                cfg_baudrate;
  bool               cfg_baudrate_locked;
  string             cfg_bitprotocol;
  bool               cfg_bitprotocol_locked;
  int                cfg_tx_startdelay;
  int                cfg_tx_chardelay;
  Point              cfg_form_location;
  byte[]             rx_term;
  /// <summary>
  /// Parallel to rx_term: an entry other than NO at a position lets that terminator byte mismatch.
  /// </summary>
  SD_RX_TERM_MASK[]  rx_term_mask;
  int                rx_min_len;
  /// <summary>
  /// All in milliseconds; rx_timeout_cnt is the running countdown that Rx_Manager lowers by 10 for
  /// each empty pass of the worker loop.
  /// </summary>
  int                rx_str_timeout, rx_char_timeout, rx_timeout_cnt;
  /// <summary>
  /// Caps a single reply outside chunk mode; Init sets 1000.
  /// </summary>
  int                rx_max_chars;
  /// <summary>
  /// Reply bytes gathered so far. It grows with Array.Resize on each read, so a reference handed
  /// out earlier keeps its old contents.
  /// </summary>
  byte[]             rx_buf;
  bool               rx_got_first_char;
  /// <summary>
  /// Holds an SD_STATUS value shared between the worker, which moves it out of NOT_READY, and
  /// callers, which read it through Status.
  /// </summary>
  int                status;
  /// <summary>
  /// Set when Port_Open fails and cleared when the port is found open; Tx_Mode and Basic_Port_Info
  /// report it.
  /// </summary>
  bool               port_open_error;
  bool               jalratia_l1_maintenance_mode;
  /// <summary>
  /// The maintenance record being built, as comma separated text; finished records move to
  /// jalratia_l1_maintenance_data.
  /// </summary>
  string             jalratia_l1_rx_buf;
  ArrayList          jalratia_l1_maintenance_data;
  int                jalratia_l1_maintenance_sync_cnt;
  bool               jalratia_l1_maintenance_first_packet;
  /// <summary>
  /// The worker fills this queue of byte arrays in chunk mode and the Rx_GetDataAs_*Chunks getters
  /// drain it; both sides lock the list itself.
  /// </summary>
  ArrayList          rx_chunks;
  /// <summary>
  /// Set by the stream starters after Reset. It changes how Rx_Manager treats the size limit,
  /// timeouts and a buffer that reaches rx_min_len.
  /// </summary>
  bool               rx_multiple_chunks;

  int[] code_seq_track;
  int code_seq_track_idx = 0;

  public StatusLog status_log;
  /// <summary>
  /// Created in Init. The driver raises CONFIG_OR_STATUS_CHANGED after setting and port changes and
  /// L1_DATA_READY while maintenance records wait; some of these calls come from the worker or port
  /// threads rather than the UI thread.
  /// </summary>
  public CallBackEvent1 callback_to_parent;

  //-------------------------------------------------------------
  // Diags use only
  //-------------------------------------------------------------

  /// <summary>
  /// thread_1_start : start the separate thread of operation
  /// </summary>
  private void Thread_Start()
  {
    // RunWorkerAsync throws while the worker is still running, so Tx_Trigger,
    // Rx_MultipleChunks_Start, Rx_TerminatedStream_Start and JalratiaL1Maintenance_RxStart test
    // IsBusy before calling this.
    status_log.Add("Thread_Start()");
    Thread1.RunWorkerAsync();
  }

  /// <summary>
  /// serial_port_ErrorReceived : Rx over-run/parity errors
  /// </summary>
  /// <param name="sender">Object for comms sender</param>
  /// <param name="e">Serial error details</param>
  private void serial_port_ErrorReceived(object sender, System.IO.Ports.SerialErrorReceivedEventArgs e)
  {
    // SerialPort raises ErrorReceived on a thread of its own, not on the UI thread.
    rx_errors ++;
    // Next, the parent is told on the first error and again whenever the low byte of the count is
    // 0xFF, that is at 255, 511, 767 and so on, so a burst of errors gives few callbacks. The
    // status is then forced to ERROR.
    status_log.Add("serial_port_ErrorReceived()-Parity or Overrun");
    //
    if ( rx_errors == 1 || (rx_errors & 0xFF) == 0xFF ) {callback_to_parent.raise_EventHandler(SD_CALLBACK_CMD.CONFIG_OR_STATUS_CHANGED);}
    //
    status=SD_STATUS.ERROR;
  } // serial_port_ErrorReceived()

  //---------------------------------------------------------

  private void serial_port_Enable_ErrorReceived()
  {
    // Tx_Trigger attaches this handler for a send; Port_Close and Rx_TerminatedStream_Start detach
    // it again. It is detached first, so sends on a port that stays open attach it only once.
    serial_port.ErrorReceived -= serial_port_ErrorReceived;
    serial_port.ErrorReceived += serial_port_ErrorReceived;
  }

  //----------------------------------------------------------

  private void serial_port_Disable_ErrorReceived()
  {
    // Removing a handler that is not attached does nothing in C#, so this can run on every close.
    serial_port.ErrorReceived -= serial_port_ErrorReceived;
  }

  //-------------------------------------------------------------
  // Serial_Driver management 
  //-------------------------------------------------------------

  /// <summary>
  /// Thread1_DoWork: This background worker runs on a separate thread (to the main program)
  /// </summary>
  /// <remarks>
  /// You can set =  System.Threading.Thread.CurrentThread.Priority = ThreadPriority.Lowest; to set priority low
  /// </remarks>
  private void Thread1_DoWork(object sender, DoWorkEventArgs e)
  {
    // The worker runs above normal priority. Every delay and timeout below is measured in passes
    // of this loop, and each pass that is still waiting ends in a 10 ms sleep.
    System.Threading.Thread.CurrentThread.Priority = System.Threading.ThreadPriority.AboveNormal;
    //
    diags_cnt ++;
    if (debug_thread1_dowork_one_shot == true)
    {
      status_log.Add("thread1_dowork_one_shot");
      debug_thread1_dowork_one_shot = false;
    } // if debug_thread1_dowork_one_shot
    //
    while (true)
    {
      // The port is checked on every pass; if it has been closed under the loop, the run ends with
      // ERROR.
      if( serial_port.IsOpen == true )
      {
        // jalratia_l1_maintenance_mode
        if (jalratia_l1_maintenance_mode == true)
        {
          // Maintenance mode never leaves this branch by itself; only cancellation or a closed
          // port ends the loop.
          JalratiaL1Maintenance_PacketsProcess();
          System.Threading.Thread.Sleep(10);
        } // jalratia_l1_maintenance_mode
        else 
        {
          // Any status other than NOT_READY means the exchange is finished, so the loop exits and
          // RunWorkerCompleted follows.
          if( status == SD_STATUS.NOT_READY)
          {
            if( tx_mode != (Int32)SD_TX_MODE.READY_TO_USE)
            {
              // Sending comes first. Replies are not examined until Tx_Manager puts tx_mode back
              // to READY_TO_USE, so bytes that arrive during pacing wait in the port's input
              // buffer.
              Tx_Manager();
              if( tx_mode != (Int32)SD_TX_MODE.READY_TO_USE)
              {
                System.Threading.Thread.Sleep(10);
              }
            }
            else
            {
              // Rx_Manager returns the new status. NOT_READY keeps the loop going, and anything
              // else ends it at the next status check.
              status = Rx_Manager();
              if( status == SD_STATUS.NOT_READY)
              {
                // This sleep is what makes one pass worth 10 ms to the countdowns in Rx_Manager.
                System.Threading.Thread.Sleep(10);
              } // if
            } // if ( tx_mode != (Int32)SD_TX_MODE.READY_TO_USE) else
          } // if ( status == SD_STATUS.NOT_READY)
          else
          {
            break;
          } // if ( status == SD_STATUS.NOT_READY)
        } // jalratia_l1_maintenance_mode else
      } // if( serial_port.IsOpen == true )
      else 
      {
        // The port closed under the loop, so the exchange cannot finish.
        status = SD_STATUS.ERROR;
        break;
      } // if( serial_port.IsOpen == true ) else
			// Cancellation is checked once per pass, after that pass's work, which is how
			// Port_Close and Sleep stop the loop.
			if (Thread1.CancellationPending == true) 
      {
				e.Cancel = true;
        status_log.Add("this->Thread1->CancellationPending == true");
				break;
			} // if (Thread1.CancellationPending == true)
		} // while (true)
  } // Thread1_DoWork()

  //---------------------------------------------------------------

  private void Thread1_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
  {
  } // Thread1_ProgressChanged()

  //---------------------------------------------------------------

  private void Thread1_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
  {
    // An error or a cancel closes the port; a normal finish leaves it open for the next send.
    diags_cnt ++;
    //
    if (e.Error != null)
    {
      Port_Close();
    }
    else
    {
      if (e.Cancelled)
      {
        Port_Close();
      }
    }
    //
    if( status == SD_STATUS.NOT_READY)
    {
      // A run that ended still NOT_READY, through a cancel or an exception, is reported as ERROR
      // so that Status gives a final answer once the worker is idle.
      status =SD_STATUS.ERROR;
    }
    if( status == SD_STATUS.ERROR)
    {
      status_log.Add("Failure");         
      // rx_buf.Length is the number of bytes received before the failure.
      status_log.Add("Total Rx Characters : "+rx_buf.Length );
    }
    if( rx_errors!=0 )
    {
      // Any ErrorReceived during the run is logged with a hint about framing and baud rate.
      status_log.Add("ERROR - Rx was corrupt - Check your Bit protocol and Baudrate");
    }
    //
  } // Thread1_RunWorkerCompleted()

  //-------------------------------------------------------------------
  // Form subs
  //-------------------------------------------------------------------

  /// <summary>
  /// UI_Update_TimerOneShot: This GUI update timer only runs once after an event has occurred (one-shot)
  /// </summary>
  /// <remarks>
  /// Runs on the main thread
  /// </remarks>
  private void UI_Update_TimerOneShot(System.Object sender, EventArgs e)
  {
    // This is a Windows Forms timer handler, so it runs on the UI thread. Setters elsewhere only
    // raise flags in ui_update_triggers and start the timer, and this handler applies each flagged
    // change to its combo box and clears the flag.
    const bool USE5 = true;
    //

    if( ui_update_triggers.baudrate == true)
    {
      BaudSelect_Update();
      ui_update_triggers.baudrate = false;
    } // if( ui_update_triggers.baudrate == true)

    if( ui_update_triggers.bitprotocol == true)
    {
      BitprotocolSelect_Update();
      ui_update_triggers.bitprotocol = false;
    } // if( ui_update_triggers.bitprotocol == true)

    if( ui_update_triggers.comport == true)
    {
      // Rescans the port list, for example after Port_Open or Port_Close hit an exception.
      ComSelect_Update();
      ui_update_triggers.comport = false;
    } // if( ui_update_triggers.comport == true)

    // While the port is open, the title shows OPEN, the port list is locked and the settings
    // window is hidden. When closed, only the button text changes here; Port_Close re-enables
    // com_select.
    if( serial_port.IsOpen == USE5 )
    {
      open_close_button.Text = "Close Port";
      form.Text = utils.ToolName_ReturnLast_X_Parts( name ,2 ) + " (OPEN)"; // Use last 2 parts of name for gui title
      com_select.Enabled = false;
      form.Hide() ;
    } // if( serial_port.IsOpen == USE5 )
    else
    {
      open_close_button.Text = "Open Port";
    } // if( serial_port.IsOpen == USE5 ) else

    // Stopping here makes the 1 ms timer fire once per start.
    ui_update_timer.Stop();
  } // UI_Update_TimerOneShot()

  //--------------------------------------------------------------

  private void UI_Update_OnShot_Start()
  {
    // Starting an already running timer has no further effect, so several setters in a row give
    // one refresh.
    ui_update_timer.Start();
  } // UI_Update_OnShot_Start()

  //----------------------------------------------------------------------

  private void form_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
  {
    // Cancelling the close keeps the form and its controls for later Gui_Show calls; closing only
    // hides the window.
    e.Cancel = true;
    form.Hide() ;
    // The parent is told so it can re-read the settings the user may have changed.
    callback_to_parent.raise_EventHandler(SD_CALLBACK_CMD.CONFIG_OR_STATUS_CHANGED);
  } // form_FormClosing() 

  //----------------------------------------------------------------------

  /// <summary>
  /// form_FormClosed : When GUI window is closed
  /// </summary>
  /// 
	private void form_FormClosed(object sender, System.Windows.Forms.FormClosedEventArgs e) 
  {
  } // form_FormClosed() 

  //----------------------------------------------------------------------
  
  private void com_select_SelectedIndexChanged(object sender, System.EventArgs e)
  {
    // SelectedIndexChanged also fires when code sets SelectedIndex, as ComSelect_Update and
    // Com_Write do, so programmatic selection updates cfg_comport too. The open port keeps its
    // name until it is closed and reopened.
    cfg_comport = com_select.Items[com_select.SelectedIndex].ToString();
    callback_to_parent.raise_EventHandler(SD_CALLBACK_CMD.CONFIG_OR_STATUS_CHANGED);
    //
  } // com_select_SelectedIndexChanged()

  //---------------------------------------------------------------------- 

  /// <summary>
  /// com_select_comboBox_DropDown : ComboBox open - refresh the list of comports
  /// </summary>
  private void com_select_comboBox_DropDown(object sender, System.EventArgs e)
  {
    // Opening the drop-down rescans the system ports, so newly plugged devices appear.
    ComSelect_Update();
  } // com_select_comboBox_DropDown()

  //----------------------------------------------------------------------

  private void refresh_button_Click(object sender, System.EventArgs e)
  {
    ComSelect_Update();
  }

  //----------------------------------------------------------------------

  private void open_close_button_Click(object sender, System.EventArgs e)
  {
    if( serial_port.IsOpen == false )
    {
      // The button is disabled while Port_Open runs, which includes a 50 ms sleep before the open,
      // so a second click cannot start another open meanwhile.
      open_close_button.Enabled = false;
      Port_Open();
      open_close_button.Enabled = true;
    } // if
    else
    {
      Port_Close();
    } // if
  } // open_close_button_Click()

  //----------------------------------------------------------------------

  private void baud_select_SelectedIndexChanged(object sender, System.EventArgs e)
  {
    // The items are the rate strings added in Gui_Create, so the conversion always gives a listed
    // rate. Only cfg_baudrate changes here; an open port keeps its rate until Baudrate_Write or
    // the next Port_Open on a closed port applies it.
    cfg_baudrate = Convert.ToInt32( baud_select.Items[baud_select.SelectedIndex].ToString());
    callback_to_parent.raise_EventHandler(SD_CALLBACK_CMD.CONFIG_OR_STATUS_CHANGED);
    //
  } // baud_select_SelectedIndexChanged()

  //----------------------------------------------------------------------

  private void show_log_button_Click(object sender, System.EventArgs e)
  {
    status_log.Gui_Show();
  } // show_log_button_Click()
	
  //----------------------------------------------------------------------

  private void bitprotocol_select_SelectedIndexChanged(object sender, System.EventArgs e)
  {
    // Only cfg_bitprotocol changes here; Port_Open applies it when it opens a closed port.
    cfg_bitprotocol = bitprotocol_select.Items[bitprotocol_select.SelectedIndex].ToString();
    callback_to_parent.raise_EventHandler(SD_CALLBACK_CMD.CONFIG_OR_STATUS_CHANGED);
    //
  } // bitprotocol_select_SelectedIndexChanged()

  //---------------------------------------------------------------------- 
 
  private void ok_button_Click(object sender, System.EventArgs e)
  {
    // OK only hides the window; the selections have already been stored by the change handlers.
    form.Visible = false;
  } // ok_button_Click()

  //-------------------------------------------------------------
  // JALRATIA_L1_Maintenance (transparent usb-serial-port mode)
  //-------------------------------------------------------------

  /// <summary>
  /// JalratiaL1Maintenance_GetNext4Symbol : up to four received bytes, each as a one character
  /// string. Slots past the bytes that have arrived stay empty strings, which the packet
  /// processing appends as nothing, so the worker never blocks here waiting for data.
  /// </summary>
  private string[] JalratiaL1Maintenance_GetNext4Symbol()
  {
    string[] symbols = new string[] { "", "", "", "" };
    int index;
    //
    for( index = 0; ( index < 4 ) && ( serial_port.BytesToRead > 0 ); index++ )
    {
      symbols[index] = Convert.ToString( (char)serial_port.ReadByte() );
    } // for
    return( symbols );
  } // JalratiaL1Maintenance_GetNext4Symbol()

  //-------------------------------------------------------------

  private void JalratiaL1Maintenance_PacketsProcess()
  {
    int string_idx;
    string[] str_to_add    = null;
    //
    try
    {
      // Drains everything currently buffered, four symbols at a time, and builds comma separated
      // records in jalratia_l1_rx_buf.
      while(serial_port.BytesToRead != 0)
      {
        // The loop below reads indexes 0 to 3 of the returned array.
        str_to_add = JalratiaL1Maintenance_GetNext4Symbol();
        //
        for(string_idx=0; string_idx<4; string_idx++ )
        {
          // An underscore symbol starts a new packet. Symbols before the first underscore are
          // dropped, because jalratia_l1_maintenance_first_packet is still true.
          if( str_to_add[string_idx] == "_" )
          {
            if (jalratia_l1_maintenance_first_packet == false )
            {
              // The time is taken when the separator is seen and becomes the timestamp of the
              // record that starts here.
              DateTime read_time = DateTime.Now;
              //
              jalratia_l1_maintenance_sync_cnt ++;
              // The record being closed gets two trailing fields: ",1" when CtsHolding is false
              // and ",0" when it is true, then the error count for that packet. The count is then
              // cleared for the next packet.
              if (serial_port.CtsHolding == false )
              {
                jalratia_l1_rx_buf = jalratia_l1_rx_buf + ",1";
              } // if
              else 
              {
                jalratia_l1_rx_buf = jalratia_l1_rx_buf + ",0";
              }// if //
              jalratia_l1_rx_buf = jalratia_l1_rx_buf + "," + Convert.ToString(rx_errors);
              rx_errors = 0;
              //
              // Locked, as the parent takes records from the other end on its own thread.
              lock (jalratia_l1_maintenance_data)
              {
                jalratia_l1_maintenance_data.Add(jalratia_l1_rx_buf);
              }
              // Example: when the count has just become 2, record 1 is queued and the new one
              // starts as "2,<ticks>,". It then receives this underscore and the symbols that
              // follow.
              jalratia_l1_rx_buf = Convert.ToString(jalratia_l1_maintenance_sync_cnt)
                + "," + read_time.Ticks.ToString()
                + ",";
            } // if (jalratia_l1_maintenance_first_packet == false )
            // Clearing the flag after the check makes the very first underscore open record 1,
            // which JalratiaL1Maintenance_RxStart prepared, instead of closing an empty record.
            jalratia_l1_maintenance_first_packet=false;
          } // if
          if( jalratia_l1_maintenance_first_packet == false )
          {
            // The underscore itself is kept, so each record's symbol field begins with it.
            jalratia_l1_rx_buf = jalratia_l1_rx_buf + str_to_add[string_idx];
          } // if
        } // for
      } // while
	  } // try
    catch (Exception e)
    {
      // A read failure ends only this pass; the worker loop calls again after its 10 ms sleep.
      status_log.Add("serial_port_DataReceived = exception");
      if (e is IDisposable) {((IDisposable)e).Dispose();}
    } // try/catch
    if( jalratia_l1_maintenance_data.Count > 0 )
    {
      // This callback is raised on the worker thread on every pass while records wait, until the
      // parent drains them with JalratiaL1Maintenance_GetNextPayloadData.
      callback_to_parent.raise_EventHandler(SD_CALLBACK_CMD.L1_DATA_READY);
    } // if

    str_to_add = null;
  } // JalratiaL1Maintenance_PacketsProcess()



  //-------------------------------------------------------------
  // Form commands
  //-------------------------------------------------------------

  private void Gui_Create()
  {
    // The settings window is a TableLayoutPanel with four 25 percent columns and a 10 pixel right
    // margin. A 10 pixel top row is followed by 30 pixel rows for the port, baud rate and bit
    // protocol controls, with the open, log and OK buttons in column 3.
    const int FORM_HEIGHT_IN_ROWS = 4;
    //
    const int FORM_WIDTH_IN_COLUMNS=5;
    //
    const int FORM_HORIZ_FSZ = 370;
    const int FORM_VERT_FSZ  = 150;

    // Define form

    form = new System.Windows.Forms.Form();

    this.components = new System.ComponentModel.Container();
    this.label_com_select    = new System.Windows.Forms.Label();
    this.com_select          = new System.Windows.Forms.ComboBox();
    this.refresh_button      = new System.Windows.Forms.Button();
    this.open_close_button   = new System.Windows.Forms.Button();
    this.label_baud_select   = new System.Windows.Forms.Label();
    this.baud_select         = new System.Windows.Forms.ComboBox();
    this.label_bitprotocol_select = new System.Windows.Forms.Label();
    this.bitprotocol_select  = new System.Windows.Forms.ComboBox();
    this.show_log_button     = new System.Windows.Forms.Button();
    this.ok_button           = new System.Windows.Forms.Button();

    this.tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
    this.tableLayoutPanel.SuspendLayout();
    this.tableLayoutPanel.ColumnCount = FORM_WIDTH_IN_COLUMNS;
    
    this.tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 25F));
    this.tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 25F));
    this.tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 25F));
    this.tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 25F));
    this.tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 10F));
    //   
    this.tableLayoutPanel.Controls.Add(this.label_com_select, 0, 1);
    this.tableLayoutPanel.Controls.Add(this.com_select, 1, 1);
    this.tableLayoutPanel.Controls.Add(this.refresh_button, 2, 1);
    this.tableLayoutPanel.Controls.Add(this.open_close_button, 3, 1);
    //
    this.tableLayoutPanel.Controls.Add(this.label_baud_select, 0, 2);
    this.tableLayoutPanel.Controls.Add(this.baud_select, 1, 2);
    this.tableLayoutPanel.Controls.Add(this.show_log_button, 3, 2);
    //
    this.tableLayoutPanel.Controls.Add(this.ok_button, 3, 3);
    // bit protocol
    this.tableLayoutPanel.Controls.Add(this.label_bitprotocol_select, 0, 3);
    this.tableLayoutPanel.Controls.Add(this.bitprotocol_select, 1, 3);
    //
    this.tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
    this.tableLayoutPanel.Location = new System.Drawing.Point(0, 0);
    this.tableLayoutPanel.Name = "tableLayoutPanel";
    this.tableLayoutPanel.RowCount = FORM_HEIGHT_IN_ROWS;

    this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 10F));
    this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
    this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
    this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
    this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
    //


    //
    form.SuspendLayout();
    form.Visible = false;
    form.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
    form.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
    form.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
    form.ClientSize = new System.Drawing.Size(362, 123);
    // The minimum and maximum sizes are equal, so the window cannot be resized.
    form.MinimumSize = new System.Drawing.Size(FORM_HORIZ_FSZ, FORM_VERT_FSZ);
    form.MaximumSize = new System.Drawing.Size(FORM_HORIZ_FSZ, FORM_VERT_FSZ);
    form.Name = "SerialDriver";
    form.ShowIcon = false;
    form.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
    // The title uses the last two parts of the driver name, and UI_Update_TimerOneShot changes the
    // suffix when the port opens.
    form.Text = utils.ToolName_ReturnLast_X_Parts( name ,2 ) + " (CLOSED)" ; // Use last 2 parts of name for gui title
    //
    form.ControlBox = true;
    // Closing is routed to form_FormClosing, which hides the window instead of destroying it.
    form.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.form_FormClosing) ;
    form.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.form_FormClosed) ;
    //
    form.Controls.Add(this.tableLayoutPanel);
    //
    // label_com_select
    //
    this.label_com_select.AutoSize = true;
    this.label_com_select.Dock = System.Windows.Forms.DockStyle.Fill;
    this.label_com_select.Name = "label_baud_select";
    this.label_com_select.Text = "ComPort";
    this.label_com_select.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
    // 
    // com_select
    //
    this.com_select.Name = "com_select";
    this.com_select.Anchor = ( System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
    this.com_select.FormattingEnabled = true;
    // DropDownList limits the user to listed ports, so through this control cfg_comport only takes
    // names from the latest scan.
    this.com_select.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
    this.com_select.SelectedIndexChanged += new System.EventHandler(this.com_select_SelectedIndexChanged);
    // The list is rescanned whenever the user opens it.
    this.com_select.DropDown += new System.EventHandler(this.com_select_comboBox_DropDown);
    // 
    // refresh_button
    // 
    this.refresh_button.Name = "refresh_button";
    this.refresh_button.Text = "Refresh List";
    this.refresh_button.Anchor = ( System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
    this.refresh_button.UseVisualStyleBackColor = true;
    this.refresh_button.Click += new System.EventHandler(this.refresh_button_Click);
    this.refresh_button.Visible = true;
    //
    this.open_close_button.Name = "open_close_button";
    this.open_close_button.Text = "Open Port";
    this.open_close_button.Anchor = ( System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
    this.open_close_button.UseVisualStyleBackColor = true;
    this.open_close_button.Click += new System.EventHandler(this.open_close_button_Click);

    // With SD_GUI_ONLY.YES the window only edits settings, and the caller opens and closes the
    // port.
    if( gui_only == SD_GUI_ONLY.YES )
    {
      this.open_close_button.Visible = false;
    } // if
    else
    {
      this.open_close_button.Visible = true;
    } // if
    // 
    // label_baud_select
    //
    this.label_baud_select.AutoSize = true;
    this.label_baud_select.Dock = System.Windows.Forms.DockStyle.Fill;
    this.label_baud_select.Name = "label_baud_select";
    this.label_baud_select.Text = "Baudrate";
    this.label_baud_select.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
    // 
    // baud_select
    //
    this.baud_select.Name = "baud_select";
    this.baud_select.Anchor = ( System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
    this.baud_select.FormattingEnabled = true;
    this.baud_select.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList ;
    // These are the rates Baudrate_Write accepts; a rate added here also needs a case there, or it
    // is replaced by 9600.
    this.baud_select.Items.AddRange( new object[] { "9600","19200","38400","57600","115200","230400","460800" } );
    this.baud_select.SelectedIndexChanged += new System.EventHandler(this.baud_select_SelectedIndexChanged);
    //
    // label_bitprotocol_select
    //
    this.label_bitprotocol_select.AutoSize = true;
    this.label_bitprotocol_select.Dock = System.Windows.Forms.DockStyle.Fill;
    this.label_bitprotocol_select.Name = "label_bitprotocol_select";
    this.label_bitprotocol_select.Text = "Bit protocol";
    this.label_bitprotocol_select.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
    // 
    // bitprotocol_select
    //
    this.bitprotocol_select.Name = "bitprotocol_select";
    this.bitprotocol_select.Anchor = ( System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
    this.bitprotocol_select.FormattingEnabled = true;
    this.bitprotocol_select.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList ;
    // Each entry is the data bits, parity letter and stop bits, the three characters that
    // Bitprotocol_Write and Config_Get parse.
    this.bitprotocol_select.Items.AddRange( new object[] { "7E1","8N1","8N2","8E1","8E2","8O2" } );
    this.bitprotocol_select.SelectedIndexChanged += new System.EventHandler(this.bitprotocol_select_SelectedIndexChanged);
    // 
    // show_log_button
    //
    this.show_log_button.Name = "show_log_button";
    this.show_log_button.Text = "Show log";
    this.show_log_button.Anchor = ( System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
    this.show_log_button.UseVisualStyleBackColor = true;
    this.show_log_button.Click += new System.EventHandler(this.show_log_button_Click);
    // 
    //
    this.ok_button.Name = "ok_button";
    this.ok_button.Text = "OK";
    this.ok_button.Anchor = ( System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
    this.ok_button.UseVisualStyleBackColor = true;
    this.ok_button.Click += new System.EventHandler(this.ok_button_Click);
    //-----------------------------------------------------------------------
    tableLayoutPanel.ResumeLayout(false);
    form.ResumeLayout(true);
    // Switching to Manual after layout lets the location saved in the config take effect;
    // Form_EnsureLocationIsOnScreen is then called on the form.
    form.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
    form.Location = cfg_form_location;
    utils.Form_EnsureLocationIsOnScreen(form);
  } // Gui_Create()

  //-------------------------------------------------------------
  // Data management 
  //-------------------------------------------------------------

  /// <summary>
  /// Config_Load : Load config
  /// </summary>
  private void Config_Load()
  {
    // Missing keys get defaults: location 0,0, COM1, 9600, 8N1, both settings unlocked, 100 ms
    // start delay and 20 ms character delay. The key names match those Config_Save writes.
    cfg_form_location      = cfg_file.ReadKeysFormLocation( new Point( 0, 0 ) );
    cfg_comport            = cfg_file.ReadKeyStr("cfg_comport","COM1");
    cfg_baudrate           = cfg_file.ReadKeyInt("cfg_baudrate",9600);
    cfg_baudrate_locked    = cfg_file.ReadKeyBool("cfg_baudrate_locked",false);
    cfg_bitprotocol        = cfg_file.ReadKeyStr("cfg_bitprotocol","8N1");
    cfg_bitprotocol_locked = cfg_file.ReadKeyBool("cfg_bitprotocol_locked",false);
    cfg_tx_startdelay      = cfg_file.ReadKeyInt("cfg_tx_startdelay",100);
    cfg_tx_chardelay       = cfg_file.ReadKeyInt("cfg_tx_chardelay",20);
    //
  } // Config_Load()

  //-------------------------------------------------------------

  /// <summary>
  /// Config_Save : Save config
  /// </summary>
  private void Config_Save()
  {
    // This reads the form's geometry, so it must run before the form is disposed; Dispose calls it
    // first.
    cfg_file.WriteKeysForm( form );
    cfg_file.WriteKeyStr("cfg_comport",cfg_comport);
    cfg_file.WriteKeyInt("cfg_baudrate",cfg_baudrate);
    cfg_file.WriteKeyBool("cfg_baudrate_locked",cfg_baudrate_locked);
    cfg_file.WriteKeyStr("cfg_bitprotocol",cfg_bitprotocol);
    cfg_file.WriteKeyBool("cfg_bitprotocol_locked",cfg_bitprotocol_locked);
    cfg_file.WriteKeyInt("cfg_tx_startdelay",cfg_tx_startdelay);
    cfg_file.WriteKeyInt("cfg_tx_chardelay",cfg_tx_chardelay);
    // Nothing reaches the file until SaveToFile, after all keys are written.
    cfg_file.SaveToFile();
    status_log.Add("Port configuration - Saved");
  } // Config_Save()

  /// <summary>
  /// ComSelect_Update : Update list of comports
  /// </summary>
  private void ComSelect_Update()
  {
    string[] SerialPortNames  = null;
    int index;
    //
    System.ComponentModel.Win32Exception serialportexception = null;
    string serialportexceptionmessage=null;
    //
    SerialPortNames  = null;
    serialportexceptionmessage = null;
    //
    status_log.Add("Searching for Comports on this system.....");
    //
    try
    {
      // Port names come from the system and are then sorted as strings, so COM10 comes before
      // COM2.
      SerialPortNames = SerialPort.GetPortNames();
    }
    catch(System.ComponentModel.Win32Exception serialportexception_)
    {
      serialportexception = serialportexception_;
      serialportexceptionmessage = serialportexception.Message;

      const string title = "Unexpected Error";
      MessageBox.Show(serialportexceptionmessage, title, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

      status_log.Add("Search result - an unexpected exception occured");
      status_log.Gui_Show();

      if (serialportexception is IDisposable) {((IDisposable)serialportexception).Dispose();}

      // No names could be read, so the list shows None below.
      SerialPortNames = new string[0];
    } //
    
    // The combo box is rebuilt from scratch on each scan.
    com_select.Items.Clear();
    Array.Sort(SerialPortNames);

    if( SerialPortNames.Length != 0 )
    {
      status_log.Add("Search result - Comports found = "+Convert.ToString(SerialPortNames.Length));
      status_log.Add("Available ports ->");
      for(index=0; index<SerialPortNames.Length; index++ )
      {
        status_log.Add(SerialPortNames[index]);
      }
      com_select.Items.AddRange(SerialPortNames);
    } // if SerialPortNames.Length > 0
    else
    {
      status_log.Add("Search result - Comports found = 0");
      // With no ports, the single entry None is shown; Port_Open refuses that name and the open
      // button is disabled below.
      com_select.Items.Add("None");
    } // if SerialPortNames.Length > 0

    // Need to ensure that the cfg_comport value is in the allowed list or use the first item
    index = com_select.Items.IndexOf( cfg_comport );

    // Items.Clear left no selection, so setting SelectedIndex always raises SelectedIndexChanged.
    // That copies the chosen name back into cfg_comport and notifies the parent. A configured port
    // that is no longer present is replaced by the first entry.
    if( index == -1 )
    {
      index = 0;
    } // if( index == 0 )
    com_select.SelectedIndex = index;
    com_select.Refresh();

    // The open button is usable only when a real port is selected.
    if( com_select.Text == "None" )
    {
      open_close_button.Enabled = false;
    }
    else
    {
      open_close_button.Enabled = true;
    } // if( com_select.Text == "None" )
    SerialPortNames = null;
  } // ComSelect_Update()

  //------------------------------------------------------------
  /// <summary>
  /// Baud__Update : Copy back the convert to string
  /// </summary>
  private void BaudSelect_Update()
  {
    const bool USE2 = true;
    int index;
    //
    index = baud_select.Items.IndexOf( Convert.ToString( cfg_baudrate ) );

    // A rate not in the list selects the first item. The index is set only when it differs, which
    // avoids a redundant SelectedIndexChanged and parent callback.
    if( index == -1 )
    {
      index = 0;
    } // if( index == -1 )

    if (baud_select.SelectedIndex != index)
    {
      baud_select.SelectedIndex = index;
    } // if (baud_select.SelectedIndex != index)

    // A locked rate greys out the combo box. Baudrate_Write with SD_LOCK.OFF or
    // Settings_Unlock_All clears the lock.
    if( cfg_baudrate_locked == USE2 )
    {
      baud_select.Enabled = false;
    } // if( cfg_baudrate_locked == USE2 )
    else 
    {
      baud_select.Enabled = true;
    } // if( cfg_baudrate_locked == USE2 ) else

    baud_select.Refresh();
  } // BaudSelect_Update()

  //------------------------------------------------------------
  /// <summary>
  /// Bitprotocol_Update : Copy back the convert to string
  /// </summary>
  private void BitprotocolSelect_Update()
  {
    const bool USE2 = true;
    int index;
    //
    index = bitprotocol_select.Items.IndexOf( Convert.ToString( cfg_bitprotocol ) );

    if( index == -1 )
    {
      index = 0;
    } // if( index == -1 )

    // Unlike the baud version, the index is always assigned; SelectedIndexChanged still fires only
    // when the index actually changes.
    bitprotocol_select.SelectedIndex = index;

    // A locked framing greys out the combo box until Bitprotocol_Write with SD_LOCK.OFF clears it.
    if( cfg_bitprotocol_locked == USE2 )
    {
      bitprotocol_select.Enabled = false;
    } // if( cfg_bitprotocol_locked == USE2 )
    else 
    {
      bitprotocol_select.Enabled = true;
    } // if( cfg_bitprotocol_locked == USE2 ) else

    bitprotocol_select.Refresh();
  } // BitprotocolSelect_Update()

  //------------------------------------------------------------
  /// <summary>
  /// IsAvailable : 
  /// </summary>
  private Boolean IsAvailable()
  {
    // Returns whether the port is open and logs a failure when it is not; Tx_Load uses it to
    // refuse loading while the port is closed.
    const bool USE2  = true;
    //
    if( serial_port.IsOpen == USE2 )
    {
      return(true);
    } // if
    status_log.Add("Failure - Attempting to use a port which is NOT open");
    return(false);
  } // IsAvailable()

  //------------------------------------------------------------
  /// <summary>
  /// IsAvailable_NoErrorLogging : 
  /// </summary>
  private Boolean IsAvailable_NoErrorLogging()
  {
    // Same test as IsAvailable, without the log entry.
    const bool USE2  = true;
    //
    if( serial_port.IsOpen == USE2 )
    {
      return(true);
    } // if

    return(false);
  } // IsAvailable_NoErrorLogging()

  //----------------------------------------------------------
  /// <summary>
  /// Rx_String_Timer_Start
  /// </summary>
  private void Rx_String_Timeout_Start()
  {
    // Arms the countdown with the first-character timeout; Rx_Manager reloads it with
    // rx_char_timeout whenever bytes arrive.
    rx_timeout_cnt    = rx_str_timeout;
  } // Rx_String_Timeout_Start()

  //----------------------------------------------------------
  /// <summary>
  /// Rx_Char_Timer_Start
  /// </summary>
  private void Rx_Char_Timeout_Start()
  {
    // The first-character message is logged once per receive, because Rx_Prepare clears
    // rx_got_first_char.
    rx_timeout_cnt    = rx_char_timeout;
    //
    if (rx_got_first_char == false)
    {
      status_log.Add("Rx - Got first char...");
    } // if (rx_got_first_char == false)
    rx_got_first_char = true;
  } // Rx_Char_Timeout_Start()

  //----------------------------------------------------------------------
  /// <summary>
  /// Rx_Flush : Flush the DUT serial buffer
  /// Can be used for Fastboot
  /// </summary>

  private void Rx_Flush()
  {
    const bool USE2 = true;
    //
    while( (serial_port.IsOpen == (bool)USE2 ) &&
           (serial_port != null )              &&
           (serial_port.BytesToRead > 0 ) )
    {
      // ReadExisting empties what is buffered now, and the loop repeats because more bytes can
      // arrive while reading.
      serial_port.ReadExisting();
    } // while
  } // Rx_Flush()

  //----------------------------------------------------------------------

      private void CodeSequenceTracker(int tag)
    {
        // Ring buffer of tags: the index wraps to 0 after the last slot, so with eight slots the
        // ninth tag overwrites the first.
        code_seq_track[code_seq_track_idx] = tag;
        if(++code_seq_track_idx >= code_seq_track.Length)
            code_seq_track_idx=0;
    }

  /// <summary>
  /// Rx_Terminator_CheckForMatch : Generic
  /// </summary>
    private Boolean Rx_Terminator_CheckForMatch(byte [] uc_array1, int idx1, byte [] uc_array2, int idx2,int length)
  {
    // Compares length bytes of uc_array1 from idx1 with uc_array2 from idx2. Null arrays, or a
    // range past the end of either array, give false.
    const bool USE0 = false;
    const bool USE1 = true;
    int index;
    //
    if( (uc_array1 == null ) || 
        (uc_array2 == null ) )
    {
      return( USE0 );
    } // if

    // Example: in a 5 byte buffer, a 2 byte check from index 3 is in range, but one from index 4
    // gives false because 4 + 2 exceeds 5, and so does one from before the start, as when fewer
    // bytes than the terminator have arrived.
    if ((idx1 < 0) || (idx2 < 0) ||
        (idx1 + length > uc_array1.Length) ||
        (idx2 + length > uc_array2.Length))
    {
      return (USE0);
    } // if

    index = 0;

    while( length-- > 0)
    {
      if( uc_array1[idx1] != uc_array2[idx2] )
      {
        // A mismatch is allowed only where rx_term_mask has an entry other than NO at that
        // position. Positions beyond the mask, or no mask at all, must match exactly. Example: a
        // terminator of bytes A and B whose mask's second entry is not NO matches A followed by
        // any byte.
        if( rx_term_mask == null || index >= rx_term_mask.Length || rx_term_mask[index] == SD_RX_TERM_MASK.NO)
        {
          return( USE0 );
        } // if( rx_term_mask[index] = SD_RX_TERM_MASK.YES
      } // if( uc_array1[idx1] != uc_array2[idx2] )
      idx2 ++;
      idx1 ++;
      index ++;
    } // while(length-- > 0)
    return( USE1 );
  } // Rx_Terminator_CheckForMatch()

  //-------------------------------------------------------------
  /// <summary>
  /// WriteDataToPort : Send count bytes of data from offset
  /// </summary>
  private void WriteDataToPort(byte[] data, int offset, int count)
  {
    // A failed write, such as one that times out after 500 ms, is logged and its bytes are
    // dropped; the receive that follows then times out and reports ERROR.
    try
    {
      serial_port.Write(data, offset, count);
    }
    catch (Exception e)
    {
      status_log.Add("WriteDataToPort() - Exception");
      status_log.Add(e.Message);
    } // try/catch
  } // WriteDataToPort()

  //-------------------------------------------------------------
  /// <summary>
  /// Tx_Manager : Tx manager single character delayed transmission
  /// </summary>
  private void Tx_Manager()
  {
    // Called once per worker pass while tx_mode is not READY_TO_USE; each call moves the send
    // state machine on by one tick.
    switch(tx_mode)
    {
      case (int)SD_TX_MODE.READY_TO_USE:
        break; // do nothing
      case (int)SD_TX_MODE.WAIT_TX_TRIGGER:
        // Tx_Mode sets WAIT_TX_TRIGGER while messages are loaded; nothing is sent until Tx_Trigger
        // moves the mode to START_DELAY_ACTIVE.
        break;
        //
      case (int)SD_TX_MODE.START_DELAY_ACTIVE:
        // Counts down the start delay. Example: cfg_tx_startdelay 100 gives 10 ticks, so the first
        // write happens on the tenth pass, after nine 10 ms sleeps.
        if( --tx_startdelay == 0 )
        {
          if( cfg_tx_chardelay == 0 )
          {
            // With no character delay, the whole buffer goes out in one write and sending ends at
            // once.
            WriteDataToPort(tx_buf, 0, tx_head);
            tx_mode=(byte)SD_TX_MODE.READY_TO_USE;
          } // if( cfg_tx_chardelay == 0 )
          else 
          {
            tx_mode = (byte)SD_TX_MODE.PACE_OUT_ALL_CHARS;
          } // if( cfg_tx_chardelay == 0 ) else
        } // if( --tx_startdelay == 0 )
        break;
        //
      case (int)SD_TX_MODE.PACE_OUT_ALL_CHARS:
        // Pacing mode writes one byte per visit.
        WriteDataToPort(tx_buf, tx_tail, 1);
        tx_tail ++;
        //
        if( tx_tail >= tx_head )
        {
          tx_mode = (byte)SD_TX_MODE.READY_TO_USE;
        } // if( tx_tail >= tx_head )
        else
        {
          // Example with cfg_tx_chardelay 20: the delay is 2 ticks, lowered to 1 here and to 0 by
          // the jump into CHAR_DELAY_ACTIVE. The next pass only switches back, and the pass after
          // writes the next byte, giving two 10 ms sleeps between bytes. In general n ticks give n
          // sleeps, and every nonzero value under 20 ms gives one.
          tx_chardelay = (ushort)(cfg_tx_chardelay/10);

          if( tx_chardelay == 0 )
          {
            tx_chardelay = 1;
          }
          tx_chardelay--;
          tx_mode        = (byte)SD_TX_MODE.CHAR_DELAY_ACTIVE;
          // Jumping straight into the delay case spends the first delay tick in the same pass as
          // the write.
          goto case (int)SD_TX_MODE.CHAR_DELAY_ACTIVE;
        } // if( tx_tail >= tx_head ) else
        break;
        //
      case (int)SD_TX_MODE.CHAR_DELAY_ACTIVE:
        if( tx_chardelay == 0 )
        {
          tx_mode = (byte)SD_TX_MODE.PACE_OUT_ALL_CHARS;
        } // if( tx_chardelay == 0 )
        else 
        {
          tx_chardelay--;
        } // if( tx_chardelay == 0 ) else
        break;
        //
      default:
        // An unknown mode is treated as finished.
        tx_mode = (byte)SD_TX_MODE.READY_TO_USE;
        break;
    } // switch(tx_mode)
  } // Tx_Manager()

  //-------------------------------------------------------------
  /// <summary>
  /// Rx_Manager : Rx manager character timeout processing
  /// </summary>
  private int Rx_Manager()
  {
    // Called once per worker pass after sending ends. It returns NOT_READY to keep waiting,
    // READY_TO_USE when the reply is complete, or ERROR. A reply completes on a matching
    // terminator, on a timeout when no terminator is set, or at once when both timeouts are zero.
    const bool USE0 = false;
    const bool USE1 = true;
    //
    int result;
    int size;
    int index;
    byte[] read_buf     = null;
    //
    if( serial_port.BytesToRead > 0 )
    {
      // Rx bytes manager 
      read_buf = new byte[10000];
      index    = 0;
      // At most 10000 bytes are taken per pass; the rest are read on later passes.
      size     = serial_port.BytesToRead;
      if( size > read_buf.Length ) {size = read_buf.Length;}

      // Outside chunk mode, a reply that would exceed rx_max_chars fails at once. With the default
      // of 1000, holding 990 bytes and seeing 20 more gives ERROR without reading them.
      if( (rx_buf.Length + size) > rx_max_chars && rx_multiple_chunks == false )
      {
        return ( SD_STATUS.ERROR );
      }
      // ---
      rx_timeout_cnt = rx_char_timeout;
      // Any arriving bytes reload the countdown with the character timeout, so the first-character
      // timeout only applies until data starts.
      try
      {
        while( size-- > 0 )
        {
          byte Value = (byte)serial_port.ReadByte();
          read_buf[index] = Value;
          index ++;
        }
      }
      catch (Exception e)
      {
        status_log.Add("Rx_Manager() - Exception");
        if (e is IDisposable) {((IDisposable)e).Dispose();}
        // A read failure ends the receive with ERROR.
        result = SD_STATUS.ERROR;
        return ( result );
      } // try/catch
      //  
      Array.Resize( ref rx_buf, rx_buf.Length+index);
      // Appends the new bytes after the old ones. Example: 4 bytes held and 3 read give a 7 byte
      // buffer with the new bytes at indexes 4 to 6.
      Array.Copy(read_buf,0,rx_buf, (rx_buf.Length-index), index);
      //
      if( rx_buf.Length >= rx_min_len)
      {
        if( rx_term.Length != 0 )
        {
          // Only the last rx_term.Length bytes are compared, so the reply counts as complete only
          // when the terminator is the last thing received so far. In terminated stream mode the
          // terminated data is queued as one chunk and the stream goes on.
          if( ( Rx_Terminator_CheckForMatch(rx_buf, (rx_buf.Length-rx_term.Length), rx_term, 0, rx_term.Length) == USE1 ) )
          {
            if( rx_multiple_chunks == USE0 )
            {
              return(SD_STATUS.READY_TO_USE);
            }
            lock (rx_chunks)
            {
              rx_chunks.Add(rx_buf);
            }
            Array.Resize( ref rx_buf, 0);
          } // if( status ==
        } // if( rx_term.Length
        else
        {
          // With no terminator in chunk mode, every read that brings the buffer to rx_min_len
          // hands it over as one chunk. Array.Resize then gives rx_buf a new empty array, so the
          // queued chunk keeps its bytes.
          if( rx_multiple_chunks == USE1 )
          {
            lock (rx_chunks)
            {
              rx_chunks.Add(rx_buf);
            }
            Array.Resize( ref rx_buf, 0);
          } // if( rx_multiple_chunks == USE1 )
        } // if( rx_term.Length else
      } // if( rx_buf.Length >= rx_min_len)
    } // if( serial_port.BytesToRead > 0 )
    else
    {
      // No data this pass. With both timeouts zero, the receive finishes as soon as no bytes are
      // waiting.
      if( ( rx_str_timeout == 0 ) && ( rx_char_timeout == 0 ) )
      {
        return(SD_STATUS.READY_TO_USE);
      } // if( status ==

      // Each empty pass takes 10 ms off the countdown. Example: a 50 ms char timeout goes to 40,
      // 30, 20, 10 and 0 over five empty passes, and the sixth ends the wait.
      if( rx_timeout_cnt >=10)
      {
        rx_timeout_cnt-=10;
      } // if( rx_timeout_cnt
      else 
      {
        // A timeout without a terminator is a normal end: in chunk mode the buffer, possibly
        // empty, is queued, and the reply is READY_TO_USE.
        if( rx_term.Length == 0 )
        {
          if( rx_multiple_chunks == USE1 )
          {
            lock (rx_chunks)
            {
              rx_chunks.Add(rx_buf);
            }// lock
          } // if( rx_multiple_chunks == USE1 )
          return(SD_STATUS.READY_TO_USE);
        } // if( rx_term.Length == 0 )
        else 
        {
          // With a terminator, a timeout is an ERROR for a single reply. In terminated stream mode
          // the countdown stays below 10 and the loop keeps waiting.
          if (rx_multiple_chunks == USE0 )
          {
            return( SD_STATUS.ERROR );
          }
        } // if( rx_term.Length == 0 ) else
      } // if( rx_timeout_cnt 
    } // if( serial_port.BytesToRead > 0 ) else
    return( SD_STATUS.NOT_READY );
  } // Rx_Manager()

  //-------------------------------------------------------------
  // Management commands 
  //-------------------------------------------------------------
  /// <summary>
  /// Init : Initialise the Serial driver
  /// </summary>
  /// <remarks>
  /// gui_only - transparent mode can optionaly have port open/close controls removed.
  /// status_log_in_ascii - if messages are in ascii or as a decimal number.
  /// </remarks>
  private void Init(string _name, bool _status_log_in_ascii, SD_GUI_ONLY _gui_only)
  {
    // Order matters here. The timer and triggers exist before any setter starts them, and
    // status_log exists before ComSelect_Update logs. Config_Load runs before Gui_Create reads
    // cfg_form_location and before ComSelect_Update matches cfg_comport. The saved rate and
    // framing are applied only after serial_port exists.
    const bool USE5 = true;
    //-----------------------------
    System.Threading.Thread.CurrentThread.Priority = System.Threading.ThreadPriority.AboveNormal;
    //
    ui_update_triggers         = new UI_Update_Triggers();
    ui_update_timer = new System.Windows.Forms.Timer();
    // Interval 1 makes a started refresh run on the next timer message.
    ui_update_timer.Interval   = 1;
    ui_update_timer.Tick      += new EventHandler(UI_Update_TimerOneShot);
    ui_update_timer.Stop();
    //
    gui_only                   = _gui_only;
    //
    diags_cnt                  = 0;
    port_open_error            = false;
    rx_chunks                  = new ArrayList(0);
    rx_multiple_chunks         = false;
    //
    callback_to_parent         = new CallBackEvent1( );
    //
    utils                      = new Utils();
    name                       = _name + " - SerDrv" ;
    serial_port                = new System.IO.Ports.SerialPort();
    // A write that cannot finish within 500 ms throws a TimeoutException.
    serial_port.WriteTimeout   = 500;
    status_log                 = new StatusLog( name, 100 );
    status_log_in_ascii        = _status_log_in_ascii;
    cfg_file                   = new ConfigFile( name );
    Config_Load();

    //-----------------------------
    tx_buf                     = new byte[4096];
    tx_head                    = 0;
    tx_tail                    = 0;
    // No send is pending until Tx_Mode and Tx_Trigger.
    tx_mode                    = (byte)SD_TX_MODE.READY_TO_USE;
    //
    jalratia_l1_maintenance_mode   = false;
    jalratia_l1_maintenance_data   = new ArrayList();
    jalratia_l1_maintenance_sync_cnt=0;
    rx_buf                     = new byte[0];
    // IDLE tells Status callers that no exchange has started yet.
    status                     = SD_STATUS.IDLE;
    //
    Gui_Create();

    //-----------------------------
    ComSelect_Update();
    //
    if (cfg_baudrate_locked == USE5 )
    {
      // Re-applying the saved values with their saved lock state configures serial_port and also
      // refreshes the combo boxes through the one-shot timer.
      Baudrate_Write( cfg_baudrate, SD_LOCK.ON );
    } // if
    else
    {
      Baudrate_Write( cfg_baudrate, SD_LOCK.OFF );
    } // if ( cfg__locked
    //
    if (cfg_bitprotocol_locked == USE5 )
    {
      Bitprotocol_Write( cfg_bitprotocol, SD_LOCK.ON );
    } // if
    else
    {
      Bitprotocol_Write( cfg_bitprotocol, SD_LOCK.OFF );
    } // if ( cfg__locked
    //
    serial_port.WriteBufferSize     = 4096;
    serial_port.ReadBufferSize      = 4096;
    //
    rx_max_chars               = 1000;
    rx_errors                  = 0;

    //------------------------
    // Attach events to threads 
    debug_thread1_dowork_one_shot = false;
    Thread1 = new System.ComponentModel.BackgroundWorker();
    Thread1.DoWork += new System.ComponentModel.DoWorkEventHandler(this.Thread1_DoWork);
    Thread1.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.Thread1_ProgressChanged);
    Thread1.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.Thread1_RunWorkerCompleted);
    // Cancellation support is what lets Port_Close and Sleep stop the worker loop.
    Thread1.WorkerSupportsCancellation = true;
    Thread1.WorkerReportsProgress = false;
     //-----------------------------
    utils.AutoScale_Form( form );
  } // Init()

	//-----------------------------

  /// <summary>
  /// Dispose : Tidy up
  /// </summary>
  /// <remarks>By setting them to null, causes the garbage collecter to clean up even when programmer does not delete.</remarks>
  protected virtual void Dispose(bool disposing)
  {
    // Config_Save runs before the form is disposed because it reads the form's geometry. The port
    // is closed before the controls are disposed because Port_Close touches com_select and the UI
    // timer.
    if(disposing){
        if(Thread1 != null) {Thread1.Dispose ();}
        Config_Save();
        //
        try{if(serial_port.IsOpen == true ) {Port_Close();}}
        catch(UnauthorizedAccessException e){const string title = "Unable to find port to close it";
          // A port that cannot be reached for closing is reported, and disposal carries on.
          MessageBox.Show(e.Message , title, MessageBoxButtons.OK, MessageBoxIcon.Hand);
          if( e is IDisposable) {((IDisposable)e).Dispose(); }
        }//try
        //
        if(status_log != null) {status_log.Dispose ();}
        if(cfg_file != null) {cfg_file.Dispose ();}

        if(utils != null) {utils.Dispose ();}
        if(baud_select != null) {baud_select.Dispose ();}
        if(bitprotocol_select != null) {bitprotocol_select.Dispose ();}
        if(com_select != null) {com_select.Dispose ();}
        if(label_baud_select != null) {label_baud_select.Dispose ();}
        if(label_bitprotocol_select != null) {label_bitprotocol_select.Dispose ();}
        if(label_com_select != null) {label_com_select.Dispose ();}
        if(ok_button != null) {ok_button.Dispose ();}
        if(open_close_button != null) {open_close_button.Dispose ();}
        if(refresh_button != null) {refresh_button.Dispose ();}
        if(show_log_button != null) {show_log_button.Dispose ();}
        if(ui_update_timer != null) {ui_update_timer.Dispose ();}
        if(tableLayoutPanel != null) {tableLayoutPanel.Dispose ();}
        if(components != null) {components.Dispose ();}
        if(form != null) {form.Dispose ();}
        tx_buf = null;
        // The SerialPort object is disposed last, after every user of it has been released.
        if(serial_port != null) {serial_port.Dispose ();}
    }
  } // Dispose()

  /// <summary>
  /// Rx_Prepare : Initalise indiviual command send
  /// </summary>
  private void Rx_Prepare()
  {
    status_log.Add("Rx_Prepare");
    // Arms a receive: it clears the errors and the first-character flag, loads the first-character
    // timeout and sets NOT_READY, which the worker loop needs in order to run. rx_buf is not
    // cleared here; Reset in Tx_Mode clears it.
    rx_errors                 = 0;
    rx_got_first_char         = false;
    //
    Rx_String_Timeout_Start();
    //
    status                    = SD_STATUS.NOT_READY;
  } // Rx_Prepare()

  #region PublicInterface
  /// <summary>
  /// SerialDriver : Constructor with gui
  /// </summary>
  /// <param name="_name">Name of comport or instrument</param>
  /// <param name="_status_log_in_ascii">status log built in ascii or binary</param>
  /// <param name="_gui_only">Specified if yes or no to gui stuff</param>
  public SerialDriver( string _name, bool _status_log_in_ascii,SD_GUI_ONLY _gui_only)
  {
    // Runs all setup in Init, which also builds the hidden settings window and applies the saved
    // configuration.
    Init( _name, _status_log_in_ascii,_gui_only);
  } // SerialDriver()

    //-------------------------------------------------------------------------------

    /// <summary>
    /// SerialDriver : Constructor with gui
    /// </summary>
    /// <param name="_name">Name of comport or instrument</param>
    /// <param name="_status_log_in_ascii">status log built in ascii or binary</param>
    public SerialDriver( string _name, bool _status_log_in_ascii)
  {
    // Same as the three-argument form, with the open/close button shown.
    Init( _name, _status_log_in_ascii,SD_GUI_ONLY.NO);
  } // SerialDriver()

  //-------------------------------------------------------------------------------
  
  /// <summary>
  /// SerialDriver : Constructor
  /// </summary>
  /// <param name="_name">Name of comport or instrument</param>
  public SerialDriver(string _name)
  {
    // Status messages are logged as ASCII and the open/close button is shown.
    Init( _name, true,SD_GUI_ONLY.NO);
  } // SerialDriver()

  //-------------------------------------------------------
  // For SerialDriver COM Open testing 
  //-------------------------------------------------------

  /// <summary>
  /// Com_Write : Select comport by changing gui drop down
  /// </summary>
  /// <param name="com_number"> 1 to n</param>
  public Boolean Com_Write( int com_number )
  {
    int index;
    string comthisvalue=null;
    //
    comthisvalue = null;
    //
    for( index = 0; index < com_select.Items.Count ; index++ )
    {
      // Matching strips "COM" and compares decimal text, so 3 matches COM3 but not COM30, and a
      // list entry that is only a number matches directly. Selecting raises SelectedIndexChanged,
      // which updates cfg_comport.
      string str          = com_select.Items[index].ToString();
      string str_to_match = "";
      // Look for "COM" to see if the value is numeric e.g. COM66 is 66
      // For virtual ports the gui "select" text contains the virtual port number only.
      const string str_to_find = "COM";

      comthisvalue =  str.Replace( str_to_find, str_to_match );

      if ( String.Compare(comthisvalue, Convert.ToString(com_number, 10)) == 0 )
      {
        com_select.SelectedIndex = index;
        return(true);
      } // if
    } // for
    // False when no listed port matches; the selection is left unchanged.
    return (false );
  } // Com_Write()

  //----------------------------------------------------------

  /// <summary>
  /// Com_Write_Force : Select com port without changing gui drop down
  /// </summary>
  /// <param name="com_port"> COM1 - COMn or the comport name if virtual etc</param>
  public void Com_Write_Force(string com_port)
  {
    // Sets the name used by the next Port_Open without checking the list; an open port keeps its
    // current name.
    cfg_comport = com_port;
  } // Com_Write_Force()

  //----------------------------------------------------------

  /// <summary>
  /// Baudrate_Write : Set
  /// </summary>
  /// <param name="baudrate"> 
  /// 9600
  /// 19200
  /// 38400
  /// 57600
  /// 115200
  /// 230400
  /// 460800
  /// </param>
  public void Baudrate_Write( int baudrate  )
  {
    Baudrate_Write( baudrate, SD_LOCK.SKIP );
  } // Baudrate_Write()

    //-------------------------------------------------------

  /// <summary>
  /// Baudrate_Write : Set
  /// </summary>
  /// <param name="baudrate"> 
  /// 9600
  /// 19200
  /// 38400
  /// 57600
  /// 115200
  /// 230400
  /// 460800
  /// </param>
  /// <param name="lock">
  /// Yes_lock - Use if to save value in config, then user cannot subsequently change it.
  /// No_lock  - User cannot subsequeently change it.
  /// Skip     - User can change it.
  /// </param>
  /// <remarks>
  /// Useful for boot loader which must be set to a specific value, which user might inadvertently change.
  /// </remarks>
  public void Baudrate_Write( int baudrate, SD_LOCK  @lock )
  {
    //
    switch( baudrate )
    {
      // Unlisted rates fall back to 9600; for example, 14400 is stored and applied as 9600.
      case 9600   :  break;
      case 19200  :  break;
      case 38400  :  break;
      case 57600  :  break;
      case 115200 :  break;
      case 230400 :  break;
      case 460800 :  break;
     default   : baudrate = 9600; break;
    } // switch( baudrate )

    // Setting BaudRate on an open SerialPort takes effect at once. The value is also kept in
    // cfg_baudrate for Port_Open and Config_Save.
    serial_port.BaudRate = baudrate;
    cfg_baudrate = baudrate;

    // SKIP leaves the lock flag as it was, so a locked rate stays locked after an internal
    // re-apply.
    switch( @lock )
    {
      case SD_LOCK.ON:
        cfg_baudrate_locked=true;
        break;
      case SD_LOCK.OFF:
        cfg_baudrate_locked=false;
        break;
      case SD_LOCK.SKIP:
      default:
        break;
    } // switch( lock )
    //
    ui_update_triggers.baudrate = true;
    // The combo box is updated later by UI_Update_TimerOneShot on the UI thread.
    UI_Update_OnShot_Start();
  } // Baudrate_Write()

  //------------------------------------------------------

  /// <summary>
  /// Bitprotocol_Write : Send
  /// </summary>
  /// <param name="bitprotocol"> 
  /// 7E1
  /// 8N1 
  /// 8N2 
  /// 8E1 
  /// 8E2 
  /// 8O2 
  /// </param>
  public void Bitprotocol_Write( string bitprotocol )
  {
    Bitprotocol_Write( bitprotocol, SD_LOCK.SKIP );
  } // Bitprotocol_Write()

  //--------------------------------------------------------

  /// <summary>
  /// Bitprotocol_Write : Send
  /// </summary>
  /// <param name="bitprotocol"> 
  /// 7E1
  /// 8N1 
  /// 8N2 
  /// 8E1 
  /// 8E2 
  /// 8O2 
  /// </param>
  /// <param name="lock">
  /// Yes_lock - Use if to save value in config, then user cannot subsequently change it.
  /// No_lock  - User cannot subsequeently change it.
  /// Skip     - User can change it.
  /// </param>
  /// <remarks>
  /// Useful for boot loader which must be set to a specific value, which user might inadvertently change.
  /// </remarks>
  public void Bitprotocol_Write( string bitprotocol, SD_LOCK  @lock )
  {
    // Parses three characters: data bits, parity letter and stop bits. Example: 8E1 gives 8 data
    // bits, even parity and one stop bit. A string shorter than three characters throws
    // IndexOutOfRangeException, and an unknown character sets 7, Even or One for its position.
    bool ok = false;
    //
    switch( bitprotocol[0] )
    {
      case '7' : serial_port.DataBits=7; break;
      case '8' : serial_port.DataBits=8; break;
      default  : ok=true; serial_port.DataBits=7; break;
    }   // switch( bitprotocol[0] )
    //
    switch( bitprotocol[1] )
    {
      case 'E' : serial_port.Parity=Parity.Even;   break;
      case 'N' : serial_port.Parity=Parity.None;   break;
      case 'O' : serial_port.Parity=Parity.Odd;    break;
      default  : ok=true; serial_port.Parity=Parity.Even; break;
    } // switch( bitprotocol[1] )
    //
    switch( bitprotocol[2] )
    {
      case '1' : serial_port.StopBits=StopBits.One;   break;
      case '2' : serial_port.StopBits=StopBits.Two;   break;
      default  : ok=true; serial_port.StopBits=StopBits.One; break;
    } // switch( bitprotocol[2] )
    //
    if( (bool)ok )
    {
      cfg_bitprotocol = "7E1";
    } // if( (bool)ok )
    else
    {
      // cfg_bitprotocol keeps a valid caller's string as given, and Port_Open and Config_Save use
      // that value.
      cfg_bitprotocol=bitprotocol;
    }

    switch( @lock )
    {
      case SD_LOCK.ON:
        cfg_bitprotocol_locked=true;
        break;
      case SD_LOCK.OFF:
        cfg_bitprotocol_locked=false;
        break;
      case SD_LOCK.SKIP:
      default:
        break;
    } // switch( lock )
    //
    ui_update_triggers.bitprotocol = true;
    // The combo box follows on the next UI timer tick.
    UI_Update_OnShot_Start();
  } // Bitprotocol_Write()

  //----------------------------------------------------------

  /// <summary>
  /// Config_Get : Get the serial port configuration details
  /// </summary>
  public SD_Config_Read Config_Get()
  {
    // Builds a snapshot from the cfg_ fields, not from serial_port. Framing is parsed from
    // cfg_bitprotocol, with 8, None and One for unknown characters, so 7E1 reads as 7 data bits,
    // Even parity and One stop bit.
    SD_Config_Read result=null;

    result = new SD_Config_Read();
    
    result.comport     = cfg_comport ;

    result.baudrate     = cfg_baudrate;

    result.bitprotocol   = cfg_bitprotocol;
    switch( cfg_bitprotocol[0] )
    {
      case '7':  result.databits=7; break;
      case '8':  result.databits=8; break;
      default :  result.databits=8; break;
    }   // switch( bitprotocol[0] )
    //
    switch( cfg_bitprotocol[1] )
    {
      case 'E' : result.parity=Parity.Even;   break;
      case 'N' : result.parity=Parity.None;   break;
      case 'O' : result.parity=Parity.Odd;    break;
      default  : result.parity=Parity.None;   break;
    } // switch( bitprotocol[1] )
    //
    switch( cfg_bitprotocol[2] )
    {
      case '1' : result.stopbits=StopBits.One;   break;
      case '2' : result.stopbits=StopBits.Two;   break;
      default  : result.stopbits=StopBits.One;   break;
    } // switch( bitprotocol[2] )
    //
    return(result);
  } // Config_Get()
  //-------------------------------------------------------

  /// <summary>
  /// Txstartdelay_Write : Set initial delay
  /// </summary>
  public void Txstartdelay_Write( int txstartdelay )
  {
    // In milliseconds; it takes effect at the next Tx_Trigger, which turns it into 10 ms ticks.
    cfg_tx_startdelay = txstartdelay;
  } // Txstartdelay_Write()


  //-------------------------------------------------------

  /// <summary>
  /// Txchardelay_Write : Set delay between characters
  /// </summary>
  public void Txchardelay_Write( int txchardelay )
  {
    // In milliseconds. 0 sends the whole message in one write; other values become whole 10 ms
    // ticks, at least one.
    cfg_tx_chardelay = txchardelay;
  } // Txchardelay_Write()

 //-------------------------------------------------------

  /// <summary>
  /// Settings_Unlock_All :
  /// </summary>
  public void Settings_Unlock_All()
  {
    // Re-applies the current values with their locks cleared, which also re-enables both combo
    // boxes.
    Baudrate_Write( cfg_baudrate, SD_LOCK.OFF );
    Bitprotocol_Write( cfg_bitprotocol, SD_LOCK.OFF );
  } // Settings_Unlock_All()

  //-------------------------------------------------------
  // High level commands
  //-------------------------------------------------------

  /// <summary>
  /// Tx_Mode : Open the port and wait for messages to be loaded
  /// </summary>
  public bool Tx_Mode()
  {
    // Opens the port if needed, clears all buffers and then waits for Tx_Load calls. It returns
    // false when the open failed; Tx_Load then refuses as well because the port is closed.
    Port_Open();
    Reset();
    //
    tx_mode = (byte)SD_TX_MODE.WAIT_TX_TRIGGER;
    //
    int result;
    if (port_open_error == false )
    {
      result = 1;
    }
    else
    {
      result = 0;
    } // if( port_open_error == false )

    return ((bool)(result == 0x01));
  } // Tx_Mode()

  //----------------------------------------------------------

  /// <summary>
  /// Tx_Load : Load a tx byte message
  /// </summary>
  /// <param name="data"> 
  /// byte value 0-255  to send
  /// </param>
  public Boolean Tx_Load(byte[] data)
  {
    // Appends to whatever was loaded since Tx_Mode, so loading 10 bytes and then 20 leaves tx_head
    // at 30. A load is refused when the total would exceed the 4096 byte buffer, when Tx_Mode was
    // not called first, or when the port is closed.
    const bool USE0 = false;
    //
    if( (tx_head + data.Length > 4096  ) ||
        (tx_mode != (byte)SD_TX_MODE.WAIT_TX_TRIGGER  ) )
    {
      status_log.Add("Tx_Load(uc array) - Fatal Error");
      return (USE0);
    } // if

    if ( IsAvailable()  )
    {
      Array.Copy(data, 0, tx_buf, tx_head, data.Length);
      // tx_head is the byte count Tx_Trigger will send.
      tx_head += (UInt16) data.Length;
    } // if
    else
    {
      return( USE0 );
    } // if (IsAvailable()==Yes)
    return(true);
  } // Tx_Load(uc array)

  //-------------------------------------------------------------

  /// <summary>
  /// Tx_Load : Load Tx string
  /// </summary>
  /// <param name="string"> 
  /// string of characters 
  /// </param>
  public Boolean Tx_Load(string @string)
  {
    byte[] data = null;
    const bool USE0 = false;
    int length;
    //
    length = @string.Length;
    data   = new byte[length];
    status_log.Add("Tx_Load");
    //
    if ((tx_head + length > 4096) ||
        (tx_mode != (int)SD_TX_MODE.WAIT_TX_TRIGGER)  )
    {
      status_log.Add("Tx_Load(str) - Fatal Error");
      return (USE0);
    } // if

    // Utils converts the string to bytes, and the byte overload repeats the checks and does the
    // copy.
    data    = Utils.Convert_SysStr_ucArray(@string);
    
    return ( Tx_Load(data));
  } // Tx_Load(str)

    //--------------------------------------

    /// <summary>
    /// Tx_Trigger_Start : Tx the exec instruction
    /// </summary>
    public void Tx_Trigger()
  {
    // An empty buffer marks the run as ERROR, and nothing is sent or started.
    if(tx_head == 0 )
    {
      status = SD_STATUS.ERROR;
      return;
    } // if tx_head == 0
    //
    tx_mode                    = (byte)SD_TX_MODE.START_DELAY_ACTIVE;
    // The start delay in 10 ms ticks, at least one. Example: 100 ms gives 10 ticks, while 5 ms
    // gives 0, which is raised to 1.
    tx_startdelay              = (ushort)(cfg_tx_startdelay/10);

    if( tx_startdelay == 0 )
    {
      tx_startdelay = 1;
    } // if
    tx_tail                    = 0;
    // tx_head_copy lets Tx_Retry resend the same bytes after Tx_Mode clears tx_head.
    tx_head_copy               = tx_head;
    status_log.Add("Tx_Trigger : Bytes="+tx_head+" : SD_TX_TIMER="+10+"ms : Start delay="+tx_startdelay+"ticks : Char delay="+cfg_tx_chardelay+"ms");
    //
    Rx_Prepare();
    //
    if( Thread1.IsBusy == false )
    {
      // The worker runs the start delay, the pacing and then the receive in one run.
      Thread_Start();  
    } // if (Thread1.IsBusy == false)
    else
    {
      status_log.Add("Tx_Trigger() - Unexpected Thread already busy error");
      // A worker that is still running from an earlier exchange makes this send fail.
      status = SD_STATUS.ERROR;
    } // if (Thread1.IsBusy == false) else
    //
    serial_port_Enable_ErrorReceived();
    //
  } // Tx_Trigger()

  //-------------------------------------------------------

  /// <summary>
  /// Tx_Retry : Load tx buffer with a repeat of last message adjust delays
  /// </summary>

  public void Tx_Retry()
  {
      // Tx_Mode resets tx_head but leaves the bytes in tx_buf, so restoring tx_head from
      // tx_head_copy queues the previous message again before the trigger.
      Tx_Mode();
      tx_head = tx_head_copy;
      if (tx_startdelay == 1) {
          tx_startdelay = 10;
      }
      Tx_Trigger();
  } // Tx_Retry()

  //-------------------------------------------------------

  /// <summary>
  /// Rx_Terminator : 
  /// </summary>
  /// 

  public void Rx_Terminator(string _rx_term, int _rx_min_len)
  {
    // Utils converts the string to bytes; the mask set earlier is kept.
    Rx_Terminator(Utils.Convert_SysStr_ucArray(_rx_term), _rx_min_len);
  } // Rx_Terminator()

  //-------------------------------------------------------

  /// <summary>
  /// Rx_Terminator : Set terminator and mask
  /// </summary>
  /// <param name="_rx_term">[EMPTY] The desired terminator or empty for non</param>
  /// <param name="_rx_term_mask">[EMPTY] Mask for the terminator or empty for non</param> 
  /// <param name="_rx_min_len">Minimum received length</param> 
  public void Rx_Terminator(byte[] _rx_term, SD_RX_TERM_MASK[] _rx_term_mask, int _rx_min_len)
  {
    // The mask is indexed in step with the terminator; a null or shorter mask needs exact matches
    // for the bytes it does not cover.
    rx_term = _rx_term;
    rx_term_mask = _rx_term_mask;
    rx_min_len = _rx_min_len;
  } // Rx_Terminator()

  //-------------------------------------------------------

  /// <summary>
  /// Rx_Terminator : 
  /// </summary>
  /// <param name="_rx_term">[EMPTY] The desired terminator or empty for non</param>
  /// <param name="_rx_min_len">Minimum received length</param> 
  public void Rx_Terminator(byte[] _rx_term, int _rx_min_len)
  {
    // This overload leaves rx_term_mask as it was.
    rx_term = _rx_term;
    rx_min_len =_rx_min_len;
  } // Rx_Terminator()

  //-------------------------------------------------------

  /// <summary>
  /// Rx_Timeouts : Set the timeouts 
  /// </summary>
  /// <param name="_rx_str_timeout">[EMPTY] First character timeout</param>
  /// <param name="_rx_char_timeout">[EMPTY] After 1st char character timeout</param> 
  public void Rx_Timeouts(int _rx_str_timeout, int _rx_char_timeout)
  {
    // Both are in milliseconds and used in 10 ms steps by Rx_Manager. Setting both to 0 makes a
    // receive finish as soon as no bytes are waiting.
    rx_str_timeout   = _rx_str_timeout;
    rx_char_timeout  = _rx_char_timeout;
  } // Rx_Timeouts()
  //-------------------------------------------------------
  /// <summary>
  /// Rx_Max_Chars : Max chars permitted 1000 default 
  /// </summary>
  /// <param name="_rx_max_chars">Max chars permitted</param>
  public void Rx_Max_Chars(int _rx_max_chars)
  {
    // The limit applies only outside chunk mode.
    rx_max_chars   = _rx_max_chars;
  } // Rx_Max_Chars()

  //-------------------------------------------------------

  /// <summary>
  /// Rx_MultipleChunks_Start : 
  /// </summary>
  /// <param name="_rx_str_timeout">First character timeout</param>
  /// <param name="_rx_char_timeout">After 1st char character timeout</param> 
  /// <param name="min_chunk_length">Minimum chunk length</param> 
  public void Rx_MultipleChunks_Start(int _rx_str_timeout, int _rx_char_timeout, int min_chunk_length)
  {
    status_log.Add("Rx_MultipleChunks_Start");
    // Reset runs before Port_Open here, so input is drained only if the port was already open.
    Reset();
    Rx_Terminator("", min_chunk_length);
    Rx_Timeouts(_rx_str_timeout, _rx_char_timeout);
    Rx_String_Timeout_Start();
    // READY_TO_USE skips the send stage, so the worker goes straight to Rx_Manager.
    tx_mode = (byte)SD_TX_MODE.READY_TO_USE;
    status=SD_STATUS.NOT_READY;
    // This must be set after Reset, which clears it.
    rx_multiple_chunks = true;
    //
    Port_Open();

    if( Thread1.IsBusy == false )
    {
      // Starts collecting; callers pull chunks with Rx_GetDataAs_RawChunks.
      Thread_Start();  
    } // if (Thread1.IsBusy != true)
    else
    {
      status=SD_STATUS.ERROR;
    } // if (Thread1.IsBusy != true)
  } // Rx_MultipleChunks_Start()


  /// <summary>
  /// Streams terminator-delimited replies with fixed 1000 ms timeouts. Unlike the chunk starter, it
  /// starts the worker only if the port opened, and it detaches the error handler.
  /// </summary>
  public void Rx_TerminatedStream_Start(string terminator, int min_chunk_length)
  {

    const bool USE2 = true;

    status_log.Add("Rx_TerminatedStream_Start");
    Reset();
    Rx_Terminator(terminator,min_chunk_length);
    // Fixed timeouts; in this mode a timeout only keeps the loop waiting.
    Rx_Timeouts(1000, 1000);
    Rx_String_Timeout_Start();
    tx_mode = (byte)SD_TX_MODE.READY_TO_USE;
    status=SD_STATUS.NOT_READY;
    rx_multiple_chunks = true;

    if (Port_Open() == USE2)
    {
	    // Line errors are not counted or reported during this stream.
	    serial_port_Disable_ErrorReceived();

      if( Thread1.IsBusy == false )
      {
        Thread_Start();  
      } // if (Thread1.IsBusy != true)
      else
      {
        status=SD_STATUS.ERROR;
      } // if (Thread1.IsBusy != true)
    }
    else
    {
      status=SD_STATUS.ERROR;
    }


  } // Rx_TerminatedStream_Start()


  //---------------------------------------------------------
  // JALRATIA_L1_Maintenance (transparent usb-serial-port mode)
  //---------------------------------------------------------

  /// <summary>
  /// JalratiaL1Maintenance_RxStart : 
  /// </summary>
  public void JalratiaL1Maintenance_RxStart()
  {
    status_log.Add("JalratiaL1Maintenance_RxStart");
    // Port_Open comes before Reset here, so anything already buffered is drained before the first
    // record.
    Port_Open();
    //
    Reset();

    // DTR is raised and RTS lowered for the whole maintenance stream.
    serial_port.DtrEnable      = true;
    serial_port.RtsEnable      = false;

    jalratia_l1_maintenance_data.Clear();
    // Record 1 gets its number and a timestamp in DateTime ticks here; later records get theirs in
    // JalratiaL1Maintenance_PacketsProcess.
    jalratia_l1_maintenance_sync_cnt=1;
    DateTime read_time = DateTime.Now;

    jalratia_l1_rx_buf      = "1,"
        + read_time.Ticks.ToString()
        + ",";
    serial_port.ReceivedBytesThreshold = 3;
    rx_errors = 0;
    jalratia_l1_maintenance_mode = true;
    status=SD_STATUS.NOT_READY;
    // This flag makes the worker drop symbols until the first underscore.
    jalratia_l1_maintenance_first_packet = true;
    if( Thread1.IsBusy == false )
    {
      Thread_Start();
    } // if (Thread1.IsBusy != true)
    else
    {
      status=SD_STATUS.ERROR;
    } // if (Thread1.IsBusy != true)
  } // JalratiaL1Maintenance_RxStart()

  //---------------------------------------------------------
 

  /// <summary>
  /// PortOpen : Routine to open com port correctly with error Port_Open_Error() to indicate status
  /// </summary>
  public Boolean Port_Open()
  {
    // Returns true when the port is open after the call. The cfg_ values are applied only when the
    // port was closed; an already open port is left as it is.
    const bool USE0 = false;
    const bool USE1 = true;
    bool opened_now = false;
    //
    if (serial_port.IsOpen == false)
    {
      opened_now = true;
      serial_port.PortName = cfg_comport;

      // SD_LOCK.SKIP applies the stored rate and framing without changing their lock flags.
      Baudrate_Write( cfg_baudrate, SD_LOCK.SKIP);

      Bitprotocol_Write( cfg_bitprotocol, SD_LOCK.SKIP);

      // The placeholder shown when no ports exist cannot be opened.
      if (cfg_comport == "None")
      {
        status_log.Add("Failed to open");
        return(USE0);
      } // cfg_comport

      try
      {
        port_open_error = false;
        System.Threading.Thread.Sleep(50);
        System.Threading.Thread.Yield(); 
        serial_port.Open();
      } // try
      catch (Exception e)

      {
        status_log.Add(cfg_comport+" - Exception on Open");
        status_log.Add(e.Message);
        status_log.Add("Comport list may be invalid, auto refresh");
        // On failure, port_open_error is set for Port_Open_Error and Tx_Mode, and the port list is
        // flagged for a rescan on the next UI update.
        port_open_error=true;
        ui_update_triggers.comport = true;
        if (e is IDisposable) {((IDisposable)e).Dispose();}
      }//try
      // The parent hears about every open attempt, whether it succeeded or failed.
      callback_to_parent.raise_EventHandler( SD_CALLBACK_CMD.CONFIG_OR_STATUS_CHANGED );
    } // if
    //
    if( serial_port.IsOpen == USE1 )
    {
      port_open_error=false;

      if( opened_now == USE1 )
      {
        status_log.Add(cfg_comport+" is OPEN");
      } // if( opened_now == USE1 )

      // This refresh hides the settings window and shows OPEN in its title.
      ui_update_timer.Start(); // to GUI update open / closed status on Text

      return(USE1);
    } // if
    else
    {
      // When the port is still closed, Sleep turns a pending NOT_READY into ERROR and runs
      // Port_Close.
      Sleep();
      return(USE0);
    } // if
  } // PortOpen()

  //-------------------------------------------------------------

  /// <summary>
  /// Port_Open_Error :
  /// </summary>
  public Boolean Port_Open_Error()
  {
    Boolean result;
    result = port_open_error;
  	return(result);
  } // Port_Open_Error()

  /// <summary>
  /// Port_Close : 
  /// </summary>
  public void Port_Close()
  {
    const bool USE2 = true;
    //
    try
    {
      // The port list becomes selectable again once the port is closed.
      com_select.Enabled = true;
      if ( Thread1.IsBusy == USE2)
      {
        Thread1.CancelAsync();
      } // if ( Thread1.IsBusy == USE2)
      // Waits for the worker to stop while UI messages keep being processed. RunWorkerCompleted
      // calls Port_Close itself after a cancel, so this method can run nested, and the inner call
      // finds the worker idle.
      while ( Thread1.IsBusy == USE2)
      {
         Application.DoEvents();
      } //

      System.Threading.Thread.Sleep(50);
      System.Threading.Thread.Yield(); 
      serial_port.Close();
    } // try
    catch (System.IO.IOException e)
    {
      // Only IOException is caught; the port list is flagged for a rescan on the next UI update.
      status_log.Add(serial_port.PortName+" - Exception on Close"+"\r\n"+e.Message);
      ui_update_triggers.comport = true;
      if (e is IDisposable) {((IDisposable)e).Dispose();}
    } // try/catch
    //
    serial_port_Disable_ErrorReceived();
    //
    ui_update_timer.Start(); // to GUI update open / closed status on Text
    // The timer refresh sets the button text back to Open Port.
  } // Port_Close()

  //----------------------------------------------------------

  /// <summary>
  /// Status : Is thread 1 busy
  /// </summary>
  public Int32 Status()
  {
    const bool USE5 = true;

    // While the worker runs, the answer is always NOT_READY, whatever status holds. Once idle, it
    // is the final status, or IDLE after Reset.
    if( Thread1.IsBusy == USE5 )
    {
      return(SD_STATUS.NOT_READY);
    } // if
    return(status);
  } // Status()

  //-----------------------------
  // Extras
  //-----------------------------

  /// <summary>
  /// Rx_GetDataAs_ucArray : 
  /// </summary>
  public byte[] Rx_GetDataAs_ucArray()
  {
    // Returns the buffer itself, not a copy. A later receive or Reset that changes its length puts
    // a new array in the field, while this reference keeps the old bytes.
    return(rx_buf); 
  } // Rx_GetDataAs_ucArray()

  //----------------------------------------------------------

  /// <summary>
  /// Rx_DataGetrx_data_string : 
  /// </summary>
  public string Rx_GetDataAs_SysStr()
  {
    string result;

    result = null;
    // Utils converts the received bytes to a string.
    result = Utils.Convert_ucArray_SysStr(rx_buf);
    return(result); 
  }// Rx_DataGetrx_data_string()

  //------------------------------------------------------------
  // Diagnostics
  //------------------------------------------------------------

  /// <summary>
  /// Rx_DataGetMultipleChunks : 
  /// </summary>
  public byte[] Rx_GetDataAs_RawChunks()
  {
    byte[] result;

    result = null;
    // Pops the oldest chunk under the same lock the worker uses to add chunks; returns null when
    // the queue is empty.
    lock(rx_chunks)
    {
      if( rx_chunks.Count != 0 )
      {
        result = (byte[]) rx_chunks[0];
        rx_chunks.RemoveAt(0);
      } // if( rx_chunks.Count != 0 )
    } // lock
    return(result); 
  } // Rx_DataGetMultipleChunks()

  //----------------------------------------------------------

  /// <summary>
  /// Rx_GetDataAs_Terminated_RawChunks : 
  /// </summary>
  public string Rx_GetDataAs_Terminated_RawChunks()
  {
    string result;

    result = null;
    lock(rx_chunks)
    {
      if( rx_chunks.Count != 0 )
      {
        // Same queue as Rx_GetDataAs_RawChunks, with the oldest chunk converted to a string by
        // Utils; null when empty.
        result = Utils.Convert_ucArray_SysStr((byte[]) rx_chunks[0]);
        rx_chunks.RemoveAt(0);
      } // if( rx_chunks.Count != 0 )
    } // lock
    return(result); 
  } // Rx_GetDataAs_Terminated_RawChunks()

  //----------------------------------------------------------

  /// <summary>
  /// Gui_Show : Show and bring to front the gui window if opened
  /// </summary>
  public void	Gui_Show()
  {
    const bool USE5 = true;
    //
    if (form.Visible == false)
    {
      // Changing settings while an exchange runs is allowed, but the user is warned first.
      if ( Thread1.IsBusy == USE5)
      {
        MessageBox.Show(
          "Warning" + "\r\n" + "You should NOT modify port settings while the port is busy",
          "Comport is BUSY",
          MessageBoxButtons.OK,
          MessageBoxIcon.Warning);
      } // if ( Thread1.IsBusy == USE5)

      form.Show();
    } // if
    else
    {
      // A window that is already visible is moved to screen position 0,0.
      form.Location = new Point(0, 0);
    } // if

    // Restores a minimised window and raises it above other windows.
    form.WindowState=System.Windows.Forms.FormWindowState.Normal;
    form.BringToFront();
  } // Gui_Show()

  //-------------------------------------------------------

  /// <summary>
  /// Gui_IsVisible : 
  /// </summary>
  public Boolean Gui_IsVisible()
  {
    // False while the window is hidden, including after OK, close or a port open.
    var result = form.Visible;
    return(result);
  } // Gui_IsVisible()

  //-------------------------------------------------------

  /// <summary>
  /// Gui_Show_Log : Show the logwindow
  /// </summary>
  public void	Gui_Show_Log()
  {
    status_log.Gui_Show();
  } // Gui_Show_Log()

  //----------------------------------------------------------

  /// <summary>
  /// Reset : Kills I/O state
  /// </summary>
  public void Reset()
  {
    const bool USE2 = true;
    //
    tx_head = 0;
    tx_tail = 0;
    rx_errors = 0;
    Array.Resize(ref rx_buf, 0);
    status_log.Add("Resetting");
    jalratia_l1_maintenance_mode=false;
    rx_multiple_chunks = false;
    rx_chunks.Clear();
    status = SD_STATUS.IDLE;

    while( (serial_port.IsOpen == (bool)USE2 ) &&
           (serial_port != null )              &&
           (serial_port.BytesToRead > 0 ) )
    {
      // Repeats until no bytes remain, as more can arrive while reading.
      serial_port.ReadExisting();
    } // while
  } // Reset()

  //---------------------------------------------------

  /// <summary>
  /// Sleep / Idle Thread1 and CloseComms() if sleeping
  /// </summary>
  public void Sleep()
  {
    const bool USE2 = true;
    //
    status_log.Add("Sleep()");
    // With the worker running, only a cancel is requested; the loop ends at its next check and
    // RunWorkerCompleted closes the port. With the worker idle, the port is closed here, and an
    // unfinished NOT_READY becomes ERROR.
    if (Thread1.IsBusy == USE2)
    {
      Thread1.CancelAsync();
    } // if (Thread1.IsBusy == USE2)
    else
    {
      if( status == SD_STATUS.NOT_READY)
      {
        status =SD_STATUS.ERROR;
      } // if( status == SD_STATUS.NOT_READY)
      Port_Close();
    } // if (Thread1.IsBusy == USE2)
  } // Sleep()

  //-------------------------------------------------------------

  /// <summary>
  /// Basic_Port_Info :  
  /// </summary>
  public string Basic_Port_Info()
  {
    const bool USE5 = true;
    string result;

    result = null;
    result = cfg_comport;
    // Example: COM3 at 115200 with 8N1 gives "Comport 3, 115200, 8N1". An open error adds a note
    // after the name, and a receive error adds one after the framing.
    result = result.Replace( "COM","Comport " );
    if(port_open_error == USE5)
    {
    result = result + " (Open Error)+f" ;
    } // if(port_open_error == USE5)
    result = result + ", " + Convert.ToString( cfg_baudrate );
    result = result + ", " + cfg_bitprotocol ;
    if( rx_errors != 0 )
    {
      result = result + " (Parity Error)+f" ;
    } // if( rx_errors )
    
    return(result);
  } // Basic_Port_Info()

  //------------------------------------------------------------
  //    
  //------------------------------------------------------------

  /// <summary>
  /// JalratiaL1Maintenance_GetNextPayloadData : 
  /// </summary>
  public string JalratiaL1Maintenance_GetNextPayloadData()
  {
    string result;
    result = null;
    //
    lock (jalratia_l1_maintenance_data)
    {
      if (jalratia_l1_maintenance_data.Count > 0 )
      {
        // Takes the oldest finished record. An empty queue gives an empty string rather than null,
        // unlike the chunk getters.
        result = jalratia_l1_maintenance_data[0].ToString();
        jalratia_l1_maintenance_data.RemoveAt(0);
      } // if
      else 
      {
        result = "";
      }
    } // lock
  	return(result);
  } // JalratiaL1Maintenance_GetNextPayloadData()

  //-------------------------------------------------------

  /// <summary>
  /// CloseLogFile : 
  /// </summary>
  public void	CloseLogFile()
  {
    // Only the status log's file is closed; the driver and port stay usable.
    status_log.CloseLogFile();
  } // CloseLogFile()

  //-------------------------------------------------------

  /// <summary>
  /// Dispose : Tidy up
  /// </summary>
  public void Dispose()
  {
    // Runs the full cleanup in Dispose(bool) with disposing true, then suppresses finalization as
    // in the usual dispose pattern.
    Dispose(true);
    GC.SuppressFinalize(this);
  } // Dispose()
  #endregion
}
