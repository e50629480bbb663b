using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static MemPro.Tests.MemProHarness;

namespace MemPro.Tests
{
	/// <summary>
	/// One test a job of the program, through MainForm as Program.Main sets it up.
	/// </summary>
	public class MemProTests
	{
		[Fact]
		public void StartEndsAtTheInstallCheckOnACleanMachine_BehindItTheMainWindowOpens()
		{
			// A clean machine: no trial record, so the check ends the program before any window.
			string clean = NewFolder();
			using (var process = RunMemPro(clean, ""))
			{
				// The first copy takes cache slot 1. Its log is written before the install check
				// fails, so the log's exit line is proof that the check ran.
				string log = Path.Combine(clean, "MemPro", "Cache", "1", "MemPro.log");
				Assert.True(WaitFor(() => File.Exists(log) && File.ReadAllText(log).Contains("Exit: There is a problem with the MemPro install"), 30000));
				Assert.True(File.Exists(Path.Combine(clean, "MemPro", "lock1.lock")));
				// A second copy, while the first holds slot 1, takes slot 2.
				using (var second = RunMemPro(clean, ""))
				{
					// The slot number shows in both the cache folder and the lock file name, so a
					// second copy finds its log under 2.
					string second_log = Path.Combine(clean, "MemPro", "Cache", "2", "MemPro.log");
					Assert.True(WaitFor(() => File.Exists(second_log) && File.ReadAllText(second_log).Contains("Exit: There is a problem with the MemPro install"), 30000));
					second.Kill();
				}
				if (!process.WaitForExit(500))
				{
					// Only the first copy is waited on, because its error box stays open until
					// someone clicks it.
					process.Kill();  // the error box waits for a click
				}
			}

			// Behind the check: the first run shows the readme once and stores the settings.
			string folder = NewFolder();
			MainForm form = Start(folder);
			try
			{
				// On a first run only the readme tab opens, and ShownReadme is stored, so the
				// second start opens no tab.
				Assert.Equal(new[] { "Readme" }, Tabs(form));
				Assert.Contains("days left of Free Trial", form.Text);
				Assert.Contains("ShownReadme=True", File.ReadAllLines(Path.Combine(folder, "MemPro.settings")));
				Assert.Equal("Status: Disconnected", Get<ToolStripStatusLabel>(form, "m_StatusLabel").Text);
			}
			finally
			{
				Close(form);
			}
			form = Start(folder);
			try
			{
				Assert.Empty(Tabs(form));
				// Each Start counts one launch, so the second start of the same folder reads 2.
				Assert.Equal(2, form.Settings.Launches);
				// The flag set by the harness for a new settings file persisted, so on this second
				// start it is read back rather than set again.
				Assert.True(form.Settings.RegisterUsingElroTiaReg);
			}
			finally
			{
				Close(form);
			}
		}

		[Fact]
		public void SetRegKeyWithoutAKeyEndsWithExitCode1()
		{
			string folder = NewFolder();
			// The argument list holds only the e-mail address. The test expects exit code 1 and an
			// array index error written to MemProReg.log.
			using (var process = RunMemPro(folder, "set_reg_key a@b.c"))
			{
				Assert.True(process.WaitForExit(30000));
				Assert.Equal(1, process.ExitCode);
			}
			Assert.Contains("outside the bounds of the array", File.ReadAllText(Path.Combine(folder, "MemPro", "MemProReg.log")));
		}

		[Fact]
		public void RegistrarCommandLineLaunchIsRefused()
		{
			// This flag on MemPro's own command line is turned away with exit code 1 and "refused"
			// on standard error.
			using (var process = RunMemPro(NewFolder(), "-elrotiareg register"))
			{
				Assert.True(process.WaitForExit(30000));
				Assert.Equal(1, process.ExitCode);
				Assert.Contains("refused", process.StandardError.ReadToEnd());
			}
		}

		/// <summary>
		/// It leaves b and c live, 5,000 bytes in 2 allocations, which the stats and snapshot
		/// checks below look for. A snapshot added after it comes at 0.5 s.
		/// </summary>
		const string LiveScript = "alloc a 1000 main>Load>A::A\nalloc b 2000 main>Parse>Node::Node\nalloc c 3000 main>Parse>Node::Node\nfree a\nwait 500\n";

		[Fact]
		public void LaunchStartsTheProgramAndConnects()
		{
			string script = Path.Combine(NewFolder(), "script.txt");
			File.WriteAllText(script, LiveScript);
			// Binding to port 0 gets a free port from the system. The listener is stopped at once,
			// so the launched client can listen on that port.
			var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
			listener.Start();
			int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			MainForm form = Start(NewFolder(), settings =>
			{
				settings.ConnectPort = port.ToString();
				settings.LaunchExe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MemProClient.exe");
				settings.LaunchArgs = "\"" + script + "\" " + port;
			});
			try
			{
				// An empty list shows that launching and connecting opened no box.
				List<string> seen = Dialogs(() => Get<MemProButton>(form, "m_LaunchButton").PerformPress());
				Assert.Empty(seen);
				Assert.True(Get<bool>(form, "m_Connected"));
				Assert.Equal("Status: Connected", Get<ToolStripStatusLabel>(form, "m_StatusLabel").Text);
				// Launch stays disabled while connected, and turns back on after the disconnect
				// below.
				Assert.False(Get<MemProButton>(form, "m_LaunchButton").Enabled);
				Assert.Contains("Launch process", Get<RichTextBox>(form, "m_OutputTextBox").Text);

				// The program ends: MemPro says the connection is lost and disconnects.
				seen = Dialogs(() =>
				{
					MemProCLR.MemPro.TerminateProcess();
					WaitFor(() => !Get<bool>(form, "m_Connected"));
				});
				Assert.Equal(new[] { "MessageBoxForm: : Connection lost." }, seen);
				Assert.Equal("Status: Disconnected", Get<ToolStripStatusLabel>(form, "m_StatusLabel").Text);
				Assert.True(Get<MemProButton>(form, "m_LaunchButton").Enabled);
			}
			finally
			{
				Close(form);
				// This ends the launched client even when an assert failed before the
				// TerminateProcess call above.
				MemProCLR.MemPro.TerminateProcess();
			}
		}

		[Fact]
		public void ConnectToARunningProgram_AndEachFailureIsReported()
		{
			MainForm form = Start(NewFolder());
			try
			{
				// Nothing listens on the port or the secondary port.
				form.Settings.SecondaryConnectPort = "1";
				List<string> seen = Dialogs(() => Get<MemProButton>(form, "m_ConnectButton").PerformPress());
				Assert.Equal(new[] { "MessageBoxForm: : Failed to find an app to connect to." }, seen);
				Assert.False(Get<bool>(form, "m_Connected"));

				// The Connect... dialog stores the address and port and connects.
				int port = StartClient(LiveScript);
				seen = Dialogs(() => Get<MemProButton>(form, "m_ConnectSettingsButton").PerformPress(), dialog =>
				{
					// The dialog's first text box is the address and its last is the port.
					// Connecting stores the port in the settings.
					All<TextBox>(dialog).First().Text = "127.0.0.1";
					All<TextBox>(dialog).Last().Text = port.ToString();
					Press(dialog, "Connect");
				});
				Assert.Equal(new[] { "ConnectDialog: Connect" }, seen);
				Assert.True(Get<bool>(form, "m_Connected"));
				Assert.Equal(port.ToString(), form.Settings.ConnectPort);
				Assert.Equal(new[] { "Graph" }, Tabs(form).Where(t => t == "Graph"));
			}
			finally
			{
				Close(form);
			}
		}

		[Fact]
		public void LiveViewShowsTheProgramsMemory()
		{
			// Bytes makes the stats line show the raw 5,000. A 100 ms interval gives five samples
			// quickly.
			MainForm form = Start(NewFolder(), settings => { settings.Units = Units.Bytes; settings.GraphUpdateInterval = 100; });
			try
			{
				Connect(form, LiveScript);
				GeneralStats stats = Get<GeneralStats>(form, "m_GeneralStats");
				Assert.True(WaitFor(() => stats.Lines[0] == "Allocated: 5,000 Bytes"), stats.Lines[0]);
				Assert.True(WaitFor(() => MemProCLR.MemPro.GraphSampleCount >= 5));
				GraphForm graph = All<GraphForm>(form).Single();
				AllocSizesGraphPanel sizes = All<AllocSizesGraphPanel>(graph).Single();
				// Refresh draws the panel, and the wait lasts until the panel has drawn the
				// engine's latest alloc-sizes sample.
				Assert.True(WaitFor(() => { sizes.Refresh(); return sizes.LastSampleTime != 0 && sizes.LastSampleTime == MemProCLR.MemPro.GetLastAllocSizesSampleTime; }));

				// Graph: save as CSV, one line a sample.
				string csv = Path.Combine(NewFolder(), "graph.csv");
				List<string> seen = Dialogs(() => Get<ToolStripMenuItem>(form, "saveAscsvToolStripMenuItem").PerformClick(), dialog => SaveAs(dialog, csv));
				string[] lines = File.ReadAllLines(csv);
				Assert.Equal("Time (s),Allocated,Reserved,Committed", lines[0]);
				Assert.True(lines.Length > 5);
				// Rows are stamped at whole intervals from 0.1 s, so row 5 is at 0.5 s. The 5,000
				// bytes are already live by the first sample.
				Assert.StartsWith("0.1,5000,", lines[1]);
				Assert.StartsWith("0.5,5000,", lines[5]);

				// A panel not given its settings yet takes the mouse and its menu.
				using (AllocSizesGraphPanel unset = new AllocSizesGraphPanel())
				{
					// The calls only need to finish without throwing.
					Call(unset, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, 80, 10, 0));
					Call(unset, "SettingsMenuItemClick", unset, EventArgs.Empty);
				}
			}
			finally
			{
				Close(form);
			}
		}

		/// <summary>
		/// Types a file name into a save dialog and saves.
		/// </summary>
		static void SaveAs(Form dialog, string path)
		{
			// In the save dialog, the editable combo box is the file name field.
			All<ComboBox>(dialog).First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
			Press(dialog, "Save");
		}

		/// <summary>
		/// Lets the open session go and opens path from the Open dialog.
		/// </summary>
		static void OpenFile(Form dialog, string path)
		{
			// Dialogs hands every box to one callback, so both the session prompt and the file
			// dialog have to be handled here. "No" drops the open session unsaved.
			if (dialog.Text == "New Session")
			{
				Press(dialog, "No");
			}
			else if (dialog.GetType().Name == "DialogForm")
			{
				All<ComboBox>(dialog).First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
				Press(dialog, "Open");
			}
		}

		[Fact]
		public void SnapshotsAndDisconnect()
		{
			MainForm form = Start(NewFolder());
			try
			{
				Connect(form, LiveScript);
				Get<MemProButton>(form, "m_SnapshotButton").PerformPress();
				// The button takes a plain snapshot and the menu item takes one with a memory
				// snapshot. The newer one, index 1, is selected.
				Get<ToolStripMenuItem>(form, "m_MemorySnapshotMenuItem").PerformClick();
				Assert.Equal(2, MemProCLR.MemPro.SnapshotCount);
				Assert.Equal(1, SnapshotList(form).SelectedIndex);
				Assert.False(MemProCLR.MemPro.GetSnapshot(0).ContainsMemorySnapshot);
				Assert.True(MemProCLR.MemPro.GetSnapshot(1).ContainsMemorySnapshot);
				Assert.Contains("Allocations: 2", Get<SnapshotInfo>(form, "m_SnapshotInfoBox").Lines);

				// Disconnect takes a last snapshot.
				Get<MemProButton>(form, "m_DisconnectButton").PerformPress();
				Assert.False(Get<bool>(form, "m_Connected"));
				// The snapshot taken at disconnect is the third. Rewind becomes usable and
				// snapshot no longer is.
				Assert.Equal(3, MemProCLR.MemPro.SnapshotCount);
				Assert.True(Get<MemProButton>(form, "m_RewindButton").Enabled);
				Assert.False(Get<MemProButton>(form, "m_SnapshotButton").Enabled);

				// Exit offers the unsaved session for saving; Cancel keeps MemPro open.
				List<string> seen = Dialogs(() => Get<ToolStripMenuItem>(form, "exitToolStripMenuItem").PerformClick(), dialog => Press(dialog, "Cancel"));
				Assert.Equal(new[] { "MessageBoxForm: New Session: Save changes to current session?" }, seen);
				Assert.True(form.Visible);
			}
			finally
			{
				Close(form);
			}

			// The program asks for a snapshot, then closes: MemPro takes a last one and disconnects.
			// (It works a while first, so that it is connected by then.)
			form = Start(NewFolder());
			try
			{
				// The long loop keeps the client busy until Connect has finished. Then the
				// script's snapshot and the one taken when the client closes make two.
				Connect(form, "alloc a 64 main>A\nrepeat 50000\nalloc x# 8 main>Loop\nfree x#\nend\nsnapshot\nwait 100\nclose\n");
				Assert.True(WaitFor(() => !Get<bool>(form, "m_Connected")));
				Assert.Equal(2, MemProCLR.MemPro.SnapshotCount);
				Assert.Equal(2, All<ListView>(SnapshotList(form)).Single().Items.Count);
			}
			finally
			{
				Close(form);
			}
		}

		[Fact]
		public void SnapshotListRenameAndSubtract()
		{
			// The info box's time counts from the session's start, whatever the graph's interval.
			MainForm form = Start(NewFolder(), settings => settings.GraphUpdateInterval = 1000);
			try
			{
				// The script's snapshot comes after its 500 ms wait, which is why its time reads
				// 0.5 s below. Disconnecting adds a second snapshot.
				Connect(form, LiveScript + "snapshot\n");
				Assert.True(WaitFor(() => MemProCLR.MemPro.SnapshotCount == 1));
				Get<MemProButton>(form, "m_DisconnectButton").PerformPress();
				SnapshotListView list = SnapshotList(form);
				list.SelectedIndex = 0;
				Assert.Contains("Name: " + MemProCLR.MemPro.GetSnapshot(0).Name, Get<SnapshotInfo>(form, "m_SnapshotInfoBox").Lines);
				Assert.Contains("Time: 0.5 s", Get<SnapshotInfo>(form, "m_SnapshotInfoBox").Lines);

				// Rename: the edited label names the snapshot.
				ListView view = All<ListView>(list).Single();
				Assert.Same(form.SnapshotContextMenuStrip, view.ContextMenuStrip);
				// The label is trimmed before use, and a blank label, as in the second call,
				// leaves the old name.
				Call(view, "OnAfterLabelEdit", new LabelEditEventArgs(0, " Before "));
				Assert.Equal("Before", MemProCLR.MemPro.GetSnapshot(0).Name);
				Assert.Contains("Name: Before", Get<SnapshotInfo>(form, "m_SnapshotInfoBox").Lines);
				Call(view, "OnAfterLabelEdit", new LabelEditEventArgs(0, " "));
				Assert.Equal("Before", MemProCLR.MemPro.GetSnapshot(0).Name);

				// Subtract the first snapshot from the last; the difference is added and selected.
				List<string> seen = Dialogs(() => Get<MemProButton>(form, "m_SnapshotSubtractButton").PerformPress(), dialog =>
				{
					// The last combo picks index 0, the first snapshot. The new difference becomes
					// index 2 and is selected.
					All<ComboBox>(dialog).Last().SelectedIndex = 0;
					Press(dialog, "Subtract");
				});
				Assert.Equal(new[] { "DiffSnapshotsDialog: Subtract Snapshots" }, seen);
				Assert.Equal(3, MemProCLR.MemPro.SnapshotCount);
				Assert.Equal(2, list.SelectedIndex);
			}
			finally
			{
				Close(form);
			}
		}

		[Fact]
		public void SaveAndOpenSessions()
		{
			string folder = NewFolder();
			string session = Path.Combine(folder, "session.mempro");
			MainForm form = Start(folder, settings => settings.GraphUpdateInterval = 100);
			try
			{
				Connect(form, LiveScript);
				// Saving is refused while connected, so the disconnect comes first.
				Assert.Equal(new[] { "MessageBoxForm: : Please disconnect before saving." }, Dialogs(() => Get<ToolStripMenuItem>(form, "saveToolStripMenuItem").PerformClick()));
				Get<MemProButton>(form, "m_DisconnectButton").PerformPress();
				// The snapshot comes back as it was saved: its name, time and figures.
				Call(All<ListView>(SnapshotList(form)).Single(), "OnAfterLabelEdit", new LabelEditEventArgs(0, "Loaded"));
				string[] saved = Get<SnapshotInfo>(form, "m_SnapshotInfoBox").Lines;
				Assert.Contains("Name: Loaded", saved);
				// This records how long the graph runs. It is compared below after reopening the
				// file with a different interval.
				double graph_seconds = MemoryGraph.SampleSeconds(MemProCLR.MemPro.GraphSampleCount - 1);
				List<string> seen = Dialogs(() => Get<ToolStripMenuItem>(form, "saveAsToolStripMenuItem").PerformClick(), dialog => SaveAs(dialog, session));
				Assert.Single(seen);
				Assert.True(File.Exists(session));
				// Saving puts the file first in the recent list and marks the session saved, so
				// opening next shows no save prompt.
				Assert.Equal(session, form.Settings.RecentFiles[0]);
				Assert.True(Get<bool>(form, "m_Saved"));

				// Open it again from the recent files, its graph as long as it was at another interval now.
				form.Settings.GraphUpdateInterval = 1000;
				ToolStripMenuItem recent = (ToolStripMenuItem)Get<ToolStripMenuItem>(form, "m_RecentFilesMenuItem").DropDownItems[0];
				Assert.Equal(session, recent.Text);
				Assert.Empty(Dialogs(() => recent.PerformClick()));
				Assert.Equal(1, MemProCLR.MemPro.SnapshotCount);
				Assert.Equal(0, SnapshotList(form).SelectedIndex);
				Assert.Equal(saved, Get<SnapshotInfo>(form, "m_SnapshotInfoBox").Lines);
				// The graph keeps the length it was saved with, even though the interval in the
				// settings is now ten times longer.
				Assert.Equal(graph_seconds, MemoryGraph.SampleSeconds(MemProCLR.MemPro.GraphSampleCount - 1));
				Assert.True(Get<MemProButton>(form, "m_CallTreeButton").Enabled);

				// The recorded stream replays as a connected session, from the Open dialog, once the
				// open session is let go.
				Action<Form> answer = dialog => OpenFile(dialog, form.Settings.AllocsPath);
				seen = Dialogs(() => Get<ToolStripMenuItem>(form, "openToolStripMenuItem").PerformClick(), answer);
				Assert.Equal(2, seen.Count);
				Assert.Equal(1, MemProCLR.MemPro.SnapshotCount);
				Assert.Contains("Allocations: 2", Get<SnapshotInfo>(form, "m_SnapshotInfoBox").Lines);
				Assert.True(Get<bool>(form, "m_Connected"));
				// The replay runs at the interval now in the settings.
				Assert.Equal(1000, MemProCLR.MemPro.GraphUpdateInterval);

				// A read error is told.
				Call(form, "AddRecentFile", Path.Combine(folder, "missing.mempro"));
				seen = Dialogs(() => Get<ToolStripMenuItem>(form, "m_RecentFilesMenuItem").DropDownItems[0].PerformClick(), answer);
				// The replayed session is unsaved, so a save prompt comes before the error.
				// OpenFile answers it with No.
				Assert.Equal(new[] { "MessageBoxForm: New Session: Save changes to current session?", "MessageBoxForm: : Failed to open file." }, seen);
			}
			finally
			{
				Close(form);
			}
		}

		[Fact]
		public void ACutDumpIsToldAndMemProGoesOn()
		{
			// Many graph samples, drawn every 20 ms while the cut stream is read and then cleared.
			string folder = NewFolder();
			MainForm form = Start(folder, settings => settings.GraphUpdateInterval = 20);
			try
			{
				Connect(form, "wait 600000\nrepeat 5000\nalloc a# 32 main>Load>Node::Node\nfree a#\nend\nsnapshot\n");
				Assert.True(WaitFor(() => MemProCLR.MemPro.SnapshotCount != 0));
				Get<MemProButton>(form, "m_DisconnectButton").PerformPress();
				string dump = Path.Combine(folder, "cut.mempro_dump");
				// Cut into a message, a byte past the middle.
				byte[] stream = File.ReadAllBytes(form.Settings.AllocsPath);
				// Half the stream plus one byte ends inside a message rather than on a boundary.
				File.WriteAllBytes(dump, stream.Take(stream.Length / 2 + 1).ToArray());
				// Three opens in a row show that each failure is reported and leaves the window
				// usable.
				for (int i = 0; i < 3; ++i)
				{
					Assert.Equal("MessageBoxForm: : Failed to unpack allocs file.", Dialogs(() => Get<ToolStripMenuItem>(form, "openToolStripMenuItem").PerformClick(), dialog => OpenFile(dialog, dump)).Last());
				}
				Assert.False(form.IsDisposed);
				// No snapshots are left, because the old session was let go before the read
				// failed.
				Assert.Equal(0, MemProCLR.MemPro.SnapshotCount);
			}
			finally
			{
				Close(form);
			}
		}

		[Fact]
		public void SymbolPathsAndCallstackFilters()
		{
			string folder = NewFolder();
			MainForm form = Start(folder);
			try
			{
				List<string> seen = Dialogs(() => Get<MemProButton>(form, "m_SymbolsButton").PerformPress(), dialog =>
				{
					// The empty second line is dropped, so only the folder is stored.
					All<TextBox>(dialog).First().Lines = new[] { folder, "" };
					Press(dialog, "OK");
				});
				Assert.Equal(new[] { "SymbolPathsDialog: Symbol Paths" }, seen);
				Assert.Equal(new[] { folder }, form.Settings.SymbolPaths);
				Assert.Contains("SymbolPaths=" + folder, File.ReadAllLines(Path.Combine(folder, "MemPro.settings")));

				// A filter without a wildcard matches anywhere in the frame's function, one with a
				// wildcard as it stands.
				Connect(form, LiveScript);
				Get<MemProButton>(form, "m_DisconnectButton").PerformPress();
				// Symbols are resolved after disconnecting, so the callstacks carry function
				// names.
				Call(form, "UpdateSymbols");
				Func<string[]> node_stack = () => MemProCLR.MemPro.GetSnapshot(0).AllocsByCallstack.Keys
					.Select(id => MemProCLR.MemPro.GetCallstack(id).Symbols).First(symbols => symbols.Any(f => f.StartsWith("Parse")));
				Assert.StartsWith("Node::Node (", node_stack()[0]);
				form.AddCallstackFilter("Node::Node");
				// Frames whose function contains the filter are passed over, so Parse becomes the
				// top frame.
				Assert.StartsWith("Parse (", node_stack()[0]);
				form.AddCallstackFilter("arse*");
				Assert.Equal(new[] { "Node::Node", "arse*" }, form.Settings.CallstackFilters);
				// "arse*" is taken as written and must match from the start, so Parse is not
				// passed over.
				Assert.StartsWith("Parse (", node_stack()[0]);
				// Not the source file beside it: every function is in script.txt.
				form.AddCallstackFilter("script");
				Assert.StartsWith("Parse (", node_stack()[0]);
			}
			finally
			{
				Close(form);
			}
		}

		[Fact]
		public void SettingsDialogAppliesAndStores()
		{
			string folder = NewFolder();
			MainForm form = Start(folder);
			try
			{
				List<string> seen = Dialogs(() => Get<MemProButton>(form, "m_SettingsButton").PerformPress(), dialog =>
				{
					TextBox[] boxes = All<TextBox>(dialog).ToArray();
					// The boxes are used by position: 0 is the connect port, 2 the graph interval
					// and 5 the callstack filters.
					boxes[0].Text = "31000";
					boxes[2].Text = "not a number";
					boxes[5].Lines = new[] { "operator new", "" };
					Press(dialog, "OK");
				});
				Assert.Equal(new[] { "SettingsDialog: MemPro Settings" }, seen);
				Assert.Equal("31000", form.Settings.ConnectPort);
				// Text that is not a number leaves the interval at its default of 1000.
				Assert.Equal(1000, form.Settings.GraphUpdateInterval);
				// The blank line is dropped, and the new list replaces the filters.
				Assert.Equal(new[] { "operator new" }, form.Settings.CallstackFilters);
				Assert.Contains("ConnectPort=31000", File.ReadAllLines(Path.Combine(folder, "MemPro.settings")));

				// Cancel changes nothing.
				Dialogs(() => Get<MemProButton>(form, "m_SettingsButton").PerformPress(), dialog =>
				{
					All<TextBox>(dialog).First().Text = "1";
					Press(dialog, "Cancel");
				});
				Assert.Equal("31000", form.Settings.ConnectPort);
			}
			finally
			{
				Close(form);
			}
		}

		[Fact]
		public void OutputWindowAndWindowPlaceAreRemembered()
		{
			string folder = NewFolder();
			MainForm form = Start(folder);
			try
			{
				Get<ToolStripMenuItem>(form, "m_OutputWindowMenuItem").PerformClick();
				Assert.False(form.Settings.ShowOutputWindow);
				Assert.False(Get<Panel>(form, "m_OutputPanel").Visible);
				form.Size = new System.Drawing.Size(900, 700);
				form.Location = new System.Drawing.Point(30, 40);
				Get<Panel>(form, "m_SidePanel").Width = 250;
				// Pumping lets the size, place and splitter changes reach the settings before
				// Close writes them.
				Pump(100);
			}
			finally
			{
				Close(form);
			}
			form = Start(folder);
			try
			{
				Assert.False(Get<Panel>(form, "m_OutputPanel").Visible);
				Assert.Equal(new System.Drawing.Size(900, 700), form.Size);
				Assert.Equal(250, Get<Panel>(form, "m_SidePanel").Width);
				// A location of zero or more means a place was stored and restored.
				Assert.True(form.Settings.MainWindowLocation.X >= 0);
			}
			finally
			{
				Close(form);
			}
		}

		[Fact]
		public void HelpStartsTheViewerStandInAndAboutShowsTheVersion()
		{
			MainForm form = Start(NewFolder());
			try
			{
				string chm = Path.Combine(Environment.CurrentDirectory, "MemPro.chm");
				Assert.True(File.Exists(chm));
				Assert.True(File.Exists(Path.Combine(Environment.CurrentDirectory, "hh.exe")));
				// OnClick is protected, so it is called by reflection. The help file and viewer
				// must both be in the working folder for this to succeed.
				Call(All<HelpButton>(form).First(), "OnClick", EventArgs.Empty);  // raises nothing when hh.exe starts

				List<string> seen = Dialogs(() => Get<ToolStripMenuItem>(form, "aboutToolStripMenuItem").PerformClick(),
					dialog => Assert.Contains(All<Label>(dialog), l => l.Text.Contains("Version " + Program.Version)));
				Assert.Equal(new[] { "AboutBox: About MemPro" }, seen);
			}
			finally
			{
				Close(form);
			}
		}

		[Fact]
		public void ProductKeyIsRefusedByBothLicenceLibraries()
		{
			MainForm form = Start(NewFolder());
			try
			{
				bool showing = false;
				List<string> seen = Dialogs(() => Get<ToolStripMenuItem>(form, "enterProductKeyToolStripMenuItem").PerformClick(), dialog =>
				{
					// ShowingForm is read while the form is up, and again after it closes, when it
					// must be false.
					showing = RegistrationForm.ShowingForm;
					Assert.Contains(All<Label>(dialog), l => l.Text.Contains("This free trial will expire in 30 days"));
					// With no key typed in, Submit stays disabled.
					Assert.False(All<Button>(dialog).First(b => b.Name == "m_SubmitButton").Enabled);
				});
				Assert.Equal(new[] { "RegistrationForm: MemPro Registration" }, seen);
				Assert.True(showing);
				Assert.False(RegistrationForm.ShowingForm);

				// The older library's form, whose server cannot be reached.
				form.Settings.RegisterUsingElroTiaReg = false;
				seen = Dialogs(() => Get<ToolStripMenuItem>(form, "enterProductKeyToolStripMenuItem").PerformClick());
				Assert.Equal(new[] { "RegistrationForm: MemPro Registration" }, seen);
				// The older library fails to reach its server, so the install stays unregistered.
				Assert.False(Registration.Registration.Registered);
			}
			finally
			{
				Close(form);
			}
		}

		[Fact]
		public void CheckForUpdatesFailsOfflineAndSaysSo()
		{
			MainForm form = Start(NewFolder());
			try
			{
				List<string> seen = Dialogs(() => Get<ToolStripMenuItem>(form, "checkForUpdatesToolStripMenuItem").PerformClick());
				// Offline, both libraries end with the up-to-date box. Earlier boxes may come
				// first, so only the last one is checked.
				Assert.Equal("MessageBoxForm: : You already have the most up-to-date version", seen.Last());
				Assert.False(form.Settings.NotifyNewVersion);

				form.Settings.RegisterUsingElroTiaReg = false;
				seen = Dialogs(() => Get<ToolStripMenuItem>(form, "checkForUpdatesToolStripMenuItem").PerformClick());
				Assert.Equal("MessageBoxForm: : You already have the most up-to-date version", seen.Last());
			}
			finally
			{
				Close(form);
			}
		}

		[Fact]
		public void ProViewsAreGatedByTrialAndRegistration()
		{
			MainForm form = Start(NewFolder());
			try
			{
				// An unregistered install marks the pro buttons, but a running trial opens them.
				Assert.True(Get<MemProButton>(form, "m_MemoryViewButton").ProOnly);
				Assert.False(Get<MemProButton>(form, "m_CallTreeButton").ProOnly);
				// During the trial the pro check passes and shows no box.
				Assert.Empty(Dialogs(() => Assert.True((bool)Call(form, "CheckIsProVersion"))));
			}
			finally
			{
				Close(form);
			}

			// A trial that is over: the key form comes up at start, and the pro views stop at the pro form.
			string folder = NewFolder();
			Directory.CreateDirectory(Path.Combine(folder, "ElroTiaReg"));
			// A first-use record 40 days old is past the 30-day trial length set by the harness.
			File.WriteAllText(Path.Combine(folder, "ElroTiaReg", "MemPro.first_use"), DateTime.UtcNow.AddDays(-40).ToString("o"));
			// form is assigned inside the lambda, so the key form that Start brings up is caught
			// by Dialogs.
			form = null;
			Assert.Equal(new[] { "RegistrationForm: MemPro Registration" }, Dialogs(() => form = Start(folder)));
			try
			{
				Assert.EndsWith(" 0 days left of Free Trial", form.Text);
				Connect(form, LiveScript);
				Get<MemProButton>(form, "m_SnapshotButton").PerformPress();
				string[] tabs = Tabs(form);
				foreach (string button in new[] { "m_MemoryViewButton", "m_FunctionsViewButton", "m_TypesViewButton", "m_LeakViewButton", "m_VMemButton" })
				{
					// Each pro view shows only the pro form and opens no tab. The check after the
					// loop confirms the tab list is unchanged.
					Assert.Equal(new[] { "OnlyAvailableInProVersionForm: MemPro" }, Dialogs(() => Get<MemProButton>(form, button).PerformPress()));
				}
				Assert.Equal(new[] { "OnlyAvailableInProVersionForm: MemPro" }, Dialogs(() => form.OpenButterflyView(form.SelSnapshot, "main")));
				Assert.Equal(tabs, Tabs(form));
			}
			finally
			{
				Close(form);
			}
		}
	}
}
