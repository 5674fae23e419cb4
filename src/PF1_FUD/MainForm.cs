/*
 * Drives the updater's window: button clicks and a 250 ms GUI timer run on the UI thread, while a
 * background worker loops over task_mgr.task and runs the startup, find and update tasks. The two
 * sides share state only through task_mgr, and the worker hands its control changes to the UI
 * thread through its progress report. Clicks set task and disable the buttons; the worker
 * performs the task, writes progress into user_msg and resets task to IDLE; the timer copies
 * user_msg to the label and re-enables buttons once the task is IDLE. Startup locates the image
 * and its version, Find reads the device's version over its port, and Update invokes the
 * bootloader, waits for its drive and copies the image.
 */
using System;
using System.Drawing;
using System.Text;
using System.Web;
using System.Windows;
using System.Windows.Forms;
using System.Data;
using System.IO;
using System.IO.Ports;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Timers;
using System.Threading;

namespace PF1_FUD
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// InitializeComponent must run first because Constructor loads the logo into
        /// logo_pictureBox, which the designer code creates.
        /// </summary>
        public MainForm()
        {
            InitializeComponent();
            Constructor();
        }

        /// <summary>
        /// Builds the shared objects before starting the worker, since TasksThread_DoWork reads
        /// task_mgr and pf1_port as soon as it runs.
        /// </summary>
        void Constructor() //.ctor
        {
            status_log = new StatusLog("PF1_FUD", 300);
            task_mgr = new Task_Manager();
            pf1_port = new PF1Port();
            tasks_thread = new Custom_BackgroundWorker(this, TasksThread_DoWork, TasksThread_ProgressChanged, TasksThread_RunWorkerCompleted);

            tasks_thread.RunWorkerAsync();
            Utils_Graphics.PictureBox_LoadFromResx("CSM_MSVS_Library", "Priledor_Logo_Colour", logo_pictureBox);
        }

        /// <summary>
        /// Called from Dispose. Requests the worker's abort and waits for its current task to end
        /// before disposing the port, worker and log; the worker loop checks that request only
        /// after finishing its current task, and then no longer touches the port.
        /// </summary>
        void Destructor() //.dtor
        {
            tasks_thread.Custom_AbortRequest();
            while (task_mgr.task != MAIN_TASK.IDLE)
                Thread.Sleep(10);
            pf1_port?.Dispose();
            tasks_thread?.Dispose();
            status_log?.Dispose();
        }

        /// <summary>
        /// Runs for the form's lifetime. Each pass reads task_mgr.task, runs the matching task to
        /// completion and sets task back to IDLE, which is how the GUI timer learns the work is
        /// done. An IDLE pass goes straight to the abort check, so the loop ends only when an abort
        /// has been requested.
        /// </summary>
        void TasksThread_DoWork() //BackgroundWorker.DoWork
        {
            while (true)
            {
                try
                {
                    switch (task_mgr.task)
                    {
                        case MAIN_TASK.IDLE:
                            break;
                        case MAIN_TASK.STARTUP:
                            Task_Startup();
                            task_mgr.task = MAIN_TASK.IDLE;
                            break;
                        case MAIN_TASK.PF1_FIND:
                            Task_PF1_Find();
                            task_mgr.task = MAIN_TASK.IDLE;
                            break;
                        case MAIN_TASK.PF1_UPDATE:
                            Task_PF1_Update();
                            task_mgr.task = MAIN_TASK.IDLE;
                            break;
                        default:
                            task_mgr.task = MAIN_TASK.IDLE;
                            break;
                    }

                    if (tasks_thread.Custom_WasAbortRequested() == true)
                        break;
                }
                catch (Exception e)
                {
                    // A task that throws is ended as well, so it is not run again, and the next
                    // pass checks for an abort; the loop keeps running after the message box.
                    task_mgr.task = MAIN_TASK.IDLE;
                    string str = e.Message;
                    MessageBox.Show("Error: " + str);
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread the control change that Gui_Do handed over from the worker.
        /// </summary>
        void TasksThread_ProgressChanged() //BackgroundWorker.ProgressChanged
        {
            ((Action)tasks_thread.custom_user_state)();
        }

        /// <summary>
        /// Controls may only be changed on the UI thread that made them, so the worker's tasks pass
        /// such changes on through the worker's progress report.
        /// </summary>
        void Gui_Do(Action action)
        {
            tasks_thread.ReportProgress(0, action);
        }

        void TasksThread_RunWorkerCompleted() //BackgroundWorker.RunWorkerCompleted
        {
        }

        /// <summary>
        /// Builds the opening message from the version found by Firmware_Binary_Find. On failure
        /// both buttons are disabled and bin_file_found stays false, so the GUI timer never
        /// re-enables Find PF1.
        /// </summary>
        void Task_Startup()
        {
            status_log.Add("--- STARTUP ---");

            if (Firmware_Binary_Find() == true)
            {
                task_mgr.user_msg = "This tool will update your PF1 Firmware to " + task_mgr.bin_file_ver;
                task_mgr.user_msg += ("\r\n\r\nStart by Connecting your PF1 via USB and Click - Find PF1");
            }
            else
            {
                Gui_Do(() => update_pf1_button.Enabled = false);
                Gui_Do(() => find_pf1_button.Enabled = false);
                task_mgr.user_msg = "Fatal Error - Firmware Binary not Found";
            }
        }

        void Task_PF1_Find()
        {
            status_log.Add("--- PF1 FIND ---");

            Gui_Do(() => user_msg_label.ForeColor = Color.Black);
            task_mgr.user_msg = "Searching for PF1...";

            // Short-circuit &&: PF1_Info_Get runs only once a port has been found, and supplies
            // the serial number and version shown below.
            if ((PF1_Comport_Find() == true) && (PF1_Info_Get() == true))
            {
                task_mgr.user_msg = "A PF1 was Found";
                task_mgr.user_msg += ("\r\nS/N " + task_mgr.pf1_sn);
                task_mgr.user_msg += ("\r\nFW " + task_mgr.pf1_fw_ver);

                // Exact string comparison, so any difference offers an update, including an older
                // image or a different spelling: image V1.2 against device V1.2.0 sets
                // pf1_update_available to true.
                if (task_mgr.bin_file_ver == task_mgr.pf1_fw_ver)
                {
                    task_mgr.user_msg += "\r\n\r\nNo Action needed - Your PF1 is up-to-date";
                    task_mgr.pf1_update_available = false;
                }
                else
                {
                    task_mgr.user_msg += ("\r\n\r\nYou should update to " + task_mgr.bin_file_ver);
                    task_mgr.pf1_update_available = true;
                }
            }
            else
            {
                // When no device answers on a port, a bootloader drive left mounted by an earlier
                // attempt is looked for and, if present, the image is copied onto it.
                task_mgr.user_msg = "Checking for previously mounted bootloader...";

                if (Bootloader_CheckFor_DriveMount() == true)
                {
                    if (Write_Binary_To_PF1() == true)
                    {
                        task_mgr.user_msg = "A previously mounted bootloader was Recovered\r\n\r\n" +
                                            "1. Disconnect PF1 USB\r\n" +
                                            "2. Reconnect PF1 USB\r\n" +
                                            "3. Wait a few seconds\r\n" +
                                            "4. Click - Find PF1";
                    }
                    else
                    {
                        Gui_Do(() => user_msg_label.ForeColor = Color.Red);
                        task_mgr.user_msg = "Firmware write FAILED";
                    }
                }
                else
                {
                    task_mgr.user_msg = "Unable to find PF1\r\n\r\nFollow these steps to try again:\r\n" +
                                        "1. Disconnect PF1 USB\r\n" +
                                        "2. Reconnect PF1 USB\r\n" +
                                        "3. Wait a few seconds\r\n" +
                                        "4. Click - Find PF1";
                }
            }
        }

        /// <summary>
        /// Relies on pf1_found and pf1_comport from an earlier Find, since the update button is
        /// only enabled after one. The bootloader is invoked, then the drive it mounts is polled
        /// before the image is written.
        /// </summary>
        void Task_PF1_Update()
        {
            status_log.Add("--- PF1 UPDATE ---");

            Gui_Do(() => user_msg_label.ForeColor = Color.Black);
            task_mgr.user_msg = "Writing PF1 Firmware...";

            Bootloader_Invoke();
            // Polling budget: the drive is checked at 0, 1, 2, 3 and 4 seconds; after the fifth
            // one-second sleep timeout_ms reaches 0 and the loop stops. A mount seen at the 3 s
            // check leaves timeout_ms at 2000, so the write goes ahead. Each sleep appends a dot
            // to the message as progress.
            int timeout_ms = 5000;

            while (Bootloader_CheckFor_DriveMount() == false)
            {
                Thread.Sleep(1000);
                timeout_ms = timeout_ms - 1000;
                task_mgr.user_msg = (task_mgr.user_msg + ".");

                if (timeout_ms <= 0)
                    break;
            }

            // timeout_ms above zero means the loop ended because the drive appeared.
            if (timeout_ms > 0)
            {
                Thread.Sleep(1000);
                task_mgr.user_msg = (task_mgr.user_msg + ".");

                if (Write_Binary_To_PF1() == true)
                {
                    Gui_Do(() => user_msg_label.ForeColor = Color.Green);
                    task_mgr.user_msg = "Write was SUCCESSFULL\r\n\r\nFollow these steps to complete the process:\r\n" +
                                        "1. Disconnect PF1 USB\r\n" +
                                        "2. Reconnect PF1 USB\r\n" +
                                        "3. Wait a few seconds\r\n" +
                                        "4. Click - Find PF1";
                }
                else
                {
                    Gui_Do(() => user_msg_label.ForeColor = Color.Red);
                    task_mgr.user_msg = "Firmware write FAILED";
                }
            }
            else
            {
                Gui_Do(() => user_msg_label.ForeColor = Color.Red);
                task_mgr.user_msg = "Firmware write FAILED";
            }
        }

        /// <summary>
        /// Scans the executable's folder for .bin files and takes the first one that is exactly
        /// 479232 bytes and whose version text matches. A file of that size without a match is
        /// passed over and the scan continues. The results are cleared first, so a failed search
        /// leaves bin_file_ver empty.
        /// </summary>
        bool Firmware_Binary_Find()
        {
            string[] bin_file_list = null;
            string bin_filename = null;
            FileKeepPath keep_path = FileKeepPath.YES;
            FileKeepExt keep_ext = FileKeepExt.YES;
            FileInfo FI = null;
            byte[] binary = null;
            string file_data = null;
            Regex regex = null;
            Match regex_match = null;

            status_log.Add("-Find Firmware Binary-");
            task_mgr.bin_file_found = false;
            task_mgr.bin_file = "";
            task_mgr.bin_file_ver = "";

            bin_file_list = Utils_File.Filename_GetList(Path.GetDirectoryName(Application.ExecutablePath) + "\\", "bin", keep_path, keep_ext);

            foreach (string filename in bin_file_list)
            {
                bin_filename = filename;
                FI = new System.IO.FileInfo(bin_filename);

                if (FI.Length == 479232) //If this is the file we're looking for, a valid PF1 binary will be 479,232 bytes.
                {
                    task_mgr.bin_file = bin_filename;

                    status_log.Add("FOUND - " + bin_filename);

                    binary = Utils.File_Binary_ReadAll(task_mgr.bin_file);
                    // Only 14 bytes are decoded, so the marker the regex looks behind for, its
                    // space and the version must all fit: marker plus space take 6 bytes, leaving
                    // 8, as in a version V1.02.03, which the regex returns. A longer version is
                    // cut at byte 14 and only its leading part matches.
                    file_data = Encoding.ASCII.GetString(binary, 65536, 14); //Convert the file to a string starting at 65,536 bytes. 14bytes should be enough to string match 'VERSION' description.
                    regex = new Regex(@"(?<=SRFT1\s)V\d+(?:\.\d+)*");
                    regex_match = regex.Match(file_data);

                    if (regex_match.Success == true)
                    {
                        task_mgr.bin_file_found = true;
                        task_mgr.bin_file_ver = regex_match.Value;
                        return true;
                    }
                }
            }

            status_log.Add("ERROR - Unable to find suitable binary file");
            return false;
        }

        /// <summary>
        /// Asks each serial port in turn for the firmware version. The first port that answers is
        /// the PF1's and is left open for the commands that follow; the port is closed before each
        /// try, so a port left open by an earlier run is opened afresh.
        /// </summary>
        bool PF1_Comport_Find()
        {
            status_log.Add("-Find PF1 Comport-");
            task_mgr.pf1_found = false;
            task_mgr.pf1_comport = "";

            foreach (string comport in SerialPort.GetPortNames())
            {
                status_log.Add("Trying " + comport);
                pf1_port.Close();
                pf1_port.Com_Write_Force(comport);

                if ((pf1_port.Port_Open_Test() == true) && (PF1_Command_Send("FW_VERSION_READ") != null))
                {
                    task_mgr.pf1_found = true;
                    task_mgr.pf1_comport = comport;

                    status_log.Add("FOUND at " + comport);
                    return true;
                }
            }

            status_log.Add("PF1 not found on any Comport");
            return false;
        }

        /// <summary>
        /// Reads the serial number and firmware version of the PF1 that PF1_Comport_Find found;
        /// pf1_info_got is set only when both were read.
        /// </summary>
        bool PF1_Info_Get()
        {
            status_log.Add("-Get PF1 Info-");

            task_mgr.pf1_info_got = false;
            task_mgr.pf1_sn = PF1_Command_Send("SN_READ_USER");
            task_mgr.pf1_fw_ver = PF1_Command_Send("FW_VERSION_READ");

            if ((task_mgr.pf1_sn != null) && (task_mgr.pf1_fw_ver != null))
            {
                task_mgr.pf1_info_got = true;
            }

            return task_mgr.pf1_info_got;
        }

        /// <summary>
        /// Sends one command on the port set last and waits while the port is RX_BUSY. Returns the
        /// reply's parameter text, or null when no good reply came.
        /// </summary>
        string PF1_Command_Send(string cmd)
        {
            string rx_data = null;

            status_log.Add("Tx - " + cmd);
            pf1_port.Tx_Command(cmd);

            while (pf1_port.Status() == PP_STATUS.RX_BUSY)
            {
                Thread.Sleep(10);
            }

            rx_data = pf1_port.Rx_Data_Read();
            status_log.Add("Rx - " + ((rx_data != null) ? rx_data : "no reply"));
            return rx_data;
        }

        /// <summary>
        /// Copies the firmware image, under its own name, onto the bootloader's drive at
        /// mounted_path.
        /// </summary>
        bool Write_Binary_To_PF1()
        {
            status_log.Add("-Write Binary to PF1-");

            if (Utils_File.File_Copy(task_mgr.bin_file, task_mgr.mounted_path) == true)
            {
                status_log.Add("WRITTEN to " + task_mgr.mounted_path);
                return true;
            }

            status_log.Add("ERROR - Unable to write the binary to " + task_mgr.mounted_path);
            return false;
        }

        /// <summary>
        /// After forcing the port name and confirming the port opens, sends the bootloader command
        /// and waits for the port to leave RX_BUSY; any non-null reply counts as success and
        /// sets bootloader_invoked.
        /// </summary>
        bool Bootloader_Invoke()
        {
            status_log.Add("-Bootloader Invoke-");
            task_mgr.bootloader_invoked = false;

            if (task_mgr.pf1_found == true)
            {
                pf1_port.Com_Write_Force(task_mgr.pf1_comport);

                if (pf1_port.Port_Open_Test() == true)
                {
                    pf1_port.Tx_Command("INVOKE_BOOTLOADER");

                    while (pf1_port.Status() == PP_STATUS.RX_BUSY)
                    {
                        //Loop while waiting for Response...
                    }

                    string rx_data = pf1_port.Rx_Data_Read();

                    if (rx_data != null)
                    {
                        task_mgr.bootloader_invoked = true;
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// State is cleared before the lookup, so a miss leaves pf1_mounted false and mounted_path
        /// empty. The drive is identified only by its volume label; a null or empty root path both
        /// count as not found.
        /// </summary>
        bool Bootloader_CheckFor_DriveMount()
        {
            string mounted_path = null;

            status_log.Add("-Check for Drive Mount-");

            task_mgr.pf1_mounted = false;
            task_mgr.mounted_path = "";
            mounted_path = Utils.Drives_GetRootDirectory_By_VolumeLabel("CRP DISABLE");

            if ((mounted_path != null) && (mounted_path != ""))
            {
                task_mgr.pf1_mounted = true;
                task_mgr.mounted_path = mounted_path;

                status_log.Add("FOUND at " + task_mgr.mounted_path);
                return true;
            }
            else
            {
                status_log.Add("Bootloader Drive mount not found");
                return false;
            }
        }

        /// <summary>
        /// Runs on the UI thread every 250 ms. The label is rewritten only when the text changed.
        /// Buttons are only ever enabled here, and only while the worker is IDLE; clicks and
        /// Task_Startup do the disabling, so a button stays greyed until the task it started
        /// finishes.
        /// </summary>
        private void gui_timer_Tick(object sender, EventArgs e)
        {
            string user_msg = task_mgr.user_msg;

            if (user_msg_label.Text != user_msg)
            {
                user_msg_label.Text = task_mgr.user_msg;
            }

            switch (task_mgr.task)
            {
                case MAIN_TASK.IDLE:

                    // Update needs both a found device and a version mismatch.
                    if ((task_mgr.pf1_found == true) && (task_mgr.pf1_update_available == true))
                    {
                        update_pf1_button.Enabled = true;
                    }

                    if (task_mgr.bin_file_found == true)
                    {
                        find_pf1_button.Enabled = true;
                    }

                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// One handler for all three buttons, told apart by sender. Find and Update disable both
        /// buttons before setting task, so no second task can be queued until the worker resets
        /// task to IDLE and the timer re-enables them. Details only opens the log window and leaves
        /// the task untouched.
        /// </summary>
        private void Any_Button_Click(object sender, EventArgs e)
        {
            if (sender == find_pf1_button)
            {
                update_pf1_button.Enabled = false;
                find_pf1_button.Enabled = false;
                task_mgr.task = MAIN_TASK.PF1_FIND;
            }

            if (sender == update_pf1_button)
            {
                update_pf1_button.Enabled = false;
                find_pf1_button.Enabled = false;
                task_mgr.task = MAIN_TASK.PF1_UPDATE;
            }

            if (sender == details_button)
            {
                status_log.Gui_Show();
            }
        }
    }
}
