using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// The tests share the user's config and log folders and one X display, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class TestSupport
{
    public static string RepoRoot
    {
        get
        {
            string dir = Path.GetDirectoryName(typeof(TestSupport).Assembly.Location);
            while (!File.Exists(Path.Combine(dir, "stubs", "pf1_device.py")))
                dir = Path.GetDirectoryName(dir);
            return dir;
        }
    }

    /// <summary>The folder MainForm looks in for the firmware image: the running program's.</summary>
    public static string ExeDir => Path.GetDirectoryName(Application.ExecutablePath);

    public static T Field<T>(object obj, string name) =>
        (T)obj.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(obj);

    public static object Call(object obj, string name, params object[] args) =>
        obj.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(obj, args);

    /// <summary>Runs the message loop until the condition holds or the time is up.</summary>
    public static bool PumpUntil(Func<bool> condition, int timeout_ms)
    {
        Stopwatch watch = Stopwatch.StartNew();
        while (!condition())
        {
            if (watch.ElapsedMilliseconds > timeout_ms)
                return false;
            Application.DoEvents();
            Thread.Sleep(10);
        }
        return true;
    }

    /// <summary>An image of the size MainForm accepts, with marker_and_version at byte 65,536.</summary>
    public static string WriteImage(string dir, string name, string marker_and_version, int size = 479232)
    {
        byte[] image = new byte[size];
        byte[] text = System.Text.Encoding.ASCII.GetBytes(marker_and_version);
        Array.Copy(text, 0, image, 65536, Math.Min(text.Length, size - 65536));
        string path = Path.Combine(dir, name);
        File.WriteAllBytes(path, image);
        return path;
    }

    public static void DeleteImages()
    {
        foreach (string file in Directory.GetFiles(ExeDir, "*.bin"))
            File.Delete(file);
    }

    public static string Run(string file, string arguments)
    {
        using (Process process = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true }))
        {
            string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
            process.WaitForExit();
            Assert.True(process.ExitCode == 0, file + " " + arguments + ": " + output);
            return output;
        }
    }
}

/// <summary>
/// The PF1 device stand-in (stubs/pf1_device.py) on its own pseudo-terminal. Plug() makes it
/// appear as /dev/ttyACM0, which is only done inside stubs/pf1_namespace.sh, as .ci/run runs the
/// tests.
/// </summary>
sealed class Pf1Device : IDisposable
{
    readonly Process process;
    readonly List<string> record = new List<string>();
    bool plugged;

    public string Pty { get; }

    public Pf1Device(string sn, string fw, string options = "")
    {
        process = Process.Start(new ProcessStartInfo("python3", "\"" + Path.Combine(TestSupport.RepoRoot, "stubs", "pf1_device.py") + "\" --sn " + sn + " --fw " + fw + " " + options)
        {
            UseShellExecute = false,
            RedirectStandardOutput = true,
        });
        Pty = process.StandardOutput.ReadLine();
        new Thread(() =>
        {
            string line;
            while ((line = process.StandardOutput.ReadLine()) != null)
                lock (record) record.Add(line);
        }) { IsBackground = true }.Start();
    }

    /// <summary>What the stand-in printed after its terminal's path: each packet received and sent.</summary>
    public string Record
    {
        get { lock (record) return string.Join("\n", record); }
    }

    public Pf1Device Plug()
    {
        Assert.True(File.ReadAllText("/proc/self/mounts").Contains("pf1dev /dev tmpfs"), "run the tests through stubs/pf1_namespace.sh, as .ci/run does");
        TestSupport.Run("sh", "-c \"touch /dev/ttyACM0 && mount --bind " + Pty + " /dev/ttyACM0\"");
        plugged = true;
        return this;
    }

    public void Dispose()
    {
        if (plugged)
            TestSupport.Run("sh", "-c \"umount -l /dev/ttyACM0 && rm /dev/ttyACM0\"");
        process.Kill();
        process.WaitForExit();
        process.Dispose();
    }
}
