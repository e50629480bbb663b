/*
 * Loads a settings object's values into the dialog's fields and check box, and ApplySettings later
 * copies them back into a settings object. ApplySettings neither checks the dialog result nor
 * writes the settings file, so both are left to the caller.
 */
using System.Windows.Forms;

namespace MemPro
{
	/// <summary>
	/// The general settings. ApplySettings copies what was entered into the settings; a number
	/// that does not read as a positive whole number keeps the old value.
	/// </summary>
	class SettingsDialog : DialogForm
	{
		private readonly TextBox m_ConnectPort;
		private readonly TextBox m_SecondaryConnectPort;
		private readonly TextBox m_GraphUpdateInterval;
		private readonly TextBox m_MaxLeakControls;
		private readonly TextBox m_CacheDir;
		private readonly TextBox m_CallstackFilters;
		private readonly CheckBox m_CheckForUpdates;

		public SettingsDialog(Settings settings)
			: base("MemPro Settings", 520)
		{
			m_ConnectPort = AddField("Connect port:", settings.ConnectPort);
			m_SecondaryConnectPort = AddField("Secondary port:", settings.SecondaryConnectPort);
			m_GraphUpdateInterval = AddField("Graph interval (ms):", settings.GraphUpdateInterval.ToString());
			m_MaxLeakControls = AddField("Max leak callstacks:", settings.MaxLeakControls.ToString());
			m_CacheDir = AddField("Cache directory:", settings.CacheDir);
			m_CallstackFilters = AddLines("Callstack filters:", settings.CallstackFilters, 90);
			AddText("Frames matching a filter are left out of callstacks. * matches anything; a filter without * matches anywhere in the name.", 30);
			m_CheckForUpdates = AddCheck("Check for updates at start", settings.CheckForUpdates);
			AddButtons("OK", DialogResult.OK, "Cancel", DialogResult.Cancel);
		}

		public void ApplySettings(Settings settings)
		{
			// Ports are kept as trimmed text with no number check, unlike the two counts below,
			// which go through ToInt with the current value as the fallback.
			settings.ConnectPort = m_ConnectPort.Text.Trim();
			settings.SecondaryConnectPort = m_SecondaryConnectPort.Text.Trim();
			settings.GraphUpdateInterval = ToInt(m_GraphUpdateInterval.Text, settings.GraphUpdateInterval);
			settings.MaxLeakControls = ToInt(m_MaxLeakControls.Text, settings.MaxLeakControls);
			// A blank or all-space entry keeps the current cache directory.
			if (m_CacheDir.Text.Trim().Length != 0)
			{
				settings.CacheDir = m_CacheDir.Text.Trim();
			}
			// The filter list is replaced as a whole by the box's lines.
			settings.CallstackFilters = ToList(m_CallstackFilters.Lines);
			settings.CheckForUpdates = m_CheckForUpdates.Checked;
		}
	}
}
