/*
 * Exercises the registration UI and helpers of the ElroTia.ElroTiaReg library against a Registrar
 * from NewRegistrar. Each Registrar gets a fresh temporary data folder, so no test sees what
 * another stored. UI tests host controls on real Windows Forms forms. They drive the controls by
 * finding child controls by name with Find, or by calling a private handler through reflection.
 * Code that would block in a modal message box runs inside MessageBoxCaptions, which closes each
 * box from a timer and returns the captions for the test to compare.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ElroTia.AlraDex;
using ElroTia.ElroTiaReg;
using Xunit;

namespace MemPro.Tests
{
    public class ElroTiaRegTests
    {
        /// <summary>
        /// Each call builds a new folder name from a GUID under the temp path, so registrations
        /// written to disk by one test are never read by another. The other arguments are fixed
        /// values passed by position to the Registrar constructor.
        /// </summary>
        private static Registrar NewRegistrar()
        {
            string data_folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            return new Registrar("MemPro", "1.6.3.0", "https://www.examplevendor.example/mempro/Purchase.htm",
                "https://www.examplevendor.example/Register.htm", "https://www.examplevendor.example/Unregister.htm",
                "https://www.examplevendor.example/elrotiareg/v2/", "https://www.examplevendor.example/update.php",
                30, 3, data_folder, RegistrationMode.Disk, new[] { "Basic", "Professional" }, RegistryMode.User,
                ElevationMode.Disallowed, true, "8431", new BRIVOBEXCoreCLR.CallbackLog());
        }

        // Runs action on this thread; every message box it opens is closed at once and its caption
        // returned, so no test waits on a box.
        private static List<string> MessageBoxCaptions(Action action)
        {
            var captions = new List<string>();
            // A Windows Forms timer ticks on this thread's message loop. A modal message box keeps
            // that loop pumping, so the tick handler runs while action is blocked inside the box.
            var timer = new Timer { Interval = 50 };
            timer.Tick += (sender, e) =>
            {
                // The matches are copied with ToList first because closing a form changes
                // Application.OpenForms during the loop. Boxes are recognised only by the name of
                // their runtime type.
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                {
                    captions.Add(form.Text);
                    form.Close();
                }
            };
            timer.Start();
            // The finally disposes the timer even when action throws, so no tick outlives the call
            // and closes a form opened later.
            try { action(); }
            finally { timer.Dispose(); }
            return captions;
        }

        private static T Find<T>(Control parent, string name) where T : Control
        {
            // Searches all descendants. Indexing [0] throws when no control has the name, which
            // fails the test instead of yielding null.
            return (T)parent.Controls.Find(name, true)[0];
        }

        [Fact]
        public void RegistrationControlAcceptsNoKeyTheRegistrarRefuses()
        {
            Registrar registrar = NewRegistrar();
            using (var form = new Form())
            {
                var control = new RegistrationControl();
                form.Controls.Add(control);
                bool website_registered = false;
                control.RegisterViaWebsiteButtonClicked += (name, key, code) => website_registered = true;
                // The key goes in mixed case and comes back lower-cased in KeyValue. This
                // registrar does not accept the name and key pair, so submit is disabled and the
                // invalid-key label shows.
                control.Initialise(registrar, "a@b.c", "ABCDE-fghij-klmno-pqrst-uvwxy", null);
                form.Show();

                Assert.Equal("abcde-fghij-klmno-pqrst-uvwxy", control.KeyValue);
                Assert.False(Find<Button>(control, "m_SubmitButton").Enabled);
                Assert.True(Find<Label>(control, "m_InvalidKeyLabel").Visible);

                // A half-typed key is not yet called invalid.
                Find<TextBox>(control, "m_KeyTextBox5").Text = "uvw";
                Assert.False(Find<Label>(control, "m_InvalidKeyLabel").Visible);

                // The web site link checks the pair again and stops at a warning.
                MethodInfo link_clicked = typeof(RegistrationControl).GetMethod("RegisterViaWebsiteClicked", BindingFlags.Instance | BindingFlags.NonPublic);
                // Exactly one box, captioned FastFind, must appear, and the website event must not
                // fire.
                Assert.Equal(new[] { "FastFind" }, MessageBoxCaptions(() => link_clicked.Invoke(control, new object[] { null, null })));
                Assert.False(website_registered);
            }

            // A key that is not five groups leaves the placeholders, which are not called invalid.
            using (var form = new Form())
            {
                var control = new RegistrationControl();
                form.Controls.Add(control);
                control.Initialise(registrar, "a@b.c", "abcde-fghij", null);
                form.Show();
                Assert.Equal("00000-00000-00000-00000-00000", control.KeyValue);
                Assert.False(Find<Label>(control, "m_InvalidKeyLabel").Visible);
            }
        }

        [Fact]
        public void RegisterViaWebsiteFormShowsTheCodeAndReturnsTheAnswer()
        {
            Registrar registrar = NewRegistrar();
            // The registrar derives the code from the name and key, and the form must display
            // exactly that string.
            string code = registrar.GetRegisterViaWebsiteCode("a@b.c", "abcde-fghij-klmno-pqrst-uvwxy");
            using (var form = new RegisterViaWebsiteForm(registrar.RegisterWebsite, code, null))
            {
                // ShowDialog blocks until the form closes. So the answer is typed and the accept
                // button pressed from the Shown handler, which runs inside the dialog's own
                // message loop.
                form.Shown += (sender, e) =>
                {
                    Find<TextBox>(form, "m_ReturnCodeTextBox").Text = " 12345 ";
                    ((Button)form.AcceptButton).PerformClick();
                };
                Assert.Equal(DialogResult.OK, form.ShowDialog());
                Assert.Equal(code, Find<TextBox>(form, "m_CodeTextBox").Text);
                // ReturnCode keeps the surrounding spaces, so any trimming is left to whoever
                // reads it.
                Assert.Equal(" 12345 ", form.ReturnCode);
            }
        }

        [Fact]
        public void UpdateInstallerReportsAFailedDownload()
        {
            using (var main_form = new Form())
            {
                main_form.Show();
                string error = null;
                bool progress_shown = false;
                // InstallUpdate blocks this thread until it returns. A 10 ms timer therefore
                // checks, while the call is still running, whether a form captioned Downloading is
                // open.
                var timer = new Timer { Interval = 10 };
                timer.Tick += (sender, e) => progress_shown |= Application.OpenForms.Cast<Form>().Any(f => f.Text == "Downloading");
                timer.Start();
                // The .example host cannot be reached, so the call returns false and puts the
                // reason in error through ref.
                bool installed = new UpdateInstaller().InstallUpdate(main_form, NewRegistrar(), "https://www.examplevendor.example/MemPro_setup.exe", ref error);
                timer.Dispose();

                Assert.False(installed);
                Assert.True(progress_shown);
                Assert.Contains("Unable to connect", error);
                // No installer was started, so the program stays open.
                Assert.True(main_form.Visible);
            }
        }

        [Fact]
        public void VerifyFailureWarnsOnlyAfterAnEarlierVerifyWithTheLocalServer()
        {
            Registrar registrar = NewRegistrar();
            // This registrar never verified with a local server: no warning for any result.
            Assert.Empty(MessageBoxCaptions(() =>
            {
                // A connection failure and an unregistered answer are both passed in. The list is
                // empty only if neither call opens a box.
                VerifyResultHandler.Handle(VerifyRegistrationResult.FailedConnect, registrar);
                VerifyResultHandler.Handle(VerifyRegistrationResult.Unregistered, registrar);
            }));
        }
    }
}
