// Stand-in for the WiX Burn engine (burn.exe and its managed host), which runs on Windows only.
// It reads Burn's command line (-quiet, -passive, -layout [dir], -repair, -uninstall, Name=Value
// variables), creates the bootstrapper application named in BurnHost.exe.config as Burn does, and
// runs detect, plan and apply of one package: the folder [Payload], cached (or downloaded as a zip
// from [PayloadDownload]) and copied into [InstallFolder], or deleted from it on uninstall. The
// install folder keeps "[WixBundleName].bundle": the installed version, then the installed files;
// another version there is a related bundle. The command line itself is not handed to the
// application (Command.GetCommandLineArgs calls shell32, which Mono lacks): Name=Value arguments
// reach it as variables, as in Burn.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace BurnHost
{
	public class Burn : MarshalByRefObject, IBootstrapperEngine
	{
		const int E_NOTFOUND = unchecked((int)0x80070490);
		const int E_MOREDATA = unchecked((int)0x800700EA);
		const int E_USEREXIT = unchecked((int)0x80070642);
		const int MB_ICONERROR_RETRYCANCEL = 0x15;

		public IBootstrapperApplication m_Application;
		Dictionary<string, string> m_Variables = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		BlockingCollection<Action> m_Queue = new BlockingCollection<Action>();
		LaunchAction m_Action;
		int m_ExitCode;

		static int Main(string[] args)
		{
			return new Burn().Run(args);
		}

		public int Run(params string[] args)
		{
			LaunchAction action = LaunchAction.Install;
			Display display = Display.Full;
			string layout = null;

			m_Variables["WixBundleName"] = "MemPro";
			m_Variables["WixBundleVersion"] = "1.0.0.0";
			m_Variables["WixBundleSourceProcessFolder"] = AppDomain.CurrentDomain.BaseDirectory;
			m_Variables["LocalAppDataFolder"] = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + Path.DirectorySeparatorChar;
			m_Variables["InstallFolder"] = "[LocalAppDataFolder]MemPro";
			m_Variables["Payload"] = "[WixBundleSourceProcessFolder]payload";

			for (int i = 0; i < args.Length; i++)
			{
				string arg = args[i].TrimStart('-', '/').ToLowerInvariant();
				if (arg == "quiet")
					display = Display.None;
				else if (arg == "passive")
					display = Display.Passive;
				else if (arg == "repair")
					action = LaunchAction.Repair;
				else if (arg == "uninstall")
					action = LaunchAction.Uninstall;
				else if (arg == "layout")
				{
					action = LaunchAction.Layout;
					if (i + 1 < args.Length && !args[i + 1].StartsWith("-"))
						layout = args[++i];
				}
				else if (args[i].Contains("="))
				{
					string[] parts = args[i].Split(new char[] { '=' }, 2);
					m_Variables[parts[0]] = parts[1];
				}
			}

			// Burn hands the native BOOTSTRAPPER_COMMAND over; its fields are private here.
			object command = new Command();
			SetField(command, "action", action);
			SetField(command, "display", display);
			SetField(command, "wzLayoutDirectory", layout);
			Command cmd = (Command)command;

			m_Application = new BootstrapperApplicationFactory().Create(this, ref cmd);
			m_Application.OnStartup();

			// The engine thread: the application's requests are carried out here, in order, and the
			// callbacks are raised from here, until Quit.
			foreach (Action job in m_Queue.GetConsumingEnumerable())
			{
				job();
			}

			m_Application.OnShutdown();
			return m_ExitCode;
		}

		static void SetField(object command, string name, object value)
		{
			typeof(Command).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(command, value);
		}

		string Format(string s)
		{
			string value;
			// Only [Name] is replaced in this stub. Burn's formatting also turns escapes such as
			// [\[] into a literal bracket, but this stub leaves them as they are.
			return Regex.Replace(s, @"\[(\w+)\]", m => m_Variables.TryGetValue(m.Groups[1].Value, out value) ? Format(value) : "");
		}

		string InstallFolder { get { return Format("[InstallFolder]"); } }

		string Marker { get { return Path.Combine(InstallFolder, Format("[WixBundleName].bundle")); } }

		public void Detect(IntPtr hwndParent)
		{
			m_Queue.Add(() =>
			{
				Version version = Engine.NormalizeVersion(new Version(m_Variables["WixBundleVersion"]));
				string[] marker = File.Exists(Marker) ? File.ReadAllLines(Marker) : null;
				Version installed = marker != null ? Engine.NormalizeVersion(new Version(marker[0])) : null;
				bool present = installed == version && marker.Skip(1).All(f => File.Exists(Path.Combine(InstallFolder, f)));

				m_Application.OnDetectBegin(present, 1);
				if (installed != null && installed != version)
				{
					m_Application.OnDetectRelatedBundle(Format("[WixBundleName]"), RelationType.Upgrade, "", false, Engine.VersionToLong(installed),
						installed > version ? RelatedOperation.Downgrade : RelatedOperation.MajorUpgrade);
				}
				m_Application.OnDetectPackageBegin("Payload");
				m_Application.OnDetectPackageComplete("Payload", 0, present ? PackageState.Present : PackageState.Absent);
				m_Application.OnDetectComplete(0);
			});
		}

		public void Plan(LaunchAction action)
		{
			m_Queue.Add(() =>
			{
				m_Action = action;
				// No OnPlanPackageBegin or OnPlanPackageComplete is raised here. Burn raises them
				// for each package, so the application can pick that package's requested state.
				m_Application.OnPlanBegin(1);
				m_Application.OnPlanComplete(0);
			});
		}

		public void Apply(IntPtr hwndParent)
		{
			m_Queue.Add(() =>
			{
				int status = 0;
				m_Application.OnApplyBegin();
				try
				{
					string cache = Path.Combine(Path.GetTempPath(), "BurnHost", Format("[WixBundleName]"));
					if (m_Action == LaunchAction.Layout)
					{
						string directory = Format("[WixBundleLayoutDirectory]");
						Directory.CreateDirectory(directory);
						foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
						{
							Try(() => File.Copy(file, Path.Combine(directory, Path.GetFileName(file)), true));
						}
						cache = Path.Combine(directory, "payload");
					}
					if (m_Action != LaunchAction.Uninstall)
					{
						m_Application.OnCacheBegin();
						Acquire(cache);
						m_Application.OnCacheComplete(0);
					}
					if (m_Action != LaunchAction.Layout)
					{
						m_Application.OnExecuteBegin(1);
						m_Application.OnExecutePackageBegin("Payload", true);
						if (m_Action == LaunchAction.Uninstall)
							Uninstall();
						else
							Install(cache);
						m_Application.OnExecutePackageComplete("Payload", 0, ApplyRestart.None, 0);
						m_Application.OnExecuteComplete(0);
					}
				}
				catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
				{
					// HRESULT_FROM_WIN32: Mono's IO errors may carry the bare error number.
					status = unchecked((int)0x80070000) | (e.HResult & 0xFFFF);
				}
				m_Application.OnApplyComplete(status, ApplyRestart.None);
			});
		}

		void Acquire(string cache)
		{
			string source = Format("[Payload]");
			m_Application.OnCacheAcquireBegin("Payload", null, CacheOperation.Copy, source);
			Try(() =>
			{
				foreach (string old in new[] { cache, cache + ".download" })
				{
					if (Directory.Exists(old))
						Directory.Delete(old, true);
				}
				while (!Directory.Exists(source))
				{
					string url = Format("[PayloadDownload]");
					Result result = m_Application.OnResolveSource("Payload", null, source, url);
					if (result == Result.Download)
					{
						try
						{
							Log(LogLevel.Standard, "Downloading " + url);
							Directory.CreateDirectory(Path.GetDirectoryName(cache));
							new WebClient().DownloadFile(url, cache + ".zip");
							ZipFile.ExtractToDirectory(cache + ".zip", cache + ".download");
							source = cache + ".download";
						}
						catch (Exception e) when (e is WebException || e is InvalidDataException)
						{
							Log(LogLevel.Error, "Download failed: " + e.Message);
						}
					}
					else if (result != Result.Retry)
					{
						throw new DirectoryNotFoundException("The package source was not found: " + source);
					}
				}
				Copy(source, cache, true);
			});
			m_Application.OnCacheAcquireComplete("Payload", null, 0, 0);
		}

		void Install(string cache)
		{
			string[] files = Copy(cache, InstallFolder, false);
			Try(() => File.WriteAllLines(Marker, new[] { m_Variables["WixBundleVersion"] }.Concat(files)));
		}

		void Uninstall()
		{
			if (!Directory.Exists(InstallFolder))
				return;
			string[] files = File.Exists(Marker) ? File.ReadAllLines(Marker).Skip(1).ToArray() : new string[0];
			for (int i = 0; i < files.Length; i++)
			{
				Try(() => File.Delete(Path.Combine(InstallFolder, files[i])));
				Progress(false, (i + 1) * 100 / files.Length);
			}
			Try(() => File.Delete(Marker));
			foreach (string directory in Directory.GetDirectories(InstallFolder, "*", SearchOption.AllDirectories).Reverse().Concat(new[] { InstallFolder }))
			{
				if (!Directory.EnumerateFileSystemEntries(directory).Any())
					Directory.Delete(directory);
			}
		}

		// Copies a folder with progress; returns the files' paths relative to it.
		string[] Copy(string from, string to, bool cache)
		{
			string[] files = Directory.GetFiles(from, "*", SearchOption.AllDirectories).Select(f => f.Substring(from.Length).TrimStart('/', '\\')).ToArray();
			for (int i = 0; i < files.Length; i++)
			{
				string target = Path.Combine(to, files[i]);
				Try(() =>
				{
					Directory.CreateDirectory(Path.GetDirectoryName(target));
					File.Copy(Path.Combine(from, files[i]), target, true);
				});
				Progress(cache, (i + 1) * 100 / files.Length);
			}
			return files;
		}

		void Progress(bool cache, int percent)
		{
			int overall = m_Action == LaunchAction.Uninstall || m_Action == LaunchAction.Layout ? percent : cache ? percent / 2 : 50 + percent / 2;
			Check(cache ? m_Application.OnCacheAcquireProgress("Payload", null, percent, 100, percent) : m_Application.OnExecuteProgress("Payload", percent, percent));
			Check(m_Application.OnProgress(percent, overall));
		}

		static void Check(Result result)
		{
			if (result == Result.Cancel)
				throw new IOException("Cancelled by the user.", E_USEREXIT);
		}

		// Runs one step of apply; when it fails, the application is asked, as Burn asks, whether to
		// retry it.
		void Try(Action step)
		{
			for (;;)
			{
				try
				{
					step();
					return;
				}
				catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
				{
					Log(LogLevel.Error, e.Message);
					Result result = m_Application.OnError(ErrorType.Apply, "Payload", e.HResult & 0xFFFF, e.Message, MB_ICONERROR_RETRYCANCEL, 0, new string[0], 0);
					Check(result);
					if (result != Result.Retry)
						throw;
				}
			}
		}

		public void Log(LogLevel level, string wzMessage)
		{
			// This stub writes messages to the console. Burn writes them to its log file.
			Console.WriteLine("[" + level + "] " + wzMessage);
		}

		public void Quit(int dwExitCode)
		{
			m_ExitCode = dwExitCode;
			m_Queue.CompleteAdding();
		}

		public int FormatString(string wzIn, StringBuilder wzOut, ref int pcchOut)
		{
			string s = Format(wzIn);
			if (pcchOut <= s.Length)
			{
				pcchOut = s.Length + 1;
				return E_MOREDATA;
			}
			wzOut.Append(s);
			pcchOut = s.Length;
			return 0;
		}

		public int GetVariableString(string wzVariable, IntPtr wzValue, ref int pcchValue)
		{
			string s;
			if (!m_Variables.TryGetValue(wzVariable, out s))
				return E_NOTFOUND;
			if (pcchValue <= s.Length)
			{
				pcchValue = s.Length + 1;
				return E_MOREDATA;
			}
			Marshal.Copy((s + "\0").ToCharArray(), 0, wzValue, s.Length + 1);
			pcchValue = s.Length;
			return 0;
		}

		public void SetVariableString(string wzVariable, IntPtr wzValue)
		{
			m_Variables[wzVariable] = Marshal.PtrToStringUni(wzValue);
		}

		// No bootstrapper application here calls the rest.
		public void CloseSplashScreen() { throw new NotImplementedException(); }
		/// <summary>
		/// This throws in the stub. Burn starts an elevated engine process instead.
		/// </summary>
		public int Elevate(IntPtr hwndParent) { throw new NotImplementedException(); }
		public int EscapeString(string wzIn, StringBuilder wzOut, ref int pcchOut) { throw new NotImplementedException(); }
		/// <summary>
		/// This throws in the stub. Burn evaluates the condition instead.
		/// </summary>
		public void EvaluateCondition(string wzCondition, out bool pf) { throw new NotImplementedException(); }
		public void GetPackageCount(out int pcPackages) { throw new NotImplementedException(); }
		public int GetVariableNumeric(string wzVariable, out long pllValue) { throw new NotImplementedException(); }
		public int GetVariableVersion(string wzVariable, out long pqwValue) { throw new NotImplementedException(); }
		public void LaunchApprovedExe(IntPtr hwndParent, string wzApprovedExeForElevationId, string wzArguments, int dwWaitForInputIdleTimeout) { throw new NotImplementedException(); }
		public void SendEmbeddedError(int dwErrorCode, string wzMessage, int dwUIHint, out int pnResult) { throw new NotImplementedException(); }
		public void SendEmbeddedProgress(int dwProgressPercentage, int dwOverallProgressPercentage, out int pnResult) { throw new NotImplementedException(); }
		public void SetDownloadSource(string wzPackageOrContainerId, string wzPayloadId, string wzUrl, string wzUser, string wzPassword) { throw new NotImplementedException(); }
		public void SetLocalSource(string wzPackageOrContainerId, string wzPayloadId, string wzPath) { throw new NotImplementedException(); }
		public void SetUpdate(string wzLocalSource, string wzDownloadSource, long qwValue, UpdateHashType hashType, byte[] rgbHash, int cbHash) { throw new NotImplementedException(); }
		public void SetVariableNumeric(string wzVariable, long llValue) { throw new NotImplementedException(); }
		public void SetVariableVersion(string wzVariable, long qwValue) { throw new NotImplementedException(); }
	}
}
