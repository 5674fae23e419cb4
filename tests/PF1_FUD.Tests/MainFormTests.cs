/*
 * Drives MainForm through its private fields, with firmware images written into the running
 * program's folder and, for the find and update jobs, a Pf1Device bound to /dev/ttyACM0. Every
 * .bin in that folder is deleted before and after each test, so an image never reaches the next
 * test's startup. Each test writes what startup should find, starts the form, waits for the
 * startup task, then clicks and waits again.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using PF1_FUD;
using Xunit;

/// <summary>
/// The updater's jobs through its window, as Program.Main runs it: the worker runs the task a
/// button sets, and the GUI timer copies the outcome to the label and the buttons.
/// </summary>
public class MainFormTests : IDisposable
{
    /// <summary>
    /// Left null by tests that need no window or no device; Dispose skips whichever is null.
    /// </summary>
    MainForm form;
    Pf1Device device;

    public MainFormTests()
    {
        TestSupport.DeleteImages();
    }

    public void Dispose()
    {
        form?.Dispose();
        device?.Dispose();
        TestSupport.DeleteImages();
    }

    Label Message => TestSupport.Field<Label>(form, "user_msg_label");
    Button FindButton => TestSupport.Field<Button>(form, "find_pf1_button");
    Button UpdateButton => TestSupport.Field<Button>(form, "update_pf1_button");
    Task_Manager Tasks => TestSupport.Field<Task_Manager>(form, "task_mgr");
    StatusLog Log => TestSupport.Field<StatusLog>(form, "status_log");

    /// <summary>
    /// Waits for the task under way to end and for the GUI timer to show its outcome; the timer
    /// turns the buttons back on at most one tick after the label.
    /// </summary>
    void WaitForTask(int timeout_ms)
    {
        // The label must already show the task's message, not just the task be idle; on a timeout
        // the failure text shows the last message reached.
        Assert.True(TestSupport.PumpUntil(() => Tasks.task == MAIN_TASK.IDLE && Message.Text == Tasks.user_msg, timeout_ms), "task still running: " + Tasks.user_msg);
        // The condition never holds, so this only pumps messages for 400 ms while the buttons
        // catch up.
        TestSupport.PumpUntil(() => false, 400);
    }

    void Start()
    {
        form = new MainForm();
        form.Show();
        WaitForTask(20000);
    }

    void Click(Button button, int timeout_ms)
    {
        // Checked before the click so that a disabled button fails the test here rather than in a
        // later wait.
        Assert.True(button.Enabled);
        button.PerformClick();
        WaitForTask(timeout_ms);
    }

    static string ReadShared(string path)
    {
        // ReadWrite sharing lets this read a log file that the status log may still hold open for
        // writing.
        using (StreamReader reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            return reader.ReadToEnd();
    }

    [Fact]
    public void Startup_ReadsTheVersionOfTheImageBesideTheProgram()
    {
        // Written before Start, because startup is when the form looks for the image.
        TestSupport.WriteImage(TestSupport.ExeDir, "PF1_V1.02.03.bin", "SRFT1 V1.02.03");

        Start();

        Assert.Equal("This tool will update your PF1 Firmware to V1.02.03\r\n\r\nStart by Connecting your PF1 via USB and Click - Find PF1", Message.Text);
        Assert.True(FindButton.Enabled);
        Assert.False(UpdateButton.Enabled);
    }

    [Fact]
    public void Startup_WithoutAnImage_IsAFatalErrorWithBothButtonsOff()
    {
        Start();

        Assert.Equal("Fatal Error - Firmware Binary not Found", Message.Text);
        Assert.False(FindButton.Enabled);
        Assert.False(UpdateButton.Enabled);
    }

    [Theory]
    [InlineData(479232, "SRFT1 V1.02.035", "V1.02.03")] // only 14 bytes are read, so a longer version is cut
    [InlineData(479231, "SRFT1 V1.02.03", "")]          // not the size of a PF1 image
    [InlineData(479232, "SRFT2 V1.02.03", "")]          // not the marker the version must follow
    public void Startup_TakesTheVersionAfterTheMarkerAtByte65536OfAnImageOfTheRightSize(int size, string text, string version)
    {
        // An empty expected version means the image is refused: no version, bin_file_found false
        // and Find left off; 479232 is the size WriteImage uses by default.
        TestSupport.WriteImage(TestSupport.ExeDir, "PF1.bin", text, size);

        Start();

        Assert.Equal(version, Tasks.bin_file_ver);
        Assert.Equal(version != "", Tasks.bin_file_found);
        Assert.Equal(version != "", FindButton.Enabled);
    }

    [Fact]
    public void Startup_PassesOverAnImageOfTheRightSizeWithoutAVersion()
    {
        // Right size but no marker: startup must pass over it and still take b.bin.
        TestSupport.WriteImage(TestSupport.ExeDir, "a.bin", "no version here");
        string good = TestSupport.WriteImage(TestSupport.ExeDir, "b.bin", "SRFT1 V2.00.01");

        Start();

        Assert.Equal("V2.00.01", Tasks.bin_file_ver);
        Assert.Equal(Path.GetFileName(good), Path.GetFileName(Tasks.bin_file));
    }

    [Fact]
    public void Details_ShowsTheLogInItsWindowAndItsLogFile()
    {
        TestSupport.WriteImage(TestSupport.ExeDir, "PF1.bin", "SRFT1 V1.02.03");
        Start();

        TestSupport.Field<Button>(form, "details_button").PerformClick();

        Form window = TestSupport.Field<Form>(Log, "form");
        DataGridView table = TestSupport.Field<DataGridView>(Log, "table");
        // Rows 2 and 3 hold the startup heading and its first step; the log file gets the same
        // heading after a space, dash and space.
        Assert.True(TestSupport.PumpUntil(() => window.Visible && table.Rows[2].Cells[0].Value as string == "--- STARTUP ---", 5000));
        Assert.Equal("-Find Firmware Binary-", table.Rows[3].Cells[0].Value);
        string log_file = Log.Logs_Path_Get() + TestSupport.Field<DebugLogFile>(Log, "debug_log_file").Logs_Filename_Get() + ".log";
        Assert.Contains(" - --- STARTUP ---", ReadShared(log_file));
    }

    [Fact]
    public void Find_ReportsAnUpToDatePF1()
    {
        TestSupport.WriteImage(TestSupport.ExeDir, "PF1.bin", "SRFT1 V1.02.03");
        // The device reports the image's own version, so Find sees nothing to update; Plug is what
        // makes it answer on /dev/ttyACM0.
        device = new Pf1Device("PF1-0042", "V1.02.03").Plug();
        Start();

        Click(FindButton, 30000);

        Assert.Equal("A PF1 was Found\r\nS/N PF1-0042\r\nFW V1.02.03\r\n\r\nNo Action needed - Your PF1 is up-to-date", Message.Text);
        Assert.Equal("/dev/ttyACM0", Tasks.pf1_comport);
        Assert.False(UpdateButton.Enabled);
        Assert.True(FindButton.Enabled);
    }

    [Fact]
    public void Update_InvokesTheBootloaderAndFailsWhenNoDriveMounts()
    {
        TestSupport.WriteImage(TestSupport.ExeDir, "PF1.bin", "SRFT1 V1.02.03");
        // An older version on the device, so Find offers the update and turns its button on.
        device = new Pf1Device("PF1-0042", "V1.01.00").Plug();
        Start();
        Click(FindButton, 30000);
        Assert.Equal("A PF1 was Found\r\nS/N PF1-0042\r\nFW V1.01.00\r\n\r\nYou should update to V1.02.03", Message.Text);

        int ui_thread = Thread.CurrentThread.ManagedThreadId, colour_thread = 0;
        // Records the thread that sets the label's colour, so the check below can compare it with
        // the test's UI thread.
        Message.ForeColorChanged += (sender, e) => colour_thread = Thread.CurrentThread.ManagedThreadId;

        Click(UpdateButton, 30000);

        // No drive mounts during the test, so after the bootloader is invoked the write step
        // fails.
        Assert.Equal("Firmware write FAILED", Message.Text);
        Assert.Equal(Color.Red, Message.ForeColor);
        Assert.Equal(ui_thread, colour_thread); // the worker's tasks change controls on the UI thread only
        Assert.Contains("bootloader invoked", device.Record);
        Assert.True(Tasks.bootloader_invoked);
    }

    [Fact]
    public void Find_WithNoPF1_TellsTheStepsToTryAgain()
    {
        TestSupport.WriteImage(TestSupport.ExeDir, "PF1.bin", "SRFT1 V1.02.03");
        // No device is plugged, so the search ends without a PF1.
        Start();

        Click(FindButton, 30000);

        Assert.StartsWith("Unable to find PF1\r\n\r\nFollow these steps to try again:\r\n1. Disconnect PF1 USB", Message.Text);
        Assert.False(Tasks.pf1_found);
    }

    [Fact]
    public void WriteBinaryToPF1_CopiesTheImageOntoTheMountedDrive()
    {
        string drive = Path.Combine(Path.GetTempPath(), "pf1_drive_" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(drive);
        string image = TestSupport.WriteImage(TestSupport.ExeDir, "PF1.bin", "SRFT1 V1.02.03");
        Start();
        // The mount path is set by hand, skipping Find and Update, so Write_Binary_To_PF1 copies
        // the image straight into the temp folder under its own name.
        Tasks.mounted_path = drive;

        Assert.True((bool)TestSupport.Call(form, "Write_Binary_To_PF1"));

        Assert.Equal(File.ReadAllBytes(image), File.ReadAllBytes(Path.Combine(drive, "PF1.bin")));
        Directory.Delete(drive, true);
    }
}
