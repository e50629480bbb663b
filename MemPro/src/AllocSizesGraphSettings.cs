using System.Windows.Forms;

namespace MemPro
{
	/// <summary>
	/// The allocation-sizes graph's bar width, count axis maximum and sampling interval. OK stores
	/// them in the settings and hands the interval to the engine; the panel writes the settings.
	/// </summary>
	class AllocSizesGraphSettings : DialogForm
	{
		public AllocSizesGraphSettings(Settings settings)
			: base("Allocation Sizes Graph", 340)
		{
			TextBox bar_width = AddField("Bar width (pixels):", settings.AllocSizesBarWidth.ToString());
			TextBox y_maximum = AddField("Count axis maximum:", settings.AllocSizesYAxisMaximum.ToString());
			TextBox interval = AddField("Update interval (ms):", settings.AllocSizesUpdateOInterval.ToString());
			AddButtons("OK", DialogResult.OK, "Cancel", DialogResult.Cancel);
			FormClosed += (sender, e) =>
			{
				if (DialogResult == DialogResult.OK)
				{
					settings.AllocSizesBarWidth = ToInt(bar_width.Text, settings.AllocSizesBarWidth);
					settings.AllocSizesYAxisMaximum = (ulong)ToInt(y_maximum.Text, (int)settings.AllocSizesYAxisMaximum);
					settings.AllocSizesUpdateOInterval = ToInt(interval.Text, settings.AllocSizesUpdateOInterval);
					MemProCLR.MemPro.AllocSizesGraphUpdateInterval = settings.AllocSizesUpdateOInterval;
				}
			};
		}
	}
}
