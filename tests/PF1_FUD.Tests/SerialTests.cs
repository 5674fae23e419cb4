/*
 * Tests the serial driver's receive modes against a pseudo-terminal the test writes into, the
 * settings window of PF1Port's driver, and the configuration dialog inside a /dev emptied of
 * terminals. PtyFeeder starts a python3 process whose terminal the driver opens; text the test
 * sends is copied to that terminal's other end and arrives at the driver as received bytes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

/// <summary>
/// A pseudo-terminal the test writes into: what Send gives it arrives at the port opened on Path.
/// </summary>
sealed class PtyFeeder : IDisposable
{
    /// <summary>
    /// The script sets the terminal raw so the bytes pass unchanged, prints the terminal's path as
    /// its first output line, then copies its standard input to the master side until input ends.
    /// </summary>
    const string Script = "import os,pty,tty\nm,s=pty.openpty();tty.setraw(s);print(os.ttyname(s),flush=True)\nwhile True:\n d=os.read(0,4096)\n if not d: break\n os.write(m,d)\n";
    readonly Process process = Process.Start(new ProcessStartInfo("python3", "-c \"" + Script + "\"") { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true });

    /// <summary>
    /// Read once, on first use, from that first line; the read waits until the script has printed
    /// it.
    /// </summary>
    public string Path => path ?? (path = process.StandardOutput.ReadLine());
    string path;

    public void Send(string text)
    {
        process.StandardInput.Write(text);
        // Flushed so the text leaves the process's buffer at once instead of waiting for more.
        process.StandardInput.Flush();
    }

    public void Dispose()
    {
        // Killed, since the script only stops when its input ends.
        process.Kill();
        process.WaitForExit();
    }
}

/// <summary>
/// The driver's receive modes. A stream that is still running is closed within the test, because
/// xunit waits for the driver's worker to complete before it ends a test.
/// </summary>
public class SerialDriverTests : IDisposable
{
    readonly PtyFeeder pty = new PtyFeeder();
    readonly SerialDriver driver = new SerialDriver("Receive test");

    public SerialDriverTests()
    {
        driver.Com_Write_Force(pty.Path);
    }

    public void Dispose()
    {
        driver.Dispose();
        pty.Dispose();
    }

    [Fact]
    public void MultipleChunks_HandsOverWhatArrivesAndEndsAtTheTimeout()
    {
        driver.Rx_MultipleChunks_Start(2000, 200, 4);
        pty.Send("ABCDEF");

        // The status leaves NOT_READY when the reception ends; all six bytes must then be in the
        // collected chunks.
        Assert.True(TestSupport.PumpUntil(() => driver.Status() != SD_STATUS.NOT_READY, 5000));
        Assert.Equal(SD_STATUS.READY_TO_USE, driver.Status());
        Assert.Equal("ABCDEF", Utils.Convert_ucArray_SysStr(driver.Rx_GetDataAs_RawChunks()));
    }

    [Fact]
    public void TerminatedStream_QueuesEachTerminatedReplyAndGoesOn()
    {
        string chunk = null;
        driver.Rx_TerminatedStream_Start("\r\n", 0);

        pty.Send("o");  // a reply that arrives in pieces, the first shorter than its terminator
        // Pumps for 300 ms with a condition that never holds, so the first piece is received on
        // its own.
        TestSupport.PumpUntil(() => false, 300);
        pty.Send("ne\r\n");
        // The call gives null until a terminated reply is queued, and the reply keeps its
        // terminator.
        Assert.True(TestSupport.PumpUntil(() => (chunk = driver.Rx_GetDataAs_Terminated_RawChunks()) != null, 5000));
        Assert.Equal("one\r\n", chunk);

        pty.Send("two\r\n");
        Assert.True(TestSupport.PumpUntil(() => (chunk = driver.Rx_GetDataAs_Terminated_RawChunks()) != null, 5000));
        Assert.Equal("two\r\n", chunk);
        // Still NOT_READY: handing over replies does not end the stream.
        Assert.Equal(SD_STATUS.NOT_READY, driver.Status());
        driver.Port_Close();
    }

    [Fact]
    public void Maintenance_BuildsARecordFromEachUnderscoreToTheNext()
    {
        string record = "";
        bool data_ready = false;
        // The flag stays true once an L1_DATA_READY callback has been seen.
        driver.callback_to_parent.add_EventHandler(cmd => data_ready |= (SD_CALLBACK_CMD)cmd == SD_CALLBACK_CMD.L1_DATA_READY);
        // Mono's SerialPort does not implement ReceivedBytesThreshold, which RxStart sets just
        // before its last steps (the driver polls and never uses it), so those steps are taken here.
        Assert.Throws<NotImplementedException>(() => driver.JalratiaL1Maintenance_RxStart());
        typeof(SerialDriver).GetField("jalratia_l1_maintenance_mode", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(driver, true);
        typeof(SerialDriver).GetField("status", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(driver, SD_STATUS.NOT_READY);
        typeof(SerialDriver).GetField("jalratia_l1_maintenance_first_packet", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(driver, true);
        TestSupport.Call(driver, "Thread_Start");

        // The bytes before the first underscore are dropped, and "_DE" waits for an underscore
        // that never comes, so only "_ABC" becomes a record.
        pty.Send("xx_ABC_DE");

        // An empty string means no record is ready yet.
        Assert.True(TestSupport.PumpUntil(() => (record = driver.JalratiaL1Maintenance_GetNextPayloadData()) != "", 5000));
        Assert.Matches(@"^1,\d+,_ABC,1,0$", record);
        Assert.True(data_ready);
        driver.Port_Close();
    }

    [Fact]
    public void SettingsWindow_ShowsThePortListAndGreysTheLockedSettings()
    {
        using (PF1Port port = new PF1Port())
        {
            port.Gui_Show_SerialPort();

            SerialDriver pf1_driver = TestSupport.Field<SerialDriver>(port, "serial_driver");
            Form window = TestSupport.Field<Form>(pf1_driver, "form");
            ComboBox baud = TestSupport.Field<ComboBox>(pf1_driver, "baud_select");
            ComboBox framing = TestSupport.Field<ComboBox>(pf1_driver, "bitprotocol_select");
            ComboBox ports = TestSupport.Field<ComboBox>(pf1_driver, "com_select");
            // The window opens with baud 115200 and framing 8N1, both locked and so disabled.
            Assert.True(TestSupport.PumpUntil(() => window.Visible && baud.Text == "115200" && !baud.Enabled, 5000));
            Assert.Equal(new System.Drawing.Size(370, 150), window.Size);
            Assert.Equal("8N1", framing.Text);
            Assert.False(framing.Enabled);
            // One entry per port, or a single entry when there are none.
            Assert.Equal(Math.Max(1, System.IO.Ports.SerialPort.GetPortNames().Length), ports.Items.Count);
        }
    }
}

/// <summary>
/// SerialDriverConfigForm lists ports through Utils.Comports_GetCurrent, which reads Windows COMn
/// names only, so the machine's serial ports are taken out of the test namespace's /dev while it
/// runs and the list holds "None".
/// </summary>
public class SerialConfigDialogTests : IDisposable
{
    /// <summary>
    /// A field initializer, so the names are captured before the constructor removes every terminal
    /// node.
    /// </summary>
    readonly string[] machine_ports = Directory.GetFiles("/dev", "ttyS*");

    public SerialConfigDialogTests()
    {
        Assert.True(File.ReadAllText("/proc/self/mounts").Contains("pf1dev /dev tmpfs"), "run the tests through stubs/pf1_namespace.sh, as .ci/run does");
        // Each node is unmounted until no mount is left on it, then deleted, so bind mounts
        // stacked on it go too.
        TestSupport.Run("sh", "-c \"for n in /dev/tty*; do while umount -l $n 2>/dev/null; do :; done; rm -f $n; done\"");
    }

    public void Dispose()
    {
        // Each captured name comes back as a bind mount of /dev/null.
        foreach (string port in machine_ports)
            TestSupport.Run("sh", "-c \"touch " + port + " && mount --bind /dev/null " + port + "\"");
    }

    [Fact]
    public void ClosingTheDialog_PublishesTheDecodedSettings_AndLockedOnesShowTheirLock()
    {
        // Baud and retries are locked; the slave address is not, so its lock image stays hidden.
        SD_CFG_LOCKS locks = SD_CFG_LOCKS.BAUDRATE | SD_CFG_LOCKS.RETRIES;
        // A new title each run; 8E2 is expected to decode to even parity and two stop bits.
        using (SerialDriverConfigForm dialog = new SerialDriverConfigForm("Test " + Guid.NewGuid().ToString("N"), new SerialDrv_Config(115200, "8E2", 5, 2000, 3), locks))
        {
            int published = 0;
            dialog.callback_to_parent.add_EventHandler(cmd => published++);
            dialog.Gui_Show();
            Form window = TestSupport.Field<Form>(dialog, "form");
            TestSupport.PumpUntil(() => window.Visible, 5000);

            Assert.False(TestSupport.Field<ComboBox>(dialog, "baudrate_comboBox").Enabled);
            PictureBox baud_lock = TestSupport.Field<PictureBox>(dialog, "baudrate_lock_image");
            Assert.True(baud_lock.Visible);
            Assert.NotNull(baud_lock.Image);
            Assert.False(TestSupport.Field<PictureBox>(dialog, "slave_addr_lock_image").Visible);
            Assert.Equal("None", TestSupport.Field<ComboBox>(dialog, "comport_comboBox").Text);

            // Closing the window publishes the settings once through the callback and hides the
            // window.
            window.Close();

            SerialDrv_Config cfg = dialog.Config_Get();
            Assert.Equal(1, published);
            Assert.False(window.Visible);
            Assert.Equal(115200, cfg.baudrate);
            Assert.Equal(System.IO.Ports.Parity.Even, cfg.parity);
            Assert.Equal(System.IO.Ports.StopBits.Two, cfg.stop_bits);
            Assert.Equal(5, cfg.slave_addr);
            Assert.Equal(2000, cfg.timeout_ms);
            Assert.Equal(3, cfg.retries);
        }
    }
}
