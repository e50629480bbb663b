// STAND-IN for the ElroTiaReg licence library (ElroTia.AlraDex.Registrar, native code in the shipped
// product) and for its licence server, neither of which is here. Only the members MemPro and
// ElroTiaReg call. The server always refuses: no key is valid, nothing registers, Registered stays
// false. The trial runs from the library's own record of first use in the data folder it is given.
// Update checks and downloads fail as they do without a network.
using System;
using System.Globalization;
using System.IO;
using System.Text;
using BRIVOBEXCoreCLR;

namespace ElroTia.AlraDex
{
	public class Registrar
	{
		private const string m_CommandLineSwitch = "-elrotiareg";

		private string m_ProductName;
		private string m_RegisterWebsite;
		private int m_DemoLength;
		private int m_MaxVerifyFailDays;
		private string m_FirstUseFilename;
		private CallbackLog m_Log;
		private bool m_Installed;
		private DateTime m_FirstUse;
		private bool m_CheckForUpdatesCompleted;

		public event InitialiseCompleteDelegate InitialiseComplete;
		public event VerifyInstallCompleteDelegate VerifyInstallComplete;
		public event VerifyRegistrationCompleteDelegate VerifyRegistrationComplete;
		public event CheckForUpdateCompleteDelegate CheckForUpdateComplete;
		public event UnregisterCompleteDelegate UnregisterComplete;

		public Registrar(string product_name, string version, string purchase_website, string register_website,
						 string unregister_website, string php_scripts_website, string update_website,
						 int demo_length, int max_verify_fail_days, string data_folder,
						 RegistrationMode registration_mode, string[] reg_types, RegistryMode registry_mode,
						 ElevationMode elevation_mode, bool register_using_guid, string local_server_port,
						 CallbackLog log)
		{
			m_ProductName = product_name;
			m_RegisterWebsite = register_website;
			m_DemoLength = demo_length;
			m_MaxVerifyFailDays = max_verify_fail_days;
			m_FirstUseFilename = Path.Combine(data_folder, "ElroTiaReg", product_name + ".first_use");
			m_Log = log;
		}

		/// <summary>
		/// A launch by the ElroTiaReg server scripts: "program -elrotiareg command ...".
		/// </summary>
		public static bool IsCommandLineLaunch(string[] args)
		{
			return args.Length > 1 && args[1] == m_CommandLineSwitch;
		}

		/// <summary>
		/// Every command needs the licence server, which refuses: the exit code is always 1.
		/// </summary>
		public static int RunCommandLine(string[] args)
		{
			string command = args.Length > 2 ? args[2] : "";
			Console.Error.WriteLine("ElroTiaReg: " + command + " refused: the license server cannot be reached");
			return 1;
		}

		/// <summary>
		/// Finds the record of first use, or makes it on the first run, then raises InitialiseComplete.
		/// </summary>
		public void Initialise()
		{
			string error = null;
			try
			{
				if (!File.Exists(m_FirstUseFilename))
				{
					Directory.CreateDirectory(Path.GetDirectoryName(m_FirstUseFilename));
					File.WriteAllText(m_FirstUseFilename, DateTime.UtcNow.ToString("o"));
				}
				m_FirstUse = DateTime.Parse(File.ReadAllText(m_FirstUseFilename).Trim(), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
				m_Installed = true;
			}
			catch (Exception e)
			{
				error = e.Message;
			}

			m_Log.Write("ElroTiaReg: Initialise: " + (m_Installed ? TrialDaysLeft + " trial days left" : error) + "\n");
			InitialiseComplete?.Invoke(m_Installed, m_Installed ? "OK" : error);
		}

		/// <summary>
		/// There is no network: the check fails at once.
		/// </summary>
		public void CheckForUpdates()
		{
			m_Log.Write("ElroTiaReg: CheckForUpdates: unable to connect to the update server\n");
			m_CheckForUpdatesCompleted = true;
			CheckForUpdateComplete?.Invoke(false, false, null);
		}

		public bool WaitForCheckForUpdatesCompleted(int timeout_ms)
		{
			return m_CheckForUpdatesCompleted;
		}

		public void Destroy()
		{
			m_Log.Write("ElroTiaReg: Destroy\n");
		}

		/// <summary>
		/// How a registration would identify the machine; nothing registers here.
		/// </summary>
		public void SetRegisterUsingGUID(bool register_using_guid)
		{
		}

		public bool Installed => m_Installed;

		public bool Registered => false;

		public bool IsRegisteredWithLocalServer => false;

		/// <summary>
		/// 0 until a verify has succeeded, which never happens here.
		/// </summary>
		public int DaysSinceLastVerify => 0;

		public int MaxVerifyFailDays => m_MaxVerifyFailDays;

		public string RegisterWebsite => m_RegisterWebsite;

		/// <summary>
		/// 0 without a record of first use; a record dated later than today gives no more than the demo length.
		/// </summary>
		public int TrialDaysLeft
		{
			get
			{
				if (!m_Installed)
					return 0;

				int days_used = (int)Math.Floor((DateTime.UtcNow - m_FirstUse.ToUniversalTime()).TotalDays);
				return Math.Max(0, m_DemoLength - Math.Max(0, days_used));
			}
		}

		public bool TrialExpired => TrialDaysLeft == 0;

		/// <summary>
		/// No key is registered, so there is no key type.
		/// </summary>
		public string GetCurrentRegisteredKeyType()
		{
			return "";
		}

		/// <summary>
		/// Keys are checked against the licence server's own key data, which is not here: no pair is valid.
		/// </summary>
		public bool IsValidRegistrationNameKeyPair(string name, string key)
		{
			return false;
		}

		/// <summary>
		/// The code the user enters on the registration web site: product, name, key and machine.
		/// </summary>
		public string GetRegisterViaWebsiteCode(string name, string key)
		{
			return Convert.ToBase64String(Encoding.UTF8.GetBytes(m_ProductName + "\n" + name + "\n" + key + "\n" + Environment.MachineName));
		}

		/// <summary>
		/// There is no network: nothing is downloaded and no progress is reported.
		/// </summary>
		public bool DownloadFile(string address, string filename, DownloadFileProgressDelegate progress, ref string error)
		{
			error = "Unable to connect to " + address;
			m_Log.Write("ElroTiaReg: DownloadFile: " + error + "\n");
			return false;
		}
	}
}
