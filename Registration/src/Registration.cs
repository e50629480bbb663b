/*
 * Holds the static licensing configuration and state, checks a stored registration key, and runs a
 * background verification that combines the trial check with a server check of the key. Initialise
 * must run first, because every server request is built from the website address and database
 * names it stores. CheckRegistration does a local-only check and then initialises Demo.
 * StartVerification runs FullVerificationThreadMain on a new thread, which calls
 * Demo.VerifyDemoKey and then CheckRegistrationFull and reports one FullVerificationResult through
 * VerificationCompleteCallback. Keys the user enters are activated on the server against a machine
 * id fetched from it.
 */
using System;
using System.Management;
using BRIVOBEXCoreCLR;

namespace Registration
{
    public class Registration
    {
        static private string m_Manufacturer;
        static private string m_ProductName;
        static private string m_WebsiteAddr;
        static private string m_MachineIdDatabase;
        static private string m_RegistrationDatabase;
        static private string m_PurchaseWebsite;
        /// <summary>
        /// Candidate registration types. LooksLikeValidRegKey with type checking walks this array,
        /// so it relies on the Initialise overload that sets it.
        /// </summary>
        static private string[] m_RegTypes;
        /// <summary>
        /// Set by LooksLikeValidRegKey to the matched type, or to null when type checking finds no
        /// match.
        /// </summary>
        static private string m_RegType;
        /// <summary>
        /// Written by CheckRegistration, by CheckRegistrationFull when the server was reached, and
        /// by SubmitRegistrationKey.
        /// </summary>
        static private bool m_Registered = false;
        private static System.Threading.Thread m_VerificationThread;
        /// <summary>
        /// Passed by ref as the abort flag to each Php.Post call and checked before callbacks.
        /// Setting it in Destroy therefore stops further requests and drops any result.
        /// </summary>
        private static bool m_Terminated = false;
        private static StoreMode m_StoreMode;

        public static void Initialise(string manufacturer, string product_name, string website_addr, string machine_id_database, string registration_database, string purchase_website, StoreMode registration_mode)
        {
            m_Manufacturer = manufacturer;
            m_ProductName = product_name;
            m_WebsiteAddr = website_addr;
            m_MachineIdDatabase = machine_id_database;
            m_RegistrationDatabase = registration_database;
            m_PurchaseWebsite = purchase_website;
            m_StoreMode = registration_mode;

            // Turns off the HTTP "Expect: 100-continue" handshake for ServicePointManager
            // connections in the process, so a POST sends its body at once.
            System.Net.ServicePointManager.Expect100Continue = false;
        }

        public static void Initialise(string manufacturer, string product_name, string website_addr, string machine_id_database, string registration_database)
        {
            // This form leaves the purchase site empty, uses registry storage and sets no
            // registration types.
            Initialise(manufacturer, product_name, website_addr, machine_id_database, registration_database, "", StoreMode.Registry);
        }

        public static void Initialise(string manufacturer, string product_name, string website_addr, string machine_id_databse, string registration_database, string purchase_website, string[] reg_types, StoreMode registration_mode)
        {
            Initialise(manufacturer, product_name, website_addr, machine_id_databse, registration_database, purchase_website, registration_mode);

            m_RegTypes = reg_types;
        }

        public static void Destroy()
        {
            Log.WriteLine("Registration.Destroy", LogVerbosity.All);
            // The flag is raised before the abort, so requests in flight see it and
            // FireVerificationCompleteCallback drops any result.
            m_Terminated = true;
            if (m_VerificationThread.IsAlive)
            {
                m_VerificationThread.Abort();
            }
        }

        public static bool CheckRegistration(ref string error)
        {
            bool connection_failed = false;

            // false selects the local-only check: the stored key is decrypted and pattern-checked,
            // with no server call.
            m_Registered = CheckRegistration(false, ref connection_failed, ref error);

            Log.WriteLine("CheckRegistration returned " + m_Registered.ToString(), LogVerbosity.All);

            // Having no stored key is not an error, because CheckRegistration clears error in that
            // case. A stored key that fails to decrypt does set it.
            if (error != null)
            {
                Log.WriteLine("CheckRegistration Error: " + error);
                return false;
            }

            // The trial must also initialise for this to succeed, even when the product is
            // registered.
            if (!Demo.Initialise(ref error))
            {
                Log.WriteLine("Demo.Initialise failed");
                return false;
            }

            return true;
        }

        public static event VerificationCompleteCallbackHandler VerificationCompleteCallback;

        public static void StartVerification()
        {
            m_VerificationThread = new System.Threading.Thread(FullVerificationThreadMain);
            m_VerificationThread.Start();
        }

        private static void FullVerificationThreadMain()
        {
            string error = null;

            Log.WriteLine("Verifying Demo code...", LogVerbosity.All);
            bool connection_failed = false;
            bool expired = false;
            // m_Terminated is passed as the abort flag, so Destroy can cut the server request
            // short.
            bool demo_key_valid = Demo.VerifyDemoKey(m_ProductName, m_MachineIdDatabase, ref connection_failed, ref expired, ref error, ref m_Terminated);
            // An expired trial fails verification here only if the earlier local check did not
            // find the product registered.
            if (expired && !Registered)
            {
                Log.WriteLine("Demo date check failed. Demo expired");
                FireVerificationCompleteCallback(FullVerificationResult.Expired, error);
                return;
            }

            // A bad demo key is fatal only when the server answered. With no connection, the flow
            // goes on to the registration check.
            if (!demo_key_valid && !connection_failed)
            {
                Log.WriteLine("Demo.VerifyDemoKey", LogVerbosity.All);
                FireVerificationCompleteCallback(FullVerificationResult.DemoCheckFailed, error);
                return;
            }

            if (connection_failed)
            {
                Log.WriteLine("Connection Failed");
            }

            Log.WriteLine("Demo.Expired: " + Demo.Expired.ToString(), LogVerbosity.All);

            Log.WriteLine("Verifying Registration code...");
            bool result = CheckRegistrationFull(ref connection_failed, ref error);

            Log.WriteLine("CheckRegistrationFull result: " + result.ToString(), LogVerbosity.All);

            // Registration failures matter only once the trial is over. While trial days remain,
            // the result is Passed whatever the key check said.
            if (Demo.Expired)
            {
                if (connection_failed)
                {
                    Log.WriteLine("Connection to reg database failed");
                    FireVerificationCompleteCallback(FullVerificationResult.NotInternetConnection, error);
                    return;
                }
                else if (result == false)
                {
                    if (error != null)
                    {
                        Log.WriteLine("CheckRegistrationFull result: " + error);
                    }
                    FireVerificationCompleteCallback(FullVerificationResult.RegistrationCheckFailed, error);
                    return;
                }
            }

            Log.WriteLine("Verification Complete.");
            FireVerificationCompleteCallback(FullVerificationResult.Passed, error);
        }

        private static void FireVerificationCompleteCallback(FullVerificationResult result, string error)
        {
            // The callback runs on the verification thread, not the UI thread, so subscribers must
            // marshal any UI work themselves.
            if (VerificationCompleteCallback != null && !m_Terminated)
            {
                VerificationCompleteCallback(result, error);
            }
        }

        private static string m_RegistryRegKeyPwd = "REGISTRY_KEY_PASSWORD_PLACEHOLDER";

        /// <summary>
        /// Gets a server-assigned machine id from the hardware fingerprint, then asks the server to
        /// bind the key to it. A connection failure maps to FailedToConnect and any other machine
        /// id failure to Failed. Registered then reflects whether activation passed. The key is not
        /// stored here; SetRegistryRegKey does that.
        /// </summary>
        public static RegVerifyResult SubmitRegistrationKey(string email, string reg_key, ref string error)
        {
            Log.WriteLine("SubmitRegistrationKey", LogVerbosity.All);
            bool failed_to_connect = false;
            string machine_id = GetMachineId(ref failed_to_connect, ref error);

            if (failed_to_connect)
            {
                string message = "SubmitRegistrationKey failed to connect: " + (string.IsNullOrEmpty(error) ? "unknown error" : error);
                Log.WriteLine(message);
                return RegVerifyResult.FailedToConnect;
            }

            if (machine_id == null)
            {
                const string message = "GetMachineId returned null in SubmitRegistrationKey";
                Log.WriteLine(message);
                return RegVerifyResult.Failed;
            }

            RegVerifyResult result = ActivateRegKey(email, reg_key, machine_id, ref error);
            Log.WriteLine("ActivateRegKey result: " + result, LogVerbosity.All);
            m_Registered = result == RegVerifyResult.Passed;
            return result;
        }

        public static string Manufacturer
        {
            get { return m_Manufacturer; }
        }

        public static string ProductName
        {
            get { return m_ProductName; }
        }

        public static string WebsiteAddr
        {
            get { return m_WebsiteAddr; }
        }

        public static string RegType
        {
            get { return m_RegType; }
        }

        public static bool Registered
        {
            get { return m_Registered; }
        }

        public static string MachineIdDatabase
        {
            get { return m_MachineIdDatabase; }
        }

        public static string RegistrationDatabase
        {
            get { return m_RegistrationDatabase; }
        }

        public static StoreMode StoreMode
        {
            get { return m_StoreMode; }
        }

        public static string PurchaseWebsite
        {
            get { return m_PurchaseWebsite; }
        }

        private static string GetMachineId(ref bool failed_to_connect, ref string error)
        {
            const string script_file = "machine_id_v3.php";

            string request = "db=" + m_MachineIdDatabase;
            request += "&product=" + m_ProductName;
            request += "&mode=get_id";
            request += HardwareFingerprint.GetFingerPrintPhpArgs();

            string result = Php.Post(m_WebsiteAddr + script_file, request, ref failed_to_connect, ref error, ref m_Terminated);

            if (result == null)
            {
                return null;
            }

            // A request cut short by Destroy yields no id, even if a reply arrived.
            if (m_Terminated)
            {
                return null;
            }

            string machine_id = null;
            if (result.StartsWith("machine_id:"))
            {
                machine_id = result.Substring(("machine_id:".Length)).Trim();
                if (machine_id != null)
                {
                    Log.WriteLine("machine_id: " + machine_id, LogVerbosity.All);
                }
            }
            else
            {
                // We didn't get a valid machine id - perhaps there was a database error
                error = result;
                // Any reply without the "machine_id:" prefix becomes the error text in full.
                return null;
            }

            return machine_id;
        }

        private static RegVerifyResult ActivateRegKey(string email, string reg_key, string machine_id, ref string error)
        {
            Log.WriteLine("ActivateRegKey", LogVerbosity.All);
            const string script_file = "activate_registration_key_v3.php";
            // The email is URL-escaped because characters such as '@' and '+' have meaning in form
            // data.
            string enc_email = System.Uri.EscapeDataString(email);
            string request = "machine_id_db=" + m_MachineIdDatabase;
            request += "&registration_db=" + m_RegistrationDatabase;
            request += "&email=" + enc_email;
            request += "&reg_key=" + reg_key;
            request += "&machine_id=" + machine_id;

            bool failed_to_connect = false;
            string result = Php.Post(m_WebsiteAddr + script_file, request, ref failed_to_connect, ref error, ref m_Terminated);

            // Only the exact replies "success" and "install_limit_exceeded" are recognised.
            // Anything else, including null, fails with the reply appended to error.
            if (result == "success")
            {
                return RegVerifyResult.Passed;
            }

            if (result == "install_limit_exceeded")
            {
                return RegVerifyResult.LimitExceeded;
            }

            if (error == null)
            {
                error = "";
            }

            error += "\n" + result;
            return RegVerifyResult.Failed;
        }

        /// <summary>
        /// By default the registration type is checked too, which needs m_RegTypes set.
        /// </summary>
        public static bool LooksLikeValidRegKey(string email, string reg_key, bool quiet)
        {
            return LooksLikeValidRegKey(email, reg_key, quiet, true);
        }

        /// <summary>
        /// A key is 29 characters: five groups of five lower-case hex digits, with hyphens at
        /// indexes 5, 11, 17 and 23. With check_reg_type, the groups are reordered and an MD5 of
        /// email, type and the groups' last characters must match their first four characters. Any
        /// exception is logged and returns false.
        /// </summary>
        public static bool LooksLikeValidRegKey(string email, string reg_key, bool quiet, bool check_reg_type)
        {
            try
            {
                if (string.IsNullOrEmpty(reg_key))
                    return false;
                
                if (reg_key.Length != "00000-00000-00000-00000-00000".Length)
                    return false;

                if (reg_key[5] != '-' || reg_key[11] != '-' || reg_key[17] != '-' || reg_key[23] != '-')
                {
                    return false;
                }

                if (!quiet)
                    Log.WriteLine("LooksLikeValidRegKey Basic checks passed", LogVerbosity.All);

                // The email is used only in the type hash, but it is required even when
                // check_reg_type is false.
                if (String.IsNullOrEmpty(email))
                    return false;

                // parts[k] is the group at position order[k], so parts holds the key's groups 3,
                // 5, 1, 4 and 2 (counting from 1) in that order.
                int[] order = new int[] { 2, 4, 0, 3, 1 };
                string abcde = reg_key.Replace("-", "");
                string[] parts = new string[]
                {
                    abcde.Substring(order[0] * 5, 5),
                    abcde.Substring(order[1] * 5, 5),
                    abcde.Substring(order[2] * 5, 5),
                    abcde.Substring(order[3] * 5, 5),
                    abcde.Substring(order[4] * 5, 5)
                };
                foreach (string part in parts)
                {
                    if (!IsValidRegKeyPart(part))
                        return false;
                }

                if (!quiet)
                    Log.WriteLine("Passed RegKey checks", LogVerbosity.All);

                if (check_reg_type)
                {
                    if (!quiet)
                        Log.WriteLine("checking type...", LogVerbosity.All);

                    // aaaa is the first four characters of the first four reordered parts, 16
                    // characters in all.
                    string aaaa = "";
                    for (int i = 0; i < 4; i++)
                    {
                        aaaa += parts[i].Substring(0, 4);
                    }

                    // E gathers the fifth character of all five parts, giving 5 characters that go
                    // into the hash.
                    string E = "";
                    for (int i = 0; i < parts.Length; i++)
                    {
                        E += parts[i][4].ToString();
                    }

                    m_RegType = null;
                    foreach (string reg_type in m_RegTypes)
                    {
                        // The 32-character hex digest, lower-cased, is sampled at even indexes 0,
                        // 2 … 30 to give 16 characters to compare with aaaa. The first type in
                        // m_RegTypes that matches wins.
                        string testHash = Utils.MD5Hash(email + reg_type + E).ToLower();
                        string test = "";
                        for (int i = 0; i < 32; i += 2)
                        {
                            test += testHash[i].ToString();
                        }

                        if (test == aaaa)
                        {
                            m_RegType = reg_type;

                            if (!quiet)
                                Log.WriteLine("Registration type: " + reg_type, LogVerbosity.All);

                            return true;
                        }

                    }

                    if (!quiet)
                        Log.WriteLine("failed to match registration type.", LogVerbosity.All);
                    
                    return false;
                }

                return true;
            }
            catch (Exception e)
            {
                Log.WriteLine("LooksLikeValidRegKey Error: " + e.Message);
                return false;
            }
        }

        private static bool IsValidRegChar(char c)
        {
            // Only digits and lower-case a to f pass, so a key typed in upper-case hex fails.
            return (c >= 'a' && c <= 'f') || ((c >= '0') && (c <= '9'));
        }

        private static bool IsValidRegKeyPart(string value)
        {
            foreach (char c in value)
            {
                if (!IsValidRegChar(c))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Checks the key's format, fetches the machine id, then asks the server to confirm. Only
        /// the reply "passed" returns true. A reply outside the listed rejections, including null,
        /// marks connection_failed, so CheckRegistrationFull keeps the previous registered state.
        /// </summary>
        public static bool CheckRegKeyWithDatabase(string email, string reg_key, ref bool connection_failed, ref string error)
        {
            Log.WriteLine("CheckRegKeyWithDatabase", LogVerbosity.All);
            if (!LooksLikeValidRegKey(email, reg_key, false))
            {
                return false;
            }

            string machine_id = GetMachineId(ref connection_failed, ref error);

            if (connection_failed)
            {
                Log.WriteLine("CheckRegKeyWithDatabase: connection_failed: " + connection_failed.ToString(), LogVerbosity.All);
            }

            if (machine_id == null)
            {
                return false;
            }

            if (m_Terminated)
            {
                return false;
            }

            const string script_file = "verify_registration_key_v2.php";
            string request = "";
            request += "registration_db=" + m_RegistrationDatabase;
            request += "&machine_db=" + m_MachineIdDatabase;
            request += "&email=" + System.Uri.EscapeDataString(email);
            request += "&reg_key=" + reg_key;
            request += "&machine_id=" + machine_id;
            string php_result = Php.Post(m_WebsiteAddr + script_file, request, ref connection_failed, ref error, ref m_Terminated);
            Log.WriteLine("CheckRegKeyWithDatabase php_result: " + php_result, LogVerbosity.All);

            if (php_result == "passed")
            {
                return true;
            }
            
            if (php_result != "invalid email address" && 
                php_result != "error: invalid registration key" && 
                php_result != "invalid machine id" && 
                php_result != "invalidated" &&
                php_result != "terminated" &&
                php_result != "error: invalid registration key")
            {
                connection_failed = true;
            }

            // The reply goes onto error on its own line.
            if (error != null)
            {
                error += "\n";
            }
            else
            {
                error = "";
            }

            error += php_result;

            return false;
        }

        /// <summary>
        /// The stored value is email|key|fingerprint, encrypted with m_RegistryRegKeyPwd.
        /// CheckRegistration splits it on '|' in that same order.
        /// </summary>
        public static bool SetRegistryRegKey(string email, string reg_key, ref string error)
        {
            string value = ""; 
	        value += email + "|";
	        value += reg_key + "|";
            value += HardwareFingerprint.GetFingerprintRegistryValue();
	        value = BRIVOBEXEncrypt.Encrypt(value, m_RegistryRegKeyPwd);

            return Store.SetValue("RegKey", value, true, ref error);
        }

        /// <summary>
        /// A failed connection leaves m_Registered at its prior value, so an offline check neither
        /// grants nor revokes registration.
        /// </summary>
        private static bool CheckRegistrationFull(ref bool connection_failed, ref string error)
        {
	        connection_failed = false;

	        bool result = CheckRegistration(true, ref connection_failed, ref error);
	        if (connection_failed == false)
	        {
		        m_Registered = result;
	        }

	        return m_Registered;
        }

        private static bool CheckRegistration(bool full_check, ref bool connection_failed, ref string error)
        {
            Log.WriteLine("CheckRegistration. Full check: " + full_check.ToString(), LogVerbosity.All);
            string reg_value = Store.GetValue("RegKey", ref error);
            // No stored key means not registered. Any error from the read is cleared so callers do
            // not treat it as a failure.
            if (reg_value == null)
            {
                Log.WriteLine("Unable to find reg key in registry");
                error = null;
                return false;
            }

            Log.WriteLine("Encrypted reg_key found", LogVerbosity.All);

            try
            {
                reg_value = BRIVOBEXEncrypt.Decrypt(reg_value, m_RegistryRegKeyPwd);
            }
            catch (Exception e)
            {
                // A decryption failure becomes a message asking the user to re-register.
                error = "The registry key in the registry is corrupt. Please re-register this product.\ndetails: " + e.Message;
                return false;
            }

            Log.WriteLine("reg_value decrypted", LogVerbosity.All);

            char[] split = { '|' };
            string[] items = reg_value.Split(split);

            int index = 0;
            // Fields are read by position, in the order SetRegistryRegKey wrote them.
            string email = items[index++];
            string reg_key = items[index++];
            string fingerprint = items[index++];

            if (!LooksLikeValidRegKey(email, reg_key, false))
            {
                Log.WriteLine("Invalid reg key: " + reg_key, LogVerbosity.All);
                return false;
            }

            if (full_check)
            {
                Log.WriteLine("Performing full reg key check against database", LogVerbosity.All);

                if (fingerprint != null)
                {
                    int diff = HardwareFingerprint.GetFingerprintDiff(fingerprint);
                    // A difference score above 2 from GetFingerprintDiff fails the full check
                    // before any server call.
                    if (diff > 2)
                    {
                        return false;
                    }
                }

                // The server check runs only in full mode, after the format and fingerprint
                // checks.
                if (!CheckRegKeyWithDatabase(email, reg_key, ref connection_failed, ref error))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
