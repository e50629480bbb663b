/*
 * Runs the profiler's main window. It tracks whether a target is connected, whether a session
 * exists and whether that session has been saved, and it turns menu, toolbar and context-menu
 * commands into launch, connect, snapshot, open, save and view actions. Slow native work runs on a
 * worker thread: connecting, snapshots, reading, writing and symbol loading. Meanwhile a modal
 * progress or busy form blocks the UI thread and polls MemProCLR.MemPro, and results are read from
 * shared fields only after that form closes. Callbacks from native code or the registrar are
 * either buffered under a lock or queued on the task dispatcher, and then handled on the UI thread
 * by a timer tick or WndProc. Actions that start a new session call CloseSession first, and that
 * call can stop them.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using MemProCLR;
using System.Runtime.InteropServices;
using System.IO;
using System.Threading;
using System.Drawing;
using Docker;
using Registration;
using BRIVOBEXCoreCLR;

namespace MemPro
{
	/// <summary>
	/// Main window. Owns the session state (connected, started, saved), the open views and the
	/// graph form, and forwards native callbacks to the UI through the task dispatcher.
	/// </summary>
	internal class MainForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Set in the constructor and returned by Inst, so other forms can reach this window. If a
		/// second MainForm were constructed, it would replace the first.
		/// </summary>
		static private MainForm m_Inst;

		private DockManager m_DockManager;
		private Settings m_Settings;
		/// <summary>
		/// True only between OnConnected and FinaliseDisconnect. It drives UpdateButtonStates and
		/// the status label, gates the graph timer, and makes Save refuse to run.
		/// </summary>
		private bool m_Connected = false;
		/// <summary>
		/// Ticks every m_UpdateTimerInterval ms on the UI thread. Each tick drains the native log
		/// buffers and checks whether the feedback form is due.
		/// </summary>
		System.Windows.Forms.Timer m_UpdateTimer = new System.Windows.Forms.Timer();
		/// <summary>
		/// Its interval is copied once in InitialiseTimers. Ticks do work only while m_Connected is
		/// true.
		/// </summary>
		System.Windows.Forms.Timer m_GraphUpdateTimer = new System.Windows.Forms.Timer();

		/// <summary>
		/// Docked views that are open, not counting the graph form. AddView adds to the list and
		/// ViewHandleDestroyed removes from it. The list is used to find duplicate views, to
		/// refresh views on a units change, and by CloseSession.
		/// </summary>
		List<Control> m_Views = new List<Control>();
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.MenuStrip menuStrip1;
		private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem connectToolStripMenuItem1;
		private System.Windows.Forms.ToolStripMenuItem m_ConnectMenuItem;
		private System.Windows.Forms.ToolStripMenuItem actionsToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem saveToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem openToolStripMenuItem;
		private System.Windows.Forms.Panel m_MainPanel;
		private System.Windows.Forms.ContextMenuStrip m_SnapshotViewContextMenu;
		private System.Windows.Forms.ToolStripMenuItem callstackViewToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
		private System.Windows.Forms.ToolStripMenuItem virtualMemoryViewToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem viewToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem m_CallTreeViewMenuItem;
		private System.Windows.Forms.ToolStripMenuItem m_PageViewMenuItem;
		private System.Windows.Forms.Panel m_SidePanel;
		private SnapshotListView m_SnapshotListView;
		private System.Windows.Forms.Splitter splitter1;
		private System.Windows.Forms.Panel panel3;
		private GeneralStats m_GeneralStats;
		private System.Windows.Forms.ToolStripMenuItem functionViewToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem enterProductKeyToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem aboutToolStripMenuItem;
		private System.Windows.Forms.ToolTip m_ButtonTooltip;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
		private System.Windows.Forms.ToolStripMenuItem preferencesToolStripMenuItem;
		private SnapshotInfo m_SnapshotInfoBox;
		private System.Windows.Forms.ToolStripMenuItem classViewToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem m_FunctionsViewMenuItem;
		private System.Windows.Forms.ToolStripMenuItem m_TypesViewMenuItem;
		private System.Windows.Forms.ToolStripMenuItem saveAsToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem m_RecentFilesMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
		private System.Windows.Forms.ToolStripMenuItem checkForUpdatesToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
		private MemProToolBar m_AppToolbar;
		private MemProToolBar m_SnapshotToolbar;
		private MemProToolBar m_SnapshotViewsToolbar;
		private MemProToolBar m_ToolsToolbar;
		private MemProToolBar m_SettingsToolbar;
		private MemProButton m_LaunchButton;
		private MemProButton m_ConnectButton;
		private MemProButton m_DisconnectButton;
		private System.Windows.Forms.Panel panel1;
		private MemProButton m_SnapshotButton;
		private MemProButton m_SnapshotSubtractButton;
		private MemProButton m_CallTreeButton;
		private MemProButton m_MemoryViewButton;
		private MemProButton m_FunctionsViewButton;
		private MemProButton m_TypesViewButton;
		private MemProButton m_RewindButton;
		private MemProButton m_VMemButton;
		private MemProButton m_UnitsButton;
		private MemProButton m_SymbolsButton;
		private MemProButton m_SettingsButton;
		private System.Windows.Forms.ToolStripMenuItem m_LaunchMenuItem;
		private System.Windows.Forms.ToolStripMenuItem m_DisconnectMenuItem;
		private System.Windows.Forms.ToolStripMenuItem toolsToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem m_AllocationSnapshotMenuItem;
		private System.Windows.Forms.ToolStripMenuItem m_SubtractSnapshotsMenuItem;
		private System.Windows.Forms.ToolStripMenuItem vMemViewToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem m_HistoryViewMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator6;
		private System.Windows.Forms.ToolStripMenuItem symbolsToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem memoryDisplayToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem m_BytesMenuItem;
		private System.Windows.Forms.ToolStripMenuItem m_KMenuItem;
		private System.Windows.Forms.ToolStripMenuItem m_MBMenuItem;
		private System.Windows.Forms.ToolStripMenuItem m_GBMenuItem;
		private MemProButton m_ConnectSettingsButton;
		private MemProButton m_LaunchSettingsButton;
		private System.Windows.Forms.ToolStripMenuItem m_OutputWindowMenuItem;
		private System.Windows.Forms.StatusStrip m_StatusStrip;
		private System.Windows.Forms.ToolStripStatusLabel m_StatusLabel;
		private System.Windows.Forms.Panel m_OutputPanel;
		private System.Windows.Forms.Splitter m_OutputWindowSplitter;
		/// <summary>
		/// Whole seconds from Environment.TickCount at construction. UpdateFeedbackForm and
		/// OnClosing subtract it from a later reading to get this session's running time.
		/// </summary>
		int m_StartTime = Environment.TickCount / 1000;
		System.Windows.Forms.Timer m_DebugStartTimer = new System.Windows.Forms.Timer();
		private System.Windows.Forms.RichTextBox m_OutputTextBox = null;
		private MemProButton m_LeakViewButton;
		private System.Windows.Forms.ToolStripMenuItem m_LeaksViewMenuItem;
		private MemProButton m_FullSnapshotButton;
		private System.Windows.Forms.ToolStripMenuItem m_MemorySnapshotMenuItem;
		private System.Windows.Forms.ToolStripMenuItem leaksToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem1;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator7;
		private HelpButton helpButton1;
		private System.Windows.Forms.ToolStripMenuItem m_GraphViewMenuItem;
		private System.Windows.Forms.ToolStripMenuItem saveAscsvToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem exportFunctionsTocsvToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		/// <summary>
		/// Holds closures queued from native, registrar and worker callbacks. WndProc passes each
		/// message to it, so the queued work runs on the UI thread.
		/// </summary>
		private ControlTaskDispatcher m_TaskDispatcher = new ControlTaskDispatcher();
		private System.Windows.Forms.ToolStripMenuItem renameSnapshotToolStripMenuItem;
		/// <summary>
		/// The single graph form, or null when none is open. OpenGraphPanel creates it, and
		/// GraphFormFormDisposed or CloseSession clears it.
		/// </summary>
		GraphForm m_GraphForm = null;
		/// <summary>
		/// 30 * 1000 = 30000 ms.
		/// </summary>
		private const int m_RequestPageDataTimeout = 30 * 1000;
		[DllImport("user32.dll")]
		extern static bool PostMessage(IntPtr hWnd, uint Msg, int wParam, int lParam);
		/// <summary>
		/// Becomes true only when Save succeeds, and TakeSnapshot and CloseSession set it back to
		/// false. CloseSession prompts to save only while a session is started and this is false.
		/// </summary>
		private bool m_Saved = false;
		/// <summary>
		/// Native log lines from any thread, appended under a lock on the list itself and moved
		/// into the output window by UpdateNativeLogging.
		/// </summary>
		readonly System.Collections.Generic.List<string> m_NativeLogMessages = new System.Collections.Generic.List<string>();		
		/// <summary>
		/// Debug lines are buffered the same way but go only to the log file, not to the output
		/// window.
		/// </summary>
		readonly System.Collections.Generic.List<string> m_NativeDebugLogMessages = new System.Collections.Generic.List<string>();
		/// <summary>
		/// True once a connection succeeds or a file is read. It enables the snapshot views, and
		/// CloseSession clears it.
		/// </summary>
		bool m_SessionStarted = false;
		/// <summary>
		/// Written by MakeSnapshotThreadMain on the worker thread and read by TakeSnapshot after
		/// the progress bar has closed.
		/// </summary>
		int m_LastSnapshotIndex;
		/// <summary>
		/// Null means Save must ask for a name. Open sets it for non-dump files, the save dialogs
		/// set it, and CloseSession clears it.
		/// </summary>
		private string m_SessionFilename;
		/// <summary>
		/// The path passed to the constructor. OnShown opens it when it is not null.
		/// </summary>
		private string m_FileToOpenOnStart;		
		private IntPtr m_HWnd;
		/// <summary>
		/// The error text from background verification. The callback stores it before posting the
		/// custom message, so WndProc can read it.
		/// </summary>
		private string m_RegistrationCheckError;
		const int m_UpdateTimerInterval = 100;
		/// <summary>
		/// Written by the symbol worker threads and shown once by UpdateSymbols or LoadSymbolFiles
		/// after their progress bar closes; those methods then clear it.
		/// </summary>
		private string m_SymbolsLoadError = null;
		/// <summary>
		/// Set only by OnShown, on the path without the registrar. OnClosed stops it if it is still
		/// running.
		/// </summary>
		private BRIVOBEXCoreCLR.ThreadJob m_UpdateThreadJob = null;
		/// <summary>
		/// Exposed as HoverBox and HoverBox2. Both are hidden when this window deactivates or loses
		/// focus, and Ctrl+C copies from the first one.
		/// </summary>
		private readonly HoverBox m_HoverBox = new HoverBox();
		private readonly HoverBox m_HoverBox2 = new HoverBox();
		/// <summary>
		/// 500 * 1024 * 1024 = 524,288,000 bytes.
		/// </summary>
		const long m_SaveOptionsFormMinMemSize = 500 * 1024 * 1024;

		/// <summary>
		/// Posted by RegistrationVerificationComplete through PostMessage(CustomMessages) and acted
		/// on in WndProc unless the registration form is showing.
		/// </summary>
		enum CustomMessages : int
		{
			/// <summary>
			/// Custom messages start just above WM_APP (0x8000), at 0x8001 to 0x8003, so they do not
			/// clash with system message numbers (under Mono the window system's own messages use
			/// 0x401 to 0x405).
			/// </summary>
			WM_DEMO_CODE_CHECK_FAILED = 0x8000 + 1,
			WM_REGISTRATION_FAILED = 0x8000 + 2,
			WM_DEMO_EXPIRED = 0x8000 + 3

		}

		enum WM : int
		{
			WM_USER = 0x400
		}
		bool m_ShowingFeedbackForm = false;
		/// <summary>
		/// False while the constructor builds and places the window. OnResize, OnMove and the panel
		/// resize handlers save sizes to settings only once it is true.
		/// </summary>
		bool m_SizeAndLocationInitialised = false;
		string m_CacheDir;		

		/// <summary>
		/// The Pressed and Click handlers below each pass straight to one action method, so a
		/// toolbar button, its menu item and its context-menu item all take the same path.
		/// InitializeComponent does the wiring.
		/// </summary>
		void LaunchButtonPressed()
		{
			Launch();
		}

		void LaunchOptionsButtonPressed()
		{
			ShowLaunchExeDialog();
		}

		void ConnectButtonPressed()
		{
			Connect();
		}

		void ConnectOptionsButtonPressed()
		{
			ShowConnectDialog();
		}

		/// <summary>
		/// Disconnecting always tries to take a final allocation snapshot first.
		/// </summary>
		void DisconnectButtonPressed()
		{
			TakeSnapshotAndDisconnect();
		}

		void SnapshotButtonPressed()
		{
			TakeSnapshot();
		}

		void FullSnapshotButtonPressed()
		{
			TakeFullSnapshot();
		}

		void CallTreeButtonPressed()
		{
			ShowCallTreeView();
		}

		void VirtualViewButtonPressed()
		{
			ShowMemoryView();
		}

		void FunctionsViewButtonPressed()
		{
			ShowFunctionView();
		}

		void TypesViewButtonPressed()
		{
			ShowTypesView();
		}

		void SnapshotSubtractButtonPressed()
		{
			ShowSubtractDialog();
		}

		void RewindButtonPressed()
		{
			ShowRewindView();
		}

		void VMemButtonPressed()
		{
			ShowVMemView();
		}

		void UnitsButtonPressed()
		{
			CycleToNextUnit();
		}

		void SymbolsButtonPressed()
		{
			ShowSymbolsDialog();
		}

		void SettingsButtonPressed()
		{
			ShowSettingsDialog();
		}

		void LaunchMenuItemClick(object sender, EventArgs e)
		{
			ShowLaunchExeDialog();
		}

		void ConnectMenuItemClick(object sender, EventArgs e)
		{
			ShowConnectDialog();
		}

		void DisconnectMenuItemClick(object sender, EventArgs e)
		{
			TakeSnapshotAndDisconnect();
		}

		void TakeSnapshotMenuItemClick(object sender, EventArgs e)
		{
			TakeSnapshot();
		}

		void TakeFullSnapshotMenuItemClick(object sender, EventArgs e)
		{
			TakeFullSnapshot();
		}

		void CallTreeMenuItemClick(object sender, EventArgs e)
		{
			ShowCallTreeView();
		}

		void VirtualMemoryMenuItemClicked(object sender, EventArgs e)
		{
			ShowMemoryView();
		}

		void FunctionsMenuItemClick(object sender, EventArgs e)
		{
			ShowFunctionView();
		}

		void TypesMenuItemClick(object sender, EventArgs e)
		{
			ShowTypesView();
		}

		void SubtractSnapshotsMenuItemClick(object sender, EventArgs e)
		{
			ShowSubtractDialog();
		}

		void RewindMenuItemClick(object sender, EventArgs e)
		{
			ShowRewindView();
		}

		void SymbolsMenuItemClick(object sender, EventArgs e)
		{
			ShowSymbolsDialog();
		}

		/// <summary>
		/// Each unit item sets the unit directly. UpdateUnitsButton then resets every check mark
		/// from the new value, so only the chosen item stays checked even though CheckOnClick
		/// toggles items on their own.
		/// </summary>
		void BytesMenuItemClick(object sender, EventArgs e)
		{
			m_Settings.Units = Units.Bytes;
			UpdateUnitsButton();
		}

		void KMenuItemClick(object sender, EventArgs e)
		{
			m_Settings.Units = Units.K;
			UpdateUnitsButton();
		}

		void MBMenuItemClick(object sender, EventArgs e)
		{
			m_Settings.Units = Units.MB;
			UpdateUnitsButton();
		}

		void GBMenuItemClick(object sender, EventArgs e)
		{
			m_Settings.Units = Units.GB;
			UpdateUnitsButton();
		}

		void CallTreeContextMenuItemClick(object sender, EventArgs e)
		{
			ShowCallTreeView();
		}

		void VirtualContextMenuItemClick(object sender, EventArgs e)
		{
			ShowMemoryView();
		}

		void FunctionsContextMenuItemClick(object sender, EventArgs e)
		{
			ShowFunctionView();
		}

		void TypesContextMenuItemClick(object sender, EventArgs e)
		{
			ShowTypesView();
		}

		void SaveMenuItemClick(object sender, EventArgs e)
		{
			Save();
		}

		void LeakViewMenuItemClick(object sender, EventArgs e)
		{
			ShowLeakView();
		}

		void LeakViewButtonPressed()
		{
			ShowLeakView();
		}

		void LeaksContextMenuItemClick(object sender, EventArgs e)
		{
			ShowLeakView();
		}

		void ViewHelpMenuItemClicked(object sender, EventArgs e)
		{
			ShowHelp();
		}

		void GraphMenuItemClicked(object sender, EventArgs e)
		{
			OpenGraphPanel();
		}

		void SaveAsCSVMenuItemClick(object sender, EventArgs e)
		{
			BRIVOBEXCoreCLR.Log.WriteLine("SaveAsCSVMenuItemClick");
			m_GraphForm.SaveAsCSV();
		}

		/// <summary>
		/// InitializeComponent must run before anything touches controls, and the dock manager must
		/// exist before the readme or any view is added to it.
		/// </summary>
		public MainForm(string file, Settings settings, string cache_dir)
		{
			// The static instance is set first so MainForm.Inst works during construction.
			m_Inst = this;
			m_Settings = settings;
			InitializeComponent();
			m_CacheDir = cache_dir;
			m_FileToOpenOnStart = file;
			InitialiseDockManager();
			InitialiseTimers();
			UpdateUnitsButton();
			UpdateButtonStates();
			UpdateRecentFilesMenuItems();
			ResetStatusBarLabel();
			m_OutputWindowMenuItem.Checked = m_Settings.ShowOutputWindow;
			// Native callbacks, symbol paths and filters are set here, before the window is shown
			// and before any connection can be made.
			InitialiseMemProCLR();
			// The readme is docked only on the first run, and the flag is saved at once so it is
			// not shown again.
			if (!m_Settings.ShownReadme)
			{
				m_DockManager.AddMdiChild(new ReadmeControl());
				m_Settings.ShownReadme = true;
				WriteSettings();
			}
			if (settings.RegisterUsingElroTiaReg)
			{
				// Handlers are attached before Initialise and CheckForUpdates are called, so their
				// completions are not missed.
				Program.Registrar.InitialiseComplete += RegistrarInitialiseComplete;
				Program.Registrar.VerifyInstallComplete += VerifyInstallComplete;
				Program.Registrar.VerifyRegistrationComplete += VerifyRegistrationComplete;
				Program.Registrar.CheckForUpdateComplete += CheckForUpdateComplete;
				Program.Registrar.UnregisterComplete += UnregisterComplete;
				Program.Registrar.Initialise();
				Program.Registrar.CheckForUpdates();
			}
			m_DebugStartTimer.Start();
			UpdateButtonProOnlyFlags();
			Size = m_Settings.MainWindowSize;
			// Negative coordinates are ignored and the default start position is used. Windows
			// reports a minimised window at a large negative position.
			if (m_Settings.MainWindowLocation.X >= 0 && m_Settings.MainWindowLocation.Y >= 0)
			{
				StartPosition = System.Windows.Forms.FormStartPosition.Manual;
				Location = m_Settings.MainWindowLocation;
			}
			// Set only after Size and Location have been applied, so those assignments are not
			// written back to the settings.
			m_SizeAndLocationInitialised = true;
			if (m_Settings.MainWindowMaximised)
			{
				WindowState = System.Windows.Forms.FormWindowState.Maximized;
			}
		}

		void RegistrarInitialiseComplete(bool result, string result_text)
		{
			// Work is queued to the dispatcher rather than done in the callback.
			m_TaskDispatcher.QueueTask(() => { UpdateRegistrationSettings(); });
		}

		void VerifyInstallComplete(ElroTia.AlraDex.VerifyInstallResult result, string result_Text)
		{
			m_TaskDispatcher.QueueTask(() => { UpdateRegistrationSettings(); });
		}

		void VerifyRegistrationComplete(ElroTia.AlraDex.VerifyRegistrationResult result, string result_Text)
		{
			m_TaskDispatcher.QueueTask(() => { UpdateRegistrationSettings(); });
		}

		/// <summary>
		/// All three registrar completions end here. The title, the ProOnly button flags and the
		/// trial check are refreshed together, and the callbacks' result arguments are not used.
		/// </summary>
		void UpdateRegistrationSettings()
		{
			UpdateTitle();
			UpdateButtonProOnlyFlags();
			CheckRegistration();
		}

		void CheckRegistration()
		{
			// When the trial has run out without registration, the registration form is shown in
			// the taskbar.
			if (Program.Registrar.TrialExpired && !Program.Registrar.Registered)
			{
				ShowRegistrationForm(true);
			}
		}

		void UnregisterComplete(ElroTia.AlraDex.UnregisterResult result, string p_result_text)
		{
			m_TaskDispatcher.QueueTask(() => { UnregisterComplete_Main(); });
		}

		/// <summary>
		/// The settings value is applied to the registrar again after unregistering, before the
		/// title and flags are refreshed.
		/// </summary>
		void UnregisterComplete_Main()
		{
			Program.Registrar.SetRegisterUsingGUID(m_Settings.RegisterUsingGUID);
			UpdateRegistrationSettings();
		}

		void CheckForUpdateComplete(bool succeeded, bool update_available, string new_version)
		{
			m_TaskDispatcher.QueueTask(() => { CheckForUpdateComplete_Main(succeeded, update_available, new_version); });
		}

		void CheckForUpdateComplete_Main(bool succeeded, bool update_available, string new_version)
		{
			MemPro.Update.OnCheckForUpdateComplete(succeeded, update_available, new_version, m_Settings);
		}

		/// <summary>
		/// Either registrar decides, depending on settings. An unregistered install shows the days
		/// left, for example a TrialDaysLeft of 12 gives "MemPro    12 days left of Free Trial".
		/// </summary>
		void UpdateTitle()
		{
			if (m_Settings.RegisterUsingElroTiaReg)
			{
				if (Program.Registrar.Registered)
				{
					Text = "MemPro";
				}
				else
				{
					Text = "MemPro    " + Program.Registrar.TrialDaysLeft.ToString() + " days left of Free Trial";
				}
			}
			else
			{
				if (!Registration.Registration.Registered)
				{
					Text = "MemPro    " + Registration.Demo.DaysLeft.ToString() + " days left of Free Trial";
				}
				else
				{
					Text = "MemPro";
				}
			}
		}

		void DebugStartTimerTick(object sender, EventArgs e)
		{
			m_DebugStartTimer.Stop();
		}

		/// <summary>
		/// The dock manager fills the main panel, and every view and the graph form become its MDI
		/// children.
		/// </summary>
		void InitialiseDockManager()
		{
			m_DockManager = new DockManager(this, true);
			m_DockManager.Dock = System.Windows.Forms.DockStyle.Fill;
			m_DockManager.MaximiseMDIForms();
			m_DockManager.Icon = Resource1.Icon;
			m_MainPanel.Controls.Add(m_DockManager);
		}

		void InitialiseTimers()
		{
			m_UpdateTimer.Interval = m_UpdateTimerInterval;
			m_UpdateTimer.Tick += UpdateTick;
			m_UpdateTimer.Start();
			// The interval is read once here, so a later change to the native interval does not
			// retime this timer.
			m_GraphUpdateTimer.Interval = MemProCLR.MemPro.GraphUpdateInterval;
			m_GraphUpdateTimer.Tick += GraphUpdateTimerTick;
			m_GraphUpdateTimer.Start();
			m_DebugStartTimer.Interval = 1000;
			m_DebugStartTimer.Tick += DebugStartTimerTick;
		}

		/// <summary>
		/// Called from native code when memory runs out. The explanation is added only for a 32-bit
		/// process, and the process then exits with code 1 after the message box.
		/// </summary>
		void OnOutOfMemory()
		{
			var error_message = "Critical ERROR. MemPro has run out of memory.\n\n";

			// A pointer size of 4 bytes means this is a 32-bit process.
			if (IntPtr.Size == 4)
			{
				error_message +=
					"x86 applications can only access 2GB of memory. Please consider using the x64 version of MemPro which doesn't have this limitation.\n\n" +
				"The x64 verion of MemPro can profile both x86 and x64 applications.\n\n" +
				"Unfortunately, MemPro can't recover from this error and will now terminate.";
			}

			Log.WriteLine(error_message);
			System.Windows.Forms.MessageBox.Show(error_message, "MemPro Critical ERROR", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
			Environment.Exit(1);
		}

		/// <summary>
		/// The graph update interval from settings is pushed to the native side here, and again
		/// before each connect or open.
		/// </summary>
		void InitialiseMemProCLR()
		{
			MemProCLR.MemPro.LogCallback = OnNativeLog;
			MemProCLR.MemPro.DebugLogCallback = OnNativeDebugLog;
			MemProCLR.MemPro.DisconnectedCallback = OnDisconnect;
			MemProCLR.MemPro.RemoteSnapshotCallback = OnRemoteSnapshot;
			MemProCLR.MemPro.OutOfMemoryCallback = OnOutOfMemory;
			MemProCLR.MemPro.SetSymbolPaths(m_Settings.SymbolPaths);
			MemProCLR.MemPro.SetSourceFilePaths(m_Settings.SourceFilePaths);
			MemProCLR.MemPro.GraphUpdateInterval = m_Settings.GraphUpdateInterval;
			SetMemProCLRCallstackFilters();
		}

		/// <summary>
		/// Recomputed after registration changes. For example, on the registrar path, a registered
		/// install whose key type is "Basic" gives show_pro false, so the five buttons below become
		/// ProOnly.
		/// </summary>
		void UpdateButtonProOnlyFlags()
		{
			bool registered = m_Settings.RegisterUsingElroTiaReg ? Program.Registrar.Registered : Registration.Registration.Registered;
			String reg_type = m_Settings.RegisterUsingElroTiaReg ? Program.Registrar.Registered ? Program.Registrar.GetCurrentRegisteredKeyType() : "" : Registration.Registration.RegType;
			// Under the registrar, an unregistered install gets an empty key type, so show_pro is
			// false. ProOnly flags depend only on registration, while CheckIsProVersion also lets
			// an unexpired trial through.
			bool show_pro = registered && reg_type != "Basic";
			m_MemoryViewButton.ProOnly = !show_pro;
			m_FunctionsViewButton.ProOnly = !show_pro;
			m_TypesViewButton.ProOnly = !show_pro;
			m_LeakViewButton.ProOnly = !show_pro;
			m_VMemButton.ProOnly = !show_pro;
		}

		/// <summary>
		/// Runs every 100 ms on the UI thread.
		/// </summary>
		void UpdateTick(object sender, EventArgs e)
		{
			UpdateNativeLogging();
			UpdateFeedbackForm();
		}

		/// <summary>
		/// Worked example: 20 launches, a stored UpTime of 3000 s and 700 s in this session give
		/// up_time_total 3700. That is more than 3600, so the form shows if it has not been
		/// postponed.
		/// </summary>
		void UpdateFeedbackForm()
		{
			if (m_Settings.ShownFeedbackForm || m_ShowingFeedbackForm)
			{
				return;
			}

			// Whole seconds since this form was created. Nothing happens in the first 30 seconds
			// of a session.
			int cur_session_up_time = Environment.TickCount / 1000 - m_StartTime;
			int min_cur_session_up_time = 30;

			if (cur_session_up_time < min_cur_session_up_time)
			{
				return;
			}			

			// m_Settings.UpTime is the total carried from earlier sessions, and OnClosing adds to
			// it.
			int up_time_total = cur_session_up_time + m_Settings.UpTime;
			const int min_up_time = 60 * 60; // ONE HOUR
			int min_up_time_any_launches = 60 * 60 * 5;

			// The form shows when the postponed time has passed. If it was never postponed, it
			// also shows after more than 16 launches with over an hour of total use (3600 s), or
			// after over five hours (18000 s) regardless of launches.
			if (DateTime.Now > m_Settings.FeedbackShowTime ||
				(
				(!m_Settings.FeedbackPostponed && m_Settings.Launches > 16 &&  up_time_total > min_up_time) ||
				(!m_Settings.FeedbackPostponed && up_time_total > min_up_time_any_launches)
				)
				)
			{
				Log.WriteLine("Showing Feedback Form");
				// ShowDialog runs a nested message loop while the 100 ms update timer keeps
				// ticking. This flag stops the form being opened again from inside that loop.
				m_ShowingFeedbackForm = true;
				FeedbackForm form = new FeedbackForm(m_Settings);
				var ret = form.ShowDialog(this);

				// Retry postpones the form by two hours. Any other result marks it as shown, so it
				// never appears again.
				if (ret == DialogResult.Retry)
				{
					m_Settings.FeedbackPostponed = true;
					m_Settings.FeedbackShowTime = DateTime.Now.AddHours(2);
				}
				else
				{
					m_Settings.ShownFeedbackForm = true;
				}

				m_Settings.Write();
				m_ShowingFeedbackForm = false;
				Log.WriteLine("Feedback Form Shown");
			}
		}

		void OnNativeLog(string message)
		{
			// Native log callbacks only buffer under a lock. The worker thread in
			// LoadAndUpdateSymbols also calls this. The buffer is written to the output window on
			// the next update timer tick.
			lock (m_NativeLogMessages)
			{
				m_NativeLogMessages.Add(message);
			}
		}

		/// <summary>
		/// Debug messages are only buffered here. UpdateNativeLogging writes them to the log file,
		/// never to the output window.
		/// </summary>
		void OnNativeDebugLog(string message)
		{
			lock (m_NativeDebugLogMessages)
			{
				m_NativeDebugLogMessages.Add(message);
			}
		}

		void UpdateNativeLogging()
		{
			// The lock is held while the output window is written. A native log call made
			// meanwhile waits until the buffer is drained.
			lock (m_NativeLogMessages)
			{
				foreach (string message in m_NativeLogMessages)
				{
					LogToOutputWindow(message);
				}
				m_NativeLogMessages.Clear();
			}

			lock (m_NativeDebugLogMessages)
			{
				foreach (string message in m_NativeDebugLogMessages)
				{
					BRIVOBEXCoreCLR.Log.Write(message);
				}
				m_NativeDebugLogMessages.Clear();
			}
		}

		/// <summary>
		/// Touches the RichTextBox, so it must run on the UI thread. Each call appends to Text and
		/// then moves the caret to the end so the newest line scrolls into view.
		/// </summary>
		public void LogToOutputWindow(string message)
		{
			BRIVOBEXCoreCLR.Log.Write(message);
			m_OutputTextBox.Text += message;
			m_OutputTextBox.SelectionStart = m_OutputTextBox.Text.Length;
			m_OutputTextBox.SelectionLength = 0;
			m_OutputTextBox.ScrollToCaret();
		}

		/// <summary>
		/// Uses the address and ports saved in settings. If CloseSession is cancelled, nothing is
		/// connected.
		/// </summary>
		void Connect()
		{
			BRIVOBEXCoreCLR.Log.WriteLine("Connect");
			if (!CloseSession())
			{
				return;
			}
			BRIVOBEXCoreCLR.Log.WriteLine("Connecting: ip: " + m_Settings.ConnectIP + " port: " + m_Settings.ConnectPort + " secondary_port: " + m_Settings.SecondaryConnectPort);
			Connect(m_Settings.ConnectIP, m_Settings.ConnectPort, m_Settings.SecondaryConnectPort);
		}

		/// <summary>
		/// Views that implement IMemoryView are told about the unit change, and other views are
		/// simply repainted. The four menu check marks are then set so exactly one matches the
		/// current unit.
		/// </summary>
		void UpdateUnitsButton()
		{
			BRIVOBEXCoreCLR.Log.WriteLine("Unit: " + m_Settings.Units.ToString());
			m_UnitsButton.Title = m_Settings.Units.ToString();
			foreach (var view in m_Views)
			{
				if (view is IMemoryView)
				{
					(view as IMemoryView).OnUnitsChanged();
				}
				else
				{
					view.Refresh();
				}
			}
			m_GeneralStats.Refresh();
			m_SnapshotInfoBox.Refresh();
			m_BytesMenuItem.Checked = m_Settings.Units == Units.Bytes;
			m_KMenuItem.Checked = m_Settings.Units == Units.K;
			m_MBMenuItem.Checked = m_Settings.Units == Units.MB;
			m_GBMenuItem.Checked = m_Settings.Units == Units.GB;
		}

		void CycleToNextUnit()
		{
			// Relies on the four Units values being 0 to 3. For example 3 wraps to 0.
			int units = (int)m_Settings.Units;
			units = (units + 1) % 4;
			m_Settings.Units = (Units)units;
			UpdateUnitsButton();
			// A unit chosen from the toolbar is written to settings at once.
			WriteSettings();
		}

		/// <summary>
		/// With no executable saved, the launch dialog opens instead, and that dialog launches the
		/// process itself when OK is pressed.
		/// </summary>
		void Launch()
		{
			BRIVOBEXCoreCLR.Log.WriteLine("Launch");
			if (!CloseSession())
			{
				return;
			}
			if (String.IsNullOrEmpty(m_Settings.LaunchExe))
			{
				ShowLaunchExeDialog();
				return;
			}
			LaunchProcess(m_Settings.LaunchExe, m_Settings.LaunchArgs, m_Settings.LaunchWorkingDir);
		}

		protected override void OnShown(EventArgs e)
		{
			// Panel visibility and sizes from settings are applied once the form is shown and laid
			// out.
			UpdateOutputWindowVisibility();
			UpdateLayout();

			base.OnShown(e);
			// The start-up file is opened only after the form is shown, so the progress bar has an
			// owner on screen.
			if (m_FileToOpenOnStart != null)
			{
				Open(m_FileToOpenOnStart);
			}
			// The handle must be cached before verification starts below, because
			// RegistrationVerificationComplete posts to m_HWnd.
			m_HWnd = Handle;
			if (!m_Settings.RegisterUsingElroTiaReg)
			{
				// Verify registration key in background
				Registration.Registration.VerificationCompleteCallback += RegistrationVerificationComplete;
				Registration.Registration.StartVerification();
			}

			// NotifyNewVersion is a setting left over from an earlier update check, so a known new
			// version is offered before any new check starts.
			if (m_Settings.CheckForUpdates)
			{
				if (m_Settings.NotifyNewVersion)
				{
					BRIVOBEXCoreCLR.Log.WriteLine("Update available");
					// If the user accepts the new version, the form closes and the background
					// check below is skipped.
					if (MemPro.Update.NotifyNewVersion(m_Settings))
					{
						this.Close();
						return;
					}
				}
				else
				{
					if (!m_Settings.RegisterUsingElroTiaReg)
					{
						// Check for new version in background task
						m_UpdateThreadJob = new ThreadJob(CheckForUpdate);
						m_UpdateThreadJob.Run();
					}
				}
			}
		}

		/// <summary>
		/// Results other than the three listed post nothing. The error text is stored first, so
		/// WndProc can show it with the message.
		/// </summary>
		void RegistrationVerificationComplete(FullVerificationResult result, string error)
		{
			m_RegistrationCheckError = error;
			BRIVOBEXCoreCLR.Log.WriteLine("RegistrationVerificationComplete result: " + result.ToString());
			switch (result)
			{
				case FullVerificationResult.DemoCodeCheckFailed:
					PostMessage(CustomMessages.WM_DEMO_CODE_CHECK_FAILED);
					break;
				case FullVerificationResult.RegistrationKeyCheckFailed:
					PostMessage(CustomMessages.WM_REGISTRATION_FAILED);
					break;
				case FullVerificationResult.DemoExpired:
					PostMessage(CustomMessages.WM_DEMO_EXPIRED);
					break;
			}
		}

		/// <summary>
		/// Runs as a BusyForm job. The busy form stays up until the wait returns, which happens
		/// after the check completes or after 10000 ms.
		/// </summary>
		private object CheckForUpdate_ElroTiaReg(object arg, ThreadJobContext context)
		{
			Program.Registrar.CheckForUpdates();
			// Waits at most 10000 ms (10 s) for the update check to finish.
			Program.Registrar.WaitForCheckForUpdatesCompleted(10000);
			return null;
		}

		/// <summary>
		/// Runs off the UI thread, either as the background ThreadJob from OnShown or as a BusyForm
		/// job from CheckForUpdates.
		/// </summary>
		private object CheckForUpdate(object arg, ThreadJobContext context)
		{
			BRIVOBEXCoreCLR.Log.WriteLine("Checking for update");
			MemPro.Update.CheckForUpdate(m_Settings);
			return null;
		}

		void PostMessage(CustomMessages msg)
		{
			// Uses the handle cached in OnShown, not Handle, so the verification callback can post
			// from any thread. The message is only queued (through BeginInvoke, as user32's
			// PostMessage is not there under Mono), and WndProc handles it later.
			BeginInvoke(new MethodInvoker(() => { Message m = Message.Create(m_HWnd, (int)msg, IntPtr.Zero, IntPtr.Zero); WndProc(ref m); }));
		}

		void UpdateRecentFilesMenuItems()
		{
			foreach (var item in m_RecentFilesMenuItem.DropDownItems)
			{
				(item as ToolStripMenuItem).Click -= new EventHandler(RecentFileMenuItemClick);
			}
			// Handlers are detached before the items are cleared. The items are then rebuilt from
			// settings, one per path.
			m_RecentFilesMenuItem.DropDownItems.Clear();
			foreach (string file in m_Settings.RecentFiles)
			{
				// Add(string) creates a menu item whose text is the path. RecentFileMenuItemClick
				// reads that text back as the file to open.
				m_RecentFilesMenuItem.DropDownItems.Add(file);
			}
			foreach (var item in m_RecentFilesMenuItem.DropDownItems)
			{
				(item as ToolStripMenuItem).Click += new EventHandler(RecentFileMenuItemClick);
			}
		}

		void RecentFileMenuItemClick(object sender, EventArgs e)
		{
			if (!CloseSession())
			{
				return;
			}
			// The menu item text is the file path.
			ToolStripMenuItem menuItem = (ToolStripMenuItem)sender;
			Open(menuItem.Text);
		}

		/// <summary>
		/// Runs just before the snapshot context menu opens, so its state follows the selection at
		/// that moment.
		/// </summary>
		void SnapshotViewContextMenuOpening(object sender, System.ComponentModel.CancelEventArgs e)
		{
			var snapshot = SelSnapshot;
			bool show_snapshot_menu_items = snapshot != null;
			// Every context menu item is enabled only while a snapshot is selected.
			foreach (var item in m_SnapshotViewContextMenu.Items)
			{
				(item as System.Windows.Forms.ToolStripItem).Enabled = show_snapshot_menu_items;
			}
		}

		/// <summary>
		/// Returns false if the user cancels or the save fails, and callers must then stop.
		/// Otherwise all native data, views, the graph and the snapshot list are cleared.
		/// </summary>
		bool CloseSession()
		{
			BRIVOBEXCoreCLR.Log.WriteLine("CloseSession");
			if (m_SessionStarted && !m_Saved)
			{
				switch (System.Windows.Forms.MessageBox.Show("Save changes to current session?", "New Session", System.Windows.Forms.MessageBoxButtons.YesNoCancel))
				{
					case DialogResult.No:
						break;
					case DialogResult.Yes:
						if (!Save())
						{
							return false;
						}
						break;
					case DialogResult.Cancel:
						return false;
				}
			}
			// Native data is cleared only after the save prompt has been passed, so Cancel leaves
			// the session intact.
			MemProCLR.MemPro.Clear();
			// Iterates over a copy because closing a view raises HandleDestroyed, and that removes
			// the view from m_Views.
			foreach (var view in new List<Control>(m_Views))
			{
				m_DockManager.CloseControl(view);
			}
			// The graph form is not in m_Views, so it is closed separately and the reference
			// cleared.
			if (m_GraphForm != null)
			{
				m_DockManager.CloseControl(m_GraphForm);
				m_GraphForm = null;
			}
			// The list and flags are reset last, which leaves the form as it is at start-up with
			// no session.
			m_SnapshotListView.Clear();
			m_SessionFilename = null;
			m_SessionStarted = false;
			m_Saved = false;

			return true;
		}

		/// <summary>
		/// Paths are sent to the native side after the dialog closes, whatever button closed it.
		/// </summary>
		void ShowSymbolsDialog()
		{
			BRIVOBEXCoreCLR.Log.WriteLine("ShowSymbolPathsDialog");
			SymbolPathsDialog dialog = new SymbolPathsDialog(m_Settings);
			dialog.ShowDialog();
			MemProCLR.MemPro.SetSymbolPaths(m_Settings.SymbolPaths);
			MemProCLR.MemPro.SetSourceFilePaths(m_Settings.SourceFilePaths);
		}

		/// <summary>
		/// Called by native code, possibly off the UI thread. DisconnectTask runs later on the UI
		/// thread through the dispatcher.
		/// </summary>
		void OnDisconnect(ConnectResult result)
		{
			m_TaskDispatcher.QueueTask(() => { DisconnectTask(result); });
		}

		/// <summary>
		/// The index is not used, because the whole snapshot list is rebuilt from the native list.
		/// </summary>
		void OnRemoteSnapshot(int index)
		{
			BRIVOBEXCoreCLR.Log.WriteLine("Remote snapshot");

			m_TaskDispatcher.QueueTask(RefreshSnapshotListView);
		}

		void GraphUpdateTimerTick(object sender, EventArgs e)
		{
			if (m_Connected)
			{
				m_GeneralStats.UpdateStats();

				if (m_GraphForm != null)
				{
					m_GraphForm.Refresh();
				}
			}
		}


		void DisconnectTask(ConnectResult result)
		{
			BRIVOBEXCoreCLR.Log.WriteLine("Disconnect: " + result.ToString());
			// Some results explain themselves in a message box. Closed, Ok and ControlledClose
			// show nothing here.
			switch (result)
			{
				case ConnectResult.FailedToLaunchProcess:
					System.Windows.Forms.MessageBox.Show("Connection lost.");
					break;
				case ConnectResult.Closed:
					BRIVOBEXCoreCLR.Log.WriteLine("Connection cancelled");
					break;
				case ConnectResult.CorruptData:
					System.Windows.Forms.MessageBox.Show("Corrupt data from client. Closing connection. Please check thast you have compiled your app against the correct version of MemProLib. Failing that, try changing the port in MemProLib and the MemPro settings dialog.");
					break;
				case ConnectResult.IncompatibleVersion:
					System.Windows.Forms.MessageBox.Show("Incompatible version. Check that the client is linked to the correct version of MemProLib.lib or MemPro.cpp.");
					break;
				case ConnectResult.Ok:
					break;
				case ConnectResult.ControlledClose:
					// Close signalled by remote app. Take snapshot first.
					break;
			}
			// The list is rebuilt first, so snapshots the remote side added before disconnecting
			// are shown.
			RefreshSnapshotListView();
			// On a controlled close from the remote app, a final snapshot is taken and the
			// connection closed, but only while still connected. A lost or corrupt connection is
			// closed without one.
			if (result == ConnectResult.ControlledClose)
			{
				if (m_Connected == true)
				{
					TakeSnapshotAndDisconnect();
				}
			}
			else if (m_Connected == true)
			{
				FinaliseDisconnect();
			}
		}

		/// <summary>
		/// Rebuilt in the native order, and SelSnapshot, SnapshotNameChanged and
		/// SelectedSnapshotChanged rely on that order.
		/// </summary>
		void RefreshSnapshotListView()
		{
			m_SnapshotListView.Clear();
			for (int i = 0; i < MemProCLR.MemPro.SnapshotCount; ++i)
			{
				var snapshot = MemProCLR.MemPro.GetSnapshot(i);
				m_SnapshotListView.Add(snapshot);
			}
		}

		void TakeSnapshotAndDisconnect()
		{
			BRIVOBEXCoreCLR.Log.WriteLine("TakeSnapshotAndDisconnect");
			// FinaliseDisconnect runs even if the snapshot is cancelled.
			TakeSnapshot();
			FinaliseDisconnect();
		}

		/// <summary>
		/// m_SessionStarted stays true, so the snapshot views remain usable and the history view
		/// becomes enabled once disconnected.
		/// </summary>
		void FinaliseDisconnect()
		{
			BRIVOBEXCoreCLR.Log.WriteLine("FinaliseDisconnect");
			MemProCLR.MemPro.Disconnect();
			m_Connected = false;
			UpdateButtonStates();
			ResetStatusBarLabel();
		}

		/// <summary>
		/// Example: a saved exe of "C:\Apps\My App\app.exe" in quotes loses its quotes. With no
		/// working directory given, it then runs in C:\Apps\My App.
		/// </summary>
		void LaunchProcess(string exe, string args, string working_dir)
		{
			LogToOutputWindow("--------------------------------------------------\n");
			LogToOutputWindow("Launch process " + exe + " args: " + args + " working_dir: " + working_dir + "\n");
			// Remove quotes in case exe path contains spaces and is therefore wrapped in qoutes.
			exe = exe.Replace("\"", "");
			if (string.IsNullOrEmpty(working_dir))
			{
				working_dir = Path.GetDirectoryName(exe);
			}
			if (!MemProCLR.MemPro.LaunchProcess(exe, args, working_dir))
			{
				BRIVOBEXCoreCLR.Log.WriteLine("Process failed to launch");
				System.Windows.Forms.MessageBox.Show("Failed to start process " + exe);
				return;
			}
			// A launched process is always connected to on localhost with the configured ports.
			Connect("localhost", m_Settings.ConnectPort, m_Settings.SecondaryConnectPort);
		}

		public MemProCLR.Snapshot SelSnapshot
		{
			get
			{
				// The list view is filled in the same order as MemPro's snapshot list, so the
				// selected row index is also the snapshot index.
				int sel_index = m_SnapshotListView.SelectedIndex;
				if (sel_index == -1)
				{
					return null;
				}
				return MemProCLR.MemPro.GetSnapshot(sel_index);
			}
		}

		/// <summary>
		/// Only the address and the first port can be edited here, and the secondary port still
		/// comes from settings. Connect runs CloseSession itself, so cancelling the save prompt
		/// there stops the connect.
		/// </summary>
		void ShowConnectDialog()
		{
			BRIVOBEXCoreCLR.Log.WriteLine("ShowConnectDialog");
			ConnectDialog dialog = new ConnectDialog(m_Settings.ConnectIP, m_Settings.ConnectPort);
			if (dialog.ShowDialog(this) == DialogResult.OK)
			{
				m_Settings.ConnectIP = dialog.IPAddress;
				m_Settings.ConnectPort = dialog.Port;
				WriteSettings();
				Connect(dialog.IPAddress, dialog.Port, m_Settings.SecondaryConnectPort);
			}
		}

		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			// An unsaved session is offered for saving first; Cancel, or a failed save, keeps MemPro open.
			if (!CloseSession())
			{
				e.Cancel = true;
				return;
			}
			// Total use is kept in whole seconds across sessions, and the feedback form reads it.
			m_Settings.UpTime += Environment.TickCount / 1000 - m_StartTime;
			m_Settings.MainWindowMaximised = WindowState == FormWindowState.Maximized;
			WriteSettings();

			base.OnClosing(e);
		}

		protected override void OnClosed(EventArgs e)
		{
			// An update check still running at close is terminated and its job aborted.
			if (m_UpdateThreadJob != null && !m_UpdateThreadJob.Finished)
			{
				MemPro.Update.Terminate();
				m_UpdateThreadJob.Abort();
			}
			base.OnClosed(e);
		}

		/// <summary>
		/// Public so that other forms can save settings through the main window.
		/// </summary>
		public void WriteSettings()
		{
			m_Settings.Write();
		}

		void Connect(string ip_addr, string port, string secondary_port)
		{
			LogToOutputWindow("--------------------------------------------------\n");
			LogToOutputWindow("Connecting to " + ip_addr + " (" + port + ")\n");
			// Connect() has already called CloseSession. That call cleared m_SessionStarted, so
			// this second call does not prompt again.
			if (!CloseSession())
			{
				return;
			}
			// The graph interval from settings is passed to the native side before every connect.
			MemProCLR.MemPro.GraphUpdateInterval = m_Settings.GraphUpdateInterval;
			ConnectArgs args = new ConnectArgs();
			args.m_IP = ip_addr;
			args.m_Port = port;
			// BusyForm.Show returns only after ConnectThreadMain finishes, so args.m_Result can be
			// read straight after.
			BusyForm.Show("Connecting to " + ip_addr + " on port " + port, ConnectThreadMain, args);
			// Only these two results retry on the secondary port. The same args object is reused,
			// and the second attempt overwrites m_Result.
			if (args.m_Result == ConnectResult.FailedToLaunchProcess || args.m_Result == ConnectResult.NoConnection)
			{
				// Failed
				args.m_Port = secondary_port;
				// try secondary port
				BusyForm.Show("Connection failed, trying secondary port: " + secondary_port, ConnectThreadMain, args);
			}
			// Example: the first port gives NoConnection and the secondary port gives Ok, so
			// OnConnected runs. If the secondary also fails, its result picks the message shown.
			if (args.m_Result == ConnectResult.Ok)
			{
				OnConnected();
			}
			else if (args.m_Result == ConnectResult.FailedToLaunchProcess)
			{
				new ConnectionFailedDialog().ShowDialog(this);
			}
			else if (args.m_Result == ConnectResult.Closed)
			{
				BRIVOBEXCoreCLR.Log.WriteLine("Connection cancelled");
			}
			else if (args.m_Result == ConnectResult.CorruptData)
			{
				MessageBox.Show("Corrupt data detected on connection. Disconnecting.");
			}
			else if (args.m_Result == ConnectResult.IncompatibleVersion)
			{
				MessageBox.Show("Incompatible version of MemProLib/cppp.");
			}
			else if (args.m_Result == ConnectResult.ControlledClose)
			{
				MessageBox.Show("Connection closed");
			}
			else if (args.m_Result == ConnectResult.FailedToInitialiseWinSock)
			{
				MessageBox.Show("Failed to initalise Windows Socket");
			}
			else if (args.m_Result == ConnectResult.NoConnection)
			{
				MessageBox.Show("Failed to find an app to connect to.");
			}
			else if (args.m_Result == ConnectResult.FailedToCreateSocket)
			{
				MessageBox.Show("Failed to create local socket");
			}
		}

		/// <summary>
		/// Shared between the UI thread and the connect job. The UI reads it only after the job has
		/// finished.
		/// </summary>
		class ConnectArgs
		{
			public string m_IP;
			public string m_Port;
			/// <summary>
			/// The default counts as a failure. If the job never assigns a result, the caller
			/// treats it as FailedToLaunchProcess and tries the secondary port.
			/// </summary>
			public ConnectResult m_Result = ConnectResult.FailedToLaunchProcess;
		}

		object ConnectThreadMain(object arg, ThreadJobContext context)
		{
			// Cancelling from the busy form calls CancelConnect, so the blocking Connect call
			// below can return.
			context.JobCancelled += ConnectJobCancelled;
			// The result is stored on the shared args rather than returned, and Connect reads it
			// after BusyForm.Show returns.
			ConnectArgs args = (ConnectArgs)arg;
			args.m_Result = MemProCLR.MemPro.Connect(args.m_IP, args.m_Port);
			return null;
		}

		void ConnectJobCancelled()
		{
			MemProCLR.MemPro.CancelConnect();
		}

		/// <summary>
		/// Also called by Open for dump files, which therefore count as connected sessions until
		/// FinaliseDisconnect.
		/// </summary>
		void OnConnected()
		{
			m_Connected = true;
			m_SessionStarted = true;
			UpdateButtonStates();
			OpenGraphPanel();
			ResetStatusBarLabel();
		}

		/// <summary>
		/// Buttons and menu items fall into three groups: usable only while disconnected, usable
		/// only while connected, and usable once a session exists.
		/// </summary>
		void UpdateButtonStates()
		{
			// Left buttons
			m_LaunchButton.Enabled = !m_Connected;
			m_LaunchSettingsButton.Enabled = !m_Connected;
			m_ConnectButton.Enabled = !m_Connected;
			m_ConnectSettingsButton.Enabled = !m_Connected;
			m_DisconnectButton.Enabled = m_Connected;
			m_SnapshotButton.Enabled = m_Connected;
			m_FullSnapshotButton.Enabled = m_Connected;
			m_CallTreeButton.Enabled = m_SessionStarted;
			m_MemoryViewButton.Enabled = m_SessionStarted;
			m_FunctionsViewButton.Enabled = m_SessionStarted;
			m_TypesViewButton.Enabled = m_SessionStarted;
			m_LeakViewButton.Enabled = m_SessionStarted;
			m_SnapshotSubtractButton.Enabled = m_SessionStarted;
			// The history view needs a session that is no longer connected.
			var enable_disconnected_stuff = m_SessionStarted && !m_Connected;
			m_RewindButton.Enabled = enable_disconnected_stuff;
			m_VMemButton.Enabled = m_SessionStarted;

			// Top menu
			m_LaunchMenuItem.Enabled = !m_Connected;
			m_ConnectMenuItem.Enabled = !m_Connected;
			m_DisconnectMenuItem.Enabled = m_Connected;
			m_AllocationSnapshotMenuItem.Enabled = m_Connected;
			m_MemorySnapshotMenuItem.Enabled = m_Connected;
			m_CallTreeViewMenuItem.Enabled = m_SessionStarted;
			m_PageViewMenuItem.Enabled = m_SessionStarted;
			m_FunctionsViewMenuItem.Enabled = m_SessionStarted;
			m_TypesViewMenuItem.Enabled = m_SessionStarted;
			m_LeaksViewMenuItem.Enabled = m_SessionStarted;
			m_GraphViewMenuItem.Enabled = m_SessionStarted;
			m_SubtractSnapshotsMenuItem.Enabled = m_SessionStarted;
			m_HistoryViewMenuItem.Enabled = enable_disconnected_stuff;
		}

		/// <summary>
		/// At most one graph form exists. Asking again brings the existing one forward.
		/// </summary>
		void OpenGraphPanel()
		{
			if (m_GraphForm != null)
			{
				m_DockManager.SetActiveControl(m_GraphForm);
				return;
			}
			m_GraphForm = new GraphForm(m_Settings);
			m_GraphForm.Disposed += GraphFormFormDisposed;
			m_DockManager.AddMdiChild(m_GraphForm);
		}

		void GraphFormFormDisposed(object sender, EventArgs e)
		{
			// Clearing the reference makes the next OpenGraphPanel create a new graph form.
			m_GraphForm.Disposed -= GraphFormFormDisposed;
			m_GraphForm = null;
		}

		/// <summary>
		/// The allocation snapshot, with capture_memory false. TakeFullSnapshot below is the same
		/// call with capture_memory true.
		/// </summary>
		private MemProCLR.Snapshot TakeSnapshot()
		{
			BRIVOBEXCoreCLR.Log.WriteLine("TakeSnapshot");
			return TakeSnapshot(-1, false);
		}

		private MemProCLR.Snapshot TakeFullSnapshot()
		{
			BRIVOBEXCoreCLR.Log.WriteLine("TakeFullSnapshot");
			return TakeSnapshot(-1, true);
		}

		/// <summary>
		/// The snapshot is made on a worker thread while ShowProgressBar blocks and polls. Returns
		/// null if the user cancels. In that case m_Saved and the selection are left unchanged.
		/// </summary>
		MemProCLR.Snapshot TakeSnapshot(int ms, bool capture_memory)
		{
			// Progress is reset before the worker starts, so the progress bar does not begin from
			// the previous task's values.
			MemProCLR.MemPro.ResetProgress();
			object[] args = new object[] { ms, capture_memory };
			Utils.StartThread(new ParameterizedThreadStart(MakeSnapshotThreadMain), args);
			if (!ShowProgressBar("Taking Snapshot..."))
			{
				return null;
			}
			m_Saved = false;
			RefreshSnapshotListView();
			// m_LastSnapshotIndex is written by the worker thread. It is read only after the
			// progress bar has closed.
			m_SnapshotListView.SelectedIndex = m_LastSnapshotIndex;
			if (m_GraphForm != null)
			{
				m_GraphForm.Refresh();
			}
			// Returns the snapshot now selected, which is the new one at m_LastSnapshotIndex.
			return MemProCLR.MemPro.GetSnapshot(m_SnapshotListView.SelectedIndex);
		}

		private delegate void SnapshotFinishedDelegate(MemProCLR.Snapshot snapshot);

		void MakeSnapshotThreadMain(object arg)
		{
			object[] args = (object[])arg;
			// The object array is unpacked in the order TakeSnapshot built it: the int first, then
			// the bool.
			int ms = (int)args[0];
			bool capture_memory = (bool)args[1];
			// Runs on a worker thread. The index it stores is picked up by TakeSnapshot once
			// progress finishes.
			m_LastSnapshotIndex = MemProCLR.MemPro.MakeSnapshot(ms, capture_memory);
		}

		/// <summary>
		/// The progress bar polls this. Once the user cancels, every poll asks the native side to
		/// cancel the current task.
		/// </summary>
		void GetMemProLibProgress(ref int progress, ref bool complete, ref bool cancelled)
		{
			// Called repeatedly by ProgressBar.Show on the UI thread while the worker runs.
			// complete tells the bar when to close.
			progress = MemProCLR.MemPro.Progress;
			complete = MemProCLR.MemPro.ProgressFinished;
			if (cancelled)
			{
				MemProCLR.MemPro.CancelCurrentTask();
			}
		}

		private void AddView(Control view)
		{
			m_Views.Add(view);
			view.HandleDestroyed += ViewHandleDestroyed;
			// New views start at five sixths of the client area. With the 1314x822 designer size
			// that is 1095x685.
			view.Size = new System.Drawing.Size(5 * ClientSize.Width / 6, 5 * ClientSize.Height / 6);
			m_DockManager.AddMdiChild(view);
		}

		Control FindView<ViewT>()
		{
			foreach (var view in m_Views)
			{
				// The type must match exactly. A view of a derived type is not found.
				if (view.GetType() == typeof(ViewT))
				{
					return view;
				}
			}
			return null;
		}

		/// <summary>
		/// Brings forward the first open view of exactly ViewT, whatever snapshot it shows, and
		/// reports whether one was found.
		/// </summary>
		bool BringExistingViewToFront<ViewT>()
		{
			Control view = FindView<ViewT>();
			if (view != null)
			{
				m_DockManager.SetActiveControl(view);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Keeps m_Views in step with the views that are still alive, whatever closed them.
		/// </summary>
		void ViewHandleDestroyed(object sender, EventArgs e)
		{
			m_Views.Remove(((Control)sender));
		}

		/// <summary>
		/// The call tree button's ProOnly is false in the designer, and UpdateButtonProOnlyFlags
		/// never changes it, so this view skips the pro check.
		/// </summary>
		void ShowCallTreeView()
		{
			if (!OpenSnapshotView<CallTreeView>(m_CallTreeButton.ProOnly))
			{
				return;
			}
			AddView(new CallTreeView(SelSnapshot, m_Settings));
		}

		/// <summary>
		/// The session is closed before the file dialog opens, so cancelling the dialog leaves an
		/// empty session.
		/// </summary>
		void OpenMenuItemClick(object sender, EventArgs e)
		{
			if (!CloseSession())
			{
				return;
			}
			OpenFileDialog dialog = new OpenFileDialog();
			dialog.Filter = "Files (*.mempro;*.mempro_dump)|*.mempro;*.mempro_dump|All files (*.*)|*.*";
			dialog.FilterIndex = 0;
			if (dialog.ShowDialog(this) == DialogResult.OK)
			{
				Open(dialog.FileName);
			}
		}

		void Open(string path)
		{
			Open(path, null);
		}

		void AddSymbolPath(string path)
		{
			// Paths are trimmed, lower-cased and made absolute before comparing, so "C:\Sym " and
			// "c:\sym" count as duplicates. The lower-cased form is what gets stored.
			path = Path.GetFullPath(path.Trim().ToLower());
			foreach (var symbol_path in m_Settings.SymbolPaths)
			{
				if (Path.GetFullPath(symbol_path.Trim().ToLower()) == path)
				{
					return;
				}
			}
			m_Settings.SymbolPaths.Add(path);
			WriteSettings();
			SetMemProCLRCallstackFilters();
		}


		private void Open(string path, string pdb_path)
		{
			// A symbol path given with the file is added to settings before the read starts, so
			// symbols can be found during the read.
			if (pdb_path != null)
			{
				AddSymbolPath(pdb_path);
			}

			MemProCLR.MemPro.GraphUpdateInterval = m_Settings.GraphUpdateInterval;
			bool connect = false;
			// A .mempro_dump file is opened as a connected session and gets no session filename,
			// so saving later asks for a name. If the read fails, the connection state is undone
			// below.
			if (path.ToLower().EndsWith(".mempro_dump"))
			{
				connect = true;
				OnConnected();
			}
			else
			{
				m_SessionFilename = path;
			}
			// Same pattern as TakeSnapshot: reset progress, start the worker, then block on the
			// progress bar.
			MemProCLR.MemPro.ResetProgress();
			Utils.StartThread(new ParameterizedThreadStart(OpenThreadMain), path);
			// The cancel result is ignored here. A cancelled read shows up as
			// ReadResult.Cancelled.
			ShowProgressBar("Reading " + path + "...");
			ReadResult read_result = MemProCLR.MemPro.LastReadResult;
			switch (read_result)
			{
				case ReadResult.Ok:
					AddRecentFile(path);
					break;
				case ReadResult.FailedToOpenFile:
					MessageBox.Show("Failed to open file.");
					break;
				case ReadResult.FailedToReadSymbols:
					MessageBox.Show("Failed to read symbols.");
					break;
				case ReadResult.BadVersion:
					MessageBox.Show("Unable to open file, it was saved from a different version of MemPro.");
					break;
				case ReadResult.FailedToUnpackAllocs:
					MessageBox.Show("Failed to unpack allocs file.");
					break;
				case ReadResult.FailedBecauseWrongBitness:
					MessageBox.Show("Files generated with the x86 version of MemPro are not compatible with the x64 version.");
					break;
				case ReadResult.Cancelled:
					BRIVOBEXCoreCLR.Log.WriteLine("Read cancelled.");
					break;
				default:
					MessageBox.Show("Unknown error reading file.");
					break;
			}
			// Only a successful read starts a session. For a failed dump, the connected state set
			// by OnConnected is undone.
			if (read_result == ReadResult.Ok)
			{
				RefreshSnapshotListView();
				// After a successful read the first snapshot is selected.
				m_SnapshotListView.SelectedIndex = 0;
				m_SessionStarted = true;
				UpdateButtonStates();
				OpenGraphPanel();
			}
			else if (connect)
			{
				FinaliseDisconnect();
			}
		}

		void AddRecentFile(string file)
		{
			m_Settings.AddRecentFile(file);
			UpdateRecentFilesMenuItems();
		}

		public Settings Settings
		{
			get
			{
				return m_Settings;
			}
		}

		/// <summary>
		/// Every status message also goes to the output window as its own line.
		/// </summary>
		void SetStatusLabelText(string text)
		{
			m_StatusLabel.Text = "Status: " + text;
			LogToOutputWindow(text + "\n");
		}

		/// <summary>
		/// Blocks until the worker reports finished or the user cancels. Callers must reset
		/// progress and start their worker before calling.
		/// </summary>
		public bool ShowProgressBar(string message)
		{
			SetStatusLabelText(message);
			ProgressBar.Show("MemPro: " + message, GetMemProLibProgress, this);
			ResetStatusBarLabel();
			// Returns false when the current task was cancelled. The status label is reset either
			// way.
			return !MemProCLR.MemPro.CurrentTaskCancelled;
		}

		/// <summary>
		/// Runs on the worker thread. The outcome is read later from LastReadResult, and the time
		/// is logged in seconds, for example 2500 ticks as 2.5.
		/// </summary>
		void OpenThreadMain(object arg)
		{
			string path = (string)arg;
			int time = Environment.TickCount;
			MemProCLR.MemPro.Read(path);
			int total_time = Environment.TickCount - time;
			BRIVOBEXCoreCLR.Log.WriteLine("Read of " + path + " took " + (total_time / 1000.0).ToString() + " seconds");
		}

		/// <summary>
		/// Needs a started session and no live connection. Returns true only when the file was
		/// written, and only then marks the session saved.
		/// </summary>
		bool Save()
		{
			if (!m_SessionStarted)
			{
				System.Windows.Forms.MessageBox.Show("No session to save.");
				return false;
			}
			if (m_Connected)
			{
				System.Windows.Forms.MessageBox.Show("Please disconnect before saving.");
				return false;
			}
			// A session read from a .mempro file already has a name. A dump or a live session asks
			// for one here, and Cancel returns false.
			if (m_SessionFilename == null)
			{
				SaveFileDialog dialog = new SaveFileDialog();
				dialog.Filter = "Files (*.mempro)|*.mempro|All files (*.*)|*.*";
				dialog.FilterIndex = 0;
				if (dialog.ShowDialog(this) != DialogResult.OK)
				{
					return false;
				}
				m_SessionFilename = dialog.FileName;
			}

			// A missing allocs file counts as zero bytes.
			long allocs_file_size = 0;

			if (File.Exists(m_Settings.AllocsPath))
			{
				FileInfo file_info = new FileInfo(m_Settings.AllocsPath);
				allocs_file_size = file_info.Length;
			}

			// Symbol files are gathered first so that their size is known before the total is
			// worked out.
			if (!MemProCLR.MemPro.SymbolFilesLoaded)
			{
				LoadSymbolFiles("Gathering symbol files for save...");
			}

			long pdb_size = (long)MemProCLR.MemPro.GetSymbolFileFilesSizes();
			long memory_capture_size = (long)MemProCLR.MemPro.GetSnapshotMemoryCaptureSize();
			// Example: a 300 MB allocs file (314,572,800), 150 MB of symbols (157,286,400) and a
			// 100 MB capture (104,857,600) total 576,716,800 bytes. That is over the limit, so the
			// options form appears.
			long total_size = allocs_file_size + pdb_size + memory_capture_size;
			bool embed_allocs_file = true;
			bool embed_pdb_files = true;
			bool embed_memory_capture = true;			

			// Below 500 MB (524,288,000 bytes) in total, everything is embedded without asking.
			// Above it, the options form decides.
			if (total_size > m_SaveOptionsFormMinMemSize)
			{				
				// The user's choices are saved as the next defaults. Below the limit, everything
				// is embedded and these saved choices are not used.
				SaveOptionsForm form = new SaveOptionsForm(m_Settings.EmbedAllocsFileInMemProFile, m_Settings.EmbedPDBsInMemProFile, m_Settings.EmbedMemoryCaptureInMemProFile, allocs_file_size, pdb_size, memory_capture_size);
				form.ShowDialog(this);
				embed_allocs_file = form.EmbedAllocsFile;
				embed_pdb_files = form.EmbedPdbFiles;
				embed_memory_capture = form.EmbedMemoryCapture;
				m_Settings.EmbedAllocsFileInMemProFile = embed_allocs_file;
				m_Settings.EmbedPDBsInMemProFile = embed_pdb_files;
				m_Settings.EmbedMemoryCaptureInMemProFile = embed_memory_capture;
				WriteSettings();
			}
			
			WriteThreadArgs args = new WriteThreadArgs();
			args.m_EmbedAllocsFile = embed_allocs_file;
			args.m_EmbedPDBs = embed_pdb_files;
			args.m_EmbedMemoryCapture = embed_memory_capture;
			MemProCLR.MemPro.ResetProgress();
			Utils.StartThread(new ParameterizedThreadStart(WriteThreadMain), args);
			// A cancelled save returns false, so a CloseSession that asked to save also stops.
			if (!ShowProgressBar("Saving..."))
			{
				return false;
			}
			// m_Result is written by the worker thread and read only after progress has finished.
			if (args.m_Result == true)
			{
				AddRecentFile(m_SessionFilename);
				m_Saved = true;
				return true;
			}
			System.Windows.Forms.MessageBox.Show("There was a problem writing to " + m_SessionFilename + ".\nPlease make sure that it is not read-only or locked by another application.");
			return false;
		}

		/// <summary>
		/// Filled on the UI thread before the worker starts, except for m_Result, which the worker
		/// writes.
		/// </summary>
		class WriteThreadArgs
		{
			public bool m_EmbedAllocsFile;
			public bool m_EmbedPDBs;
			public bool m_EmbedMemoryCapture;
			public bool m_Result;
		}

		/// <summary>
		/// Writes to m_SessionFilename, which Save set before starting this thread.
		/// </summary>
		void WriteThreadMain(object args)
		{
			WriteThreadArgs write_args = (WriteThreadArgs)args;
			write_args.m_Result = MemProCLR.MemPro.Write(m_SessionFilename, write_args.m_EmbedAllocsFile, write_args.m_EmbedPDBs, write_args.m_EmbedMemoryCapture);
		}

		void LaunchExeMenuItemClick(object sender, EventArgs e)
		{
			ShowLaunchExeDialog();
		}

		/// <summary>
		/// OK saves the launch fields and launches at once. CloseSession runs inside Connect only
		/// after the process has started.
		/// </summary>
		void ShowLaunchExeDialog()
		{
			BRIVOBEXCoreCLR.Log.WriteLine("ShowLaunchExeDialog");
			LaunchExeDialog dialog = new LaunchExeDialog(m_Settings.LaunchExe, m_Settings.LaunchArgs, m_Settings.LaunchWorkingDir, m_Settings.LaunchPDBPath);
			if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				m_Settings.LaunchExe = dialog.ExePath;
				m_Settings.LaunchArgs = dialog.Args;
				m_Settings.LaunchWorkingDir = dialog.WorkingDir;
				WriteSettings();
				LaunchProcess(dialog.ExePath, dialog.Args, dialog.WorkingDir);
			}
		}

		public static MainForm Inst
		{
			get
			{
				return m_Inst;
			}
		}

		/// <summary>
		/// ProOnly on this button decides whether the pro check runs first.
		/// </summary>
		void ShowMemoryView()
		{
			if (!OpenSnapshotView<MemoryView>(m_MemoryViewButton.ProOnly))
			{
				return;
			}
			MemoryView view = new MemoryView(SelSnapshot);
			AddView(view);
		}

		/// <summary>
		/// Matches by UniqueID and returns -1 if nothing matches. Assigning -1 to SelectedIndex
		/// leaves nothing selected.
		/// </summary>
		int GetSnapshotIndex(MemProCLR.Snapshot snapshot)
		{
			for (int i = 0; i < MemProCLR.MemPro.SnapshotCount; ++i)
			{
				if (MemProCLR.MemPro.GetSnapshot(i).UniqueID == snapshot.UniqueID)
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// An unknown snapshot gives -1, which clears the selection.
		/// </summary>
		public void SelectSnapshot(MemProCLR.Snapshot snapshot)
		{
			BRIVOBEXCoreCLR.Log.WriteLine("Select snapshot " + snapshot.Name);
			m_SnapshotListView.SelectedIndex = GetSnapshotIndex(snapshot);
		}

		/// <summary>
		/// Selects the snapshot, then opens or brings forward its call tree.
		/// </summary>
		public void ViewSnapshot(MemProCLR.Snapshot snapshot)
		{
			BRIVOBEXCoreCLR.Log.WriteLine("View snapshot " + snapshot.Name);
			m_SnapshotListView.SelectedIndex = GetSnapshotIndex(snapshot);
			ShowCallTreeView();
		}

		void ShowFunctionView()
		{
			if (!OpenSnapshotView<FunctionView>(m_FunctionsViewButton.ProOnly))
			{
				return;
			}
			AddView(new FunctionView(SelSnapshot));
		}

		/// <summary>
		/// OpenSnapshotView looks at the selected snapshot, not at the snapshot passed in, so a
		/// selection is still required. It gets false because the pro check has already been done.
		/// </summary>
		internal void OpenButterflyView(MemProCLR.Snapshot snapshot, string function)
		{
			BRIVOBEXCoreCLR.Log.WriteLine("OpenButterflyView");
			if (!CheckIsProVersion())
			{
				return;
			}
			// The snapshot's open butterfly view shows the function instead.
			foreach (var view in m_Views)
			{
				var butterfly_view = view as ButterflyView;
				if (butterfly_view != null && butterfly_view.Snapshot == snapshot)
				{
					butterfly_view.SetFunction(function);
					m_DockManager.SetActiveControl(view);
					return;
				}
			}
			if (!OpenSnapshotView<ButterflyView>(false))
			{
				return;
			}
			AddView(new ButterflyView(snapshot, function));
		}

		void HistoryViewMenuItemClicked(object sender, EventArgs e)
		{
			ShowRewindView();
		}

		/// <summary>
		/// Each call adds a new history view, and no existing one is reused. The symbol update
		/// result is ignored, so cancelling it still opens the view.
		/// </summary>
		void ShowRewindView()
		{
			BRIVOBEXCoreCLR.Log.WriteLine("ShowHistoryView");
			if (!CheckIsProVersion())
			{
				return;
			}
			UpdateSymbols();
			AddView(new RewindView());
		}

		void ShowOnlyAvailableInProVersionForm()
		{
			BRIVOBEXCoreCLR.Log.WriteLine("ShowOnlyAvailableInProVersionForm");
			OnlyAvailableInProVersionForm form = new OnlyAvailableInProVersionForm();
			form.ShowDialog();
		}

		void EnterProductKeyClick(object sender, EventArgs e)
		{
			ShowRegistrationForm();
		}

		public void ShowRegistrationForm()
		{
			ShowRegistrationForm(false);
		}

		/// <summary>
		/// After the form closes, the title and ProOnly flags are refreshed to match the new
		/// registration.
		/// </summary>
		public void ShowRegistrationForm(bool show_in_task_bar)
		{
			BRIVOBEXCoreCLR.Log.WriteLine("ShowHistoryView");
			RegistrationForm.ShowForm(m_Settings, show_in_task_bar);
			UpdateTitle();
			UpdateButtonProOnlyFlags();
		}

		void AboutMenuItemClick(object sender, EventArgs e)
		{
			BRIVOBEXCoreCLR.Log.WriteLine("AboutMenuItemClick");
			AboutBox form = new AboutBox();
			form.ShowDialog();
		}

		void DiffSnapshotsMenuItemClick(object sender, EventArgs e)
		{
			ShowSubtractDialog();
		}

		/// <summary>
		/// Only OK diffs the two chosen snapshots.
		/// </summary>
		void ShowSubtractDialog()
		{
			BRIVOBEXCoreCLR.Log.WriteLine("ShowSubtractDialog");
			DiffSnapshotsDialog box = new DiffSnapshotsDialog();
			if (box.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				DiffSnapshots(box.SnapshotA, box.SnapshotB);
			}
		}

		/// <summary>
		/// Example: a with Time 100 and b with Time 200 are swapped, so the later snapshot is
		/// passed first. The result is added to the list view directly and selected by UniqueID.
		/// </summary>
		public void DiffSnapshots(MemProCLR.Snapshot snapshot_a, MemProCLR.Snapshot snapshot_b)
		{
			BRIVOBEXCoreCLR.Log.WriteLine("Diffsnapshots " + snapshot_a.Name + " " + snapshot_b.Name);
			// Orders the pair so that snapshot_a is the later one (larger Time) before diffing.
			if (snapshot_a.Time < snapshot_b.Time)
			{
				BRIVOBEXCoreCLR.Misc.Swap(ref snapshot_a, ref snapshot_b);
			}
			MemProCLR.Snapshot snapshot = MemProCLR.MemPro.DiffSnapshots(snapshot_a, snapshot_b);
			m_SnapshotListView.Add(snapshot);
			m_SnapshotListView.SelectedIndex = GetSnapshotIndex(snapshot);
		}

		internal Units Units
		{
			get
			{
				return m_Settings.Units;
			}
		}

		void SettingsMenuItemClick(object sender, EventArgs e)
		{
			ShowSettingsDialog();
		}

		/// <summary>
		/// On OK, filters and source paths are sent to the native side and settings are saved.
		/// Cancel changes nothing.
		/// </summary>
		void ShowSettingsDialog()
		{
			BRIVOBEXCoreCLR.Log.WriteLine("ShowSettingsDialog");
			SettingsDialog dialog = new SettingsDialog(m_Settings);
			if (dialog.ShowDialog() == DialogResult.OK)
			{
				dialog.ApplySettings(m_Settings);
				SetMemProCLRCallstackFilters();
				MemProCLR.MemPro.SetSourceFilePaths(m_Settings.SourceFilePaths);
				WriteSettings();
			}
		}

		/// <summary>
		/// Public so that other views can add a filter. It is saved and sent to the native side at
		/// once.
		/// </summary>
		public void AddCallstackFilter(string filter)
		{
			BRIVOBEXCoreCLR.Log.WriteLine("AddCallstackFilter " + filter);
			m_Settings.AddCallstackFilter(filter);
			WriteSettings();
			SetMemProCLRCallstackFilters();
		}

		private void SetMemProCLRCallstackFilters()
		{
			BRIVOBEXCoreCLR.Log.WriteLine("SetMemProCLRCallstackFilters");
			List<string> converted_filters = new List<string>();
			foreach (string filter in m_Settings.CallstackFilters)
			{
				string converted = filter;
				// A filter without a wildcard is wrapped to match anywhere: "alloc" becomes
				// "*alloc*", while "alloc*" is passed unchanged.
				if (!converted.Contains("*"))
				{
					converted = "*" + converted + "*";
				}
				converted_filters.Add(converted);
			}
			MemProCLR.MemPro.SetCallstackFilters(converted_filters);
		}

		void GraphMenuItemClick(object sender, EventArgs e)
		{
			OpenGraphPanel();
		}

		/// <summary>
		/// Wired to the list view's SelectionChanged and also called after a rename. The graph is
		/// repainted whether or not a snapshot is selected.
		/// </summary>
		void SelectedSnapshotChanged()
		{
			// With no selection the info box keeps its previous contents.
			if (m_SnapshotListView.SelectedIndex != -1)
			{
				var snapshot = MemProCLR.MemPro.GetSnapshot(m_SnapshotListView.SelectedIndex);
				m_SnapshotInfoBox.Update(snapshot);
			}
			if (m_GraphForm != null)
			{
				m_GraphForm.Refresh();
			}
		}

		protected override void WndProc(ref Message m)
		{
			// Every message is offered to the task dispatcher before anything else. Work queued
			// through m_TaskDispatcher.QueueTask from native and registrar callbacks is handed on
			// here, against this form's handle.
			m_TaskDispatcher.ProcessMessage(Handle, ref m);
			// While the registration form is showing, the three custom registration messages are
			// ignored. Every message still reaches base.WndProc.
			if (RegistrationForm.ShowingForm == false)
			{
				if (m.Msg == (int)CustomMessages.WM_DEMO_CODE_CHECK_FAILED)
				{
					string error = "There is a problem with the MemPro installation. Please re-install mempro.";
					if (m_RegistrationCheckError != null)
					{
						error += "\n\nDetails:\n" + m_RegistrationCheckError;
					}
					BRIVOBEXCoreCLR.Log.WriteLine(error);
					System.Windows.Forms.MessageBox.Show(error);
					// Ends the process at once with exit code 1. Nothing after this runs and no
					// settings are written.
					Environment.Exit(1);
				}
				else if (m.Msg == (int)CustomMessages.WM_REGISTRATION_FAILED)
				{
					string error;
					// The stored error text is compared exactly against two known words, and any
					// other text gets the generic invalid-key message.
					if (m_RegistrationCheckError == "invalidated")
					{
						error = "Your registration has been invalidated because it has moved to another machine. Please register this software again";
					}
					else if (m_RegistrationCheckError == "terminated")
					{
						error = "Your registration has been terminated. Please contact support@vendor.example";
					}
					else
					{
						error = "Your registration key is not valid. Please register MemPro again.";
					}
					System.Windows.Forms.MessageBox.Show(error);
					BRIVOBEXCoreCLR.Log.WriteLine(error);
					if (m_RegistrationCheckError != null)
					{
						BRIVOBEXCoreCLR.Log.WriteLine(m_RegistrationCheckError);
					}
					ShowRegistrationForm();
				}
				else if (m.Msg == (int)CustomMessages.WM_DEMO_EXPIRED)
				{
					RegistrationForm.ShowForm(m_Settings, true);
				}
			}
			base.WndProc(ref m);
		}

		/// <summary>
		/// When the install is not pro, the explanatory form is shown here and false is returned,
		/// so callers simply stop.
		/// </summary>
		public bool CheckIsProVersion()
		{
			if (IsProVersion)
			{
				return true;
			}
			BRIVOBEXCoreCLR.Log.WriteLine("ShowOnlyAvailableInProVersionForm");
			OnlyAvailableInProVersionForm form = new OnlyAvailableInProVersionForm();
			form.ShowDialog();
			return false;
		}

		void ShowTypesView()
		{
			if (!OpenSnapshotView<TypesView>(m_TypesViewButton.ProOnly))
			{
				return;
			}
			MemProCLR.MemPro.ResetProgress();
			// Type names are updated before the view is built. Cancelling skips the view.
			Utils.StartThread(MemProCLR.MemPro.UpdateTypeNames);
			if (!ShowProgressBar("Updating allocation types..."))
			{
				return;
			}
			ResetStatusBarLabel();
			AddView(new TypesView(SelSnapshot));
		}

		/// <summary>
		/// Returns true only when the caller should create a new view. It returns false when the
		/// pro check fails, nothing is selected, a view of the same type for the same snapshot
		/// already exists (it is brought to front), or the symbol update is cancelled.
		/// </summary>
		bool OpenSnapshotView<ViewT>(bool pro_only) where ViewT : ISnapshotView
		{
			BRIVOBEXCoreCLR.Log.WriteLine("Show " + typeof(ViewT).Name + "view");
			if (pro_only == true)
			{
				if (!CheckIsProVersion())
				{
					return false;
				}
			}
			// SelSnapshot maps the list selection to the native snapshot at that index.
			var snapshot = SelSnapshot;
			if (snapshot == null)
			{
				System.Windows.Forms.MessageBox.Show("Please select a snapshot to view");
				return false;
			}
			// Find existing view
			foreach (var view in m_Views)
			{
				var snapshot_view = view as ISnapshotView;
				if (snapshot_view != null)
				{
					// The type must match exactly, and the snapshot is compared with ==.
					if (snapshot_view.GetType() == typeof(ViewT) && snapshot_view.Snapshot == snapshot)
					{
						m_DockManager.SetActiveControl(view);
						return false; // Return false so that new view is not created if existing found
					}
				}
			}
			// Symbols are updated only after every other check has passed.
			return UpdateSymbols();
		}

		/// <summary>
		/// ProOnly on the leak button decides whether the pro check runs first.
		/// </summary>
		void ShowLeakView()
		{
			if (!OpenSnapshotView<LeakView>(m_LeakViewButton.ProOnly))
			{
				return;
			}
			AddView(new LeakView(SelSnapshot, m_Settings));
		}

		/// <summary>
		/// Called after each progress bar and connection change to replace transient status text.
		/// </summary>
		void ResetStatusBarLabel()
		{
			m_StatusLabel.Text = "Status: " + (m_Connected ? "Connected" : "Disconnected");
		}

		/// <summary>
		/// Returns false only when cancelled. A load error is shown but still returns true, so the
		/// view opens anyway.
		/// </summary>
		bool UpdateSymbols()
		{
			MemProCLR.MemPro.ResetProgress();
			Utils.StartThread(LoadAndUpdateSymbols);
			if (!ShowProgressBar("Updating symbols..."))
			{
				return false;
			}
			// The worker thread stores the error, and it is shown once here and then cleared.
			if (m_SymbolsLoadError != null)
			{
				System.Windows.Forms.MessageBox.Show(m_SymbolsLoadError, "Error loading symbols");
				m_SymbolsLoadError = null;
			}
			return true;
		}

		/// <summary>
		/// Runs on the worker thread. OnNativeLog is used because it only buffers under a lock.
		/// </summary>
		void LoadAndUpdateSymbols()
		{
			string error = null;
			MemProCLR.MemPro.UpdateSymbols(ref error);
			if (error != null)
			{
				OnNativeLog("Failed Loading symbols...\n");
				m_SymbolsLoadError = error;
			}
		}

		/// <summary>
		/// Unlike UpdateSymbols, this ignores cancellation and always returns true. Save goes on
		/// with whatever symbol files were gathered.
		/// </summary>
		bool LoadSymbolFiles(string message)
		{
			MemProCLR.MemPro.ResetProgress();
			Utils.StartThread(LoadSymbolFilesThreadMain);
			ShowProgressBar(message);
			if (m_SymbolsLoadError != null)
			{
				System.Windows.Forms.MessageBox.Show(m_SymbolsLoadError, "Error loading symbols");
				m_SymbolsLoadError = null;
			}
			return true;
		}

		void LoadSymbolFilesThreadMain()
		{
			string error = null;
			MemProCLR.MemPro.LoadSymbolFiles(ref error);
			if (error != null)
			{
				OnNativeLog("Failed Loading symbols...\n");
				m_SymbolsLoadError = error;
			}
		}

		/// <summary>
		/// Lets other controls reuse the snapshot context menu.
		/// </summary>
		public ContextMenuStrip SnapshotContextMenuStrip
		{
			get
			{
				return m_SnapshotViewContextMenu;
			}
		}

		void ExitMenuItemClick(object sender, EventArgs e)
		{
			BRIVOBEXCoreCLR.Log.WriteLine("ExitMenuItemClick");
			this.Close();
		}

		/// <summary>
		/// Public entry that passes the caller's ms value and never captures memory.
		/// </summary>
		public MemProCLR.Snapshot TakeSnapshot(int ms)
		{
			BRIVOBEXCoreCLR.Log.WriteLine("TakeSnapshot " + ms.ToString());
			return TakeSnapshot(ms, false);
		}

		/// <summary>
		/// The name is set before Save runs, so Save does not show its own dialog.
		/// </summary>
		void SaveAsMenuItemClick(object sender, EventArgs e)
		{
			if (m_Connected)
			{
				System.Windows.Forms.MessageBox.Show("Please disconnect before saving.");
				return;
			}
			BRIVOBEXCoreCLR.Log.WriteLine("SaveAsMenuItemClick");
			SaveFileDialog dialog = new SaveFileDialog();
			dialog.Filter = "Files (*.mempro)|*.mempro|All files (*.*)|*.*";
			dialog.FilterIndex = 0;
			if (dialog.ShowDialog(this) == DialogResult.OK)
			{
				m_SessionFilename = dialog.FileName;
				Save();
			}
		}

		void VMemViewMenuItemClick(object sender, EventArgs e)
		{
			ShowVMemView();
		}

		private void VMemViewButtonClick(object sender, EventArgs e)
		{
			ShowVMemView();
		}

		void ShowVMemView()
		{
			BRIVOBEXCoreCLR.Log.WriteLine("ShowVMemView");
			if (!CheckIsProVersion())
			{
				return;
			}
			AddView(new VMemView());
		}

		/// <summary>
		/// Clearing LastVersionChecked before the check runs makes this a check the user asked for.
		/// The check runs as a blocking BusyForm job on the path chosen by settings.
		/// </summary>
		void CheckForUpdates(object sender, EventArgs e)
		{
			BRIVOBEXCoreCLR.Log.WriteLine("CheckForUpdates");
			m_Settings.LastVersionChecked = null;
			if (m_Settings.RegisterUsingElroTiaReg)
			{
				BusyForm.Show("Checking for updates", CheckForUpdate_ElroTiaReg, null);
			}
			else
			{
				BusyForm.Show("Checking for updates", CheckForUpdate, null);
			}
			// NotifyNewVersion is read only after the blocking check above has finished.
			if (m_Settings.NotifyNewVersion)
			{
				BRIVOBEXCoreCLR.Log.WriteLine("Update available");
				if (MemPro.Update.NotifyNewVersion(m_Settings))
				{
					this.Close();
				}
			}
			else
			{
				System.Windows.Forms.MessageBox.Show("You already have the most up-to-date version");
			}
		}

		bool IsProVersion
		{
			get
			{
				if (m_Settings.RegisterUsingElroTiaReg)
				{
					// && binds tighter than ||. This reads as "trial not expired, or registered
					// with a non-Basic key", so an unexpired trial counts as pro.
					return Program.Registrar.TrialExpired == false || Program.Registrar.Registered == true && Program.Registrar.GetCurrentRegisteredKeyType() != "Basic";
				}
				else
				{
					// Here an unexpired demo or any RegType other than "Basic" counts as pro.
					return Registration.Demo.Expired == false || Registration.Registration.RegType != "Basic";
				}
			}
		}

		/// <summary>
		/// The output panel and its splitter are shown or hidden together.
		/// </summary>
		void UpdateOutputWindowVisibility()
		{
			m_OutputPanel.Visible = m_Settings.ShowOutputWindow;
			m_OutputWindowSplitter.Visible = m_Settings.ShowOutputWindow;
		}

		/// <summary>
		/// Sizes come from settings. The resize handlers write them back only once
		/// m_SizeAndLocationInitialised is true.
		/// </summary>
		void UpdateLayout()
		{
			m_OutputPanel.Height = m_Settings.OutputPanelHeight;
			m_SidePanel.Width = m_Settings.SidePanelWidth;
		}

		/// <summary>
		/// CheckOnClick flips Checked before Click is raised, so this reads the new state.
		/// </summary>
		void OutputWindowMenuItemClick(object sender, EventArgs e)
		{
			m_Settings.ShowOutputWindow = m_OutputWindowMenuItem.Checked;
			WriteSettings();
			UpdateOutputWindowVisibility();
		}

		private void OutputPanelResize(object sender, EventArgs e)
		{
			// Not while the form scales its layout to the font in InitializeComponent.
			if (!m_SizeAndLocationInitialised)
			{
				return;
			}
			m_Settings.OutputPanelHeight = m_OutputPanel.Height;
			WriteSettings();
		}

		private void SidePanelResize(object sender, EventArgs e)
		{
			// Settings are written only when the width actually changes, and not while the form
			// scales its layout to the font in InitializeComponent.
			if (m_SizeAndLocationInitialised && m_Settings.SidePanelWidth != m_SidePanel.Width)
			{
				m_Settings.SidePanelWidth = m_SidePanel.Width;
				WriteSettings();
			}
		}

		public static void ShowHelp()
		{
			ShowHelp(null);
		}

		public static void ShowHelp(string page)
		{
			// hh.exe takes a topic as "file.chm::/page". MemPro.chm is looked up in the current
			// directory.
			string page_text = !string.IsNullOrEmpty(page) ? "::/" + page : "";
			string chm = System.IO.Path.Combine(Environment.CurrentDirectory, "MemPro.chm");
			System.Diagnostics.Process.Start("hh.exe", chm + page_text);
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			// Only the normal window size is remembered, so the restored size is not overwritten
			// by a maximised or minimised size.
			if (m_SizeAndLocationInitialised && WindowState != FormWindowState.Minimized && WindowState != FormWindowState.Maximized)
			{
				m_Settings.MainWindowSize = Size;
			}
		}

		/// <summary>
		/// The location is stored in any window state. On the next start, the constructor ignores a
		/// negative saved position.
		/// </summary>
		protected override void OnMove(EventArgs e)
		{
			base.OnMove(e);
			if (m_SizeAndLocationInitialised)
			{
				m_Settings.MainWindowLocation = Location;
			}
		}

		private void ExportFunctionsToCsvMenuItemClick(object sender, EventArgs e)
		{
			ExportFunctionMemoryToCsv();
		}

		/// <summary>
		/// Symbols are updated before exporting. Cancelling that update does not stop the export.
		/// </summary>
		void ExportFunctionMemoryToCsv()
		{
			System.Windows.Forms.SaveFileDialog dialog = new System.Windows.Forms.SaveFileDialog();
			dialog.Filter = "Files (*.csv)|*.csv|All files (*.*)|*.*";
			dialog.FilterIndex = 0;
			if (dialog.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
			{
				UpdateSymbols();
				if (!MemProCLR.MemPro.ExportFunctionMemoryToCsv(dialog.FileName))
				{
					MessageBox.Show("Error writing the csv file", "Error",
						MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
		}

		/// <summary>
		/// The list view does the rename and raises SnapshotNameChanged, which is handled below.
		/// </summary>
		private void RenameSnapshotMenuItemClicked(object sender, EventArgs e)
		{
			m_SnapshotListView.RenameSelectedSnapshot();
		}

		/// <summary>
		/// The index is the list position, which matches the native snapshot index because of how
		/// RefreshSnapshotListView fills the list.
		/// </summary>
		void SnapshotNameChanged(int index, string new_name)
		{
			MemProCLR.Snapshot snapshot = MemProCLR.MemPro.GetSnapshot(index);
			snapshot.Name = new_name;
			SelectedSnapshotChanged();
		}

		protected override void OnDeactivate(EventArgs e)
		{
			// Hover boxes are hidden whenever the main window loses focus, so they do not stay on
			// top of other windows.
			m_HoverBox.Visible = false;
			m_HoverBox2.Visible = false;
			base.OnDeactivate(e);
		}

		/// <summary>
		/// Same hiding as OnDeactivate, for focus moving elsewhere in the window.
		/// </summary>
		protected override void OnLostFocus(EventArgs e)
		{
			m_HoverBox.Visible = false;
			m_HoverBox2.Visible = false;
			base.OnLostFocus(e);
		}

		public HoverBox HoverBox
		{
			get
			{
				return m_HoverBox;
			}
		}

		public HoverBox HoverBox2
		{
			get
			{
				return m_HoverBox2;
			}
		}

		protected override bool ProcessDialogKey(Keys keyData)
		{
			if (keyData == (Keys.Control | Keys.C))
			{
				// Ctrl+C copies the hover box text, and the key is still passed on.
				if (m_HoverBox.Visible)
				{
					m_HoverBox.CopyToClipboard();
				}
			}
			return base.ProcessDialogKey(keyData);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// components holds the tooltip and context menu created with it in InitializeComponent.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
			this.menuStrip1 = new System.Windows.Forms.MenuStrip();
			this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.openToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.saveToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.saveAsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.m_RecentFilesMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
			this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.connectToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
			this.m_LaunchMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.m_ConnectMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.m_DisconnectMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.viewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.m_CallTreeViewMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.m_PageViewMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.m_FunctionsViewMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.m_TypesViewMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.m_LeaksViewMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.m_GraphViewMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
			this.m_OutputWindowMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.m_AllocationSnapshotMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.m_MemorySnapshotMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.m_SubtractSnapshotsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.m_HistoryViewMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.vMemViewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.saveAscsvToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.exportFunctionsTocsvToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.actionsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
			this.symbolsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.memoryDisplayToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.m_BytesMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.m_KMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.m_MBMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.m_GBMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.preferencesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.helpToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator7 = new System.Windows.Forms.ToolStripSeparator();
			this.enterProductKeyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.checkForUpdatesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
			this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.m_MainPanel = new System.Windows.Forms.Panel();
			this.m_SnapshotViewContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.callstackViewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.virtualMemoryViewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.functionViewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.classViewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.leaksToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.renameSnapshotToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.m_SidePanel = new System.Windows.Forms.Panel();
			this.m_SnapshotListView = new MemPro.SnapshotListView();
			this.m_SnapshotInfoBox = new MemPro.SnapshotInfo();
			this.m_GeneralStats = new MemPro.GeneralStats();
			this.splitter1 = new System.Windows.Forms.Splitter();
			this.m_ButtonTooltip = new System.Windows.Forms.ToolTip(this.components);
			this.helpButton1 = new MemPro.HelpButton();
			this.panel3 = new System.Windows.Forms.Panel();
			this.m_FullSnapshotButton = new MemPro.MemProButton();
			this.m_LeakViewButton = new MemPro.MemProButton();
			this.m_ConnectSettingsButton = new MemPro.MemProButton();
			this.m_LaunchSettingsButton = new MemPro.MemProButton();
			this.m_SettingsButton = new MemPro.MemProButton();
			this.m_SymbolsButton = new MemPro.MemProButton();
			this.m_UnitsButton = new MemPro.MemProButton();
			this.m_VMemButton = new MemPro.MemProButton();
			this.m_RewindButton = new MemPro.MemProButton();
			this.m_TypesViewButton = new MemPro.MemProButton();
			this.m_FunctionsViewButton = new MemPro.MemProButton();
			this.m_MemoryViewButton = new MemPro.MemProButton();
			this.m_CallTreeButton = new MemPro.MemProButton();
			this.m_SnapshotSubtractButton = new MemPro.MemProButton();
			this.m_SnapshotButton = new MemPro.MemProButton();
			this.panel1 = new System.Windows.Forms.Panel();
			this.m_DisconnectButton = new MemPro.MemProButton();
			this.m_ConnectButton = new MemPro.MemProButton();
			this.m_LaunchButton = new MemPro.MemProButton();
			this.m_AppToolbar = new MemPro.MemProToolBar();
			this.m_SnapshotToolbar = new MemPro.MemProToolBar();
			this.m_SnapshotViewsToolbar = new MemPro.MemProToolBar();
			this.m_ToolsToolbar = new MemPro.MemProToolBar();
			this.m_SettingsToolbar = new MemPro.MemProToolBar();
			this.m_StatusStrip = new System.Windows.Forms.StatusStrip();
			this.m_StatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
			this.m_OutputPanel = new System.Windows.Forms.Panel();
			this.m_OutputTextBox = new System.Windows.Forms.RichTextBox();
			this.m_OutputWindowSplitter = new System.Windows.Forms.Splitter();
			this.menuStrip1.SuspendLayout();
			this.m_SnapshotViewContextMenu.SuspendLayout();
			this.m_SidePanel.SuspendLayout();
			this.panel3.SuspendLayout();
			this.m_StatusStrip.SuspendLayout();
			this.m_OutputPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// menuStrip1
			// 
			this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.connectToolStripMenuItem1,
            this.viewToolStripMenuItem,
            this.toolsToolStripMenuItem,
            this.actionsToolStripMenuItem,
            this.helpToolStripMenuItem});
			this.menuStrip1.Location = new System.Drawing.Point(0, 0);
			this.menuStrip1.Name = "menuStrip1";
			this.menuStrip1.Padding = new System.Windows.Forms.Padding(4, 2, 0, 2);
			this.menuStrip1.Size = new System.Drawing.Size(1314, 24);
			this.menuStrip1.TabIndex = 0;
			this.menuStrip1.Text = "menuStrip1";
			// 
			// fileToolStripMenuItem
			// 
			this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.openToolStripMenuItem,
            this.saveToolStripMenuItem,
            this.saveAsToolStripMenuItem,
            this.toolStripSeparator2,
            this.m_RecentFilesMenuItem,
            this.toolStripSeparator4,
            this.exitToolStripMenuItem});
			this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
			this.fileToolStripMenuItem.Size = new System.Drawing.Size(37, 20);
			this.fileToolStripMenuItem.Text = "File";
			// 
			// openToolStripMenuItem
			// 
			this.openToolStripMenuItem.Name = "openToolStripMenuItem";
			this.openToolStripMenuItem.Size = new System.Drawing.Size(143, 22);
			this.openToolStripMenuItem.Text = "Open";
			this.openToolStripMenuItem.Click += new System.EventHandler(this.OpenMenuItemClick);
			// 
			// saveToolStripMenuItem
			// 
			this.saveToolStripMenuItem.Name = "saveToolStripMenuItem";
			this.saveToolStripMenuItem.Size = new System.Drawing.Size(143, 22);
			this.saveToolStripMenuItem.Text = "Save";
			this.saveToolStripMenuItem.Click += new System.EventHandler(this.SaveMenuItemClick);
			// 
			// saveAsToolStripMenuItem
			// 
			this.saveAsToolStripMenuItem.Name = "saveAsToolStripMenuItem";
			this.saveAsToolStripMenuItem.Size = new System.Drawing.Size(143, 22);
			this.saveAsToolStripMenuItem.Text = "Save As";
			this.saveAsToolStripMenuItem.Click += new System.EventHandler(this.SaveAsMenuItemClick);
			// 
			// toolStripSeparator2
			// 
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			this.toolStripSeparator2.Size = new System.Drawing.Size(140, 6);
			// 
			// m_RecentFilesMenuItem
			// 
			this.m_RecentFilesMenuItem.Name = "m_RecentFilesMenuItem";
			this.m_RecentFilesMenuItem.Size = new System.Drawing.Size(143, 22);
			this.m_RecentFilesMenuItem.Text = "Recent files...";
			// 
			// toolStripSeparator4
			// 
			this.toolStripSeparator4.Name = "toolStripSeparator4";
			this.toolStripSeparator4.Size = new System.Drawing.Size(140, 6);
			// 
			// exitToolStripMenuItem
			// 
			this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
			this.exitToolStripMenuItem.Size = new System.Drawing.Size(143, 22);
			this.exitToolStripMenuItem.Text = "Exit";
			this.exitToolStripMenuItem.Click += new System.EventHandler(this.ExitMenuItemClick);
			// 
			// connectToolStripMenuItem1
			// 
			this.connectToolStripMenuItem1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_LaunchMenuItem,
            this.m_ConnectMenuItem,
            this.m_DisconnectMenuItem});
			this.connectToolStripMenuItem1.Name = "connectToolStripMenuItem1";
			this.connectToolStripMenuItem1.Size = new System.Drawing.Size(41, 20);
			this.connectToolStripMenuItem1.Text = "App";
			// 
			// m_LaunchMenuItem
			// 
			this.m_LaunchMenuItem.Name = "m_LaunchMenuItem";
			this.m_LaunchMenuItem.Size = new System.Drawing.Size(133, 22);
			this.m_LaunchMenuItem.Text = "Launch...";
			this.m_LaunchMenuItem.Click += new System.EventHandler(this.LaunchMenuItemClick);
			// 
			// m_ConnectMenuItem
			// 
			this.m_ConnectMenuItem.Name = "m_ConnectMenuItem";
			this.m_ConnectMenuItem.Size = new System.Drawing.Size(133, 22);
			this.m_ConnectMenuItem.Text = "Connect...";
			this.m_ConnectMenuItem.Click += new System.EventHandler(this.ConnectMenuItemClick);
			// 
			// m_DisconnectMenuItem
			// 
			this.m_DisconnectMenuItem.Name = "m_DisconnectMenuItem";
			this.m_DisconnectMenuItem.Size = new System.Drawing.Size(133, 22);
			this.m_DisconnectMenuItem.Text = "Disconnect";
			this.m_DisconnectMenuItem.Click += new System.EventHandler(this.DisconnectMenuItemClick);
			// 
			// viewToolStripMenuItem
			// 
			this.viewToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_CallTreeViewMenuItem,
            this.m_PageViewMenuItem,
            this.m_FunctionsViewMenuItem,
            this.m_TypesViewMenuItem,
            this.m_LeaksViewMenuItem,
            this.m_GraphViewMenuItem,
            this.toolStripSeparator6,
            this.m_OutputWindowMenuItem});
			this.viewToolStripMenuItem.Name = "viewToolStripMenuItem";
			this.viewToolStripMenuItem.Size = new System.Drawing.Size(44, 20);
			this.viewToolStripMenuItem.Text = "View";
			// 
			// m_CallTreeViewMenuItem
			// 
			this.m_CallTreeViewMenuItem.Name = "m_CallTreeViewMenuItem";
			this.m_CallTreeViewMenuItem.Size = new System.Drawing.Size(159, 22);
			this.m_CallTreeViewMenuItem.Text = "Call Tree";
			this.m_CallTreeViewMenuItem.Click += new System.EventHandler(this.CallTreeMenuItemClick);
			// 
			// m_PageViewMenuItem
			// 
			this.m_PageViewMenuItem.Name = "m_PageViewMenuItem";
			this.m_PageViewMenuItem.Size = new System.Drawing.Size(159, 22);
			this.m_PageViewMenuItem.Text = "Page View";
			this.m_PageViewMenuItem.Click += new System.EventHandler(this.VirtualMemoryMenuItemClicked);
			// 
			// m_FunctionsViewMenuItem
			// 
			this.m_FunctionsViewMenuItem.Name = "m_FunctionsViewMenuItem";
			this.m_FunctionsViewMenuItem.Size = new System.Drawing.Size(159, 22);
			this.m_FunctionsViewMenuItem.Text = "Functions";
			this.m_FunctionsViewMenuItem.Click += new System.EventHandler(this.FunctionsMenuItemClick);
			// 
			// m_TypesViewMenuItem
			// 
			this.m_TypesViewMenuItem.Name = "m_TypesViewMenuItem";
			this.m_TypesViewMenuItem.Size = new System.Drawing.Size(159, 22);
			this.m_TypesViewMenuItem.Text = "Types";
			this.m_TypesViewMenuItem.Click += new System.EventHandler(this.TypesMenuItemClick);
			// 
			// m_LeaksViewMenuItem
			// 
			this.m_LeaksViewMenuItem.Name = "m_LeaksViewMenuItem";
			this.m_LeaksViewMenuItem.Size = new System.Drawing.Size(159, 22);
			this.m_LeaksViewMenuItem.Text = "Leaks";
			this.m_LeaksViewMenuItem.Click += new System.EventHandler(this.LeakViewMenuItemClick);
			// 
			// m_GraphViewMenuItem
			// 
			this.m_GraphViewMenuItem.Name = "m_GraphViewMenuItem";
			this.m_GraphViewMenuItem.Size = new System.Drawing.Size(159, 22);
			this.m_GraphViewMenuItem.Text = "Graph";
			this.m_GraphViewMenuItem.Click += new System.EventHandler(this.GraphMenuItemClicked);
			// 
			// toolStripSeparator6
			// 
			this.toolStripSeparator6.Name = "toolStripSeparator6";
			this.toolStripSeparator6.Size = new System.Drawing.Size(156, 6);
			// 
			// m_OutputWindowMenuItem
			// 
			this.m_OutputWindowMenuItem.CheckOnClick = true;
			this.m_OutputWindowMenuItem.Name = "m_OutputWindowMenuItem";
			this.m_OutputWindowMenuItem.Size = new System.Drawing.Size(159, 22);
			this.m_OutputWindowMenuItem.Text = "Output Window";
			this.m_OutputWindowMenuItem.Click += new System.EventHandler(this.OutputWindowMenuItemClick);
			// 
			// toolsToolStripMenuItem
			// 
			this.toolsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_AllocationSnapshotMenuItem,
            this.m_MemorySnapshotMenuItem,
            this.m_SubtractSnapshotsMenuItem,
            this.m_HistoryViewMenuItem,
            this.vMemViewToolStripMenuItem,
            this.saveAscsvToolStripMenuItem,
            this.exportFunctionsTocsvToolStripMenuItem});
			this.toolsToolStripMenuItem.Name = "toolsToolStripMenuItem";
			this.toolsToolStripMenuItem.Size = new System.Drawing.Size(47, 20);
			this.toolsToolStripMenuItem.Text = "Tools";
			// 
			// m_AllocationSnapshotMenuItem
			// 
			this.m_AllocationSnapshotMenuItem.Name = "m_AllocationSnapshotMenuItem";
			this.m_AllocationSnapshotMenuItem.Size = new System.Drawing.Size(208, 22);
			this.m_AllocationSnapshotMenuItem.Text = "Take Allocation Snapshot";
			this.m_AllocationSnapshotMenuItem.Click += new System.EventHandler(this.TakeSnapshotMenuItemClick);
			// 
			// m_MemorySnapshotMenuItem
			// 
			this.m_MemorySnapshotMenuItem.Name = "m_MemorySnapshotMenuItem";
			this.m_MemorySnapshotMenuItem.Size = new System.Drawing.Size(208, 22);
			this.m_MemorySnapshotMenuItem.Text = "Take Memory Snapshot";
			this.m_MemorySnapshotMenuItem.Click += new System.EventHandler(this.TakeFullSnapshotMenuItemClick);
			// 
			// m_SubtractSnapshotsMenuItem
			// 
			this.m_SubtractSnapshotsMenuItem.Name = "m_SubtractSnapshotsMenuItem";
			this.m_SubtractSnapshotsMenuItem.Size = new System.Drawing.Size(208, 22);
			this.m_SubtractSnapshotsMenuItem.Text = "Subtract Snapshots";
			this.m_SubtractSnapshotsMenuItem.Click += new System.EventHandler(this.SubtractSnapshotsMenuItemClick);
			// 
			// m_HistoryViewMenuItem
			// 
			this.m_HistoryViewMenuItem.Name = "m_HistoryViewMenuItem";
			this.m_HistoryViewMenuItem.Size = new System.Drawing.Size(208, 22);
			this.m_HistoryViewMenuItem.Text = "History View";
			this.m_HistoryViewMenuItem.Click += new System.EventHandler(this.RewindMenuItemClick);
			// 
			// vMemViewToolStripMenuItem
			// 
			this.vMemViewToolStripMenuItem.Name = "vMemViewToolStripMenuItem";
			this.vMemViewToolStripMenuItem.Size = new System.Drawing.Size(208, 22);
			this.vMemViewToolStripMenuItem.Text = "VMem View";
			this.vMemViewToolStripMenuItem.Click += new System.EventHandler(this.VMemViewMenuItemClick);
			// 
			// saveAscsvToolStripMenuItem
			// 
			this.saveAscsvToolStripMenuItem.Name = "saveAscsvToolStripMenuItem";
			this.saveAscsvToolStripMenuItem.Size = new System.Drawing.Size(208, 22);
			this.saveAscsvToolStripMenuItem.Text = "Save Graph as .csv...";
			this.saveAscsvToolStripMenuItem.Click += new System.EventHandler(this.SaveAsCSVMenuItemClick);
			// 
			// exportFunctionsTocsvToolStripMenuItem
			// 
			this.exportFunctionsTocsvToolStripMenuItem.Name = "exportFunctionsTocsvToolStripMenuItem";
			this.exportFunctionsTocsvToolStripMenuItem.Size = new System.Drawing.Size(208, 22);
			this.exportFunctionsTocsvToolStripMenuItem.Text = "Export Functions to .csv...";
			this.exportFunctionsTocsvToolStripMenuItem.Click += new System.EventHandler(this.ExportFunctionsToCsvMenuItemClick);
			// 
			// actionsToolStripMenuItem
			// 
			this.actionsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripSeparator3,
            this.symbolsToolStripMenuItem,
            this.memoryDisplayToolStripMenuItem,
            this.preferencesToolStripMenuItem});
			this.actionsToolStripMenuItem.Name = "actionsToolStripMenuItem";
			this.actionsToolStripMenuItem.Size = new System.Drawing.Size(61, 20);
			this.actionsToolStripMenuItem.Text = "Settings";
			// 
			// toolStripSeparator3
			// 
			this.toolStripSeparator3.Name = "toolStripSeparator3";
			this.toolStripSeparator3.Size = new System.Drawing.Size(157, 6);
			// 
			// symbolsToolStripMenuItem
			// 
			this.symbolsToolStripMenuItem.Name = "symbolsToolStripMenuItem";
			this.symbolsToolStripMenuItem.Size = new System.Drawing.Size(160, 22);
			this.symbolsToolStripMenuItem.Text = "Symbols...";
			this.symbolsToolStripMenuItem.Click += new System.EventHandler(this.SymbolsMenuItemClick);
			// 
			// memoryDisplayToolStripMenuItem
			// 
			this.memoryDisplayToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_BytesMenuItem,
            this.m_KMenuItem,
            this.m_MBMenuItem,
            this.m_GBMenuItem});
			this.memoryDisplayToolStripMenuItem.Name = "memoryDisplayToolStripMenuItem";
			this.memoryDisplayToolStripMenuItem.Size = new System.Drawing.Size(160, 22);
			this.memoryDisplayToolStripMenuItem.Text = "Memory Display";
			// 
			// m_BytesMenuItem
			// 
			this.m_BytesMenuItem.Checked = true;
			this.m_BytesMenuItem.CheckOnClick = true;
			this.m_BytesMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
			this.m_BytesMenuItem.Name = "m_BytesMenuItem";
			this.m_BytesMenuItem.Size = new System.Drawing.Size(102, 22);
			this.m_BytesMenuItem.Text = "Bytes";
			this.m_BytesMenuItem.Click += new System.EventHandler(this.BytesMenuItemClick);
			// 
			// m_KMenuItem
			// 
			this.m_KMenuItem.Checked = true;
			this.m_KMenuItem.CheckOnClick = true;
			this.m_KMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
			this.m_KMenuItem.Name = "m_KMenuItem";
			this.m_KMenuItem.Size = new System.Drawing.Size(102, 22);
			this.m_KMenuItem.Text = "K";
			this.m_KMenuItem.Click += new System.EventHandler(this.KMenuItemClick);
			// 
			// m_MBMenuItem
			// 
			this.m_MBMenuItem.Checked = true;
			this.m_MBMenuItem.CheckOnClick = true;
			this.m_MBMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
			this.m_MBMenuItem.Name = "m_MBMenuItem";
			this.m_MBMenuItem.Size = new System.Drawing.Size(102, 22);
			this.m_MBMenuItem.Text = "MB";
			this.m_MBMenuItem.Click += new System.EventHandler(this.MBMenuItemClick);
			// 
			// m_GBMenuItem
			// 
			this.m_GBMenuItem.Checked = true;
			this.m_GBMenuItem.CheckOnClick = true;
			this.m_GBMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
			this.m_GBMenuItem.Name = "m_GBMenuItem";
			this.m_GBMenuItem.Size = new System.Drawing.Size(102, 22);
			this.m_GBMenuItem.Text = "GB";
			this.m_GBMenuItem.Click += new System.EventHandler(this.GBMenuItemClick);
			// 
			// preferencesToolStripMenuItem
			// 
			this.preferencesToolStripMenuItem.Name = "preferencesToolStripMenuItem";
			this.preferencesToolStripMenuItem.Size = new System.Drawing.Size(160, 22);
			this.preferencesToolStripMenuItem.Text = "Settings...";
			this.preferencesToolStripMenuItem.Click += new System.EventHandler(this.SettingsMenuItemClick);
			// 
			// helpToolStripMenuItem
			// 
			this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.helpToolStripMenuItem1,
            this.toolStripSeparator7,
            this.enterProductKeyToolStripMenuItem,
            this.checkForUpdatesToolStripMenuItem,
            this.toolStripSeparator5,
            this.aboutToolStripMenuItem});
			this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
			this.helpToolStripMenuItem.Size = new System.Drawing.Size(44, 20);
			this.helpToolStripMenuItem.Text = "Help";
			// 
			// helpToolStripMenuItem1
			// 
			this.helpToolStripMenuItem1.Name = "helpToolStripMenuItem1";
			this.helpToolStripMenuItem1.Size = new System.Drawing.Size(171, 22);
			this.helpToolStripMenuItem1.Text = "View Help";
			this.helpToolStripMenuItem1.Click += new System.EventHandler(this.ViewHelpMenuItemClicked);
			// 
			// toolStripSeparator7
			// 
			this.toolStripSeparator7.Name = "toolStripSeparator7";
			this.toolStripSeparator7.Size = new System.Drawing.Size(168, 6);
			// 
			// enterProductKeyToolStripMenuItem
			// 
			this.enterProductKeyToolStripMenuItem.Name = "enterProductKeyToolStripMenuItem";
			this.enterProductKeyToolStripMenuItem.Size = new System.Drawing.Size(171, 22);
			this.enterProductKeyToolStripMenuItem.Text = "Product Key...";
			this.enterProductKeyToolStripMenuItem.Click += new System.EventHandler(this.EnterProductKeyClick);
			// 
			// checkForUpdatesToolStripMenuItem
			// 
			this.checkForUpdatesToolStripMenuItem.Name = "checkForUpdatesToolStripMenuItem";
			this.checkForUpdatesToolStripMenuItem.Size = new System.Drawing.Size(171, 22);
			this.checkForUpdatesToolStripMenuItem.Text = "Check for Updates";
			this.checkForUpdatesToolStripMenuItem.Click += new System.EventHandler(this.CheckForUpdates);
			// 
			// toolStripSeparator5
			// 
			this.toolStripSeparator5.Name = "toolStripSeparator5";
			this.toolStripSeparator5.Size = new System.Drawing.Size(168, 6);
			// 
			// aboutToolStripMenuItem
			// 
			this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
			this.aboutToolStripMenuItem.Size = new System.Drawing.Size(171, 22);
			this.aboutToolStripMenuItem.Text = "About";
			this.aboutToolStripMenuItem.Click += new System.EventHandler(this.AboutMenuItemClick);
			// 
			// m_MainPanel
			// 
			this.m_MainPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_MainPanel.Location = new System.Drawing.Point(191, 94);
			this.m_MainPanel.Margin = new System.Windows.Forms.Padding(2);
			this.m_MainPanel.Name = "m_MainPanel";
			this.m_MainPanel.Size = new System.Drawing.Size(1123, 590);
			this.m_MainPanel.TabIndex = 1;
			// 
			// m_SnapshotViewContextMenu
			// 
			this.m_SnapshotViewContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.callstackViewToolStripMenuItem,
            this.virtualMemoryViewToolStripMenuItem,
            this.functionViewToolStripMenuItem,
            this.classViewToolStripMenuItem,
            this.leaksToolStripMenuItem,
            this.toolStripSeparator1,
            this.renameSnapshotToolStripMenuItem});
			this.m_SnapshotViewContextMenu.Name = "m_SnapshotViewContextMenu";
			this.m_SnapshotViewContextMenu.Size = new System.Drawing.Size(170, 142);
			this.m_SnapshotViewContextMenu.Opening += new System.ComponentModel.CancelEventHandler(this.SnapshotViewContextMenuOpening);
			// 
			// callstackViewToolStripMenuItem
			// 
			this.callstackViewToolStripMenuItem.Name = "callstackViewToolStripMenuItem";
			this.callstackViewToolStripMenuItem.Size = new System.Drawing.Size(169, 22);
			this.callstackViewToolStripMenuItem.Text = "Call Tree";
			this.callstackViewToolStripMenuItem.Click += new System.EventHandler(this.CallTreeContextMenuItemClick);
			// 
			// virtualMemoryViewToolStripMenuItem
			// 
			this.virtualMemoryViewToolStripMenuItem.Name = "virtualMemoryViewToolStripMenuItem";
			this.virtualMemoryViewToolStripMenuItem.Size = new System.Drawing.Size(169, 22);
			this.virtualMemoryViewToolStripMenuItem.Text = "Page View";
			this.virtualMemoryViewToolStripMenuItem.Click += new System.EventHandler(this.VirtualContextMenuItemClick);
			// 
			// functionViewToolStripMenuItem
			// 
			this.functionViewToolStripMenuItem.Name = "functionViewToolStripMenuItem";
			this.functionViewToolStripMenuItem.Size = new System.Drawing.Size(169, 22);
			this.functionViewToolStripMenuItem.Text = "Functions";
			this.functionViewToolStripMenuItem.Click += new System.EventHandler(this.FunctionsContextMenuItemClick);
			// 
			// classViewToolStripMenuItem
			// 
			this.classViewToolStripMenuItem.Name = "classViewToolStripMenuItem";
			this.classViewToolStripMenuItem.Size = new System.Drawing.Size(169, 22);
			this.classViewToolStripMenuItem.Text = "Types";
			this.classViewToolStripMenuItem.Click += new System.EventHandler(this.TypesContextMenuItemClick);
			// 
			// leaksToolStripMenuItem
			// 
			this.leaksToolStripMenuItem.Name = "leaksToolStripMenuItem";
			this.leaksToolStripMenuItem.Size = new System.Drawing.Size(169, 22);
			this.leaksToolStripMenuItem.Text = "Leaks";
			this.leaksToolStripMenuItem.Click += new System.EventHandler(this.LeaksContextMenuItemClick);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(166, 6);
			// 
			// renameSnapshotToolStripMenuItem
			// 
			this.renameSnapshotToolStripMenuItem.Name = "renameSnapshotToolStripMenuItem";
			this.renameSnapshotToolStripMenuItem.Size = new System.Drawing.Size(169, 22);
			this.renameSnapshotToolStripMenuItem.Text = "Rename Snapshot";
			this.renameSnapshotToolStripMenuItem.Click += new System.EventHandler(this.RenameSnapshotMenuItemClicked);
			// 
			// m_SidePanel
			// 
			this.m_SidePanel.BackColor = System.Drawing.SystemColors.Control;
			this.m_SidePanel.Controls.Add(this.m_SnapshotListView);
			this.m_SidePanel.Controls.Add(this.m_SnapshotInfoBox);
			this.m_SidePanel.Controls.Add(this.m_GeneralStats);
			this.m_SidePanel.Dock = System.Windows.Forms.DockStyle.Left;
			this.m_SidePanel.Location = new System.Drawing.Point(0, 94);
			this.m_SidePanel.Margin = new System.Windows.Forms.Padding(2);
			this.m_SidePanel.Name = "m_SidePanel";
			this.m_SidePanel.Size = new System.Drawing.Size(189, 706);
			this.m_SidePanel.TabIndex = 2;
			this.m_SidePanel.Resize += new System.EventHandler(this.SidePanelResize);
			// 
			// m_SnapshotListView
			// 
			this.m_SnapshotListView.BackColor = System.Drawing.SystemColors.ControlDark;
			this.m_SnapshotListView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_SnapshotListView.Location = new System.Drawing.Point(0, 256);
			this.m_SnapshotListView.Margin = new System.Windows.Forms.Padding(2);
			this.m_SnapshotListView.Name = "m_SnapshotListView";
			this.m_SnapshotListView.SelectedIndex = -1;
			this.m_SnapshotListView.Size = new System.Drawing.Size(189, 450);
			this.m_SnapshotListView.TabIndex = 0;
			this.m_SnapshotListView.SelectionChanged += new MemPro.SnapshotListView.SelectionChangedHandler(this.SelectedSnapshotChanged);
			this.m_SnapshotListView.SnapshotNameChanged += new MemPro.SnapshotListView.SnapshotNameChangedHandler(this.SnapshotNameChanged);
			// 
			// m_SnapshotInfoBox
			// 
			this.m_SnapshotInfoBox.BackColor = System.Drawing.SystemColors.ControlDark;
			this.m_SnapshotInfoBox.Dock = System.Windows.Forms.DockStyle.Top;
			this.m_SnapshotInfoBox.Location = new System.Drawing.Point(0, 128);
			this.m_SnapshotInfoBox.Margin = new System.Windows.Forms.Padding(2);
			this.m_SnapshotInfoBox.Name = "m_SnapshotInfoBox";
			this.m_SnapshotInfoBox.Size = new System.Drawing.Size(189, 128);
			this.m_SnapshotInfoBox.TabIndex = 3;
			// 
			// m_GeneralStats
			// 
			this.m_GeneralStats.BackColor = System.Drawing.SystemColors.ControlDark;
			this.m_GeneralStats.Dock = System.Windows.Forms.DockStyle.Top;
			this.m_GeneralStats.Location = new System.Drawing.Point(0, 0);
			this.m_GeneralStats.Margin = new System.Windows.Forms.Padding(2);
			this.m_GeneralStats.Name = "m_GeneralStats";
			this.m_GeneralStats.Size = new System.Drawing.Size(189, 128);
			this.m_GeneralStats.TabIndex = 2;
			// 
			// splitter1
			// 
			this.splitter1.BackColor = System.Drawing.Color.DimGray;
			this.splitter1.Location = new System.Drawing.Point(189, 94);
			this.splitter1.Margin = new System.Windows.Forms.Padding(2);
			this.splitter1.Name = "splitter1";
			this.splitter1.Size = new System.Drawing.Size(2, 706);
			this.splitter1.TabIndex = 3;
			this.splitter1.TabStop = false;
			// 
			// helpButton1
			// 
			this.helpButton1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.helpButton1.ForeColor = System.Drawing.Color.Gray;
			this.helpButton1.HelpPage = "";
			this.helpButton1.Location = new System.Drawing.Point(1293, 2);
			this.helpButton1.Name = "helpButton1";
			this.helpButton1.Size = new System.Drawing.Size(18, 18);
			this.helpButton1.TabIndex = 41;
			this.helpButton1.Text = "helpButton1";
			this.m_ButtonTooltip.SetToolTip(this.helpButton1, "Help");
			// 
			// panel3
			// 
			this.panel3.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(215)))), ((int)(((byte)(215)))), ((int)(((byte)(215)))));
			this.panel3.Controls.Add(this.m_FullSnapshotButton);
			this.panel3.Controls.Add(this.m_LeakViewButton);
			this.panel3.Controls.Add(this.m_ConnectSettingsButton);
			this.panel3.Controls.Add(this.m_LaunchSettingsButton);
			this.panel3.Controls.Add(this.m_SettingsButton);
			this.panel3.Controls.Add(this.m_SymbolsButton);
			this.panel3.Controls.Add(this.m_UnitsButton);
			this.panel3.Controls.Add(this.m_VMemButton);
			this.panel3.Controls.Add(this.m_RewindButton);
			this.panel3.Controls.Add(this.m_TypesViewButton);
			this.panel3.Controls.Add(this.m_FunctionsViewButton);
			this.panel3.Controls.Add(this.m_MemoryViewButton);
			this.panel3.Controls.Add(this.m_CallTreeButton);
			this.panel3.Controls.Add(this.m_SnapshotSubtractButton);
			this.panel3.Controls.Add(this.m_SnapshotButton);
			this.panel3.Controls.Add(this.panel1);
			this.panel3.Controls.Add(this.m_DisconnectButton);
			this.panel3.Controls.Add(this.m_ConnectButton);
			this.panel3.Controls.Add(this.m_LaunchButton);
			this.panel3.Controls.Add(this.m_AppToolbar);
			this.panel3.Controls.Add(this.m_SnapshotToolbar);
			this.panel3.Controls.Add(this.m_SnapshotViewsToolbar);
			this.panel3.Controls.Add(this.m_ToolsToolbar);
			this.panel3.Controls.Add(this.m_SettingsToolbar);
			this.panel3.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel3.Location = new System.Drawing.Point(0, 24);
			this.panel3.Margin = new System.Windows.Forms.Padding(2);
			this.panel3.Name = "panel3";
			this.panel3.Size = new System.Drawing.Size(1314, 70);
			this.panel3.TabIndex = 4;
			// 
			// m_FullSnapshotButton
			// 
			this.m_FullSnapshotButton.BackColor = System.Drawing.Color.White;
			this.m_FullSnapshotButton.BorderColour = System.Drawing.Color.FromArgb(((int)(((byte)(130)))), ((int)(((byte)(130)))), ((int)(((byte)(130)))));
			this.m_FullSnapshotButton.Description = "Take a snapshot of the entire memory contents of the process at the current time." +
    "|This can be quite slow, normally you want to use an Allocation Snapshot.";
			this.m_FullSnapshotButton.Location = new System.Drawing.Point(322, 28);
			this.m_FullSnapshotButton.Margin = new System.Windows.Forms.Padding(4);
			this.m_FullSnapshotButton.Name = "m_FullSnapshotButton";
			this.m_FullSnapshotButton.ProOnly = false;
			this.m_FullSnapshotButton.Size = new System.Drawing.Size(64, 30);
			this.m_FullSnapshotButton.TabIndex = 37;
			this.m_FullSnapshotButton.Title = "Memory|Snapshot";
			this.m_FullSnapshotButton.Pressed += new MemPro.PressedHandler(this.FullSnapshotButtonPressed);
			// 
			// m_LeakViewButton
			// 
			this.m_LeakViewButton.BackColor = System.Drawing.Color.White;
			this.m_LeakViewButton.BorderColour = System.Drawing.Color.FromArgb(((int)(((byte)(130)))), ((int)(((byte)(130)))), ((int)(((byte)(130)))));
			this.m_LeakViewButton.Description = "Show unreferenced allocations and callstack m_Graphs";
			this.m_LeakViewButton.Location = new System.Drawing.Point(674, 28);
			this.m_LeakViewButton.Margin = new System.Windows.Forms.Padding(4);
			this.m_LeakViewButton.Name = "m_LeakViewButton";
			this.m_LeakViewButton.ProOnly = false;
			this.m_LeakViewButton.Size = new System.Drawing.Size(64, 30);
			this.m_LeakViewButton.TabIndex = 36;
			this.m_LeakViewButton.Title = "Leaks";
			this.m_LeakViewButton.Pressed += new MemPro.PressedHandler(this.LeakViewButtonPressed);
			// 
			// m_ConnectSettingsButton
			// 
			this.m_ConnectSettingsButton.BackColor = System.Drawing.Color.White;
			this.m_ConnectSettingsButton.BorderColour = System.Drawing.Color.FromArgb(((int)(((byte)(130)))), ((int)(((byte)(130)))), ((int)(((byte)(130)))));
			this.m_ConnectSettingsButton.Description = null;
			this.m_ConnectSettingsButton.Location = new System.Drawing.Point(147, 28);
			this.m_ConnectSettingsButton.Margin = new System.Windows.Forms.Padding(4);
			this.m_ConnectSettingsButton.Name = "m_ConnectSettingsButton";
			this.m_ConnectSettingsButton.ProOnly = false;
			this.m_ConnectSettingsButton.Size = new System.Drawing.Size(13, 30);
			this.m_ConnectSettingsButton.TabIndex = 35;
			this.m_ConnectSettingsButton.Title = "...";
			this.m_ConnectSettingsButton.Pressed += new MemPro.PressedHandler(this.ConnectOptionsButtonPressed);
			// 
			// m_LaunchSettingsButton
			// 
			this.m_LaunchSettingsButton.BackColor = System.Drawing.Color.White;
			this.m_LaunchSettingsButton.BorderColour = System.Drawing.Color.FromArgb(((int)(((byte)(130)))), ((int)(((byte)(130)))), ((int)(((byte)(130)))));
			this.m_LaunchSettingsButton.Description = null;
			this.m_LaunchSettingsButton.Location = new System.Drawing.Point(69, 28);
			this.m_LaunchSettingsButton.Margin = new System.Windows.Forms.Padding(4);
			this.m_LaunchSettingsButton.Name = "m_LaunchSettingsButton";
			this.m_LaunchSettingsButton.ProOnly = false;
			this.m_LaunchSettingsButton.Size = new System.Drawing.Size(13, 30);
			this.m_LaunchSettingsButton.TabIndex = 34;
			this.m_LaunchSettingsButton.Title = "...";
			this.m_LaunchSettingsButton.Pressed += new MemPro.PressedHandler(this.LaunchOptionsButtonPressed);
			// 
			// m_SettingsButton
			// 
			this.m_SettingsButton.BackColor = System.Drawing.Color.White;
			this.m_SettingsButton.BorderColour = System.Drawing.Color.FromArgb(((int)(((byte)(130)))), ((int)(((byte)(130)))), ((int)(((byte)(130)))));
			this.m_SettingsButton.Description = "Show the MemPro settings form";
			this.m_SettingsButton.Location = new System.Drawing.Point(1106, 28);
			this.m_SettingsButton.Margin = new System.Windows.Forms.Padding(4);
			this.m_SettingsButton.Name = "m_SettingsButton";
			this.m_SettingsButton.ProOnly = false;
			this.m_SettingsButton.Size = new System.Drawing.Size(64, 30);
			this.m_SettingsButton.TabIndex = 33;
			this.m_SettingsButton.Title = "Settings";
			this.m_SettingsButton.Pressed += new MemPro.PressedHandler(this.SettingsButtonPressed);
			// 
			// m_SymbolsButton
			// 
			this.m_SymbolsButton.BackColor = System.Drawing.Color.White;
			this.m_SymbolsButton.BorderColour = System.Drawing.Color.FromArgb(((int)(((byte)(130)))), ((int)(((byte)(130)))), ((int)(((byte)(130)))));
			this.m_SymbolsButton.Description = "Open the symbol paths form";
			this.m_SymbolsButton.Location = new System.Drawing.Point(1038, 28);
			this.m_SymbolsButton.Margin = new System.Windows.Forms.Padding(4);
			this.m_SymbolsButton.Name = "m_SymbolsButton";
			this.m_SymbolsButton.ProOnly = false;
			this.m_SymbolsButton.Size = new System.Drawing.Size(64, 30);
			this.m_SymbolsButton.TabIndex = 32;
			this.m_SymbolsButton.Title = "Symbol|Paths";
			this.m_SymbolsButton.Pressed += new MemPro.PressedHandler(this.SymbolsButtonPressed);
			// 
			// m_UnitsButton
			// 
			this.m_UnitsButton.BackColor = System.Drawing.Color.White;
			this.m_UnitsButton.BorderColour = System.Drawing.Color.FromArgb(((int)(((byte)(130)))), ((int)(((byte)(130)))), ((int)(((byte)(130)))));
			this.m_UnitsButton.Description = "Change Units";
			this.m_UnitsButton.Location = new System.Drawing.Point(970, 28);
			this.m_UnitsButton.Margin = new System.Windows.Forms.Padding(4);
			this.m_UnitsButton.Name = "m_UnitsButton";
			this.m_UnitsButton.ProOnly = false;
			this.m_UnitsButton.Size = new System.Drawing.Size(64, 30);
			this.m_UnitsButton.TabIndex = 31;
			this.m_UnitsButton.Title = "MB";
			this.m_UnitsButton.Pressed += new MemPro.PressedHandler(this.UnitsButtonPressed);
			// 
			// m_VMemButton
			// 
			this.m_VMemButton.BackColor = System.Drawing.Color.White;
			this.m_VMemButton.BorderColour = System.Drawing.Color.FromArgb(((int)(((byte)(130)))), ((int)(((byte)(130)))), ((int)(((byte)(130)))));
			this.m_VMemButton.Description = "Show VMem statistics|(only available if you are using the VMem allocator)";
			this.m_VMemButton.Location = new System.Drawing.Point(890, 28);
			this.m_VMemButton.Margin = new System.Windows.Forms.Padding(4);
			this.m_VMemButton.Name = "m_VMemButton";
			this.m_VMemButton.ProOnly = false;
			this.m_VMemButton.Size = new System.Drawing.Size(64, 30);
			this.m_VMemButton.TabIndex = 30;
			this.m_VMemButton.Title = "VMem";
			this.m_VMemButton.Pressed += new MemPro.PressedHandler(this.VMemButtonPressed);
			// 
			// m_RewindButton
			// 
			this.m_RewindButton.BackColor = System.Drawing.Color.White;
			this.m_RewindButton.BorderColour = System.Drawing.Color.FromArgb(((int)(((byte)(130)))), ((int)(((byte)(130)))), ((int)(((byte)(130)))));
			this.m_RewindButton.Description = "Show all allocations and frees for a range of memory";
			this.m_RewindButton.Location = new System.Drawing.Point(822, 28);
			this.m_RewindButton.Margin = new System.Windows.Forms.Padding(4);
			this.m_RewindButton.Name = "m_RewindButton";
			this.m_RewindButton.ProOnly = false;
			this.m_RewindButton.Size = new System.Drawing.Size(64, 30);
			this.m_RewindButton.TabIndex = 29;
			this.m_RewindButton.Title = "History|View";
			this.m_RewindButton.Pressed += new MemPro.PressedHandler(this.RewindButtonPressed);
			// 
			// m_TypesViewButton
			// 
			this.m_TypesViewButton.BackColor = System.Drawing.Color.White;
			this.m_TypesViewButton.BorderColour = System.Drawing.Color.FromArgb(((int)(((byte)(130)))), ((int)(((byte)(130)))), ((int)(((byte)(130)))));
			this.m_TypesViewButton.Description = "View allocations by their type";
			this.m_TypesViewButton.Location = new System.Drawing.Point(606, 28);
			this.m_TypesViewButton.Margin = new System.Windows.Forms.Padding(4);
			this.m_TypesViewButton.Name = "m_TypesViewButton";
			this.m_TypesViewButton.ProOnly = false;
			this.m_TypesViewButton.Size = new System.Drawing.Size(64, 30);
			this.m_TypesViewButton.TabIndex = 28;
			this.m_TypesViewButton.Title = "Types";
			this.m_TypesViewButton.Pressed += new MemPro.PressedHandler(this.TypesViewButtonPressed);
			// 
			// m_FunctionsViewButton
			// 
			this.m_FunctionsViewButton.BackColor = System.Drawing.Color.White;
			this.m_FunctionsViewButton.BorderColour = System.Drawing.Color.FromArgb(((int)(((byte)(130)))), ((int)(((byte)(130)))), ((int)(((byte)(130)))));
			this.m_FunctionsViewButton.Description = "View allocations by the function that allocated them";
			this.m_FunctionsViewButton.Location = new System.Drawing.Point(538, 28);
			this.m_FunctionsViewButton.Margin = new System.Windows.Forms.Padding(4);
			this.m_FunctionsViewButton.Name = "m_FunctionsViewButton";
			this.m_FunctionsViewButton.ProOnly = false;
			this.m_FunctionsViewButton.Size = new System.Drawing.Size(64, 30);
			this.m_FunctionsViewButton.TabIndex = 27;
			this.m_FunctionsViewButton.Title = "Functions";
			this.m_FunctionsViewButton.Pressed += new MemPro.PressedHandler(this.FunctionsViewButtonPressed);
			// 
			// m_MemoryViewButton
			// 
			this.m_MemoryViewButton.BackColor = System.Drawing.Color.White;
			this.m_MemoryViewButton.BorderColour = System.Drawing.Color.FromArgb(((int)(((byte)(130)))), ((int)(((byte)(130)))), ((int)(((byte)(130)))));
			this.m_MemoryViewButton.Description = "View all pages in the process address space";
			this.m_MemoryViewButton.Location = new System.Drawing.Point(470, 28);
			this.m_MemoryViewButton.Margin = new System.Windows.Forms.Padding(4);
			this.m_MemoryViewButton.Name = "m_MemoryViewButton";
			this.m_MemoryViewButton.ProOnly = false;
			this.m_MemoryViewButton.Size = new System.Drawing.Size(64, 30);
			this.m_MemoryViewButton.TabIndex = 26;
			this.m_MemoryViewButton.Title = "Page View";
			this.m_MemoryViewButton.Pressed += new MemPro.PressedHandler(this.VirtualViewButtonPressed);
			// 
			// m_CallTreeButton
			// 
			this.m_CallTreeButton.BackColor = System.Drawing.Color.White;
			this.m_CallTreeButton.BorderColour = System.Drawing.Color.FromArgb(((int)(((byte)(130)))), ((int)(((byte)(130)))), ((int)(((byte)(130)))));
			this.m_CallTreeButton.Description = "View allocations by callstack heirachy";
			this.m_CallTreeButton.Location = new System.Drawing.Point(402, 28);
			this.m_CallTreeButton.Margin = new System.Windows.Forms.Padding(4);
			this.m_CallTreeButton.Name = "m_CallTreeButton";
			this.m_CallTreeButton.ProOnly = false;
			this.m_CallTreeButton.Size = new System.Drawing.Size(64, 30);
			this.m_CallTreeButton.TabIndex = 25;
			this.m_CallTreeButton.Title = "Call Tree";
			this.m_CallTreeButton.Pressed += new MemPro.PressedHandler(this.CallTreeButtonPressed);
			// 
			// m_SnapshotSubtractButton
			// 
			this.m_SnapshotSubtractButton.BackColor = System.Drawing.Color.White;
			this.m_SnapshotSubtractButton.BorderColour = System.Drawing.Color.FromArgb(((int)(((byte)(130)))), ((int)(((byte)(130)))), ((int)(((byte)(130)))));
			this.m_SnapshotSubtractButton.Description = "Subtract one snapshot from another";
			this.m_SnapshotSubtractButton.Location = new System.Drawing.Point(754, 28);
			this.m_SnapshotSubtractButton.Margin = new System.Windows.Forms.Padding(4);
			this.m_SnapshotSubtractButton.Name = "m_SnapshotSubtractButton";
			this.m_SnapshotSubtractButton.ProOnly = false;
			this.m_SnapshotSubtractButton.Size = new System.Drawing.Size(64, 30);
			this.m_SnapshotSubtractButton.TabIndex = 24;
			this.m_SnapshotSubtractButton.Title = "Subtract|Snapshots";
			this.m_SnapshotSubtractButton.Pressed += new MemPro.PressedHandler(this.SnapshotSubtractButtonPressed);
			// 
			// m_SnapshotButton
			// 
			this.m_SnapshotButton.BackColor = System.Drawing.Color.White;
			this.m_SnapshotButton.BorderColour = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
			this.m_SnapshotButton.Description = "Take a snapshot of all allocations and page states at the current time";
			this.m_SnapshotButton.Location = new System.Drawing.Point(254, 28);
			this.m_SnapshotButton.Margin = new System.Windows.Forms.Padding(4);
			this.m_SnapshotButton.Name = "m_SnapshotButton";
			this.m_SnapshotButton.ProOnly = false;
			this.m_SnapshotButton.Size = new System.Drawing.Size(64, 30);
			this.m_SnapshotButton.TabIndex = 23;
			this.m_SnapshotButton.Title = "Allocation|Snapshot";
			this.m_SnapshotButton.Pressed += new MemPro.PressedHandler(this.SnapshotButtonPressed);
			// 
			// panel1
			// 
			this.panel1.BackColor = System.Drawing.Color.DimGray;
			this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel1.Location = new System.Drawing.Point(0, 68);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(1314, 2);
			this.panel1.TabIndex = 22;
			// 
			// m_DisconnectButton
			// 
			this.m_DisconnectButton.BackColor = System.Drawing.Color.White;
			this.m_DisconnectButton.BorderColour = System.Drawing.Color.FromArgb(((int)(((byte)(130)))), ((int)(((byte)(130)))), ((int)(((byte)(130)))));
			this.m_DisconnectButton.Description = "Take a snapshot and disconnect";
			this.m_DisconnectButton.Location = new System.Drawing.Point(164, 28);
			this.m_DisconnectButton.Margin = new System.Windows.Forms.Padding(4);
			this.m_DisconnectButton.Name = "m_DisconnectButton";
			this.m_DisconnectButton.ProOnly = false;
			this.m_DisconnectButton.Size = new System.Drawing.Size(74, 30);
			this.m_DisconnectButton.TabIndex = 21;
			this.m_DisconnectButton.Title = "Disconnect";
			this.m_DisconnectButton.Pressed += new MemPro.PressedHandler(this.DisconnectButtonPressed);
			// 
			// m_ConnectButton
			// 
			this.m_ConnectButton.BackColor = System.Drawing.Color.White;
			this.m_ConnectButton.BorderColour = System.Drawing.Color.FromArgb(((int)(((byte)(130)))), ((int)(((byte)(130)))), ((int)(((byte)(130)))));
			this.m_ConnectButton.Description = "Connect to an already running app";
			this.m_ConnectButton.Location = new System.Drawing.Point(86, 28);
			this.m_ConnectButton.Margin = new System.Windows.Forms.Padding(4);
			this.m_ConnectButton.Name = "m_ConnectButton";
			this.m_ConnectButton.ProOnly = false;
			this.m_ConnectButton.Size = new System.Drawing.Size(62, 30);
			this.m_ConnectButton.TabIndex = 20;
			this.m_ConnectButton.Title = "Connect";
			this.m_ConnectButton.Pressed += new MemPro.PressedHandler(this.ConnectButtonPressed);
			// 
			// m_LaunchButton
			// 
			this.m_LaunchButton.BackColor = System.Drawing.Color.White;
			this.m_LaunchButton.BorderColour = System.Drawing.Color.FromArgb(((int)(((byte)(130)))), ((int)(((byte)(130)))), ((int)(((byte)(130)))));
			this.m_LaunchButton.Description = "Launch an external app and connect to it";
			this.m_LaunchButton.Location = new System.Drawing.Point(8, 28);
			this.m_LaunchButton.Margin = new System.Windows.Forms.Padding(4);
			this.m_LaunchButton.Name = "m_LaunchButton";
			this.m_LaunchButton.ProOnly = false;
			this.m_LaunchButton.Size = new System.Drawing.Size(62, 30);
			this.m_LaunchButton.TabIndex = 19;
			this.m_LaunchButton.Title = "Launch";
			this.m_LaunchButton.Pressed += new MemPro.PressedHandler(this.LaunchButtonPressed);
			// 
			// m_AppToolbar
			// 
			this.m_AppToolbar.Location = new System.Drawing.Point(4, 4);
			this.m_AppToolbar.Margin = new System.Windows.Forms.Padding(4);
			this.m_AppToolbar.Name = "m_AppToolbar";
			this.m_AppToolbar.Size = new System.Drawing.Size(238, 58);
			this.m_AppToolbar.TabIndex = 11;
			this.m_AppToolbar.Title = "App";
			// 
			// m_SnapshotToolbar
			// 
			this.m_SnapshotToolbar.Location = new System.Drawing.Point(250, 4);
			this.m_SnapshotToolbar.Margin = new System.Windows.Forms.Padding(4);
			this.m_SnapshotToolbar.Name = "m_SnapshotToolbar";
			this.m_SnapshotToolbar.Size = new System.Drawing.Size(140, 58);
			this.m_SnapshotToolbar.TabIndex = 12;
			this.m_SnapshotToolbar.Title = "Snapshot";
			// 
			// m_SnapshotViewsToolbar
			// 
			this.m_SnapshotViewsToolbar.Location = new System.Drawing.Point(398, 4);
			this.m_SnapshotViewsToolbar.Margin = new System.Windows.Forms.Padding(4);
			this.m_SnapshotViewsToolbar.Name = "m_SnapshotViewsToolbar";
			this.m_SnapshotViewsToolbar.Size = new System.Drawing.Size(344, 58);
			this.m_SnapshotViewsToolbar.TabIndex = 13;
			this.m_SnapshotViewsToolbar.Title = "Snapshot Views";
			// 
			// m_ToolsToolbar
			// 
			this.m_ToolsToolbar.Location = new System.Drawing.Point(750, 4);
			this.m_ToolsToolbar.Margin = new System.Windows.Forms.Padding(4);
			this.m_ToolsToolbar.Name = "m_ToolsToolbar";
			this.m_ToolsToolbar.Size = new System.Drawing.Size(208, 58);
			this.m_ToolsToolbar.TabIndex = 17;
			this.m_ToolsToolbar.Title = "Tools";
			// 
			// m_SettingsToolbar
			// 
			this.m_SettingsToolbar.Location = new System.Drawing.Point(966, 4);
			this.m_SettingsToolbar.Margin = new System.Windows.Forms.Padding(4);
			this.m_SettingsToolbar.Name = "m_SettingsToolbar";
			this.m_SettingsToolbar.Size = new System.Drawing.Size(208, 58);
			this.m_SettingsToolbar.TabIndex = 18;
			this.m_SettingsToolbar.Title = "Settings";
			// 
			// m_StatusStrip
			// 
			this.m_StatusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_StatusLabel});
			this.m_StatusStrip.Location = new System.Drawing.Point(0, 800);
			this.m_StatusStrip.Name = "m_StatusStrip";
			this.m_StatusStrip.Size = new System.Drawing.Size(1314, 22);
			this.m_StatusStrip.TabIndex = 38;
			this.m_StatusStrip.Text = "statusStrip1";
			// 
			// m_StatusLabel
			// 
			this.m_StatusLabel.Name = "m_StatusLabel";
			this.m_StatusLabel.Size = new System.Drawing.Size(117, 17);
			this.m_StatusLabel.Text = "Status: Disconnected";
			// 
			// m_OutputPanel
			// 
			this.m_OutputPanel.BackColor = System.Drawing.SystemColors.Control;
			this.m_OutputPanel.Controls.Add(this.m_OutputTextBox);
			this.m_OutputPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.m_OutputPanel.Location = new System.Drawing.Point(191, 686);
			this.m_OutputPanel.Name = "m_OutputPanel";
			this.m_OutputPanel.Size = new System.Drawing.Size(1123, 114);
			this.m_OutputPanel.TabIndex = 39;
			this.m_OutputPanel.Resize += new System.EventHandler(this.OutputPanelResize);
			// 
			// m_OutputTextBox
			// 
			this.m_OutputTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.m_OutputTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_OutputTextBox.Location = new System.Drawing.Point(0, 0);
			this.m_OutputTextBox.Name = "m_OutputTextBox";
			this.m_OutputTextBox.ReadOnly = true;
			this.m_OutputTextBox.Size = new System.Drawing.Size(1123, 114);
			this.m_OutputTextBox.TabIndex = 0;
			this.m_OutputTextBox.Text = "";
			// 
			// m_OutputWindowSplitter
			// 
			this.m_OutputWindowSplitter.BackColor = System.Drawing.Color.DimGray;
			this.m_OutputWindowSplitter.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.m_OutputWindowSplitter.Location = new System.Drawing.Point(191, 684);
			this.m_OutputWindowSplitter.Name = "m_OutputWindowSplitter";
			this.m_OutputWindowSplitter.Size = new System.Drawing.Size(1123, 2);
			this.m_OutputWindowSplitter.TabIndex = 40;
			this.m_OutputWindowSplitter.TabStop = false;
			// 
			// MainForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(1314, 822);
			this.Controls.Add(this.helpButton1);
			this.Controls.Add(this.m_MainPanel);
			this.Controls.Add(this.m_OutputWindowSplitter);
			this.Controls.Add(this.m_OutputPanel);
			this.Controls.Add(this.splitter1);
			this.Controls.Add(this.m_SidePanel);
			this.Controls.Add(this.panel3);
			this.Controls.Add(this.menuStrip1);
			this.Controls.Add(this.m_StatusStrip);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MainMenuStrip = this.menuStrip1;
			this.Margin = new System.Windows.Forms.Padding(2);
			this.Name = "MainForm";
			this.Text = "MemPro";
			this.menuStrip1.ResumeLayout(false);
			this.menuStrip1.PerformLayout();
			this.m_SnapshotViewContextMenu.ResumeLayout(false);
			this.m_SidePanel.ResumeLayout(false);
			this.panel3.ResumeLayout(false);
			this.m_StatusStrip.ResumeLayout(false);
			this.m_StatusStrip.PerformLayout();
			this.m_OutputPanel.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
