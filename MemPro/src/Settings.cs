using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;

namespace MemPro
{
	/// <summary>
	/// MemPro's settings, kept in one text file of "Name=value" lines, one line per public
	/// property with a public setter; a list property takes one line per item. A missing file or
	/// line leaves the first-run default below.
	/// </summary>
	class Settings
	{
		private string m_Filename;

		public Settings(string filename)
		{
			m_Filename = filename;
			CacheDir = filename.Substring(0, filename.LastIndexOfAny(new char[] { '\\', '/' }) + 1) + "Cache\\";
		}

		// Connection
		public string ConnectIP { get; set; } = "localhost";
		public string ConnectPort { get; set; } = "27016";
		public string SecondaryConnectPort { get; set; } = "27017";
		public string LaunchExe { get; set; } = "";
		public string LaunchArgs { get; set; } = "";
		public string LaunchWorkingDir { get; set; } = "";
		public string LaunchPDBPath { get; set; } = "";

		// Files
		public string CacheDir { get; set; }
		/// <summary>The allocs file of this instance's cache slot; set at start, never stored.</summary>
		public string AllocsPath { get; internal set; }
		public List<string> RecentFiles { get; set; } = new List<string>();
		public List<string> SymbolPaths { get; set; } = new List<string>();
		public List<string> SourceFilePaths { get; set; } = new List<string>();
		public List<string> CallstackFilters { get; set; } = new List<string>();
		public bool EmbedAllocsFileInMemProFile { get; set; } = true;
		public bool EmbedPDBsInMemProFile { get; set; } = true;
		public bool EmbedMemoryCaptureInMemProFile { get; set; } = true;

		// Display
		public Units Units { get; set; } = Units.MB;
		public int GraphUpdateInterval { get; set; } = 1000;
		public int AllocSizesUpdateOInterval { get; set; } = 1000;
		public int AllocSizesBarWidth { get; set; } = 5;
		public ulong AllocSizesYAxisMaximum { get; set; } = 1000;
		public int AllocSizeGraphHeight { get; set; } = -1;
		public bool AllocSizesGraphVisible { get; set; } = true;
		public Size MainWindowSize { get; set; } = new Size(1330, 860);
		public Point MainWindowLocation { get; set; } = new Point(-1, -1);
		public bool MainWindowMaximised { get; set; } = false;
		public bool ShowOutputWindow { get; set; } = true;
		public int OutputPanelHeight { get; set; } = 114;
		public int SidePanelWidth { get; set; } = 189;
		public bool ShownReadme { get; set; } = false;

		// Leak view
		public int MaxLeakControls { get; set; } = 100;
		public float MinSuspectedLeakConfidence { get; set; } = 0.5f;
		public List<string> LeakViewFilter { get; set; } = new List<string>();
		public bool LeakViewDecelerationChecked { get; set; } = true;
		public bool LeakViewAgeDistributionChecked { get; set; } = true;
		public bool LeakViewAllocSizeCheckBox { get; set; } = true;
		public bool LeakViewSettingsVisible { get; set; } = true;

		// Updates, registration and feedback
		public bool CheckForUpdates { get; set; } = true;
		public bool NotifyNewVersion { get; set; } = false;
		public bool NewVersionAvailable { get; set; } = false;
		public string LastVersionChecked { get; set; }
		public bool RegisterUsingElroTiaReg { get; set; } = false;
		public bool RegisterUsingGUID { get; set; } = false;
		public int Launches { get; set; } = 0;
		/// <summary>Total seconds of use over all sessions.</summary>
		public int UpTime { get; set; } = 0;
		public bool ShownFeedbackForm { get; set; } = false;
		public bool FeedbackPostponed { get; set; } = false;
		public DateTime FeedbackShowTime { get; set; } = DateTime.MaxValue;

		public void SetRegisterUsingElroTiaReg(bool register_using_elrotiareg, bool write)
		{
			RegisterUsingElroTiaReg = register_using_elrotiareg;
			if (write)
			{
				Write();
			}
		}

		/// <summary>
		/// The most recent file first, each file once, at most ten.
		/// </summary>
		public void AddRecentFile(string file)
		{
			RecentFiles.RemoveAll(f => string.Equals(f, file, StringComparison.OrdinalIgnoreCase));
			RecentFiles.Insert(0, file);
			if (RecentFiles.Count > 10)
			{
				RecentFiles.RemoveRange(10, RecentFiles.Count - 10);
			}
			Write();
		}

		public void AddCallstackFilter(string filter)
		{
			if (!CallstackFilters.Contains(filter))
			{
				CallstackFilters.Add(filter);
			}
		}

		static IEnumerable<PropertyInfo> StoredProperties
		{
			get
			{
				foreach (PropertyInfo property in typeof(Settings).GetProperties())
				{
					if (property.GetSetMethod() != null)
					{
						yield return property;
					}
				}
			}
		}

		static string ToText(object value)
		{
			return TypeDescriptor.GetConverter(value.GetType()).ConvertToInvariantString(value);
		}

		/// <summary>
		/// Lines that fail to read (an unknown name, a bad value) are logged and skipped, so a
		/// damaged file keeps every other setting.
		/// </summary>
		public void Read()
		{
			if (!File.Exists(m_Filename))
			{
				return;
			}
			Dictionary<string, PropertyInfo> properties = new Dictionary<string, PropertyInfo>();
			foreach (PropertyInfo property in StoredProperties)
			{
				properties[property.Name] = property;
			}
			HashSet<string> lists_read = new HashSet<string>();
			foreach (string line in File.ReadAllLines(m_Filename))
			{
				int equals = line.IndexOf('=');
				PropertyInfo property;
				if (equals < 0 || !properties.TryGetValue(line.Substring(0, equals), out property))
				{
					continue;
				}
				string text = line.Substring(equals + 1);
				try
				{
					if (property.PropertyType == typeof(List<string>))
					{
						List<string> list = (List<string>)property.GetValue(this, null);
						// The first line of a list replaces the default contents.
						if (lists_read.Add(property.Name))
						{
							list.Clear();
						}
						if (text.Length != 0)
						{
							list.Add(text);
						}
					}
					else
					{
						property.SetValue(this, TypeDescriptor.GetConverter(property.PropertyType).ConvertFromInvariantString(text), null);
					}
				}
				catch (Exception exception)
				{
					BRIVOBEXCoreCLR.Log.WriteLine("Settings: bad line \"" + line + "\": " + exception.Message);
				}
			}
		}

		public void Write()
		{
			List<string> lines = new List<string>();
			foreach (PropertyInfo property in StoredProperties)
			{
				object value = property.GetValue(this, null);
				if (value is List<string>)
				{
					List<string> list = (List<string>)value;
					// An empty list is written as one empty line, so it reads back empty rather
					// than as the default.
					if (list.Count == 0)
					{
						lines.Add(property.Name + "=");
					}
					foreach (string item in list)
					{
						lines.Add(property.Name + "=" + item);
					}
				}
				else if (value != null)
				{
					lines.Add(property.Name + "=" + ToText(value));
				}
			}
			try
			{
				File.WriteAllLines(m_Filename, lines.ToArray());
			}
			catch (Exception exception)
			{
				BRIVOBEXCoreCLR.Log.WriteLine("Failed to write settings " + m_Filename + ": " + exception.Message);
			}
		}

		public void WriteToLog()
		{
			BRIVOBEXCoreCLR.Log.WriteLine("Settings:");
			foreach (PropertyInfo property in StoredProperties)
			{
				object value = property.GetValue(this, null);
				if (value is List<string>)
				{
					value = string.Join(";", ((List<string>)value).ToArray());
				}
				BRIVOBEXCoreCLR.Log.WriteLine("  " + property.Name + ": " + (value != null ? ToText(value) : "null"));
			}
		}
	}
}
