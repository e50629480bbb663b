/*
 * Runs the example installer through Burn inside the test process and checks what it decides.
 * Quiet runs return an exit code and leave files in the install folder. Full-display runs start
 * Burn.Run on a thread of their own, poll until the ExampleForm's panel has moved past Initialise,
 * read it, then close the window so that thread can end. The error tests call the
 * IBootstrapperApplication callbacks directly from another thread and answer the message box
 * through Application.OpenForms. Each test owns a fresh folder under the temp path, which Dispose
 * deletes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using AlvoZo;
using BurnHost;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Xunit;

namespace MemPro.Tests
{
    // AlvoZo's decisions, with the example installer run by the Burn stand-in as burn.exe runs it.
    public class AlvoZoTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own GUID-named folder,
        /// and Dispose removes only that test's files.
        /// </summary>
        private readonly string m_Dir = Path.Combine(Path.GetTempPath(), "AlvoZoTests", Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(m_Dir))
                Directory.Delete(m_Dir, true);
        }

        private string Payload(string file_name = "readme.txt")
        {
            string payload = Path.Combine(m_Dir, "payload");
            Directory.CreateDirectory(Path.Combine(payload, "sub"));
            // The file body is a shell script that writes its arguments to launched.txt in the
            // current folder; Launched runs it, and the other tests only check that it is copied.
            File.WriteAllText(Path.Combine(payload, file_name), "#!/bin/sh\necho \"$@\" > launched.txt\n");
            File.WriteAllText(Path.Combine(payload, "sub", "a.dat"), "a");
            return payload;
        }

        private static void WaitFor(Func<bool> done)
        {
            // Polls at most 200 times with 50 ms sleeps, about 10 s, then asserts, so a condition
            // that never holds fails the test instead of hanging it.
            for (int i = 0; i < 200 && !done(); i++)
                Thread.Sleep(50);
            Assert.True(done());
        }

        // A run with the full display, on its own thread; returns once detect has shown its panel.
        private static Example Open(out Thread thread, params string[] args)
        {
            Burn burn = new Burn();
            thread = new Thread(() => burn.Run(args));
            thread.Start();
            // m_Application and m_Form are set on the run thread and may still be null here; the
            // lifted comparison of a null panel with Initialise is false, so polling simply goes
            // on.
            WaitFor(() => (burn.m_Application as Example)?.m_Form?.m_Panel > InstallerPanel.Initialise);
            return (Example)burn.m_Application;
        }

        private static void Close(Example application, Thread thread)
        {
            // ExampleForm.Show runs the window's message loop on its own STA thread, so Close must
            // be marshalled there with Invoke; the run thread then has 10 s to finish.
            application.m_Form.Invoke((Action)application.m_Form.Close);
            Assert.True(thread.Join(10000));
        }

        private static InstallerPanel DetectedPanel(params string[] args)
        {
            Thread thread;
            Example application = Open(out thread, args);
            // Read before closing, because closing moves the form on.
            InstallerPanel panel = application.m_Form.m_Panel;
            Close(application, thread);
            return panel;
        }

        [Fact]
        public void QuietInstallRepairUninstall()
        {
            string folder = "InstallFolder=" + Path.Combine(m_Dir, "inst"), payload = "Payload=" + Payload();
            string installed = Path.Combine(m_Dir, "inst", "readme.txt");

            Assert.Equal(0, new Burn().Run("-quiet", folder, payload));
            Assert.True(File.Exists(installed));

            // Deleting one installed file lets the repair show that it puts the missing file back.
            File.Delete(installed);
            Assert.Equal(0, new Burn().Run("-quiet", "-repair", folder, payload));
            Assert.True(File.Exists(installed));

            Assert.Equal(0, new Burn().Run("-quiet", "-uninstall", folder));
            // Uninstall removes the install folder itself, not only its contents.
            Assert.False(Directory.Exists(Path.Combine(m_Dir, "inst")));
            // Nothing installed: nothing to remove.
            Assert.Equal(0, new Burn().Run("-quiet", "-uninstall", folder));

            // A folder that can't be written fails the apply, and the failure is the exit code.
            File.WriteAllText(Path.Combine(m_Dir, "file"), "");
            // The folder path runs through a regular file, so it cannot be created and the run
            // must return a negative code.
            Assert.True(new Burn().Run("-quiet", "InstallFolder=" + Path.Combine(m_Dir, "file", "inst"), payload) < 0);
        }

        [Fact]
        public void DetectPicksThePanel()
        {
            string folder = "InstallFolder=" + Path.Combine(m_Dir, "inst"), payload = "Payload=" + Payload();
            // Nothing installed yet, so detect offers Install.
            Assert.Equal(InstallerPanel.Install, DetectedPanel(folder, payload));

            new Burn().Run("-quiet", folder, payload);
            // The same version is now installed, so detect offers Uninstall.
            Assert.Equal(InstallerPanel.Uninstall, DetectedPanel(folder, payload));

            // A newer version installed (a downgrade) leads to the uninstall panel too; an older one to install.
            new Burn().Run("-quiet", folder, payload, "WixBundleVersion=2.0");
            Assert.Equal(InstallerPanel.Uninstall, DetectedPanel(folder, payload));
            Assert.Equal(InstallerPanel.Install, DetectedPanel(folder, payload, "WixBundleVersion=3.0"));

            // Any non-negative status is a success; a failed detect shows the failure panel.
            Thread thread;
            // Detect has already run once for the empty folder; calling the callbacks again on the
            // test thread replays detect with a status the test chooses.
            Example example = Open(out thread, "InstallFolder=" + Path.Combine(m_Dir, "empty"));
            IBootstrapperApplication application = example;
            application.OnDetectBegin(false, 1);
            application.OnDetectComplete(1);
            Assert.Equal(InstallerPanel.Install, example.m_Form.m_Panel);
            // The high bit makes this status negative, which counts as a failed detect.
            application.OnDetectComplete(unchecked((int)0x80004005));
            Assert.Equal(InstallerPanel.InitialiseFailed, example.m_Form.m_Panel);
            Close(example, thread);
        }

        [Fact]
        public void ResolveSourceDownloadsThreeTimesThenGivesUp()
        {
            // The payload folder does not exist, so the engine must resolve the source from
            // PayloadDownload, whose zip is not there yet on the first run.
            string folder = "InstallFolder=" + Path.Combine(m_Dir, "inst"), missing = "Payload=" + Path.Combine(m_Dir, "none");
            string zip = Path.Combine(m_Dir, "payload.zip");
            TextWriter console = Console.Out;
            StringWriter log = new StringWriter();
            // Console output is captured so the download attempts can be counted, and it is
            // restored in the finally block so later tests write to the real console.
            Console.SetOut(log);
            // A clean machine: no download folder left by an earlier run.
            string downloads = Path.Combine(Path.GetTempPath(), "BurnHost");
            if (Directory.Exists(downloads))
                Directory.Delete(downloads, true);
            try
            {
                Assert.True(new Burn().Run("-quiet", folder, missing, "PayloadDownload=" + new Uri(zip)) < 0);
                // Three "Downloading" lines mean three attempts were made before the run gave up.
                Assert.Equal(3, log.ToString().Split('\n').Count(line => line.Contains("Downloading")));

                ZipFile.CreateFromDirectory(Payload(), zip);
                // With the zip in place, the same arguments now succeed, and a.dat under sub shows
                // the archive was unpacked with its folders.
                Assert.Equal(0, new Burn().Run("-quiet", folder, missing, "PayloadDownload=" + new Uri(zip)));
                Assert.True(File.Exists(Path.Combine(m_Dir, "inst", "sub", "a.dat")));
            }
            finally
            {
                Console.SetOut(console);
            }
        }

        private static Result Answer(IBootstrapperApplication application, ErrorType type, int ui_hint, DialogResult answer)
        {
            Result result = Result.None;
            // OnError runs on its own thread because it blocks while its modal message box is
            // open. Retry is passed as the engine's recommendation, which the unmapped button set
            // keeps.
            Thread engine = new Thread(() => result = application.OnError(type, "Payload", 5, "Access is denied.", ui_hint, 0, new string[0], (int)Result.Retry));
            engine.Start();
            if (answer != DialogResult.None)
            {
                Form box = null;
                // The box is found by its caption among the open forms; setting its DialogResult
                // through Invoke, on the box's own thread, closes it and ends the OnError call.
                WaitFor(() => (box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "WiX Toolset")) != null);
                box.Invoke((Action)(() => box.DialogResult = answer));
            }
            // When no box is expected (answer None), the call must return without any input,
            // within 10 s.
            Assert.True(engine.Join(10000));
            return result;
        }

        [Fact]
        public void ErrorAnswersFollowTheUIHint()
        {
            Thread thread;
            Example example = Open(out thread, "InstallFolder=" + Path.Combine(m_Dir, "inst"), "Payload=" + Payload());
            IBootstrapperApplication application = example;
            ExampleForm form = example.m_Form;
            // Taken before the window closes, so the timer can still be checked afterwards.
            AlvoZo.ProgressBar progress = form.Controls.OfType<AlvoZo.ProgressBar>().Single();

            // The low four bits pick the message box buttons, and its answer goes back to the engine.
            Assert.Equal(Result.Yes, Answer(application, ErrorType.Apply, 0x14, DialogResult.Yes));
            // The low four bits of 0x11 are 1, which selects a different button set from 0x14,
            // whose low bits are 4.
            Assert.Equal(Result.Cancel, Answer(application, ErrorType.Apply, 0x11, DialogResult.Cancel));
            // A button set it doesn't map shows OK and keeps the engine's recommendation.
            Assert.Equal(Result.Retry, Answer(application, ErrorType.Apply, 0x15, DialogResult.OK));
            // Proxy and server authentication are retried without asking.
            Assert.Equal(Result.TryAgain, Answer(application, ErrorType.HttpProxyAuthentication, 0x10, DialogResult.None));

            // After the user cancels, every error cancels.
            form.Invoke((Action)(() => form.Controls.OfType<FlowLayoutPanel>().First().Controls.Cast<Button>().Last().PerformClick()));
            // The last button in the flow panel is Cancel; after it is clicked, no box is expected
            // and the error answers Cancel at once.
            Assert.Equal(Result.Cancel, Answer(application, ErrorType.Apply, 0x14, DialogResult.None));
            // and the install stops at its first progress.
            form.Invoke((Action)(() => form.Controls.OfType<FlowLayoutPanel>().First().Controls.Cast<Button>().First().PerformClick()));
            // The first button is Install; because the run is already cancelled, the install fails
            // and the panel becomes InstallFailed.
            WaitFor(() => form.m_Panel == InstallerPanel.InstallFailed);
            Assert.False(File.Exists(Path.Combine(m_Dir, "inst", "readme.txt")));
            Close(example, thread);
            // The progress bar's timer ends with the window.
            Assert.False(((System.Windows.Forms.Timer)typeof(AlvoZo.ProgressBar).GetField("m_Timer", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(progress)).Enabled);
        }

        private string Launched(string launch)
        {
            // Launching after install is tested with BurnHost.exe as a separate mono process, so
            // the launched program really starts from the installed folder.
            string host = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BurnHost.exe");
            string payload = Payload("Tool.exe");
            // The payload is a shell script named Tool.exe, so it needs the execute bit;
            // WixBundleName=Tool makes <inst>/Tool.exe the launch target.
            Process.Start("chmod", "+x " + Path.Combine(payload, "Tool.exe")).WaitForExit();
            // Each call installs to its own folder, named by the length of the launch argument:
            // "-launch:a:b" gives inst11 and "-launch" gives inst7.
            string inst = Path.Combine(m_Dir, "inst" + launch.Length);
            Process run = Process.Start(new ProcessStartInfo("mono", string.Join(" ", host, "-quiet", "InstallFolder=" + inst, "Payload=" + payload, "WixBundleName=Tool", launch)) { UseShellExecute = false });
            run.WaitForExit();
            Assert.Equal(0, run.ExitCode);
            string launched = Path.Combine(inst, "launched.txt");
            // The launched script may still be running after the installer exits, so the test
            // waits until echo's trailing newline is written.
            WaitFor(() => File.Exists(launched) && File.ReadAllText(launched).EndsWith("\n"));
            return File.ReadAllText(launched).Trim();
        }

        [Fact]
        public void LaunchAfterInstall()
        {
            // Everything after the first colon of -launch is handed to <InstallFolder>/<WixBundleName>.exe.
            Assert.Equal("a:b", Launched("-launch:a:b"));
            // With no colon, the script gets no arguments; echo prints an empty line, which trims
            // to "".
            Assert.Equal("", Launched("-launch"));
        }
    }
}
