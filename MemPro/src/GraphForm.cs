/*
 * Lays out a memory-over-time graph above a docked allocation-sizes panel, and can export the
 * engine's graph samples as CSV. MemoryGraph rebuilds its picture from the engine on every paint.
 * It reads the allocated, reserved and committed samples and the snapshot list, scales them to the
 * control, then draws the axes, the three lines, one mark per snapshot and a key. SampleSeconds is
 * shared by the painter and the CSV writer, so both put sample i at the same time. Each paint
 * records where it drew the snapshot marks, and a later click near one of them selects that
 * snapshot through MainForm.Inst.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace MemPro
{
	/// <summary>
	/// The session's memory over time (allocated, reserved and committed, one engine sample every
	/// graph interval) with a mark at each snapshot, above the allocation-sizes graph. Clicking a
	/// mark selects its snapshot.
	/// </summary>
	class GraphForm : UserControl
	{
		private readonly MemoryGraph m_MemoryGraph = new MemoryGraph();
		private readonly AllocSizesGraphPanel m_AllocSizesGraphPanel = new AllocSizesGraphPanel();

		public GraphForm(Settings settings)
		{
			Text = "Graph";
			m_MemoryGraph.Dock = DockStyle.Fill;
			Splitter splitter = new Splitter();
			splitter.Dock = DockStyle.Bottom;
			splitter.BackColor = Color.DimGray;
			splitter.Height = 2;
			m_AllocSizesGraphPanel.Height = 220;
			m_AllocSizesGraphPanel.Dock = DockStyle.Bottom;
			m_AllocSizesGraphPanel.Settings = settings;
			// Order matters here: docking is laid out starting from the last added control. The
			// panel therefore takes the bottom edge, the splitter sits above it, and the graph
			// fills what is left.
			Controls.Add(m_MemoryGraph);
			Controls.Add(splitter);
			Controls.Add(m_AllocSizesGraphPanel);
			// The splitter is hidden whenever the panel is minimised.
			m_AllocSizesGraphPanel.MinimiseChanged += minimised => splitter.Visible = !minimised;
			// This runs after the handler is attached, so anything it raises already reaches the
			// splitter.
			m_AllocSizesGraphPanel.UpdateMinimiseStatus();
		}

		public void SaveAsCSV()
		{
			SaveFileDialog dialog = new SaveFileDialog();
			dialog.Filter = "Files (*.csv)|*.csv|All files (*.*)|*.*";
			dialog.FilterIndex = 0;
			// A cancelled dialog does nothing; the error box appears only when a chosen file fails
			// to write.
			if (dialog.ShowDialog(this) == DialogResult.OK && !SaveAsCSV(dialog.FileName))
			{
				MessageBox.Show("Error writing the csv file", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// One line per graph sample: its time in seconds from the start of the session and the
		/// three figures in bytes.
		/// </summary>
		public bool SaveAsCSV(string filename)
		{
			try
			{
				using (StreamWriter writer = new StreamWriter(filename))
				{
					writer.WriteLine("Time (s),Allocated,Reserved,Committed");
					int count = MemProCLR.MemPro.GraphSampleCount;
					for (int i = 0; i < count; ++i)
					{
						// InvariantCulture keeps the decimal point as '.', so fractional seconds
						// cannot add extra commas to a row. With a 500 ms interval, sample 0 is
						// written as 0.5.
						writer.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}",
							MemoryGraph.SampleSeconds(i),
							MemProCLR.MemPro.GetAllocatedGraphSample(i),
							MemProCLR.MemPro.GetReservedGraphSample(i),
							MemProCLR.MemPro.GetCommittedGraphSample(i)));
					}
				}
				return true;
			}
			catch (Exception exception)
			{
				// Any failure is logged and reported as false, and the caller shows the error box.
				BRIVOBEXCoreCLR.Log.WriteLine("SaveAsCSV " + filename + ": " + exception.Message);
				return false;
			}
		}
	}

	class MemoryGraph : Control
	{
		/// <summary>
		/// Margins around the plot: the left one holds the memory labels, the top one holds the
		/// snapshot names and the key, and the bottom one holds the time labels.
		/// </summary>
		private const int m_OriginX = 70;
		private const int m_Bottom = 24;
		private const int m_Top = 24;
		/// <summary>
		/// Holds the x position of each snapshot mark from the last paint, paired with its
		/// snapshot, for click hit-testing. It stays empty until the first paint.
		/// </summary>
		private readonly List<KeyValuePair<int, MemProCLR.Snapshot>> m_SnapshotMarks = new List<KeyValuePair<int, MemProCLR.Snapshot>>();

		public MemoryGraph()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
			BackColor = Colours.GraphBackColour;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics graphics = e.Graphics;
			graphics.Clear(BackColor);
			int count = MemProCLR.MemPro.GraphSampleCount;
			long[] allocated = new long[count];
			long[] reserved = new long[count];
			long[] committed = new long[count];
			// Each snapshot with its name and time.
			List<Tuple<MemProCLR.Snapshot, string, double>> snapshots = new List<Tuple<MemProCLR.Snapshot, string, double>>();
			MemProCLR.Snapshot selected = null;
			// Starting at 1 keeps the y scale from dividing by zero when there are no samples or
			// every sample is zero.
			long max = 1;
			try
			{
				for (int i = 0; i < count; ++i)
				{
					allocated[i] = MemProCLR.MemPro.GetAllocatedGraphSample(i);
					reserved[i] = MemProCLR.MemPro.GetReservedGraphSample(i);
					committed[i] = MemProCLR.MemPro.GetCommittedGraphSample(i);
					max = Math.Max(max, Math.Max(allocated[i], Math.Max(reserved[i], committed[i])));
				}
				for (int i = 0; i < MemProCLR.MemPro.SnapshotCount; ++i)
				{
					MemProCLR.Snapshot snapshot = MemProCLR.MemPro.GetSnapshot(i);
					snapshots.Add(Tuple.Create(snapshot, snapshot.Name, SessionSeconds(snapshot.Time)));
				}
				selected = MainForm.Inst.SelSnapshot;
			}
			catch (Exception exception) when (exception is ArgumentOutOfRangeException || exception is KeyNotFoundException)
			{
				// A file that fails to read is cleared by the reading thread, maybe while this reads it: draw
				// an empty graph, the next paint draws what is left.
				count = 0;
				allocated = reserved = committed = new long[0];
				snapshots.Clear();
			}
			// Adds 10% headroom so the highest line stays below the top. For example, a max of
			// 1000 becomes 1100.
			max += max / 10;

			int width = Math.Max(1, Width - m_OriginX - 10);
			int height = Math.Max(1, Height - m_Top - m_Bottom);
			int axis_y = m_Top + height;
			// With no samples, SampleSeconds(-1) is 0, so the floor of 1 second keeps the x scale
			// finite.
			double total_seconds = Math.Max(1.0, SampleSeconds(count - 1));
			// For example, with width 500 and total_seconds 10, 5 seconds maps to 70 + 250 = 320.
			Func<double, int> x_of_seconds = seconds => m_OriginX + (int)(seconds * width / total_seconds);
			// A value equal to max maps to m_Top, and 0 maps to the axis.
			Func<long, int> y_of_value = value => axis_y - (int)((double)value * height / max);
			Brush font_brush = Colours.GetBrush(Colours.GraphAxisFontColour);

			// Memory axis: four grid lines in the current units.
			for (int i = 1; i <= 4; ++i)
			{
				// Grid lines fall at a quarter, half, three quarters and all of the padded max.
				long value = max * i / 4;
				int y = y_of_value(value);
				graphics.DrawLine(Colours.GetPen(Colours.GraphGridColour), m_OriginX, y, m_OriginX + width, y);
				graphics.DrawString(Utils.GetMemString(value) + " " + MainForm.Inst.Units, Font, font_brush, 2, y - Font.Height / 2);
			}
			// Time axis: about one marker every 80 pixels.
			long step = Utils.GetClosestMarkerStep((long)total_seconds, new int[] { 1, 2, 5, 10, 30, 60, 120, 300, 600, 1800, 3600 }, width, 80);
			for (long seconds = 0; seconds <= total_seconds; seconds += step)
			{
				int x = x_of_seconds(seconds);
				graphics.DrawLine(Colours.GetPen(Colours.GraphAxisColour), x, axis_y, x, axis_y + 4);
				graphics.DrawString(seconds + "s", Font, font_brush, x - 8, axis_y + 5);
			}
			graphics.DrawLine(Colours.GetPen(Colours.GraphAxisColour), m_OriginX, axis_y, m_OriginX + width, axis_y);
			graphics.DrawLine(Colours.GetPen(Colours.GraphAxisColour), m_OriginX, m_Top, m_OriginX, axis_y);

			DrawLine(graphics, committed, Colours.Committed, x_of_seconds, y_of_value);
			DrawLine(graphics, reserved, Colours.Reserved, x_of_seconds, y_of_value);
			// Allocated is drawn last, so it sits on top of the other two lines.
			DrawLine(graphics, allocated, Colours.Allocated, x_of_seconds, y_of_value);

			// Snapshot marks, the selected one in red.
			m_SnapshotMarks.Clear();
			foreach (var snapshot in snapshots)
			{
				int x = x_of_seconds(snapshot.Item3);
				m_SnapshotMarks.Add(new KeyValuePair<int, MemProCLR.Snapshot>(x, snapshot.Item1));
				Color colour = snapshot.Item1 == selected ? Color.Red : Color.White;
				graphics.DrawLine(Colours.GetPen(colour), x, m_Top, x, axis_y);
				graphics.DrawString(snapshot.Item2, Font, Colours.GetBrush(colour), x + 2, m_Top - Font.Height - 2);
			}

			// Key
			int key_x = m_OriginX + 10;
			foreach (var key in new KeyValuePair<string, Color>[] { new KeyValuePair<string, Color>("Allocated", Colours.Allocated), new KeyValuePair<string, Color>("Reserved", Colours.Reserved), new KeyValuePair<string, Color>("Committed", Colours.Committed) })
			{
				graphics.FillRectangle(Colours.GetBrush(key.Value), key_x, m_Top + 6, 10, 10);
				graphics.DrawString(key.Key, Font, font_brush, key_x + 12, m_Top + 4);
				key_x += 90;
			}
			base.OnPaint(e);
		}

		/// <summary>
		/// Seconds from the session's start to a time on the engine's clock, which counts from the start.
		/// </summary>
		public static double SessionSeconds(long time)
		{
			// The Math.Max guard keeps a tick rate of zero from producing a division by zero.
			return time / (double)Math.Max(1, MemProCLR.MemPro.TicksPerSecond);
		}

		/// <summary>
		/// Sample i is taken one graph interval after sample i - 1, the first one interval after the start.
		/// </summary>
		public static double SampleSeconds(int index)
		{
			// For example, with a 250 ms interval, sample 0 is at 0.25 s and sample 3 is at 1.0 s.
			return (index + 1) * (double)MemProCLR.MemPro.GraphUpdateInterval / 1000.0;
		}

		private static void DrawLine(Graphics graphics, long[] values, Color colour, Func<double, int> x_of_seconds, Func<long, int> y_of_value)
		{
			// DrawLines needs at least two points, so an empty or single-sample series draws
			// nothing.
			if (values.Length < 2)
			{
				return;
			}
			Point[] points = new Point[values.Length];
			for (int i = 0; i < values.Length; ++i)
			{
				points[i] = new Point(x_of_seconds(SampleSeconds(i)), y_of_value(values[i]));
			}
			graphics.DrawLines(Colours.GetPen(colour), points);
		}

		protected override void OnMouseClick(MouseEventArgs e)
		{
			base.OnMouseClick(e);
			foreach (var mark in m_SnapshotMarks)
			{
				// A click within 3 pixels of a mark selects it. When marks overlap, the earliest
				// one in snapshot order wins.
				if (Math.Abs(mark.Key - e.X) <= 3)
				{
					MainForm.Inst.SelectSnapshot(mark.Value);
					return;
				}
			}
		}
	}
}
