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
	/// One test a job of the program (JOBS.md), through MainForm as Program.Main sets it up.
	/// </summary>
	public class MemProTests
	{
		[Fact]
		public void Job01_StartEndsAtTheInstallCheckOnACleanMachine_BehindItTheMainWindowOpens()
		{
			// A clean machine: no trial record, so the check ends the program before any window.
			string clean = NewFolder();
			using (var process = RunMemPro(clean, ""))
			{
				string log = Path.Combine(clean, "MemPro", "Cache", "1", "MemPro.log");
				Assert.True(WaitFor(() => File.Exists(log) && File.ReadAllText(log).Contains("Exit: There is a problem with the MemPro install"), 30000));
				Assert.True(File.Exists(Path.Combine(clean, "MemPro", "lock1.lock")));
				if (!process.WaitForExit(500))
				{
					process.Kill();  // the error box waits for a click
				}
			}

			// Behind the check: the first run shows the readme once and stores the settings.
			string folder = NewFolder();
			MainForm form = Start(folder);
			try
			{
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
				Assert.Equal(2, form.Settings.Launches);
				Assert.True(form.Settings.RegisterUsingElroTiaReg);
			}
			finally
			{
				Close(form);
			}
		}

		[Fact]
		public void Job02_SetRegKeyWithoutAKeyEndsWithExitCode1()
		{
			string folder = NewFolder();
			using (var process = RunMemPro(folder, "set_reg_key a@b.c"))
			{
				Assert.True(process.WaitForExit(30000));
				Assert.Equal(1, process.ExitCode);
			}
			Assert.Contains("outside the bounds of the array", File.ReadAllText(Path.Combine(folder, "MemPro", "MemProReg.log")));
		}

		[Fact]
		public void Job03_RegistrarCommandLineLaunchIsRefused()
		{
			using (var process = RunMemPro(NewFolder(), "-elrotiareg register"))
			{
				Assert.True(process.WaitForExit(30000));
				Assert.Equal(1, process.ExitCode);
				Assert.Contains("refused", process.StandardError.ReadToEnd());
			}
		}

		[Fact]
		public void Job23_SettingsDialogAppliesAndStores()
		{
			string folder = NewFolder();
			MainForm form = Start(folder);
			try
			{
				List<string> seen = Dialogs(() => Get<MemProButton>(form, "m_SettingsButton").PerformPress(), dialog =>
				{
					TextBox[] boxes = All<TextBox>(dialog).ToArray();
					boxes[0].Text = "31000";
					boxes[2].Text = "not a number";
					boxes[5].Lines = new[] { "operator new", "" };
					Press(dialog, "OK");
				});
				Assert.Equal(new[] { "SettingsDialog: MemPro Settings" }, seen);
				Assert.Equal("31000", form.Settings.ConnectPort);
				Assert.Equal(1000, form.Settings.GraphUpdateInterval);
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
		public void Job24_OutputWindowAndWindowPlaceAreRemembered()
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
				Assert.True(form.Settings.MainWindowLocation.X >= 0);
			}
			finally
			{
				Close(form);
			}
		}

		[Fact]
		public void Job26_HelpStartsTheViewerStandInAndAboutShowsTheVersion()
		{
			MainForm form = Start(NewFolder());
			try
			{
				string chm = Path.Combine(Environment.CurrentDirectory, "MemPro.chm");
				Assert.True(File.Exists(Path.Combine(Environment.CurrentDirectory, "hh.exe")));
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
		public void Job27_ProductKeyIsRefusedByBothLicenceLibraries()
		{
			MainForm form = Start(NewFolder());
			try
			{
				bool showing = false;
				List<string> seen = Dialogs(() => Get<ToolStripMenuItem>(form, "enterProductKeyToolStripMenuItem").PerformClick(), dialog =>
				{
					showing = RegistrationForm.ShowingForm;
					Assert.Contains(All<Label>(dialog), l => l.Text.Contains("This free trial will expire in 30 days"));
					Assert.False(All<Button>(dialog).First(b => b.Name == "m_SubmitButton").Enabled);
				});
				Assert.Equal(new[] { "RegistrationForm: MemPro Registration" }, seen);
				Assert.True(showing);
				Assert.False(RegistrationForm.ShowingForm);

				// The older library's form, whose server cannot be reached.
				form.Settings.RegisterUsingElroTiaReg = false;
				seen = Dialogs(() => Get<ToolStripMenuItem>(form, "enterProductKeyToolStripMenuItem").PerformClick());
				Assert.Equal(new[] { "RegistrationForm: MemPro Registration" }, seen);
				Assert.False(Registration.Registration.Registered);
			}
			finally
			{
				Close(form);
			}
		}

		[Fact]
		public void Job28_CheckForUpdatesFailsOfflineAndSaysSo()
		{
			MainForm form = Start(NewFolder());
			try
			{
				List<string> seen = Dialogs(() => Get<ToolStripMenuItem>(form, "checkForUpdatesToolStripMenuItem").PerformClick());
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
		public void Job30_ProViewsAreGatedByTrialAndRegistration()
		{
			MainForm form = Start(NewFolder());
			try
			{
				// An unregistered install marks the pro buttons, but a running trial opens them.
				Assert.True(Get<MemProButton>(form, "m_MemoryViewButton").ProOnly);
				Assert.False(Get<MemProButton>(form, "m_CallTreeButton").ProOnly);
				List<string> seen = Dialogs(() => Get<MemProButton>(form, "m_MemoryViewButton").PerformPress());
				Assert.Equal(new[] { "MessageBoxForm: : Please select a snapshot to view" }, seen);

				// With the older library and its trial over, the pro views stop at the pro form.
				form.Settings.RegisterUsingElroTiaReg = false;
				typeof(Registration.Demo).GetField("m_InstallDate", Any).SetValue(null, DateTime.Now.AddDays(-40));
				typeof(Registration.Demo).GetField("m_CurDate", Any).SetValue(null, DateTime.Now);
				typeof(Registration.Demo).GetField("m_InstallDataSet", Any).SetValue(null, true);
				Assert.True(Registration.Demo.Expired);
				seen = Dialogs(() => Get<MemProButton>(form, "m_MemoryViewButton").PerformPress());
				Assert.Equal(new[] { "OnlyAvailableInProVersionForm: MemPro" }, seen);
				seen = Dialogs(() => Get<MemProButton>(form, "m_VMemButton").PerformPress());
				Assert.Equal(new[] { "OnlyAvailableInProVersionForm: MemPro" }, seen);
			}
			finally
			{
				typeof(Registration.Demo).GetField("m_InstallDataSet", Any).SetValue(null, false);
				Close(form);
			}
		}
	}
}
