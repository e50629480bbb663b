using System;
using System.Drawing;
using System.Globalization;
using System.Threading;

namespace MemPro
{
	static class Utils
	{
		/// <summary>
		/// Long tasks run on a background thread while the progress bar polls the engine, so a
		/// thread left running never keeps the process alive.
		/// </summary>
		public static Thread StartThread(ParameterizedThreadStart start, object arg)
		{
			Thread thread = new Thread(start);
			thread.IsBackground = true;
			thread.Start(arg);
			return thread;
		}

		public static Thread StartThread(ThreadStart start)
		{
			Thread thread = new Thread(start);
			thread.IsBackground = true;
			thread.Start();
			return thread;
		}

		/// <summary>
		/// A byte count in the current units without the unit name: Bytes and K as whole numbers,
		/// MB with one decimal, GB with two. For example 1536 bytes reads "1,536", "1", "0.0", "0.00".
		/// </summary>
		public static string GetMemString(long value)
		{
			Units units = MainForm.Inst != null ? MainForm.Inst.Units : Units.Bytes;
			return GetMemString(value, units);
		}

		public static string GetMemString(long value, Units units)
		{
			CultureInfo culture = CultureInfo.InvariantCulture;
			switch (units)
			{
				case Units.K:
					return (value / 1024).ToString("N0", culture);
				case Units.MB:
					return (value / (1024.0 * 1024.0)).ToString("N1", culture);
				case Units.GB:
					return (value / (1024.0 * 1024.0 * 1024.0)).ToString("N2", culture);
			}
			return value.ToString("N0", culture);
		}

		public static string ToHexString(ulong value)
		{
			return "0x" + value.ToString("X8");
		}

		/// <summary>
		/// Picks the marker step whose spacing on the axis comes closest to the ideal spacing, the
		/// wider of two as close. For a maximum of 1000 over 500 pixels with an ideal of 50 pixels,
		/// 100 is chosen (50 pixels).
		/// </summary>
		public static long GetClosestMarkerStep(long max_value, int[] steps, int axis_length, int ideal_step_pixels)
		{
			long best_step = steps[0];
			if (max_value <= 0)
			{
				return best_step;
			}
			double best_distance = double.MaxValue;
			foreach (int step in steps)
			{
				double distance = Math.Abs((double)step * axis_length / max_value - ideal_step_pixels);
				if (distance <= best_distance)
				{
					best_distance = distance;
					best_step = step;
				}
			}
			return best_step;
		}

		public static Color Lerp(Color a, Color b, float t)
		{
			return Color.FromArgb(
				(int)(a.A + (b.A - a.A) * t),
				(int)(a.R + (b.R - a.R) * t),
				(int)(a.G + (b.G - a.G) * t),
				(int)(a.B + (b.B - a.B) * t));
		}
	}
}
