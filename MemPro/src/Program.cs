/*
 * Main picks one of three launch modes from the command-line arguments. A registrar command-line
 * launch is handed to ElroTia.AlraDex.Registrar, and its return value becomes the exit code. A
 * "set_reg_key" launch opens a registration log, initialises the Registration library and stores
 * an email and key taken from the arguments. Any other launch starts the GUI: it reads settings,
 * claims a numbered lock file to get a per-instance cache folder, opens the log there, sets up the
 * registrar, checks registration, runs MainForm and then tears everything down. Any exception that
 * reaches Main is logged and shown, and the process exits with code 1.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;

namespace MemPro
{
	static class Program
	{
		private static string m_Version = "1.6.3.0"; // AUTOINCVERSION
		/// <summary>
		/// The path ends with a backslash, so file names are appended to it by plain concatenation.
		/// </summary>
		private static string m_UserLocalFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\MemPro\\";
		private static string m_Manufacturer = "ExampleVendor";
		private static string m_ProductName = "MemPro";
		private static string m_WebsiteAddr = "https://www.examplevendor.example/registration/";

		private const string m_MachineIdDatabase = "mempro_machine_id";
		private const string m_RegistrationDatabase = "mempro_registration";

		private const string m_PurchaseWebsite = "https://www.examplevendor.example/mempro/Purchase.htm";
		private const string m_RegisterWebsite = "https://www.examplevendor.example/Register.htm";
		private const string m_UnregisterWebsite = "https://www.examplevendor.example/Unregister.htm";
		private const string m_ElroTiaRegPhpScriptsWebsite = "https://www.examplevendor.example/elrotiareg/v2/";
		private const string m_UpdateWebsite = "https://www.examplevendor.example/update.php";

		/// <summary>
		/// This is set once in Main to either a numbered subfolder of settings.CacheDir or
		/// m_UserLocalFolder, and is then passed to the profiler and MainForm.
		/// </summary>
		private static string m_CacheDir;
		/// <summary>
		/// The same value is given to Registration.Demo and to the registrar.
		/// </summary>
		private const int m_DemoLength = 30;
		/// <summary>
		/// Both registration libraries receive this same array, in this order.
		/// </summary>
		private static string[] m_RegTypes = new string[] { "Basic", "Professional", 
															"Professional Floating License x 1", "Professional Floating License x 2", "Professional Floating License x 4",
															"Professional Site License" };
		private const int m_MaxVerifyFailDays = 3;
		private const string m_LocalServerPort = "8431";

		private const int m_MaxLogSize = 1048576; // MemPro debug log max size in bytes (1024 * 1024)

		/// <summary>
		/// The stream is kept in a static field so it and its byte lock stay held while the process
		/// runs; it is not closed anywhere in this class.
		/// </summary>
		private static FileStream m_LockFile;

		/// <summary>
		/// This stays null until SetupRegistrar runs, which happens only on the GUI path, so the
		/// Registrar property returns null in the other modes.
		/// </summary>
		private static ElroTia.AlraDex.Registrar m_Registrar;

		[STAThread]
		static void Main()
		{
			try
			{
				// Index 0 holds the program path, so args[1] is the first user-supplied argument.
				string[] args = Environment.GetCommandLineArgs();
				if (ElroTia.AlraDex.Registrar.IsCommandLineLaunch(args))
				{
					// This is a command line launch of MemPro, potentially from 
					// ElroTiaReg server scripts.
					Environment.Exit(ElroTia.AlraDex.Registrar.RunCommandLine(args));
				}
				else if ((args.Length > 1) && (args[1] == "set_reg_key"))
				{
					// The folder must exist before the registration log file is opened inside it.
					if (!Directory.Exists(m_UserLocalFolder))
					{
						Directory.CreateDirectory(m_UserLocalFolder);
					}

					// ASSUMPTION: This is a launch of MemPro specifically to set the 'reg_key' up
					// to prepare for a machine id transfer. This assumption is OK because the
					// command line that is used is undocumented and not accessible to the user
					// via right click or any other such methods.
					BRIVOBEXCoreCLR.Log.OpenFile(m_UserLocalFolder + "MemProReg.log", m_MaxLogSize);
					BRIVOBEXCoreCLR.Log.WriteLine("\n-------------------------------------------------------");
					BRIVOBEXCoreCLR.Log.WriteLine("MemPro: MemPro setting registry key");

					BRIVOBEXCoreCLR.Log.WriteLine("MemPro: Registration.Initialise");
					Registration.Demo.DemoLength = m_DemoLength;
					// Initialise has to run before SetRegistryRegKey, which calls into the same
					// library.
					Registration.Registration.Initialise(m_Manufacturer, m_ProductName, m_WebsiteAddr, m_MachineIdDatabase, m_RegistrationDatabase, m_PurchaseWebsite, m_RegTypes, Registration.StoreMode.Registry);

					BRIVOBEXCoreCLR.Log.WriteLine("MemPro: SetRegistryRegKey");
					// On success this branch falls out of Main with no explicit exit, so the
					// process ends with code 0.
					SetRegistryRegKey(args);
				}
				else
				{
					// Messages are buffered here because the log file's location is not known
					// until the cache folder is chosen; they are replayed once a log file is
					// opened.
					List<string> log = new List<string>();
					if (!Directory.Exists(m_UserLocalFolder))
					{
						log.Add($"Creating directory {m_UserLocalFolder}");
						Directory.CreateDirectory(m_UserLocalFolder);
					}

					string settings_filename = m_UserLocalFolder + "MemPro.settings";
					// This is checked before the Settings object is built and read, so it records
					// whether the file existed at launch. Only on a first launch are ElroTiaReg
					// and GUID registration switched on.
					bool settings_created = !File.Exists(settings_filename);
					log.Add("ReadSettings");
					log.Add("Create Settings");
					Settings settings = new Settings(settings_filename);
					log.Add("settings.Read");
					settings.Read();
					settings.Launches++;
					if (settings_created)
					{
						settings.SetRegisterUsingElroTiaReg(true, false);
						settings.RegisterUsingGUID = true;
					}

					if (!Directory.Exists(settings.CacheDir))
					{
						Directory.CreateDirectory(settings.CacheDir);
					}

					// If the folder still doesn't exist, the user is warned and startup continues,
					// with m_UserLocalFolder used as the cache instead.
					if (!Directory.Exists(settings.CacheDir))
					{
						MessageBox.Show($"There was a problem creating the cache directory:\n{settings.CacheDir}\nPlease check your settings", "MemPro Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
					}
					// count numbers both the lock file and the cache subfolder. For example, if
					// another instance holds lock1.lock, opening or locking it throws, count
					// becomes 2, and this instance uses subfolder "2". If all 99 attempts fail,
					// m_LockFile ends up null.
					int count = 1;
					if (Directory.Exists(settings.CacheDir))
					{
						// Find a unique directory within Cache in case a client has 2. Log launches for example.						
						// Keep locking filestreams until we succeed.
						for (; count < 100; count++)
						{
							string lock_filename = "lock" + count.ToString() + ".lock";
							string file_path = Path.Combine(m_UserLocalFolder, lock_filename);

							try
							{
								log.Add($"Trying to lock file {file_path}");
								// FileMode.Create opens the file with the default share mode,
								// which fails while another process holds it open for writing.
								m_LockFile = new FileStream(file_path, FileMode.Create);
								// Under Mono the share mode holds only within one process; the lock holds across processes.
								m_LockFile.Lock(0, 1);
								if (m_LockFile != null)
								{
									log.Add($"Succeeded in locking {file_path}");
									break;
								}
							}
							catch (Exception exception)
							{
								// Clearing the field ensures a failed attempt is never mistaken
								// for success after the loop.
								m_LockFile = null;
								log.Add(exception.Message);
							}
						}

						if (m_LockFile == null)
						{
							log.Add("Failed to find a lock file!");
							MessageBox.Show("There was an error starting MemPro. Please make sure there are no other instances of MemPro running and try clearing out your Roaming\\MemPro folder. If the problem persists please contact Alex Sample support@examplevendor.example", "MemPro Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
							BRIVOBEXCoreCLR.Log.OpenFile(m_UserLocalFolder + "MemPro.log", m_MaxLogSize);
							foreach (var line in log) { BRIVOBEXCoreCLR.Log.WriteLine(line); }
							Environment.Exit(1);
						}
						// For example, a CacheDir of C:\Cache with count 2 gives C:\Cache\2\,
						// which keeps the trailing separator that later Path.Combine calls rely
						// on.
						m_CacheDir = Path.Combine(settings.CacheDir, count.ToString() + @"\");
					}
					else
					{
						m_CacheDir = m_UserLocalFolder;
					}

					if (!Directory.Exists(m_CacheDir))
					{
						log.Add($"Creating cache dir {m_CacheDir}");
						Directory.CreateDirectory(m_CacheDir);
					}

					log.Add($"m_CacheDir: {m_CacheDir}");
					// Because each instance has its own cache folder, concurrent instances write
					// separate logs.
					BRIVOBEXCoreCLR.Log.OpenFile(Path.Combine(m_CacheDir, "MemPro.log"), m_MaxLogSize);
					foreach (var line in log) { BRIVOBEXCoreCLR.Log.WriteLine(line); }

					BRIVOBEXCoreCLR.Log.WriteLine("-----------------------------------------------");
					BRIVOBEXCoreCLR.Log.WriteLine("Starting MemPro");
					BRIVOBEXCoreCLR.Log.WriteLine("Version: " + m_Version);

					// The registrar's log callback writes through BRIVOBEXCoreCLR.Log, so this must
					// come after the log file is opened. It is called once per process; each call
					// adds the event handlers again.
					SetupRegistrar(settings.RegisterUsingGUID);

					settings.WriteToLog();

					Registration.Demo.DemoLength = m_DemoLength;
					Registration.Registration.Initialise(m_Manufacturer, m_ProductName, m_WebsiteAddr, m_MachineIdDatabase, m_RegistrationDatabase, m_PurchaseWebsite, m_RegTypes, Registration.StoreMode.Registry);

					string message = null;
					// When the check fails, Exit ends the process; message may still be null and
					// is then left out of the dialog.
					if (!Registration.Registration.CheckRegistration(ref message))
					{
						Exit(message);
					}

					// The per-instance folder is given to the profiler before Create, and the dump
					// path placed in that folder is recorded in settings before it is handed over.
					MemProCLR.MemPro.SetUserLocalFolder(m_CacheDir);
					MemProCLR.MemPro.Create();
					settings.AllocsPath = Path.Combine(m_CacheDir, "MemPro.mempro_dump");
					MemProCLR.MemPro.SetAllocsFilename(settings.AllocsPath);

					Application.EnableVisualStyles();
					Application.SetCompatibleTextRenderingDefault(false);

					// DLRS only
					if (!settings.RegisterUsingElroTiaReg)
					{
						BRIVOBEXCoreCLR.Log.WriteLine("Demo.DaysLeft: " + Registration.Demo.DaysLeft);
						BRIVOBEXCoreCLR.Log.WriteLine("Demo.Expired: " + Registration.Demo.Expired);
						BRIVOBEXCoreCLR.Log.WriteLine("Registration.Registration.Registered: " + Registration.Registration.Registered);
						BRIVOBEXCoreCLR.Log.WriteLine("Demo.Expired: " + Registration.Demo.Expired);
						BRIVOBEXCoreCLR.Log.WriteLine("Registration.Registration.Registered: " + Registration.Registration.Registered);
						// The registration form appears only when the demo has expired and no
						// registration exists.
						if (Registration.Demo.Expired && !Registration.Registration.Registered)
						{
							RegistrationForm.ShowForm(settings, true);
						}
					}

					string filename = null;
					// "set_reg_key" was handled in an earlier branch, so any first argument here
					// is treated as a file to open.
					if (args.Length > 1)
					{
						filename = args[1];
						BRIVOBEXCoreCLR.Log.WriteLine("file: " + filename);
					}
					Application.Run(new MainForm(filename, settings, m_CacheDir));

					// Shutdown runs only after the main window closes. The Registration library is
					// destroyed only on the non-ElroTiaReg path, matching the demo check above.
					if (!settings.RegisterUsingElroTiaReg)
					{
						Registration.Registration.Destroy();
					}
					MemProCLR.MemPro.TerminateProcess();
					MemProCLR.MemPro.Destroy();
					// The registrar is destroyed last, after the profiler.
					m_Registrar.Destroy();
				}
			}
			catch (Exception error)
			{
				// Exceptions from every branch end here and are written to the log, shown with
				// their stack trace, and followed by exit code 1.
				BRIVOBEXCoreCLR.Log.WriteLine(error.Message);
				BRIVOBEXCoreCLR.Log.WriteLine(error.StackTrace);
				MessageBox.Show(error.Message + "\n\n" + error.StackTrace + "\n\nMemPro will now close. Please contact support@examplevendor.example for support.",
								"MemPro: Error",
								MessageBoxButtons.OK,
								MessageBoxIcon.Error);
				Environment.Exit(1);
			}
		}

		public static string Manufacturer => m_Manufacturer;
		public static string ProductName => m_ProductName;
		public static string Version => m_Version;
		public static string WebsiteAddr => m_WebsiteAddr;
		public static ElroTia.AlraDex.Registrar Registrar => m_Registrar;

		/// <summary>
		/// This is created during static initialisation; its events are attached in SetupRegistrar.
		/// </summary>
		private static BRIVOBEXCoreCLR.CallbackLog m_RegistrarLog = new BRIVOBEXCoreCLR.CallbackLog();

		// Setup registrar for version 2 support.
		private static void SetupRegistrar(bool register_using_guid)
		{
			// The handlers are attached before the registrar is built, so any text it logs while
			// being constructed already reaches the log.
			m_RegistrarLog.WriteEvent += RegistrarLogWrite;
			m_RegistrarLog.DebugWriteEvent += RegistrarLogDebugWrite;

			// The application-data root is passed without the MemPro subfolder, and
			// register_using_guid comes from the settings.
			m_Registrar = new ElroTia.AlraDex.Registrar(m_ProductName,
															  m_Version,
															  m_PurchaseWebsite,
															  m_RegisterWebsite,
															  m_UnregisterWebsite,
															  m_ElroTiaRegPhpScriptsWebsite,
															  m_UpdateWebsite,
															  m_DemoLength,
															  m_MaxVerifyFailDays,
															  Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
															  ElroTia.AlraDex.RegistrationMode.Disk,
															  m_RegTypes,
															  ElroTia.AlraDex.RegistryMode.User,
															  ElroTia.AlraDex.ElevationMode.Disallowed,
															  register_using_guid,
															  m_LocalServerPort,
															  m_RegistrarLog);
			// This handler is attached after construction, on the single registrar instance held
			// in m_Registrar.
			m_Registrar.InitialiseComplete += OnRegistrarInitialiseComplete;
		}

		private static void RegistrarLogWrite(string text)
		{
			// Write is used rather than WriteLine, so any line breaks must come from the
			// registrar's text.
			BRIVOBEXCoreCLR.Log.Write(text);
		}

		/// <summary>
		/// Registrar debug output is discarded.
		/// </summary>
		private static void RegistrarLogDebugWrite(string text)
		{

		}

		private static void OnRegistrarInitialiseComplete(bool result, string result_text)
		{
			// The installation check runs first and ends the process with code 1 regardless of
			// result.
			if (!m_Registrar.Installed)
			{
				string text = "";
				text += "ERROR: There is a problem with your installation.\n";
				text += "\n";
				text += $"Please re-install MemPro\n";

				MessageBox.Show(text, "MemPro ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
				Environment.Exit(1);
			}

			// A failed initialisation is only reported; the process keeps running.
			if (!result)
			{
				MessageBox.Show("ERROR: failed to intiialise registration library: " + result_text, "MemPro ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private static void Exit(string message)
		{
			// When a message is given, it is appended under a Details heading; the text is logged
			// before the dialog, and the process then exits with code 1.
			string s = "There is a problem with the MemPro install. Please re-install MemPro.";
			if (message != null)
			{
				s += "\n\nDetails:\n" + message;
			}
			BRIVOBEXCoreCLR.Log.WriteLine("Exit: " + s);
			MessageBox.Show(s, "MemPro ERROR");
			Environment.Exit(1);
		}

		private static void SetRegistryRegKey(string[] args)
		{
			BRIVOBEXCoreCLR.Log.WriteLine("SetRegistryRegKey");

			try
			{
				// If fewer than four arguments are given, an IndexOutOfRangeException is thrown,
				// and the catch below exits with code 1.
				string email = args[2];
				string reg_key = args[3];

				string error_text = null;
				
				BRIVOBEXCoreCLR.Log.WriteLine("MemPro: email: " + email);
				// Only the email is written to the log; the key itself is kept out of it.
				BRIVOBEXCoreCLR.Log.WriteLine("MemPro: reg_key: [hidden]");

				// Either a false return or any error text counts as a failure, even when the call
				// returns true.
				if (!Registration.Registration.SetRegistryRegKey(email, reg_key, ref error_text) ||
					error_text != null)
				{
					BRIVOBEXCoreCLR.Log.WriteLine("MemPro: error: " + (error_text != null ? error_text : "null"));
					Environment.Exit(1);
				}
			}
			catch (Exception message)
			{
				BRIVOBEXCoreCLR.Log.WriteLine(message.Message);
				Environment.Exit(1);
			}
		}
	}
}
