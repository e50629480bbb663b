/*
 * Exercises the Registration library through xUnit facts: the key-format check, trial-day
 * arithmetic, the key-value store file, the install check, the registration form and the busy
 * form. Most facts first call Initialise, which sets library-wide static state, so the static
 * calls that follow see that manufacturer and the two registration types. The trial facts instead
 * write Demo's private static fields by reflection, so that days left depend only on the two dates
 * given. Because this state is static, each fact that needs it sets it again rather than relying
 * on an earlier fact.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Registration;
using Xunit;

namespace MemPro.Tests
{
    // The library's own, not MemPro's classes of the same names.
    using RegistrationForm = Registration.RegistrationForm;
    using Utils = Registration.Utils;

    public class RegistrationTests
    {
        /// <summary>
        /// Passed as the registration types. A correctly shaped key whose groups match neither type
        /// fails the type check, as KeyFormatRules and the form fact both assert.
        /// </summary>
        private static readonly string[] m_RegTypes = { "Basic", "Professional" };

        /// <summary>
        /// Uses the registry store mode and the two types above. Only the manufacturer varies, so
        /// CleanMachineFailsTheInstallCheck can pass a random name that has nothing stored under
        /// it.
        /// </summary>
        private static void Initialise(string manufacturer)
        {
            Registration.Registration.Initialise(manufacturer, "MemProTest", "https://www.examplevendor.example/registration/",
                "machine_db", "reg_db", "https://www.examplevendor.example/buy", m_RegTypes, StoreMode.Registry);
        }

        /// <summary>
        /// Writes Demo's private static install and current dates and marks the install data as
        /// set, so DaysLeft and Expired are computed from these two dates. If a field name stops
        /// matching Demo's, GetField returns null and the SetValue call throws.
        /// </summary>
        private static void SetTrial(DateTime install_date, DateTime cur_date)
        {
            typeof(Demo).GetField("m_InstallDate", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, install_date);
            typeof(Demo).GetField("m_CurDate", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, cur_date);
            typeof(Demo).GetField("m_InstallDataSet", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, true);
        }

        [Fact]
        public void KeyFormatRules()
        {
            Initialise("ExampleVendorTest");
            const string key = "0123a-45678-9abcd-ef012-34567";
            // With the type check off (the last argument false), five groups of five lowercase hex
            // digits joined by hyphens pass. The lines after it each break one rule: upper case,
            // an underscore for the first hyphen, an extra character, an empty email, and a
            // non-hex 'g'.
            Assert.True(Registration.Registration.LooksLikeValidRegKey("a@b.c", key, true, false));
            Assert.False(Registration.Registration.LooksLikeValidRegKey("a@b.c", key.ToUpper(), true, false));
            Assert.False(Registration.Registration.LooksLikeValidRegKey("a@b.c", key.Replace("a-4", "a_4"), true, false));
            Assert.False(Registration.Registration.LooksLikeValidRegKey("a@b.c", key + "0", true, false));
            Assert.False(Registration.Registration.LooksLikeValidRegKey("", key, true, false));
            Assert.False(Registration.Registration.LooksLikeValidRegKey("a@b.c", key.Replace('0', 'g'), true, false));

            // A key of the right shape whose groups match no registration type fails the type check.
            Assert.False(Registration.Registration.LooksLikeValidRegKey("a@b.c", key, true));
            // The failed type check leaves RegType null.
            Assert.Null(Registration.Registration.RegType);

            // Without registration types the type check cannot pass.
            Registration.Registration.Initialise("ExampleVendorTest", "MemProTest", "https://www.examplevendor.example/registration/", "machine_db", "reg_db");
            Assert.False(Registration.Registration.LooksLikeValidRegKey("a@b.c", key, true));
        }

        [Fact]
        public void TrialDaysAndExpiry()
        {
            // With a 30-day trial and a check seven days and a half after install, 23 days remain:
            // 30 - 7, with the half day not counted.
            Demo.DemoLength = 30;
            SetTrial(new DateTime(2020, 1, 1), new DateTime(2020, 1, 8, 12, 0, 0));
            Assert.Equal(23, Demo.DaysLeft);
            Assert.False(Demo.Expired);

            // Installs before the 2013 cut-off had a ten-day trial.
            SetTrial(new DateTime(2013, 6, 1), new DateTime(2013, 6, 8));
            // Install and check are seven days apart, leaving 3 of a ten-day trial.
            Assert.Equal(3, Demo.DaysLeft);
            SetTrial(new DateTime(2013, 6, 26), new DateTime(2013, 7, 3));
            // This check is also seven days after install, yet 23 days remain. So this install
            // falls after the cut-off and gets the full DemoLength of 30, which puts the cut-off
            // between the two install dates.
            Assert.Equal(23, Demo.DaysLeft);

            // Exactly 30 days after install, a 30-day trial leaves 0 days and counts as expired.
            SetTrial(new DateTime(2020, 1, 1), new DateTime(2020, 1, 31));
            Assert.Equal(0, Demo.DaysLeft);
            Assert.True(Demo.Expired);
        }

        [Fact]
        public void KeyValueFileRoundTripAndTruncation()
        {
            // The GUID folder does not exist yet, so Write succeeding shows that it creates the
            // missing directory.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "store.sclreg");
            string error = null;
            var dict = new Dictionary<string, string> { { "RegKey", "abc" }, { "TrialKey", "0123" } };
            Assert.True(Utils.Write(dict, path, ref error));

            // The stale entry is not in dict, so the Equal below passing shows that Read empties
            // the dictionary before filling it.
            var read = new Dictionary<string, string> { { "stale", "x" } };
            Assert.True(Utils.Read(read, path, ref error));
            Assert.Equal(dict, read);

            // Cut the file inside the second pair: the first pair stays, the read fails.
            byte[] bytes = File.ReadAllBytes(path);
            // Dropping the last three bytes cuts into the final pair, TrialKey's.
            Array.Resize(ref bytes, bytes.Length - 3);
            File.WriteAllBytes(path, bytes);
            Assert.False(Utils.Read(read, path, ref error));
            Assert.NotNull(error);
            Assert.Equal("abc", read["RegKey"]);
            Assert.False(read.ContainsKey("TrialKey"));

            error = null;
            // A missing file makes Read return false with an error saying so, rather than
            // throwing.
            Assert.False(Utils.Read(read, path + ".missing", ref error));
            Assert.Contains("doesn't exist", error);
            // Removes the GUID folder together with the file in it.
            Directory.Delete(Path.GetDirectoryName(path), true);
        }

        [Fact]
        public void CleanMachineFailsTheInstallCheck()
        {
            // A manufacturer name made from a new GUID has no install data stored. The check
            // therefore fails with a message asking for a reinstall, and Registered stays false.
            Initialise("NoSuchVendor" + Guid.NewGuid().ToString("N"));
            string error = null;
            Assert.False(Registration.Registration.CheckRegistration(ref error));
            Assert.Contains("reinstall", error);
            Assert.False(Registration.Registration.Registered);
        }

        [Fact]
        public void RegistrationFormShowsTrialAndSubmitFailsToConnect()
        {
            Initialise("ExampleVendorTest");
            Demo.DemoLength = 30;
            // The check falls ten days into a 30-day trial, so the form's text reports 20 days
            // left.
            SetTrial(new DateTime(2020, 1, 1), new DateTime(2020, 1, 11));
            using (var form = new RegistrationForm("a@b.c", "0123a-45678-9abcd-ef012-34567", false, null))
            {
                // Show creates the form's controls so that Find can reach them by name. The using
                // block disposes the form after Close.
                form.Show();
                Assert.Contains("expire in 20 days", form.Controls.Find("m_TextBox1", true)[0].Text);
                Assert.Equal("0123a-45678-9abcd-ef012-34567", form.RegKey);
                // The key has the right shape but matches no registration type.
                Assert.False(form.Controls.Find("m_SubmitButton", true)[0].Enabled);
                Assert.True(form.Controls.Find("m_InvalidKeyLabel", true)[0].Visible);
                form.Close();
            }

            // What the submit button's job does: the registration server cannot be reached here.
            string error = null;
            Assert.Equal(RegVerifyResult.FailedToConnect,
                Registration.Registration.SubmitRegistrationKey("a@b.c", "0123a-45678-9abcd-ef012-34567", ref error));
            Assert.NotNull(error);
        }

        [Fact]
        public void BusyFormShowsUntilItsJobEnds()
        {
            // BusyForm.Show runs the job with 41 as arg and returns the job's result only after
            // the 300 ms sleep ends, so 42 comes back.
            object result = BusyForm.Show("working", "Test", (arg, context) =>
            {
                System.Threading.Thread.Sleep(300);
                return (int)arg + 1;
            }, 41);
            Assert.Equal(42, result);
        }
    }
}
