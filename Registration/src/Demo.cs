/*
 * Tracks a trial period by storing an encrypted install timestamp through Store under the
 * "TrialKey" name and counting days from it. Initialise reads the stored key, and in local-file
 * mode writes one when the read fails. SetInstallDate and VerifyDemoKey both consult a server
 * script that can return its own key, plus a date that replaces the local clock for expiry checks.
 * DecryptDemoKey sets the static install date that DaysLeft and Expired read, so those are
 * meaningful once DaysLeftValid is true.
 */
using System;
using BRIVOBEXCoreCLR;

namespace Registration
{
    public class Demo
    {
        /// <summary>
        /// Password given to BRIVOBEXEncrypt both when SetInstallDate writes a key and when
        /// DecryptDemoKey reads one, so the two must agree.
        /// </summary>
        private const string m_EncryptionPwd = "DEMO_KEY_PASSWORD_PLACEHOLDER"; 
        private static bool m_InstallDataSet;
        private static DateTime m_InstallDate;
        /// <summary>
        /// Trial length in days, settable through DemoLength. DaysLeft substitutes 10 for older
        /// install dates.
        /// </summary>
        private static int m_DemoLength = 30;
        /// <summary>
        /// Captured once, when the type is initialised, rather than on each call. VerifyDemoKey can
        /// move it forward to the server's date.
        /// </summary>
        private static DateTime m_CurDate = DateTime.Now;
        private static string m_RegistryKeyName = "TrialKey";

        /// <summary>
        /// Returns true when a stored key decrypts to a date in range. In Registry mode a missing
        /// or bad key fails. In LocalFile mode a new install date is written, after contacting the
        /// server, and then read back. Any other mode fails.
        /// </summary>
        public static bool Initialise(ref string error)
        {
            if (GetInstallDate(ref error))
            {
                return true;
            }

            switch (Registration.StoreMode)
            {
                case StoreMode.Registry:
                    return false;
                case StoreMode.LocalFile:
                    // Clearing error stops the failure from the first read from carrying into the
                    // write and the re-read.
                    error = null;
                    bool abort = false;
                    SetInstallDate(Registration.ProductName, Registration.MachineIdDatabase, ref error, ref abort);
                    return GetInstallDate(ref error);
            }

            return false;
        }

        private static bool GetInstallDate(ref string error)
        {
            string demo_key = GetDemoKeyFromRegistry(ref error);
            // A Store error aborts here. A missing value with no error goes on to decryption.
            if (error != null)
            {
                return false;
            }

            return DecryptDemoKey(demo_key);
        }

        private static bool DecryptDemoKey(string demo_key)
        {
            // The decrypted text is expected to be the decimal form of DateTime.ToBinary, which
            // Convert.ToInt64 parses back.
            string time = BRIVOBEXEncrypt.Decrypt(demo_key, m_EncryptionPwd);

            try
            {
                m_InstallDate = DateTime.FromBinary(System.Convert.ToInt64(time));
                // The flag is set as soon as parsing succeeds, before the year checks below.
                m_InstallDataSet = true;
            }
            catch (Exception e)
            {
                Log.WriteLine("DemoKey decrypt error: " + e.Message, LogVerbosity.All);
                return false;
            }

            // Only install years from 2012 through 2211 are accepted.
            if (m_InstallDate.Year < 2012)
            {
                return false;
            }

            if (m_InstallDate.Year >= 2212)
            {
                return false;
            }

            return true;
        }

        public static bool SetInstallDate(string product_name, string machine_id_database, ref string error, ref bool abort)
        {
            string install_date = System.DateTime.Now.ToBinary().ToString();
            install_date = BRIVOBEXEncrypt.Encrypt(install_date, m_EncryptionPwd);

            bool connection_failed = false;
            bool expired = false;
            // The server is offered the new key. If it returns a different one for this machine,
            // that one is stored instead.
            string database_key = VerifyDemoKey(product_name, machine_id_database, install_date, ref connection_failed, ref expired, ref error, ref abort);

            bool use_database_key = database_key != null && install_date != database_key;
            if (use_database_key)
            {
                install_date = database_key;
            }

            bool result = Store.SetValue(m_RegistryKeyName, install_date, use_database_key, ref error);
            return result;
        }

        /// <summary>
        /// Reads the stored key and asks the server about it. It then decrypts the server's key
        /// when one came back, and the stored key otherwise. The result says whether that key
        /// yields an install date in range. The flags and error pass through to the server call.
        /// </summary>
        public static bool VerifyDemoKey(string product_name, string machine_id_database, ref bool connection_failed, ref bool expired, ref string error, ref bool abort)
        {
            string registry_demo_key = GetDemoKeyFromRegistry(ref error);
            Log.WriteLine("Registry demo key: " + (string.IsNullOrEmpty(registry_demo_key) ? "null" : registry_demo_key), LogVerbosity.All);
            if (error != null)
            {
                return false;
            }

            string server_demo_key = VerifyDemoKey(product_name, machine_id_database, registry_demo_key, ref connection_failed, ref expired, ref error, ref abort);

            Log.WriteLine("database demo key: " + (string.IsNullOrEmpty(server_demo_key) ? "null" : server_demo_key), LogVerbosity.All);

            // With no server reply, the locally stored key still decides, so offline runs keep the
            // stored date.
            return DecryptDemoKey(server_demo_key == null ? registry_demo_key : server_demo_key);
        }

        private static string VerifyDemoKey(string product_name, string machine_id_database, string demo_key, ref bool connection_failed, ref bool expired, ref string error, ref bool abort)
        {
            // The demo key from the registry is encrypted and contains the installation date
            const string php_file = "machine_id_v3.php";

            string args = "";
            args += "product=" + product_name;
            args += "&mode=get_demo_key";
            args += "&db=" + machine_id_database;
            args += "&demo_key=" + demo_key;
            args += HardwareFingerprint.GetFingerPrintPhpArgs();

            string response = Php.Post(Registration.WebsiteAddr + php_file, args, ref connection_failed, ref error, ref abort);

            if (error == null && response != null && response.StartsWith("demo_key:"))
            {
                // We got a demo key back
                string[] items = response.Split('|');
                // 0: return status: e.g. demo_key:4jkr8694kfj20gr210gjr209rj2
                // 1: date: 2012-12-13
                string db_demo_key = items[0].Substring("demo_key:".Length).Trim();


                string[] ints = items[1].Split('-');
                int year = Convert.ToInt32(ints[0]);
                int month = Convert.ToInt32(ints[1]);
                int day = Convert.ToInt32(ints[2]);
                DateTime real_date = new DateTime(year, month, day);
                // Whole days from the local start-up date to the server's date. A server date of
                // the 13th against a local date of the 10th gives 3, which moves m_CurDate
                // forward. A local clock ahead of the server gives a negative diff and is left
                // alone.
                TimeSpan diff = real_date.Subtract(m_CurDate);

                // If the date is more than 2 days ahead then update the date for demo key checks
                if (diff.Days > 2)
                {
                    m_CurDate = real_date;
                    // expired is recomputed only here, after the clock correction. Otherwise the
                    // caller's flag stays as passed in.
                    expired = Expired;
                }

                return db_demo_key;
            }
            else
            {
                // On any failure the raw response goes onto error on a new line. The null return
                // makes the caller fall back to the stored key.
                if (error == null)
                {
                    error = "";
                }

                error += "\n" + response;
                Log.WriteLine(response);
                return null;
            }
        }


        private static string GetDemoKeyFromRegistry(ref string error)
        {
            string demo_key = Store.GetValue(m_RegistryKeyName, ref error);

            Log.WriteLine("making demo key lowercase", LogVerbosity.All);
            if (demo_key == null)
            {
                return null;
            }

            // Lower-casing means the key sent to the server and decrypted is always lower case.
            return demo_key.ToLower();
        }

        public static bool Expired
        {
            get
            {
                // Zero days left already counts as expired.
                return DaysLeft <= 0;
            }
        }

        public static bool DaysLeftValid
        {
            get
            {
                return m_InstallDataSet;
            }
        }

        public static int DaysLeft
        {
            get
            {
                int demo_length = m_DemoLength;

                // Install dates before this fixed cutoff get a 10-day trial whatever DemoLength
                // says.
                if (m_InstallDate < new DateTime(2013, 6, 26))
                {
                    demo_length = 10;
                }

                // TimeSpan.Days truncates. An install 30 days and 20 hours before m_CurDate with a
                // 30-day length gives 30 - 30 = 0, which is expired.
                TimeSpan period = m_CurDate - m_InstallDate;
                return demo_length - period.Days;
            }
        }

        public static int DemoLength
        {
            get { return m_DemoLength; }
            set { m_DemoLength = value; }
        }
    }
}
