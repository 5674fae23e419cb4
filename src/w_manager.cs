/*
 * Runs three caller-supplied, parameterless callbacks on a BackgroundWorker: one for the work, one
 * for progress and one for completion. Because the callbacks take no arguments, the worker copies
 * progress values and an error flag into public fields for them to read. An AutoResetEvent lets
 * the work callback pause until another thread releases it. Task_Manager holds the shared state
 * for the update steps: the firmware file, the device's port, serial number and version, the
 * bootloader and mount flags, and the status.
 */
using System;
using System.IO.Ports;
using System.ComponentModel;
using System.Windows.Forms;
using System.Management;

using System.Threading;

using Ionic.Zip;

//======================================================================
// Custom BackgroundWorker class
public class Custom_BackgroundWorker : BackgroundWorker
{
    public delegate void func_ptr();

    // custom variables
    public Object custom_result;
    /// <summary>
    /// Set in the completion handler when the work callback threw, and cleared as each run
    /// starts.
    /// </summary>
    public bool custom_error;
    public int custom_progress_percent;
    public Object custom_user_state;

    /// <summary>
    /// Full type name of the constructor's sender, used only in the exception message box.
    /// </summary>
    private string sender_class_name;

    private func_ptr dw_func;
    private func_ptr pc_func;
    private func_ptr rc_func;

    private bool custom_abort;
    /// <summary>
    /// Starts unsignaled, and each Set lets exactly one WaitOne through before resetting. A Set
    /// made before anyone waits is kept once.
    /// </summary>
    private System.Threading.AutoResetEvent worker_wait;

    //---------------------------------------------------
    // constructor
    public Custom_BackgroundWorker(Object sender,
        func_ptr _dw_func, func_ptr _pc_func, func_ptr _rc_func)
        : base()
    {
        bool ok = false;

        try
        {
            this.WorkerReportsProgress = true;
            // With cancellation off, calling CancelAsync on this worker throws
            // InvalidOperationException.
            this.WorkerSupportsCancellation = false;

            custom_abort = false;
            worker_wait = new System.Threading.AutoResetEvent(false);

            // DoWork event handler
            this.DoWork += new DoWorkEventHandler(Custom_OnDoWork);

            // ProgressChanged event handler
            this.ProgressChanged += new ProgressChangedEventHandler(Custom_OnProgressChanged);

            // RunWorkerCompleted event handler
            this.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Custom_OnRunWorkerCompleted);
            //----

            dw_func = _dw_func;
            pc_func = _pc_func;
            rc_func = _rc_func;

            // A null sender makes GetType throw, so ok stays false and the finally block disposes
            // the worker.
            Type st = sender.GetType();
            sender_class_name = st.FullName;

            ok = true;
        }
        finally
        {
            // ok is true only if every setup step finished; otherwise the worker is disposed while
            // the exception propagates.
            if (!ok)
            {
                Dispose(true);
            }
        }
    }
    //---------------------------------------------------
    // custom function
    public void Custom_AbortRequest()
    {
        custom_abort = true;
    }
    //---------------------------------------------------
    // custom function
    public bool Custom_WasAbortRequested()
    {
        bool r = custom_abort;
        return r;
    }
    //---------------------------------------------------
    // DoWork event handler
    private void Custom_OnDoWork(object sender, DoWorkEventArgs e)
    {
        // Cleared at the start of every run, so an earlier run's values never carry over.
        custom_abort = false;
        custom_error = false;
        dw_func();
    }
    //---------------------------------------------------
    // custom function
    public void Custom_DoWork_Wait()
    {
        // Blocks the worker thread until Custom_DoWork_Release signals the event.
        worker_wait.WaitOne();
    }
    //---------------------------------------------------
    // custom function
    public void Custom_DoWork_Release()
    {
        worker_wait.Set();
    }
    //---------------------------------------------------
    // ProgressChanged event handler
    private void Custom_OnProgressChanged(object sender, ProgressChangedEventArgs e)
    {
        // These fields are stored before pc_func runs because the callback has no parameters and
        // reads them from here.
        custom_progress_percent = e.ProgressPercentage;
        custom_user_state = e.UserState;

        pc_func();
    }
    //---------------------------------------------------
    // RunWorkerCompleted event handler
    private void Custom_OnRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
        // An exception thrown by dw_func arrives here as e.Error. rc_func still runs afterwards,
        // so it must check custom_error.
        if (e.Error != null)
        {
            string cap = "Exception";
            MessageBox.Show("An exception occured in " + sender_class_name, cap,
                MessageBoxButtons.OK, MessageBoxIcon.Hand);

            custom_error = true;
        }

        rc_func();
    }
    //---------------------------------------------------
}
//======================================================================
public class Task_Manager
{
    public MAIN_TASK task;

    public string user_msg;

    public string bin_file;
    public bool bin_file_found;
    public string bin_file_ver;

    public string pf1_comport;
    public string pf1_sn;
    public string pf1_fw_ver;
    public bool pf1_info_got;
    public bool pf1_found;

    public bool bootloader_invoked;

    public string mounted_path;
    public bool pf1_mounted;
    /// <summary>
    /// The constructor never sets this, so it stays 0 until assigned.
    /// </summary>
    public int mount_timeout;

    public bool pf1_update_available;

    public STATUS status;

    //==================================================================
    public Task_Manager()
    {
        // Only these flags and the task are set here; the string fields stay null until filled.
        bin_file_found = false;

        pf1_found = false;
        pf1_mounted = false;

        task = MAIN_TASK.STARTUP;
    }
    //==================================================================
}
//======================================================================
