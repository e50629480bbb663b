/*
 * Checks rules that stand apart from a live connection: the settings file's first-run values and
 * how it writes and reads back, memory formatting per unit, the parsing of version strings and
 * what an update check stores, and two window behaviours, unit cycling and when the feedback form
 * appears. The settings, formatting and update tests use those types directly and so need no
 * window. The last two start a window through the harness and call its private members by
 * reflection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using static MemPro.Tests.MemProHarness;

namespace MemPro.Tests
{
	public class MemProRulesTests
	{
		[Fact]
		public void SettingsFirstRunDefaultsAndRoundTrip()
		{
			string filename = Path.Combine(NewFolder(), "MemPro.settings");
			Settings settings = new Settings(filename);
			settings.Read();
			// A new file reads as the first-run defaults. A negative X for the window location
			// means no place has been stored yet.
			Assert.Equal("27016", settings.ConnectPort);
			Assert.Equal("27017", settings.SecondaryConnectPort);
			Assert.Equal(Units.MB, settings.Units);
			Assert.Equal(-1, settings.AllocSizeGraphHeight);
			Assert.True(settings.MainWindowLocation.X < 0);
			// The separator after the folder is a slash, but the cache folder name keeps its
			// trailing backslash.
			Assert.Equal(Path.GetDirectoryName(filename) + "/Cache\\", settings.CacheDir);
			// A bare read leaves this off. Only the harness's Start turns it on for a new file.
			Assert.False(settings.RegisterUsingElroTiaReg);

			settings.ConnectIP = "10.1.2.3";
			settings.Units = Units.K;
			settings.MinSuspectedLeakConfidence = 0.25f;
			settings.AllocSizesYAxisMaximum = 5000;
			settings.MainWindowSize = new System.Drawing.Size(800, 600);
			settings.FeedbackShowTime = new DateTime(2030, 5, 6, 7, 8, 9);
			settings.SymbolPaths.Add(@"c:\symbols");
			settings.SymbolPaths.Add("/home/x/symbols");
			settings.AddCallstackFilter("alloc");
			// The second identical filter is dropped, so one entry reads back.
			settings.AddCallstackFilter("alloc");
			settings.LastVersionChecked = null;
			// f0 to f11 overflow the ten-entry list. F3.MEMPRO then matches f3 without regard to
			// case, so it replaces that entry and moves to the front: F3.MEMPRO, f11, f10 … f4,
			// f2.
			for (int i = 0; i < 12; ++i)
			{
				settings.AddRecentFile("f" + i + ".mempro");
			}
			settings.AddRecentFile("F3.MEMPRO");
			// AllocsPath is set per run and is not written, so it reads back as null.
			settings.AllocsPath = "not stored";
			settings.Write();

			// A damaged line is skipped; the rest still reads.
			File.AppendAllText(filename, "MaxLeakControls=lots\nNoSuchSetting=1\n");
			Settings read = new Settings(filename);
			read.Read();
			Assert.Equal("10.1.2.3", read.ConnectIP);
			Assert.Equal(Units.K, read.Units);
			Assert.Equal(0.25f, read.MinSuspectedLeakConfidence);
			Assert.Equal(5000UL, read.AllocSizesYAxisMaximum);
			Assert.Equal(new System.Drawing.Size(800, 600), read.MainWindowSize);
			Assert.Equal(new DateTime(2030, 5, 6, 7, 8, 9), read.FeedbackShowTime);
			Assert.Equal(new[] { @"c:\symbols", "/home/x/symbols" }, read.SymbolPaths);
			Assert.Equal(new[] { "alloc" }, read.CallstackFilters);
			Assert.Empty(read.LeakViewFilter);
			Assert.Null(read.LastVersionChecked);
			// The unreadable value "lots" is skipped and the default of 100 is kept. The unknown
			// key is ignored.
			Assert.Equal(100, read.MaxLeakControls);
			Assert.Null(read.AllocsPath);
			// Ten at most, the newest first, each once whatever its case.
			Assert.Equal(10, read.RecentFiles.Count);
			Assert.Equal("F3.MEMPRO", read.RecentFiles[0]);
			Assert.Equal("f11.mempro", read.RecentFiles[1]);
			Assert.DoesNotContain("f3.mempro", read.RecentFiles);

			// An emptied list stays empty.
			read.SymbolPaths.Clear();
			read.Write();
			Settings again = new Settings(filename);
			again.Read();
			Assert.Empty(again.SymbolPaths);
		}

		[Fact]
		public void MemStringPerUnit()
		{
			// This is 3 GiB + 512 MiB + 1536 bytes. In K that is 3,670,017.5, truncated. In MB it
			// is 3,584.0015, shown to one place. In GB it is 3.5000014, shown to two places.
			long value = 3L * 1024 * 1024 * 1024 + 512L * 1024 * 1024 + 1536;
			Assert.Equal("3,758,097,920", Utils.GetMemString(value, Units.Bytes));
			Assert.Equal("3,670,017", Utils.GetMemString(value, Units.K));
			Assert.Equal("3,584.0", Utils.GetMemString(value, Units.MB));
			Assert.Equal("3.50", Utils.GetMemString(value, Units.GB));
			// Negative input gives "-1" rather than a scaled value.
			Assert.Equal("-1", Utils.GetMemString(-1024, Units.K));
		}

		[Fact]
		public void UpdateVersionRules()
		{
			// SplitVersion is private, so it is reached by reflection.
			Func<string, int[]> split = version => (int[])CallStatic(typeof(Update), "SplitVersion", version);
			Assert.Equal(new[] { 1, 10, 0, 0 }, split("1.10.0.0"));
			Assert.Equal(new[] { 2 }, split("2"));
			// A non-numeric part, a negative part, an empty string or a part too big for an int
			// each make the whole result null.
			Assert.Null(split("1.a.0"));
			Assert.Null(split("1.-2"));
			Assert.Null(split(""));
			Assert.Null(split("1.99999999999"));

			// A newer version is announced once; a failed check changes nothing.
			Settings settings = new Settings(Path.Combine(NewFolder(), "MemPro.settings"));
			// The first flag false stands for a failed check, so nothing is stored.
			Update.OnCheckForUpdateComplete(false, true, "1.7.0.0", settings);
			Assert.False(settings.NotifyNewVersion);
			Update.OnCheckForUpdateComplete(true, true, "1.7.0.0", settings);
			Assert.True(settings.NotifyNewVersion && settings.NewVersionAvailable);
			Assert.Equal("1.7.0.0", settings.LastVersionChecked);
			settings.NotifyNewVersion = false;
			// The version already recorded in LastVersionChecked does not raise the notice a
			// second time.
			Update.OnCheckForUpdateComplete(true, true, "1.7.0.0", settings);
			Assert.False(settings.NotifyNewVersion);
			// A successful check with the second flag false clears NewVersionAvailable.
			Update.OnCheckForUpdateComplete(true, false, null, settings);
			Assert.False(settings.NewVersionAvailable);
		}

		[Fact]
		public void CycleToNextUnitWrapsAndIsStored()
		{
			string folder = NewFolder();
			MainForm form = Start(folder);
			try
			{
				MemProButton units_button = Get<MemProButton>(form, "m_UnitsButton");
				List<string> titles = new List<string>();
				// A first-run window starts in MB. Four presses run GB, Bytes, K and then wrap
				// back to MB.
				for (int i = 0; i < 4; ++i)
				{
					units_button.PerformPress();
					titles.Add(units_button.Title);
				}
				Assert.Equal(new[] { "GB", "Bytes", "K", "MB" }, titles);
				// Each press writes the settings file straight away.
				Assert.Contains("Units=MB", File.ReadAllLines(Path.Combine(folder, "MemPro.settings")));

				// The menu sets a unit and ticks it alone.
				Get<System.Windows.Forms.ToolStripMenuItem>(form, "m_KMenuItem").PerformClick();
				Assert.Equal(Units.K, form.Settings.Units);
				Assert.Equal("K", units_button.Title);
				Assert.False(Get<System.Windows.Forms.ToolStripMenuItem>(form, "m_MBMenuItem").Checked);
				// With no unit given, the current unit (K) is used: 1536 / 1024 = 1.5, truncated
				// to 1.
				Assert.Equal("1", Utils.GetMemString(1536));
			}
			finally
			{
				Close(form);
			}
		}

		[Fact]
		public void FeedbackFormTiming()
		{
			MainForm form = Start(NewFolder());
			try
			{
				Settings settings = form.Settings;
				Func<int, int, int, bool> shown = (session_seconds, launches, up_time) =>
				{
					// m_StartTime is held in whole seconds of Environment.TickCount, so this fakes
					// a session that is session_seconds old.
					Set(form, "m_StartTime", Environment.TickCount / 1000 - session_seconds);
					settings.Launches = launches;
					settings.UpTime = up_time;
					// Answering Retry postpones the form. The check below expects a new show time
					// about two hours ahead.
					return Dialogs(() => Call(form, "UpdateFeedbackForm"), dialog => dialog.DialogResult = System.Windows.Forms.DialogResult.Retry)
						.Any(d => d.StartsWith("FeedbackForm"));
				};
				// Not in a session's first 30 seconds; after an hour of use over more than 16
				// launches, or after five hours.
				Assert.False(shown(20, 20, 20000));
				// 16 launches is not more than 16, and 3500 seconds is under an hour, so neither
				// of the next two shows the form.
				Assert.False(shown(40, 16, 3600));
				Assert.False(shown(40, 17, 3500));
				Assert.True(shown(40, 17, 3600));
				Assert.True(settings.FeedbackPostponed);
				Assert.InRange(settings.FeedbackShowTime, DateTime.Now.AddMinutes(119), DateTime.Now.AddMinutes(121));

				// Postponed: only the postponed time counts.
				Assert.False(shown(40, 100, 100000));
				// Moving the postponed time into the past lets the form show. "No Thanks" then
				// sets ShownFeedbackForm, which keeps the form away for good.
				settings.FeedbackShowTime = DateTime.Now.AddSeconds(-1);
				Assert.True(Dialogs(() => Call(form, "UpdateFeedbackForm"), dialog => Press(dialog, "No Thanks")).Any(d => d.StartsWith("FeedbackForm")));
				Assert.True(settings.ShownFeedbackForm);
				Assert.False(shown(40, 100, 100000));

				settings.ShownFeedbackForm = false;
				settings.FeedbackPostponed = false;
				settings.FeedbackShowTime = DateTime.MaxValue;
				// With one launch, only the five-hour rule can show the form: 18001 seconds is
				// just over 18000.
				Assert.True(shown(40, 1, 18001));
			}
			finally
			{
				Close(form);
			}
		}
	}
}
