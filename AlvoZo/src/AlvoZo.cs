/*
 * Connects a WiX Burn bootstrapper engine to a window supplied through MainFormI. Run hooks the
 * engine's progress and MSI-message events and the form's events, starts detection, then pumps the
 * dispatcher until a shutdown is queued, and passes m_Result to Engine.Quit. Detect callbacks
 * record whether the bundle is present or would be downgraded and choose the first panel; in
 * non-full display modes they also plan at once. Plan completion starts apply, and apply
 * completion sets the result, shows the outcome panel and may launch the installed program.
 * m_Cancelled, set by the form, makes later progress and error callbacks answer Cancel.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using System.Windows.Threading;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace AlvoZo
{
	public delegate void SetMainFormHandleHandler(IntPtr handle);
	public delegate void SetWixVariableHandler(string name, string value);
	public delegate void ButtonClickedHandler();
	public delegate void InstallerEventHandler();
	public delegate void MainformClosedHandler();

	/// <summary>
	/// AlvoZo chooses among these panels as follows: Install or Uninstall after detect, Installing,
	/// Repairing or Uninstalling when planning, a Complete or Failed panel after apply, and
	/// InitialiseFailed when detect fails.
	/// </summary>
	public enum InstallerPanel
	{
		Initialise,
		Install,
		Uninstall,
		EULA,
		Options,
		Installing,
		Uninstalling,
		Repairing,
		InstallComplete,
		UninstallComplete,
		NewerVersionInstalled,
		RepairComplete,
		RepairFailed,
		InstallFailed,
		UninstallFailed,
		InitialiseFailed,
	};

	/// <summary>
	/// Becomes DetectedPresent or DetectedAbsent at detect begin, DetectedNewer on a downgrade,
	/// Applying before apply, and Applied or Failed after it.
	/// </summary>
	enum InstallationState
	{
		Initializing,
		DetectedAbsent,
		DetectedPresent,
		DetectedNewer,
		Applying,
		Applied,
		Failed,
	}

	enum EngineError
	{
		/// <summary>
		/// 1223 is the Win32 code for an operation cancelled by the user.
		/// </summary>
		UserCancelled = 1223,
	}

	// AlvoZo
	public abstract class AlvoZo : BootstrapperApplication
	{
		/// <summary>
		/// Captured in Run on the thread that calls Run. Engine callbacks use BeginInvoke on it to
		/// run UI work or to shut it down, and shutting it down lets Run return.
		/// </summary>
		private System.Windows.Threading.Dispatcher m_Dispatcher;

		private MainFormI m_MainForm;

		/// <summary>
		/// Set when a related bundle would be downgraded, which makes detect completion show the
		/// Uninstall panel.
		/// </summary>
		private bool m_Downgrade = false;
		private bool m_Cancelled = false;

		/// <summary>
		/// Filled at detect completion from engine variables, or set to empty when they are
		/// missing, and may be replaced by a command-line InstallFolder=. HandleLaunchArg does
		/// nothing while this is empty.
		/// </summary>
		private string m_InstallFolder;
		private string m_CodeInstallFolder;

		/// <summary>
		/// Counts resolve-source calls for each package or container id.
		/// </summary>
		private Dictionary<string, int> m_DownloadRetries = new Dictionary<string, int>();

		/// <summary>
		/// Reset to Unknown at each detect begin and set by Plan. It selects the panel shown after
		/// apply.
		/// </summary>
		private LaunchAction m_PlannedAction = LaunchAction.Unknown;
		/// <summary>
		/// Holds the state from before apply, so OnError can restore it after a user cancel and
		/// OnApplyComplete can tell whether it was restored.
		/// </summary>
		private InstallationState m_PreApplyState = InstallationState.Initializing;
		private InstallationState m_InstallationState = InstallationState.Initializing;

		private string m_Message;
		/// <summary>
		/// Exit code handed to Engine.Quit. It stays 0 unless an apply or a quiet detect or plan
		/// failure sets it.
		/// </summary>
		private int m_Result;

		/// <summary>
		/// Parent window passed to Engine.Apply. It stays zero until the form raises
		/// SetMainFormHandle.
		/// </summary>
		private IntPtr m_MainFormHandle = IntPtr.Zero;
		private ProgressValues m_Progress = new ProgressValues();

		/// <summary>
		/// Blocks in Dispatcher.Run until a shutdown is queued, so all UI work then runs on the
		/// calling thread. Every handler is attached before Engine.Detect, so no callback arrives
		/// before it is hooked.
		/// </summary>
		protected void Run(MainFormI main_form)
		{
			this.CacheAcquireProgress += new EventHandler<CacheAcquireProgressEventArgs>(this.CacheAcquireProgressEvent);
			this.ExecuteProgress += new EventHandler<ExecuteProgressEventArgs>(this.ExecuteProgressEvent);
			this.Progress += new EventHandler<ProgressEventArgs>(this.UpdateProgressEvent);
			this.ExecuteMsiMessage += new EventHandler<ExecuteMsiMessageEventArgs>(this.ExecuteMsiMessageEvent);

			Engine.Log(LogLevel.Verbose, "Launching AlvoZo");

			m_Dispatcher = Dispatcher.CurrentDispatcher;

			string version = Engine.StringVariables["WixBundleVersion"];
			while (version.EndsWith(".0"))
			{
				version = version.Substring(0, version.Length - ".0".Length);
			}

			m_MainForm = main_form;
			m_MainForm.SetVersion(version);
			m_MainForm.SetMainFormHandle += new SetMainFormHandleHandler(SetMainFormHandle);
			m_MainForm.SetWixVariable += new SetWixVariableHandler(SetWixVariable);
			m_MainForm.StartInstall += new InstallerEventHandler(StartInstall);
			m_MainForm.StartRepair += new InstallerEventHandler(StartRepair);
			m_MainForm.StartUninstall += new InstallerEventHandler(StartUninstall);
			m_MainForm.Cancelled += new InstallerEventHandler(this.Cancelled);
			m_MainForm.MainFormClosed += new MainformClosedHandler(this.MainFormClosed);
			m_MainForm.Show();

			// The detect callbacks drive everything that follows. The dispatcher then pumps until
			// MainFormClosed, QuitQuietRun or OnApplyComplete queues InvokeShutdown.
			Engine.Detect();

			Dispatcher.Run();

			Engine.Quit(m_Result);
		}

		/// <summary>
		/// Runs only after a successful install. It starts &lt;install
		/// folder&gt;\&lt;WixBundleName&gt;.exe hidden, with the install folder as working
		/// directory and the text after "-launch:" as arguments. A bare "-launch" starts it with no
		/// arguments.
		/// </summary>
		void HandleLaunchArg()
		{
			string launchArg = GetLaunchArg();

			if (launchArg != null)
			{
				Engine.Log(LogLevel.Standard, "Found launch arg: " + launchArg);

				if (!string.IsNullOrEmpty(m_InstallFolder) && Engine.StringVariables.Contains("WixBundleName"))
				{
					string bundleName = Engine.StringVariables["WixBundleName"];
					string exePath = Path.Combine(m_InstallFolder, bundleName + ".exe");

					Engine.Log(LogLevel.Standard, "launching: " + exePath + " " + launchArg);

					Process.Start(new ProcessStartInfo
					{
						RedirectStandardOutput = false,
						RedirectStandardError = false,
						UseShellExecute = false,
						CreateNoWindow = true,
						WindowStyle = ProcessWindowStyle.Hidden,
						FileName = exePath,
						Arguments = launchArg,
						WorkingDirectory = Path.GetDirectoryName(exePath)
					});
				}
			}
		}

		/// <summary>
		/// The first argument that starts with "-launch" wins. The value is everything after its
		/// first colon, so "-launch:C:\x" gives "C:\x". A bare "-launch" gives "", and no such
		/// argument gives null.
		/// </summary>
		static string GetLaunchArg()
		{
			string[] args = Environment.GetCommandLineArgs();
			foreach (var arg in args)
			{
				if (arg.StartsWith("-launch"))
				{
					var start = arg.IndexOf(':');
					if (start != -1)
					{
						return arg.Substring(start + 1);
					}
					return "";
				}
			}

			return null;
		}

		void ExecuteMsiMessageEvent(object sender, ExecuteMsiMessageEventArgs e)
		{
			m_MainForm.ShowMessage(e.Message);
		}

		/// <summary>
		/// Only raises the flag. The engine sees the cancel at the next progress or error callback.
		/// </summary>
		void Cancelled()
		{
			m_Cancelled = true;
		}

		/// <summary>
		/// Lets the form write engine string variables, for example the chosen folders, before it
		/// starts a plan.
		/// </summary>
		void SetWixVariable(string name, string value)
		{
			Engine.StringVariables[name] = value;
		}

		void SetMainFormHandle(IntPtr handle)
		{
			m_MainFormHandle = handle;
		}

		void StartInstall()
		{
			Plan(LaunchAction.Install);
		}

		void StartRepair()
		{
			Plan(LaunchAction.Repair);
		}

		void StartUninstall()
		{
			Plan(LaunchAction.Uninstall);
		}

		protected override void OnDetectBegin(DetectBeginEventArgs args)
		{
			base.OnDetectBegin(args);
			m_InstallationState = args.Installed ? InstallationState.DetectedPresent : InstallationState.DetectedAbsent;
			m_PlannedAction = LaunchAction.Unknown;
		}

		protected override void OnDetectRelatedBundle(DetectRelatedBundleEventArgs args)
		{
			base.OnDetectRelatedBundle(args);

			if (RelatedOperation.Downgrade == args.Operation)
			{
				m_Downgrade = true;
			}
		}

		/// <summary>
		/// The order matters. Folders are read from the engine, then the command line may replace
		/// them, and only then does the form receive the paths. After that a panel is chosen and an
		/// automatic plan may start. FormatString expands variable references inside the stored
		/// values.
		/// </summary>
		protected override void OnDetectComplete(DetectCompleteEventArgs args)
		{
			base.OnDetectComplete(args);

			if (Engine.StringVariables.Contains("InstallFolder"))
			{
				m_InstallFolder = Engine.FormatString(Engine.StringVariables["InstallFolder"]);
			}
			else
			{
				m_InstallFolder = "";
			}

			if (Engine.StringVariables.Contains("CodeInstallFolder"))
			{
				m_CodeInstallFolder = Engine.FormatString(Engine.StringVariables["CodeInstallFolder"]);
			}
			else
			{
				m_CodeInstallFolder = "";
			}

			// A command-line InstallFolder= argument is read last, so it replaces the engine variables.
			this.ParseCommandLine();

			m_MainForm.SetInstallPath(m_InstallFolder, m_CodeInstallFolder);


			if (Succeeded(args.Status))
			{
				// A downgrade overrides the detected state and offers only Uninstall.
				if (m_Downgrade)
				{
					m_InstallationState = InstallationState.DetectedNewer;
					m_MainForm.ShowPanel(InstallerPanel.Uninstall);
				}
				else
				{
					switch (m_InstallationState)
					{
						case InstallationState.DetectedAbsent:
							m_MainForm.ShowPanel(InstallerPanel.Install);
							break;
						case InstallationState.DetectedPresent:
							m_MainForm.ShowPanel(InstallerPanel.Uninstall);
							break;
					}
				}

				// Layout comes first. Any display other than Full plans the requested action with
				// no user input, while Full waits for the form's Start events.
				if (this.Command.Action == LaunchAction.Layout)
				{
					this.PlanLayout();
				}
				else if (this.Command.Display != Display.Full)
				{
					Engine.Log(LogLevel.Verbose, "Invoking automatic plan for non-interactive mode.");
					this.Plan(this.Command.Action);
				}
			}
			else
			{
				// Only a run with no window is ended here. Full and Passive runs keep the failure
				// panel open.
				m_MainForm.ShowPanel(InstallerPanel.InitialiseFailed);
				QuitQuietRun(args.Status);
			}
		}

		protected override void OnPlanComplete(PlanCompleteEventArgs args)
		{
			base.OnPlanComplete(args);

			if (Succeeded(args.Status))
			{
				// The state before apply is saved here, before it becomes Applying, so OnError and
				// OnApplyComplete can compare against it.
				m_PreApplyState = m_InstallationState;
				m_InstallationState = InstallationState.Applying;

				Engine.Apply(m_MainFormHandle);
			}
			else
			{
				m_InstallationState = InstallationState.Failed;
				QuitQuietRun(args.Status);
			}
		}

		/// <summary>
		/// The count is read before it is incremented. The first three calls for an id (counts 0, 1
		/// and 2) answer Download when there is a download source, and the fourth answers Ok.
		/// </summary>
		protected override void OnResolveSource(ResolveSourceEventArgs args)
		{
			base.OnResolveSource(args);

			int retries;

			m_DownloadRetries.TryGetValue(args.PackageOrContainerId, out retries);
			m_DownloadRetries[args.PackageOrContainerId] = retries + 1;

			args.Result = retries < 3 && !String.IsNullOrEmpty(args.DownloadSource) ? Result.Download : Result.Ok;
		}


		protected override void OnApplyComplete(ApplyCompleteEventArgs args)
		{
			base.OnApplyComplete(args);
			// Burn statuses are HRESULTs, so failures are negative.
			m_Result = args.Status;

			// Passive closes the window. Other non-full modes shut down the dispatcher directly so
			// that Run can return.
			if (this.Command.Display != Display.Full)
			{
				if (this.Command.Display == Display.Passive)
				{
					Engine.Log(LogLevel.Verbose, "Automatically closing the window for non-interactive install");

					m_Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(
						() => { m_MainForm.Close(); }
					));
				}
				else
				{
					this.m_Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(m_Dispatcher.InvokeShutdown));
				}
			}
			else if (Succeeded(args.Status) && m_PlannedAction == LaunchAction.UpdateReplace)
			{
				Engine.Log(LogLevel.Verbose, "Automatically closing the window since update successful.");
				m_Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(
					() =>
					{						
						m_MainForm.Close();
					}
				));
			}

			// After a user cancel, OnError has already set the state back to the pre-apply value,
			// so it is left as is. It is then not Applied, and the failure branch below runs. For
			// example, DetectedPresent is restored during an uninstall, which shows
			// UninstallFailed.
			if (m_InstallationState != m_PreApplyState)
			{
				m_InstallationState = Succeeded(args.Status) ? InstallationState.Applied : InstallationState.Failed;
			}

			if (m_InstallationState == InstallationState.Applied)
			{
				switch (m_PlannedAction)
				{
					case LaunchAction.Install:
						m_MainForm.ShowPanel(InstallerPanel.InstallComplete);
						break;
					case LaunchAction.Repair:
						m_MainForm.ShowPanel(InstallerPanel.RepairComplete);
						break;
					case LaunchAction.Uninstall:
						m_MainForm.ShowPanel(InstallerPanel.UninstallComplete);
						break;
				}
			}
			else
			{
				switch (m_PlannedAction)
				{
					case LaunchAction.Install:
						m_MainForm.ShowPanel(InstallerPanel.InstallFailed);
						break;
					case LaunchAction.Repair:
						m_MainForm.ShowPanel(InstallerPanel.RepairFailed);
						break;
					case LaunchAction.Uninstall:
						m_MainForm.ShowPanel(InstallerPanel.UninstallFailed);
						break;
				}
			}

			// The launch argument is honoured only after a successful install, not after a repair
			// or uninstall.
			if (m_InstallationState == InstallationState.Applied && m_PlannedAction == LaunchAction.Install)
			{
				this.HandleLaunchArg();
			}
		}

		private static bool Succeeded(int code)
		{
			// Non-negative HRESULTs succeed. For example, 0 and 1 both count as success.
			return 0 <= code;
		}

		/// <summary>
		/// A run with no window has no one to close it, so a failed detect or plan ends it here,
		/// with the failure as its result, as a failed apply does.
		/// </summary>
		private void QuitQuietRun(int status)
		{
			// Only runs with neither Full nor Passive display are ended.
			if (this.Command.Display != Display.Full && this.Command.Display != Display.Passive)
			{
				m_Result = status;
				this.m_Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(m_Dispatcher.InvokeShutdown));
			}
		}

		/// <summary>
		/// The lock serialises error handling. In Full display, HTTP server or proxy authentication
		/// errors are retried. Other errors show a message box on the dispatcher thread while this
		/// callback thread waits for the answer.
		/// </summary>
		protected override void OnError(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.ErrorEventArgs args)
		{
			base.OnError(args);

			lock (this)
			{
				if (m_Cancelled)
				{
					args.Result = Result.Cancel;
				}
				else
				{
					// if we fail to apply then restore state for modify/uninstall
					if (m_InstallationState == InstallationState.Applying && (int)EngineError.UserCancelled == args.ErrorCode)
					{
						m_InstallationState = m_PreApplyState;
					}
					else
					{
						m_Message = args.ErrorMessage;

						if (this.Command.Display == Display.Full)
						{
							if (ErrorType.HttpServerAuthentication == args.ErrorType || ErrorType.HttpProxyAuthentication == args.ErrorType)
							{
								args.Result = Result.TryAgain;
							}
							else
							{
								MessageBoxButtons msgbox = MessageBoxButtons.OK;

								// The low four bits of UIHint hold a button style whose values
								// match MessageBoxButtons: OK 0, OKCancel 1, YesNoCancel 3, YesNo
								// 4. Any other style falls back to an OK box.
								switch (args.UIHint & 0xF)
								{
									case (int)MessageBoxButtons.OK:
										msgbox = MessageBoxButtons.OK;
										break;
									case (int)MessageBoxButtons.OKCancel:
										msgbox = MessageBoxButtons.OKCancel;
										break;
									case (int)MessageBoxButtons.YesNoCancel:
										msgbox = MessageBoxButtons.YesNoCancel;
										break;
									case (int)MessageBoxButtons.YesNo:
										msgbox = MessageBoxButtons.YesNo;
										break;
								}

								DialogResult result = DialogResult.None;

								var answered = new System.Threading.ManualResetEvent(false);
								m_Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)delegate()
								{
									result = MessageBox.Show(args.ErrorMessage, "WiX Toolset", msgbox, MessageBoxIcon.Error);
									answered.Set();
								});
								// This must run on a thread other than the dispatcher's, or the
								// wait would never end.
								answered.WaitOne();

								// The answer is passed back only when the hinted style was shown.
								// A hint of 2 shows an OK box and leaves args.Result untouched.
								// The cast relies on Result using the same numbering as
								// DialogResult.
								if ((args.UIHint & 0xF) == (int)msgbox)
								{
									args.Result = (Result)result;
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Shows the matching progress panel, records the action for OnApplyComplete and asks the
		/// engine to plan. OnPlanComplete continues from there. Other actions, such as Layout, show
		/// no panel.
		/// </summary>
		private void Plan(LaunchAction action)
		{
			switch (action)
			{
				case LaunchAction.Install:
					m_MainForm.ShowPanel(InstallerPanel.Installing);
					break;
				case LaunchAction.Repair:
					m_MainForm.ShowPanel(InstallerPanel.Repairing);
					break;
				case LaunchAction.Uninstall:
					m_MainForm.ShowPanel(InstallerPanel.Uninstalling);
					break;
			}

			m_PlannedAction = action;

			Engine.Plan(action);
		}

		private void PlanLayout()
		{
			// Layout the bundle to the current working directory.
			string directory = this.Command.LayoutDirectory;

			// Falls back to the current directory when the command gives no layout directory.
			if (String.IsNullOrEmpty(directory))
			{
				directory = System.IO.Directory.GetCurrentDirectory();
			}

			Engine.StringVariables["WixBundleLayoutDirectory"] = directory;

			this.Plan(this.Command.Action);
		}

		/// <summary>
		/// The last InstallFolder= argument wins and sets both folders. Splitting into two parts
		/// keeps any '=' in the value. A relative value such as "sub" is joined to the current
		/// directory, while a rooted value replaces it, because Path.Combine drops the first part.
		/// </summary>
		private void ParseCommandLine()
		{
			foreach (string arg in this.Command.GetCommandLineArgs())
			{
				if (arg.StartsWith("InstallFolder=", StringComparison.InvariantCultureIgnoreCase))
				{
					string[] parts = arg.Split(new char[] { '=' }, 2);

					m_InstallFolder = Path.Combine(Environment.CurrentDirectory, parts[1]);
					m_CodeInstallFolder = m_InstallFolder;
				}
			}
		}

		private void MainFormClosed()
		{
			// Queued: Mono's InvokeShutdown only marks the dispatcher, which stops after its next
			// operation.
			m_Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(m_Dispatcher.InvokeShutdown));
		}

		/// <summary>
		/// Each progress handler stores its own percentage, pushes all three to the form, and
		/// answers Cancel once m_Cancelled is set. Otherwise it keeps the engine's result.
		/// </summary>
		private void CacheAcquireProgressEvent(object sender, CacheAcquireProgressEventArgs e)
		{
			m_Progress.m_CacheAquireProgress = e.OverallPercentage;

			UpdateProgress();
			e.Result = m_Cancelled ? Result.Cancel : e.Result;
		}

		private void ExecuteProgressEvent(object sender, ExecuteProgressEventArgs e)
		{
			m_Progress.m_ExecuteProgress = e.OverallPercentage;

			UpdateProgress();
			e.Result = m_Cancelled ? Result.Cancel : e.Result;
		}

		private void UpdateProgressEvent(object sender, ProgressEventArgs e)
		{
			m_Progress.m_Progress = e.OverallPercentage;

			UpdateProgress();
			e.Result = m_Cancelled ? Result.Cancel : e.Result;
		}

		private void UpdateProgress()
		{
			// ProgressValues is a struct, so the form receives a copy.
			m_MainForm.SetProgress(m_Progress);
		}
	}

	/// <summary>
	/// Implemented by the window. Its events drive AlvoZo's handlers, and AlvoZo calls its methods
	/// to update the UI.
	/// </summary>
	public interface MainFormI
	{
		void SetVersion(string version);

		void Show();
		void Close();

		void SetInstallPath(string install_path, string code_install_path);

		void ShowPanel(InstallerPanel panel);

		void SetProgress(ProgressValues progress);

		void ShowMessage(string message);

		event SetMainFormHandleHandler SetMainFormHandle;
		event SetWixVariableHandler SetWixVariable;

		event InstallerEventHandler StartInstall;
		event InstallerEventHandler StartRepair;
		event InstallerEventHandler StartUninstall;

		event InstallerEventHandler Cancelled;

		event MainformClosedHandler MainFormClosed;
	};

	/// <summary>
	/// Overall percentages for three engine progress streams. ProgressBar draws them as three bars,
	/// each scaled against 100.
	/// </summary>
	public struct ProgressValues
	{
		public int m_CacheAquireProgress;
		public int m_ExecuteProgress;
		public int m_Progress;
	};
}
