/*
 * Sends text commands to a PF1 unit through a SerialDriver and checks each reply on a
 * BackgroundWorker, retrying failed exchanges and exposing the parsed parameter text. A request
 * sets status to RX_BUSY, and Thread_Start runs a worker that busy-waits on the driver's status.
 * When the wait ends, Rx_Process checks the packet, strips the header and trailer, and either
 * finishes through Rx_EndedWithStatus or resends through Tx_AttemptRetry while tx_retry_cnt lasts.
 * Callers poll Status() until it leaves RX_BUSY, then read Rx_Data_Read(); error_count gathers
 * failures for ErrorCounter_Get_and_Clear. The same code also provides WinForms button and
 * drop-down helpers that apply a standard layout and keep the selected index in a ConfigFile under
 * "cfg_" + Name, plus the record that describes one command.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using Microsoft.Win32;
using System.ComponentModel;
using System.IO.Ports;
using System.Threading;
using System.Timers;

/// <summary>
/// Class to manage serial communication between the test fixture and a PF1 unit.
/// </summary>
public partial class PF1Port : IDisposable
{

    // ------- MEMBERS --------------------

    Utils utils;
    /// <summary>
    /// Diagnostic log for this port, written at each state change and shown by Gui_Show_Log; closed
    /// through CloseLogFile and Dispose.
    /// </summary>
    StatusLog status_log;
    /// <summary>
    /// Owns the actual port; configuration, resends, reply fetches and closing are all delegated to
    /// it, and its Status() is what the worker thread polls.
    /// </summary>
    SerialDriver serial_driver;

    /// <summary>
    /// PP_STATUS state of the current exchange: RX_BUSY while a reply is awaited, then the final
    /// value stored by Rx_EndedWithStatus, or RX_ABORTED; Status() reports RX_BUSY instead while
    /// the worker runs.
    /// </summary>
    int status;
    /// <summary>
    /// Incremented once per failed attempt, including attempts that are then retried, and once per
    /// worker exception or cancellation; reset only by ErrorCounter_Get_and_Clear.
    /// </summary>
    int error_count;

    /// <summary>
    /// Runs the reply wait off the calling thread; only one run may be active at a time, guarded by
    /// thread_is_busy.
    /// </summary>
    BackgroundWorker Thread1;
    /// <summary>
    /// Set before RunWorkerAsync and cleared as RunWorkerCompleted starts, before Rx_Process
    /// handles the result and perhaps starts a retry's wait.
    /// </summary>
    bool thread_is_busy;

    /// <summary>
    /// Command table filled once by Define_Protocol_Rules in the constructor.
    /// </summary>
    PF1_Protocol_Rules[] protocol_rules;
    byte[] tx_data;
    /// <summary>
    /// Rule for the exchange in progress; Rx_Process reads its rx_hdr and rx_parms_qty, and Sleep
    /// sets it back to null when an exchange ends.
    /// </summary>
    PF1_Protocol_Rules current_protocol_rule;
    /// <summary>
    /// Retries remaining for the current command; Tx_AttemptRetry spends one per resend and stops
    /// retrying at zero.
    /// </summary>
    int tx_retry_cnt;

    /// <summary>
    /// Raw bytes of the last reply fetched from the driver, replaced only on the pass branch of
    /// Rx_Process.
    /// </summary>
    byte[] rx_data;
    /// <summary>
    /// Parameter text of the last accepted reply, or empty when the rule keeps no parameters;
    /// starts as an empty string.
    /// </summary>
    string rx_results;

    /// <summary>
    /// Worker body: spins until the driver stops reporting RX_BUSY or until this object's status is
    /// changed away from RX_BUSY by another caller. The result is the driver's final status, except
    /// that if status was set to RX_ABORTED during the wait, RX_ABORTED is returned in its place.
    /// </summary>
    void Thread1_DoWork(object sender,
    System.ComponentModel.DoWorkEventArgs e)
    {
        // Run this thread at a higher than average thread because waiting in
        // a loop is resource intensive and may thus be starved out access to
        // the CPU.
        System.Threading.Thread.CurrentThread.Priority =
            System.Threading.ThreadPriority.AboveNormal;

        // This local shadows the status field, so the field is always written as this.status
        // below.
        int status;
        while (true)
        {
            // Get the status of the SerialDriver class
            status = serial_driver.Status();

            // The loop has no sleep, hence the raised priority above; it exits on whichever of the
            // two conditions is met first.
            if (status != SD_STATUS.RX_BUSY)
                break;
            if (this.status != PP_STATUS.RX_BUSY)
                break;
        }

        if (this.status == PP_STATUS.RX_ABORTED)
        {
            status = PP_STATUS.RX_ABORTED;
        }
        // e.Result is handed to Thread1_RunWorkerCompleted, which casts it back to int for
        // Rx_Process.
        e.Result = status;
    }

    void Thread1_ProgressChanged(object sender,
                                 ProgressChangedEventArgs e)
    {
    }

    /// <summary>
    /// Runs after DoWork returns. An exception or cancellation is shown in a message box and
    /// counted without changing status; otherwise the result goes to Rx_Process, which either
    /// finishes the exchange or starts a retry.
    /// </summary>
    void Thread1_RunWorkerCompleted(object sender,
                                    RunWorkerCompletedEventArgs e)
    {
        // Cleared first, so that a retry started by Rx_Process can run a new wait. Status() keeps
        // reporting RX_BUSY meanwhile, because status stays RX_BUSY until Rx_EndedWithStatus
        // stores the final status.
        thread_is_busy = false;

        // First, handle the case where an exception was thrown.
        if (e.Error != null)
        {
            MessageBox.Show("An exception occured in PF1Port::Thread1_DoWork",
                            "ERROR",
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error);
            error_count++;
        }
        else if (e.Cancelled)
        {
            MessageBox.Show("PF1Port::Thread1_DoWork was unexpectadly cancelled",
                            "CANCELLED",
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error);
            error_count++;
        }
        else
        {
            // Process the received packet for possible errors
            Rx_Process((int)e.Result);
        }
    }

    /// <summary>
    /// Starts one reply wait. status is set to RX_BUSY first because that value is what keeps the
    /// DoWork loop waiting.
    /// </summary>
    void Thread_Start()
    {
        status = PP_STATUS.RX_BUSY;
        if (thread_is_busy == false)
        {
            thread_is_busy = true;
            Thread1.RunWorkerAsync();
            status_log.Add("Thread_Start()");
        }
        else
        {
            // A wait is already running, so no second worker is started and the request is marked
            // aborted instead.
            status = PP_STATUS.RX_ABORTED;
        }
    }

    /// <summary>
    /// Builds the command table. Each entry gives a name, the text sent, how many parameters follow
    /// it, the expected reply header, how many reply parameters to keep, and a reply timeout. The
    /// 128KB FRAM test gets 3000 where most entries get 1000. Some names share one command string:
    /// LED_HEALTHY_OFF and LED_TRIP_OFF both send "$led 6 0". Entry 0, NONE, has empty headers and
    /// zero counts.
    /// </summary>
    void Define_Protocol_Rules()
    {
        // IMPORTANT: IF A CHANGE IS MADE TO THIS ARRAY
        //               THEN PAY ATTENTION TO ALL RELEVANT AREAS
        //               AND UPDATE PLENTY OF CODE.

        PF1_Protocol_Rules[] r = new PF1_Protocol_Rules[]{
            // - Protocol Rule Class ------------------------------------------------------
            // id |tx_hdr/rx_hdr|tx_parms/rx_parms|rx_str_timeout ------------------------
            
            // NONE
            new PF1_Protocol_Rules("NONE","",0,"",0,0),
            
            // INVOKE_BOOTLOADER
            new PF1_Protocol_Rules("INVOKE_BOOTLOADER","$fw image updt",0,"$fw updt",1,1000),
            
            // RELAYS
                // RELAY_K1_ON
                new PF1_Protocol_Rules("RELAY_K1_ON","$opr on 1",0,"$opr K1",1,1000),
                // RELAY_K1_OFF
                new PF1_Protocol_Rules("RELAY_K1_OFF","$opr off 1",0,"$opr K1",1,1000),
                // RELAY_K1_FORCE_FAIL
                new PF1_Protocol_Rules("RELAY_K1_FORCE_FAIL","$opr fail 1",0,"$opr K1",1,1000),
                // RELAY_K2_ON
                new PF1_Protocol_Rules("RELAY_K2_ON","$opr on 2",0,"$opr K2",1,1000),
                // RELAY_K2_OFF
                new PF1_Protocol_Rules("RELAY_K2_OFF","$opr off 2",0,"$opr K2",1,1000),
                // RELAY_K2_FORCE_FAIL
                new PF1_Protocol_Rules("RELAY_K2_FORCE_FAIL","$opr fail 2",0,"$opr K2",1,1000),
                // RELAY_K3_ON
                new PF1_Protocol_Rules("RELAY_K3_ON","$opr on 3",0,"$opr K3",1,1000),
                // RELAY_K3_OFF
                new PF1_Protocol_Rules("RELAY_K3_OFF","$opr off 3",0,"$opr K3",1,1000),
                // RELAY_K3_FORCE_FAIL
                new PF1_Protocol_Rules("RELAY_K3_FORCE_FAIL","$opr fail 3",0,"$opr K3",1,1000),
                // RELAY_K4_ON
                new PF1_Protocol_Rules("RELAY_K4_ON","$opr on 4",0,"$opr K4",1,1000),
                // RELAY_K4_OFF
                new PF1_Protocol_Rules("RELAY_K4_OFF","$opr off 4",0,"$opr K4",1,1000),
                // RELAY_K4_FORCE_FAIL
                new PF1_Protocol_Rules("RELAY_K4_FORCE_FAIL","$opr fail 4",0,"$opr K4",1,1000),

            // MEMORY CHECK
                // FRAM_TEST_U10_128KB
                new PF1_Protocol_Rules("FRAM_TEST_U10_128KB","$mem test 1",0,"$mem ser1",1,3000),
                // FRAM_TEST_U8_8KB
                new PF1_Protocol_Rules("FRAM_TEST_U8_8KB","$mem test 2",0,"$mem ser2",1,1000),

            // PUMP CURRENT CONTROL
                // PUMP_ZERO_CURRENT_CALIBRATE
                new PF1_Protocol_Rules("PUMP_ZERO_CURRENT_CALIBRATE","$pump zcd 0",0,"$pump zcd",1,1000),
                // PUMP_IMIN_CURRENT_CALIBRATE
                new PF1_Protocol_Rules("PUMP_IMIN_CURRENT_CALIBRATE","$pump imin",1,"$pump imin",1,1000),
                // PUMP_IMAX_CURRENT_CALIBRATE
                new PF1_Protocol_Rules("PUMP_IMAX_CURRENT_CALIBRATE","$pump imax",1,"$pump imax",1,1000),
                // PUMP_CURRENT_READ
                new PF1_Protocol_Rules("PUMP_CURRENT_READ","$pump read curr",0,"$pump curr",1,1000),

            // EL CURRENT CONTROL
                // EL_ZERO_CURRENT_CALIBRATE
                new PF1_Protocol_Rules("EL_ZERO_CURRENT_CALIBRATE","$el zcd 0",0,"$el zcd",1,1000),
                // EL_IMIN_CURRENT_CALIBRATE
                new PF1_Protocol_Rules("EL_IMIN_CURRENT_CALIBRATE","$el imin",1,"$el imin",1,1000),
                // EL_IMAX_CURRENT_CALIBRATE
                new PF1_Protocol_Rules("EL_IMAX_CURRENT_CALIBRATE","$el imax",1,"$el imax",1,1000),
                // EL_TOROID_TEST_ON
                new PF1_Protocol_Rules("EL_TOROID_TEST_ON","$el pulse on",0,"$el pulse",1,1000),
                // EL_TOROID_TEST_OFF
                new PF1_Protocol_Rules("EL_TOROID_TEST_OFF","$el pulse off",0,"$el pulse",1,1000),
                // EL_TOROID_TEST_READ
                new PF1_Protocol_Rules("EL_TOROID_TEST_READ","$el read toroid",0,"$el toroid",1,1000),
                // EL_STATUS_READ
                new PF1_Protocol_Rules("EL_STATUS_READ","$el read stats",0,"$el stats",8,1000),

            // EC
                // EC_24VE_CALIBRATE
                new PF1_Protocol_Rules("EC_24VE_CALIBRATE","$ec 24ve",1,"$ec 24ve",1,1000),
                // EC_24VE_READ
                new PF1_Protocol_Rules("EC_24VE_READ","$ec read 24ve",0,"$ec 24ve",1,1000),
                // EC_SERIESMIN_CALIBRATE
                new PF1_Protocol_Rules("EC_SERIESMIN_CALIBRATE","$ec ocmin",1,"$ec ocmin",1,1000),
                // EC_SERIESMAX_CALIBRATE
                new PF1_Protocol_Rules("EC_SERIESMAX_CALIBRATE","$ec ocmax",1,"$ec ocmax",1,1000),
                // EC_SERIESMIN_REMSTRT_CALIBRATE
                new PF1_Protocol_Rules("EC_SERIESMIN_REMSTRT_CALIBRATE","$ec rem_ocmin",1,"$ec rem_ocmin",1,1000),
                // EC_SERIESMAX_REMSTRT_CALIBRATE
                new PF1_Protocol_Rules("EC_SERIESMAX_REMSTRT_CALIBRATE","$ec rem_ocmax",1,"$ec rem_ocmax",1,1000),
                // EC_SHUNT_CALIBRATE
                new PF1_Protocol_Rules("EC_SHUNT_CALIBRATE","$ec scr",1,"$ec scr",1,1000),

            // LEDS
                // LED_STATUS_OFF
                new PF1_Protocol_Rules("LED_STATUS_OFF","$led 1 0",0,"$led 1",1,1000),
                // LED_STATUS_GREEN
                new PF1_Protocol_Rules("LED_STATUS_GREEN","$led 1 1",0,"$led 1",1,1000),
                // LED_STATUS_RED
                new PF1_Protocol_Rules("LED_STATUS_RED","$led 1 2",0,"$led 1",1,1000),
                // LED_EL_OFF
                new PF1_Protocol_Rules("LED_EL_OFF","$led 2 0",0,"$led 2",1,1000),
                // LED_EL_GREEN
                new PF1_Protocol_Rules("LED_EL_GREEN","$led 2 1",0,"$led 2",1,1000),
                // LED_EC_OFF
                new PF1_Protocol_Rules("LED_EC_OFF","$led 3 0",0,"$led 3",1,1000),
                // LED_EC_GREEN
                new PF1_Protocol_Rules("LED_EC_GREEN","$led 3 1",0,"$led 3",1,1000),
                // LED_PUMP_OFF
                new PF1_Protocol_Rules("LED_PUMP_OFF","$led 4 0",0,"$led 4",1,1000),
                // LED_PUMP_GREEN
                new PF1_Protocol_Rules("LED_PUMP_GREEN","$led 4 1",0,"$led 4",1,1000),
                // LED_FAN_OFF
                new PF1_Protocol_Rules("LED_FAN_OFF","$led 5 0",0,"$led 5",1,1000),
                // LED_FAN_GREEN
                new PF1_Protocol_Rules("LED_FAN_GREEN","$led 5 1",0,"$led 5",1,1000),
                // LED_HEALTHY_OFF
                new PF1_Protocol_Rules("LED_HEALTHY_OFF","$led 6 0",0,"$led 6",1,1000),
                // LED_HEALTHY_GREEN
                new PF1_Protocol_Rules("LED_HEALTHY_GREEN","$led 6 1",0,"$led 6",1,1000),
                // LED_TRIP_OFF
                new PF1_Protocol_Rules("LED_TRIP_OFF","$led 6 0",0,"$led 6",1,1000),
                // LED_TRIP_RED
                new PF1_Protocol_Rules("LED_TRIP_RED","$led 6 2",0,"$led 6",1,1000),
                // LED_RUN_OFF
                new PF1_Protocol_Rules("LED_RUN_OFF","$led 7 0",0,"$led 7",1,1000),
                // LED_RUN_GREEN
                new PF1_Protocol_Rules("LED_RUN_GREEN","$led 7 1",0,"$led 7",1,1000),
                // LED_STOP_OFF
                new PF1_Protocol_Rules("LED_STOP_OFF","$led 7 0",0,"$led 7",1,1000),
                // LED_STOP_RED
                new PF1_Protocol_Rules("LED_STOP_RED","$led 7 2",0,"$led 7",1,1000),
            
            // SERIAL NUMBER
                // SN_WRITE
                new PF1_Protocol_Rules("SN_WRITE","$write srno",1,"$write srno",1,1000),
                // SN_READ
                new PF1_Protocol_Rules("SN_READ","$flash read srno",0,"$read srno",1,1000),
                // SN_READ_USER
                new PF1_Protocol_Rules("SN_READ_USER","$user stats srno",0,"$user srno",1,500),

            // DATE OF MANUFACTURE
                // DATE_OF_MANUFACTURE_WRITE
                new PF1_Protocol_Rules("DATE_OF_MANUFACTURE_WRITE","$write date",1,"$write date",1,1000),

            // TEST FLAG
                // TESTED_FLAG_PASS_WRITE
                new PF1_Protocol_Rules("TESTED_FLAG_PASS_WRITE","$write stats Z",0,"$write stats",1,1000),
                // TESTED_FLAG_FAIL_WRITE
                new PF1_Protocol_Rules("TESTED_FLAG_FAIL_WRITE","$write stats \u00A0",0,"$write stats",1,1000),
                
            // NAME
                // NAME_WRITE
                new PF1_Protocol_Rules("NAME_WRITE","$write name",1,"$write name",1,1000),
            
            // FIRMWARE VERSION
                // FW_VERSION_READ
                new PF1_Protocol_Rules("FW_VERSION_READ","$fw read ver",0,"$fw ver",1,500),

            // DATE OF CONFIG
                // DATE_OF_CONFIG
                new PF1_Protocol_Rules("DATE_OF_CONFIG","$user date",1,"$user date",1,1000),

            // WDT_STOP
                // WDT_STOP
                new PF1_Protocol_Rules("WDT_STOP","$wdt stop -",0,"$wdt stop",1,1000),

            // BOOTSTRING READ
                // BOOT_STRING_READ
                new PF1_Protocol_Rules("BOOT_STRING_READ","$fw read boot",0,"$fw boot",1,1000),

            // CALIBRATION DEFAULTS WRITE
                // CALIBRATION_DEFAULTS_WRITE
                new PF1_Protocol_Rules("CALIBRATION_DEFAULTS_WRITE","$write deflt cal",0,"$write deflt",1,1000),

            // CALIBRATION COMMIT TO FLASH
                // CALIBRATION_COMMIT_TO_FLASH
                new PF1_Protocol_Rules("CALIBRATION_COMMIT_TO_FLASH","$write actual cal",0,"$write actual",1,1000),

            // EVENT LOG CLEAR
                // EVENT_LOG_CLEAR
                new PF1_Protocol_Rules("EVENT_LOG_CLEAR","$evnt clear log",0,"$evnt clear",1,1000),

            // USER STATS DEBUG
                // USER_STATS_DEBUG
                new PF1_Protocol_Rules("USER_STATS_DEBUG","$user stats dbg",0,"$user dbg",1,1000)
            
        }; // -------------------------------------------------------------------------

        // The field is assigned only after the whole array is built, so protocol_rules is either
        // unset or complete.
        protocol_rules = r;
    }

    /// <summary>
    /// Called from Rx_Process after a failed reply. While retries remain, it waits 500 ms, asks the
    /// driver to resend, spends one retry, starts a new wait and returns true. At zero it returns
    /// false, and the caller ends the exchange as RX_ABORTED. With tx_retry_cnt at 2, the first two
    /// failures retry and the third ends the exchange.
    /// </summary>
    bool Tx_AttemptRetry()
    {
        bool yn;
        if (tx_retry_cnt != 0)
        {
            // Thread.Sleep blocks whichever thread runs the completion handler for the full 500
            // ms.
            Thread.Sleep(500);
            status_log.Add("Retry....");
            serial_driver.Tx_Retry();
            tx_retry_cnt--;
            Thread_Start();
            yn = true;
        }
        else
        {
            yn = false;
        }
        return yn;
    }

    /// <summary>
    /// Final step of every exchange: logs the outcome, counts a non-pass result as an error, then
    /// clears the current rule.
    /// </summary>
    void Rx_EndedWithStatus(int _status)
    {
        if (_status != PP_STATUS.COMPLETE_IN_PASS)
        {
            status_log.Add("ERROR - Rx_EndedWithStatus() != STATUS_PASS");
            status_log.Add("");
            error_count++;
        }
        else
        {
            status_log.Add("Complete");
        }

        // Sleep runs before status is overwritten because it logs only while status is still
        // RX_BUSY; after this, the new status is what Status() and Rx_Data_Read see.
        Sleep();
        status = _status;
    }

    // ------- PUBLIC FUNCTIONS --------------------

    /// <summary>
    /// Creative and initializes a PF1Port object.
    /// </summary>
    public PF1Port()
    {
        // Starts idle, so Status() reports RX_IDLE before any command is sent.
        status = PP_STATUS.RX_IDLE;
        utils = new Utils();
        rx_results = "";

        status_log = new StatusLog("PF1 Port", 200);
        status_log.Add("...Idle...");

        serial_driver = new SerialDriver("PF1 Port");
        // Both settings are passed with SD_LOCK.ON, so the port is set up at 115200 baud with 8N1
        // framing from the start.
        serial_driver.Baudrate_Write(115200, SD_LOCK.ON);
        serial_driver.Bitprotocol_Write("8N1", SD_LOCK.ON);
        

        // Thread and BackgroundWorker
        thread_is_busy = false;
        // The worker's handlers are attached once here; RunWorkerAsync is called only from
        // Thread_Start.
        Thread1 = new System.ComponentModel.BackgroundWorker();
        Thread1.DoWork += new System.ComponentModel.DoWorkEventHandler(Thread1_DoWork);
        Thread1.ProgressChanged += new ProgressChangedEventHandler(Thread1_ProgressChanged);
        Thread1.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Thread1_RunWorkerCompleted);

        // The table has to exist before any command is sent; Sleep then leaves
        // current_protocol_rule null.
        Define_Protocol_Rules();
        Sleep();
    }

    // The virtual dispose method allows classes inheriting from this class to properly override and implement it
    protected virtual void Dispose(bool disposing)
    {
        // If disposing equals true, dispose all managed resources.

        if (disposing)
        {
            // Dispose managed resources.

            // Have to check if each object exists before disposing.
            if (Thread1 != null)
                Thread1.Dispose();
            // Only UnauthorizedAccessException from disposing the driver is caught and shown; any
            // other exception propagates out of Dispose.
            try
            {
                if (serial_driver != null)
                    serial_driver.Dispose();
            }
            catch (UnauthorizedAccessException e)
            {
                String error_string = "Unexpected error closing port";
                MessageBox.Show(e.Message, error_string, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            if (utils != null)
                utils.Dispose();
            if (status_log != null)
                status_log.Dispose();
        }
    }

    /// <summary>
    /// Standard calling method to release COM port resources.
    /// Once released, the COM port cannot be resued. If you want to reuse a serial port then disconnect it, physically (or logically via SerialDriver) and reconnect it again.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Ssets the COM port number that the serial port will operate on.
    /// </summary>
    /// <param name="com_number"></param>
    /// <returns></returns>
    public bool Com_Write(int com_number)
    {
        // The driver's result is returned unchanged.
        return serial_driver.Com_Write(com_number);
    }

    /// <summary>
    /// Manually select the COM port to be used.
    /// COM Port is locked so that it cannot be changed.
    /// </summary>
    /// <param name="com_port"></param>
    public void Com_Write_Force(string com_port)
    {
        serial_driver.Com_Write_Force(com_port);
    }

    /// <summary>
    /// Configures the port's main Baudrate setting.
    /// </summary>
    /// <param name="baudrate"></param>
    /// <param name="lock"></param>
    public void Baudrate_Write(int baudrate, SD_LOCK @lock)
    {
        serial_driver.Baudrate_Write(baudrate, @lock);
    }

    /// <summary>
    /// Configures the port's bit protocol settings: bits/parity/stop
    /// </summary>
    /// <param name="bitprotocol"></param>
    /// <param name="lock"></param>
    public void Bitprotocol_Write(string bitprotocol, SD_LOCK @lock)
    {
        serial_driver.Bitprotocol_Write(bitprotocol, @lock);
    }

    /// <summary>
    /// Configures a minimum amount of time to wait between the start of receiving data and
    /// the start of transmitting data in microseconds.
    /// 
    /// We use this to protect against data corruption when using RS485 mode.
    /// </summary>
    /// <param name="txstartdelay"></param>
    public void Txstartdelay_Write(int txstartdelay)
    {
        serial_driver.Txstartdelay_Write(txstartdelay);
    }

    /// <summary>
    /// Configures a minimum amount of time to wait between the ending of the transmission
    /// of one character and the start of transmitting the next character in microseconds.
    /// 
    /// We use this to protect against data corruption when using RS485 mode.
    /// </summary>
    /// <param name="txchardelay"></param>
    public void Txchardelay_Write(int txchardelay)
    {
        serial_driver.Txchardelay_Write(txchardelay);
    }

    /// <summary>
    /// Forces the serial settings to manual control.
    /// </summary>
    public void Settings_Unlock_All()
    {
        serial_driver.Settings_Unlock_All();
    }

    public void Gui_Show_SerialPort()
    {
        serial_driver.Gui_Show();
    }
    public void Gui_Show_SerialPort_Log()
    {
        serial_driver.Gui_Show_Log();
    }
    public void Gui_Show_Log()
    {
        status_log.Gui_Show();
    }

    /// <summary>
    /// Returns the current status.
    /// 
    /// While busy sending or receiving data,
    /// the function will return PP_STATUS.RX_BUSY.
    /// 
    /// This function is primarily used to determine the result of a request
    /// after a receiving has completed.
    /// </summary>
    public int Status()
    {
        // thread_is_busy takes priority over the stored status, so a caller never sees a final
        // status before Rx_Process has finished with it.
        int _status;
        if (thread_is_busy == true)
        {
            _status = PP_STATUS.RX_BUSY;
        }
        else
        {
            _status = this.status;
        }
        return _status;
    }

    /// <summary>
    /// Use this function when you need to change the status from RX_COMPLETE to
    /// RX_IDLE so that other requests can be made. Because the status RX_COMPLETE will
    /// remain until the next RX/TX request is made.
    /// </summary>
    public void Status_Force_Idle()
    {
        // Setting this during a wait also makes the DoWork loop exit, because that loop keeps
        // waiting only while status is RX_BUSY.
        status = PP_STATUS.RX_IDLE;
    }

    /// <summary>
    /// Releases the port making it idle so that some other external
    /// entity can use the port. When the next call is made for a TX or RX event
    /// the port will reclaim the port again as it did previously.
    /// 
    /// This function does not disable the serial port like Close() does.
    /// </summary>
    public void Sleep()
    {
        // Delete the current "protocol rule" if there is one.
        // ........................................
        current_protocol_rule = null;


        // Reinitialize the tx/rx process, so that no more processing occurs.
        // ...........................................................
        if (status == PP_STATUS.RX_BUSY)
        {
            // Logged only when an exchange was still waiting; Sleep itself never changes status.
            status_log.Add("Sleep()");
            status_log.Add("");
        }
    }

    /// <summary>
    /// Aborts a TX/RX task. Useful to abort the last TX/RX task, for example if the
    /// the timeout period elapses or some other condition.
    /// </summary>
    public void Abort()
    {
        // Logs the request and clears the current rule through Sleep; status is left as it is, and
        // a wait still running then ends as RX_ABORTED in Rx_Process.
        status_log.Add("Abort()");
        Sleep();
    }

    /// <summary>
    /// Closes a port and prevents an external entity from using the port.
    /// </summary>
    public void Close()
    {
        status_log.Add("Close()");
        serial_driver.Port_Close();
    }

    /// <summary>
    /// Reset the serial port and related variables to prepare for a new transmission without having to close the port.
    /// </summary>
    public void Reset()
    {
        // Resets the driver and then puts it to sleep; this object's status and error count are
        // not touched.
        status_log.Add("Reset()");
        serial_driver.Reset();
        serial_driver.Sleep();
    }

    /// <summary>
    /// Determines whether or not a serial port may be opened.
    /// 
    /// Returns true if the port is available for use, otherwise false.
    /// </summary>
    /// <returns></returns>
    public bool Port_Open_Test()
    {
        bool yn;
        // Reports the driver's Port_Open result as it is.
        if (serial_driver.Port_Open() == true)
            yn = true;
        else
            yn = false;
        return yn;
    }

    /// <summary>
    /// Returns the number or COMMS errors the unit has experienced since
    /// this function was last called.
    /// 
    /// Useful for notifying the user of a loose connection etc.
    /// </summary>
    /// <returns></returns>
    public int ErrorCounter_Get_and_Clear()
    {
        // The count is read and reset in one call, so each failure is reported only once.
        int return_count = error_count;
        error_count = 0;
        return return_count;
    }

    /// <summary>
    /// XOR of length bytes starting at start_idx. A null array, or a range running past the end,
    /// returns 0. A result of 0x00 or 0x20 is replaced by 0x55, and for ChecksumType.PARAMETERS so
    /// are 0x2A and 0x2C, so those values never appear as a checksum. Example: bytes 0x10 and 0x30
    /// XOR to 0x20, which is returned as 0x55; bytes 0x24 and 0x61 give 0x45 unchanged.
    /// </summary>
    public byte Checksum_Calculate(byte[] data, int start_idx, int length, ChecksumType checksum_type)
    {
        byte yn;
        if ((data == null) || ((start_idx + length) > data.Length))
        {
            yn = 0;
        }
        else
        {
            byte checksum = (byte)0;
            // length counts down to zero as start_idx moves forward; a length of 0 leaves the
            // checksum at 0x00, which then becomes 0x55.
            while (length-- != 0)
            {
                int value = (int)data[start_idx++];
                checksum = (byte)(checksum ^ value);
            }

            if ((int)checksum == 0x20)
                checksum = (byte)0x55;
            if ((int)checksum == 0x00)
                checksum = (byte)0x55;

            // The parameter form excludes two more values than the plain form.
            if (checksum_type == ChecksumType.PARAMETERS){
                if ((int)checksum == 0x2A)
                    checksum = (byte)0x55;
                if ((int)checksum == 0x2C)
                    checksum = (byte)0x55;
            }
            yn = checksum;
        }
        return yn;
    }

    // ------- PF1 PACKETS --------------------
    //
    // Every packet, command or reply, is one line of text:
    //
    //     <header>[ <parameters>] *<checksum>\r\n
    //
    // A command's header is its rule's tx_hdr, followed by the parameters it is given, if any. A
    // reply's header is the rule's rx_hdr, and a reply carries as many parameters as the rule's
    // rx_parms_qty, separated by ','. <checksum> is one byte: Checksum_Calculate over every byte
    // before the " *", as ChecksumType.PARAMETERS when the packet carries parameters and
    // ChecksumType.PLAIN when it does not. A unit that cannot carry out a command, or that gets a
    // packet with a wrong checksum, answers "$err <code>" in the same framing. Example:
    // "$fw read ver *<checksum>\r\n" is answered by "$fw ver V1.02.03 *<checksum>\r\n".

    /// <summary>
    /// The reply's checksum byte, 3 bytes from its end, against the bytes before its " *".
    /// </summary>
    bool Rx_IsPacketChecksumOk()
    {
        int length = rx_data.Length - 5;
        ChecksumType checksum_type = ChecksumType.PLAIN;

        if (length < 0)
            return false;
        if (current_protocol_rule.rx_parms_qty != 0)
            checksum_type = ChecksumType.PARAMETERS;
        return (Checksum_Calculate(rx_data, 0, length, checksum_type) == rx_data[rx_data.Length - 3]);
    }

    bool Rx_IsErrorCode()
    {
        return Utils.Convert_ucArray_SysStr(rx_data).StartsWith("$err ");
    }

    /// <summary>
    /// The reply starts with the rule's rx_hdr and a space, ends with " *", one byte and "\r\n",
    /// and carries rx_parms_qty parameters.
    /// </summary>
    bool Rx_IsPacketStructureOk()
    {
        string packet = Utils.Convert_ucArray_SysStr(rx_data);
        string body;

        if ((packet.Length < 5) || (packet.Substring(packet.Length - 5, 2) != " *") || (packet.EndsWith("\r\n") == false))
            return false;
        body = packet.Substring(0, packet.Length - 5);
        if (body.StartsWith(current_protocol_rule.rx_hdr + " ") == false)
            return false;
        if (current_protocol_rule.rx_parms_qty == 0)
            return true;
        return (body.Substring(current_protocol_rule.rx_hdr.Length + 1).Split(',').Length == current_protocol_rule.rx_parms_qty);
    }

    /// <summary>
    /// Judges one finished wait. On a pass from the driver, it fetches the reply and accepts it
    /// only if all four checks hold, keeping the parameter text when the rule asks for it. Any
    /// failure logs what was received, retries if allowed or otherwise ends as RX_ABORTED, and adds
    /// one to error_count.
    /// </summary>
    public void Rx_Process(int _status)
    {

        bool _YES = true;

        // Abort cleared the rule while the wait ran, so the exchange ends aborted, unjudged and
        // without a retry.
        if (current_protocol_rule == null)
        {
            Rx_EndedWithStatus(PP_STATUS.RX_ABORTED);
            return;
        }

        if (_status == PP_STATUS.COMPLETE_IN_PASS)
        {
            // Get the data we've received.
            // ..............................
            rx_data = this.serial_driver.Rx_GetDataAs_ucArray();
            // The length test comes first, and && stops at the first false check, so packets of
            // two bytes or fewer never reach the checksum, error-code or structure checks.
            if ((this.rx_data.Length > 2) && (Rx_IsPacketChecksumOk() == _YES) && (Rx_IsErrorCode() == false) && (Rx_IsPacketStructureOk() == _YES))
            {
                // Store the packet as plain text for parent to read
                // .................................................
                if (current_protocol_rule.rx_parms_qty != 0)
                {
                    // Example: "$pump curr 30 *A\r\n" becomes "30 *A\r\n" once the header and its
                    // following space are removed. It becomes "30" once the regex drops the space,
                    // the asterisk, any one following character and the CRLF. Trim then removes
                    // any leftover surrounding whitespace.
                    this.rx_results = Utils.Convert_ucArray_SysStr(this.rx_data);

                    // Remove the header, leaving the parameters
                    //    "$pump curr 30 <*OK> /r"
                    // -> "30"
                    this.rx_results = this.rx_results.Replace(current_protocol_rule.rx_hdr + " ", "");
                    // Remove the space and the * : " *OK\r\n"
                    this.rx_results = System.Text.RegularExpressions.Regex.Replace(this.rx_results, @" \*[\x00-\xFF]\r\n", "");
                    // Remove the trailing "\r\n"
                    this.rx_results = this.rx_results.Trim();
                    this.status_log.Add("Rx String : " + this.rx_results);
                    this.status_log.Add("Rx Length : " + this.rx_results.Length + " chars");

                }
                else
                {
                    this.rx_results = "";
                }
                Rx_EndedWithStatus(PP_STATUS.COMPLETE_IN_PASS);
            }
            else
            {
                // Reached when the driver passed but the packet failed a check; the received text
                // is logged so a silent unit can be told apart from a malformed reply.
                if( ( rx_data == null ) || ( rx_data.Length == 0 ) )
                {
                    this.status_log.Add("ERROR - PF1 silent");
                }
                else
                {
                    String data = Utils.Convert_ucArray_SysStr(this.rx_data);
                    this.status_log.Add("Rx String : " + data);
                    this.status_log.Add("Rx Length : " + data.Length + " chars");
                }
                this.status_log.Add("Possible Protocol Error");
                // A retried attempt is counted here and the last one by Rx_EndedWithStatus, so
                // each failed attempt is counted once.
                if (Tx_AttemptRetry() == false)
                {
                    Rx_EndedWithStatus(PP_STATUS.RX_ABORTED);
                }
                else
                {
                    error_count++;
                }
            }
        }
        else
        {
            // The driver reported something other than a pass, so no reply is fetched here, and
            // rx_data holds whatever an earlier fetch stored.
            if( ( rx_data == null ) || ( rx_data.Length == 0 ) )
            {
                this.status_log.Add("ERROR - PF1 device silent");
            }
            this.status_log.Add("Possible Port Error");
            if (Tx_AttemptRetry() == false)
            {
                Rx_EndedWithStatus(PP_STATUS.RX_ABORTED);
            }
            else
            {
                error_count++;
            }
        }
    }

    /// <summary>
    /// Returns null unless the last exchange ended in COMPLETE_IN_PASS, so null means there is no
    /// usable reply; otherwise returns the parsed parameter text, which may be empty.
    /// </summary>
    public string Rx_Data_Read()
    {
        string str;
        if (status !=
            PP_STATUS.COMPLETE_IN_PASS)
        {
            str = null;
        }
        else
        {
            str = rx_results;
        }
        return str;
    }

    /// <summary>
    /// Sends the command named _cmd, with _parms after its header when not null, and starts the
    /// wait for its reply; callers poll Status() until it leaves RX_BUSY, then read Rx_Data_Read().
    /// An unknown name sends nothing and ends as RX_ABORTED.
    /// </summary>
    public void Tx_Command(string _cmd, string _parms)
    {
        string packet;
        byte[] packet_bytes;
        ChecksumType checksum_type = ChecksumType.PLAIN;

        current_protocol_rule = protocol_rules.FirstOrDefault(rule => rule.cmd == _cmd);
        if (current_protocol_rule == null)
        {
            status_log.Add("ERROR - Unknown command : " + _cmd);
            error_count++;
            status = PP_STATUS.RX_ABORTED;
            return;
        }

        packet = current_protocol_rule.tx_hdr;
        if (_parms != null)
        {
            packet = packet + " " + _parms;
            checksum_type = ChecksumType.PARAMETERS;
        }
        packet_bytes = Utils.Convert_SysStr_ucArray(packet);
        packet = packet + " *" + (char)Checksum_Calculate(packet_bytes, 0, packet_bytes.Length, checksum_type) + "\r\n";
        status_log.Add_AsAsciiComms("Tx : " + packet);

        // Each failed reply is sent again up to twice before the exchange is aborted.
        tx_retry_cnt = 2;
        serial_driver.Tx_Mode();
        serial_driver.Rx_Terminator("\r\n", 0);
        serial_driver.Rx_Timeouts(current_protocol_rule.rx_str_timeout, current_protocol_rule.rx_str_timeout);
        serial_driver.Tx_Load(packet);
        serial_driver.Tx_Trigger();
        Thread_Start();
    }

    /// <summary>
    /// Sends a command with null as the second argument.
    /// </summary>
    public void Tx_Command(string _cmd)
    {
        Tx_Command(_cmd, null);
    }

    /// <summary>
    /// Closes the log file.
    /// </summary>
    public void CloseLogFile()
    {
        // Closes this port's log and the driver's log together.
        this.status_log.CloseLogFile();
        this.serial_driver.CloseLogFile();
    }

}
/// <summary>
/// Button with the fixture's standard font, height and margins, placed in a TableLayoutPanel cell,
/// at a point inside a Panel, or free-standing with a given location and size.
/// </summary>
public class Custom_Button : Button
{
    public Custom_Button(string text, TableLayoutPanel parent_tlp, int tlp_row, int tlp_col, int tlp_row_span, int tlp_col_span)
    {
        // success becomes true only after every step has run; if any step throws, the finally
        // block disposes the half-built button and the exception still propagates.
        bool success = false;

        try
        {
            if (parent_tlp != null)
            {
                // Added to the cell before Standard_Init, which then docks it to fill the whole
                // spanned area.
                parent_tlp.Controls.Add(this, tlp_col, tlp_row);
                parent_tlp.SetRowSpan(this, tlp_row_span);
                parent_tlp.SetColumnSpan(this, tlp_col_span);
            }
            Standard_Init(text, DockStyle.Fill);

            success = true;
        }
        finally
        {
            if(!success)
                Dispose(true);
        }
        
    }

    /// <summary>
    /// Width and Location are applied after Standard_Init, which leaves the button undocked and
    /// sets Height to 24.
    /// </summary>
    public Custom_Button(string text, Panel parent_panel, int width, Point location)
    {
        bool success = false;

        try
        {
            if (parent_panel != null)
            {
                parent_panel.Controls.Add(this);
            }
            Standard_Init(text, DockStyle.None);
            this.Width = width;
            this.Location = location;

            success = true;
        }
        finally
        {
            if (!success)
                Dispose(true);
        }
        
    }

    /// <summary>
    /// Not added to any parent; the Size set after Standard_Init replaces its height of 24.
    /// </summary>
    public Custom_Button(string text, Point location, Size size)
    {
        bool success = false;

        try
        {
            Standard_Init(text, DockStyle.None);
            this.Location = location;
            this.Size = size;

            success = true;
        }
        finally
        {
            if (!success)
                Dispose(true);
        }

    }

    /// <summary>
    /// Shared setup for all three constructors: 12-pixel Tahoma text centred, a 3-pixel margin, no
    /// padding, and drag and drop turned off.
    /// </summary>
    private void Standard_Init(string text, DockStyle dock_style)
    {
        this.Text = text;
        this.AllowDrop = false;
        this.AutoSize = true;
        this.Dock = dock_style;
        this.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
        this.UseVisualStyleBackColor = true;
        this.Height = 24;
        this.Padding = new Padding(0);
        this.Margin = new Padding(3);
        this.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;

    }
}
/// <summary>
/// Drop-down list limited to its own items, which can restore and save its selected index in a
/// ConfigFile keyed by its Name.
/// </summary>
public class Custom_ComboBox : ComboBox
{


    /// <summary>
    /// In a TableLayoutPanel, the combo box sits inside a new Panel with 1 pixel of top padding,
    /// and the panel, not the combo box, takes the cell and the spans. Without a parent_tlp, no
    /// panel is made.
    /// </summary>
    public Custom_ComboBox(string name, TableLayoutPanel parent_tlp, int tlp_row, int tlp_col, int tlp_row_span, int tlp_col_span)
    {
        Panel parent_panel = null;
        bool success = false;

        try
        {
            if (parent_tlp != null)
            {
                parent_panel = new Panel();
                parent_panel.Padding = new Padding(0, 1, 0, 0);
                parent_panel.Dock = DockStyle.Fill;
                parent_panel.Controls.Add(this);
                parent_tlp.Controls.Add(parent_panel, tlp_col, tlp_row);
                parent_tlp.SetRowSpan(parent_panel, tlp_row_span);
                parent_tlp.SetColumnSpan(parent_panel, tlp_col_span);
            }
            Standard_Init(name, DockStyle.Fill);

            success = true;
        }
        finally
        {
            if(!success)
                Dispose(true);
        }
        
    }


    /// <summary>
    /// Placed at the given x and y inside parent_panel, undocked, with the given width.
    /// </summary>
    public Custom_ComboBox(string name, Panel parent_panel, int width, int location_x, int location_y)
    {
        bool success = false;

        try
        {
            if (parent_panel != null)
            {
                parent_panel.Controls.Add(this);
            }
            Standard_Init(name, DockStyle.None);
            this.Width = width;

            Point location = new Point(location_x, location_y);
            this.Location = location;

            success = true;
        }
        finally
        {
            if(!success)
                Dispose(true);
        }

    }

    /// <summary>
    /// name becomes the control's Name, which is also the basis of its config key.
    /// </summary>
    public Custom_ComboBox(string name)
    {
        bool success = false;

        try
        {
            Standard_Init(name, DockStyle.None);

            success = true;
        }
        finally
        {
            if(!success)
                Dispose(true);
        }
        
    }

    /// <summary>
    /// Selects the item whose text matches exactly and returns true. When none matches, it falls
    /// back to the first item and returns false; an empty list selects nothing and also returns
    /// false.
    /// </summary>
    public bool Custom_SelectItem_ByExactString(string text)
    {
        bool yn;
        int index = this.FindStringExact(text);
        if (index != -1)
        {
            this.SelectedIndex = index;
            yn = true;
        }
        else
        {
            if (this.Items.Count != 0)
            {
                this.SelectedIndex = 0;
            }
            yn = false;
        }
        return yn;
    }

    /// <summary>
    /// Reads "cfg_" + Name, defaulting to -1 when the key is missing. A stored index is used only
    /// if it is not -1 and is below Items.Count; otherwise the first item is chosen if there is
    /// one. Example: with 3 items, a stored 5 selects index 0, and a stored 2 selects the last
    /// item.
    /// </summary>
    public void Custom_SelectedItem_LoadFromConfig(ConfigFile cfg_file)
    {
        int SelectedIndex = cfg_file.ReadKeyInt("cfg_" + this.Name, -1);
        if ((SelectedIndex != -1) && (this.Items.Count > SelectedIndex))
        {
            this.SelectedIndex = SelectedIndex;
        }
        else if (this.Items.Count != 0)
        {
            this.SelectedIndex = 0;
        }
    }

    /// <summary>
    /// Writes SelectedIndex under the same key the load reads; with nothing selected this stores
    /// -1, which the load treats like a missing key.
    /// </summary>
    public void Custom_SelectedItem_SaveToConfig(ConfigFile cfg_file)
    {
        string key = this.Name;
        key = "cfg_" + key;
        int SelectedIndex = this.SelectedIndex;
        cfg_file.WriteKeyInt(key, SelectedIndex);
    }

    /// <summary>
    /// The DropDownList style stops free typing, so only listed items can be chosen and their
    /// indices saved.
    /// </summary>
    private void Standard_Init(string name, DockStyle dock_style)
    {
        this.Name = name;
        this.Dock = dock_style;
        this.DropDownStyle = ComboBoxStyle.DropDownList;
    }


}
/// <summary>
/// One row of the command table; every field is public and set once by the constructor.
/// </summary>
public class PF1_Protocol_Rules
{
    public string cmd;
    /// <summary>
    /// Command text sent to the unit.
    /// </summary>
    public string tx_hdr;
    /// <summary>
    /// Number of parameters that follow tx_hdr when the command is sent.
    /// </summary>
    public int tx_parms_qty;
    /// <summary>
    /// Reply header; Rx_Process removes it, together with the following space, from the reply text.
    /// </summary>
    public string rx_hdr;
    /// <summary>
    /// When 0, the reply text is discarded; any other value keeps it. EL_STATUS_READ uses 8.
    /// </summary>
    public int rx_parms_qty;
    /// <summary>
    /// Timeout given for the reply; most rules use 1000.
    /// </summary>
    public int rx_str_timeout;
    public PF1_Protocol_Rules(string _cmd, string _tx_hdr, int _tx_parms_qty, string _rx_hdr, int _rx_parms_qty, int _rx_str_timeout )
    {
        cmd = _cmd;
        tx_hdr = _tx_hdr;
        tx_parms_qty = _tx_parms_qty;
        rx_hdr = _rx_hdr;
        rx_parms_qty = _rx_parms_qty;
        rx_str_timeout = _rx_str_timeout;
    }
}
