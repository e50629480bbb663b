/*
 * Draws three stacked progress bars with a moving pulse below them. A 30 ms timer, started on the
 * first paint, repaints the control, moves each Bar toward its target and advances the pulse.
 * SetValues sets new targets, and Colour recolours the pulse and all bars.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace AlvoZo
{
	public class ProgressBar : Control
	{
		/// <summary>
		/// The timer starts only on the first paint, so nothing animates before the control is
		/// shown.
		/// </summary>
		bool m_TimerStarted;
		Timer m_Timer = new Timer();
		Bar m_CacheAquireBar = new Bar();
		Bar m_ExecuteBar = new Bar();
		Bar m_ProgressBar = new Bar();
		SolidBrush m_Brush = new SolidBrush(Color.Orange);

		/// <summary>
		/// Each row steps down by twice the bar height, so the bars sit at y 0, 8 and 16 and the
		/// pulse at 24.
		/// </summary>
		const int m_BarHeight = 4;

		const int m_PulseWidth = 16;
		const float m_PulseSpeed = 10.0f;
		float m_PulseX;

		public ProgressBar()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
			SetStyle(ControlStyles.Selectable, true);

			m_Timer.Interval = 30;
			m_Timer.Tick += new EventHandler(this.Update);
			Disposed += (sender, e) => m_Timer.Dispose();
		}

		void Update(object sender, EventArgs e)
		{
			// The control repaints with the values from before this step, and the pulse wraps to 0
			// once it reaches the width.
			this.Refresh();

			m_CacheAquireBar.Update();
			m_ExecuteBar.Update();
			m_ProgressBar.Update();

			m_PulseX += m_PulseSpeed;
			if (m_PulseX >= this.Width)
			{
				m_PulseX = 0.0f;
			}
		}

		/// <summary>
		/// The background is cleared in OnPaint, on the double buffer, so the default erase is
		/// skipped.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs pevent)
		{
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			if (!m_TimerStarted)
			{
				m_Timer.Start();
			}
			m_TimerStarted = true;

			e.Graphics.Clear(this.BackColor);

			int bar_y = 0;

			m_CacheAquireBar.Render(e.Graphics, this.Width, m_BarHeight, bar_y);
			bar_y += m_BarHeight * 2;

			m_ExecuteBar.Render(e.Graphics, this.Width, m_BarHeight, bar_y);
			bar_y += m_BarHeight * 2;

			m_ProgressBar.Render(e.Graphics, this.Width, m_BarHeight, bar_y);
			bar_y += m_BarHeight * 2;

			double v = m_PulseX * Math.PI / this.Width;
			// Cosine easing makes the pulse slow down near both ends. With a width of 200, pulse 0
			// gives x = -16 (off the left edge), 100 gives 100, and values near 200 approach 216
			// (past the right edge).
			double x = ((this.Width + m_PulseWidth * 2) * 0.5 * (1.0 - Math.Cos(v))) - m_PulseWidth;

			Rectangle r = new Rectangle((int)x, bar_y, m_PulseWidth, m_BarHeight);

			e.Graphics.FillRectangle(m_Brush, r);
		}

		public void SetValues(ProgressValues progress)
		{
			m_CacheAquireBar.SetTargetValue(progress.m_CacheAquireProgress);
			m_ExecuteBar.SetTargetValue(progress.m_ExecuteProgress);
			m_ProgressBar.SetTargetValue(progress.m_Progress);
		}

		public Color Colour
		{
			get
			{
				return m_Brush.Color;
			}
			set
			{
				// The old brush is disposed before it is replaced.
				m_Brush.Dispose();
				m_Brush = new SolidBrush(value);
				m_CacheAquireBar.Colour = value;
				m_ExecuteBar.Colour = value;
				m_ProgressBar.Colour = value;
			}
		}
	}

	/// <summary>
	/// Eases a value toward a percentage target.
	/// </summary>
	class Bar
	{
		float m_Value;
		int m_TargetValue;

		SolidBrush m_Brush = new SolidBrush(Color.Orange);

		public void Update()
		{
			// The value rises by 4 per tick and is clamped to the target. A lower target is
			// reached at once: a value of 80 with a target of 10 goes to 84 and is clamped to 10.
			m_Value += 4.0f;
			if (m_Value > m_TargetValue)
			{
				m_Value = m_TargetValue;
			}
		}

		public void Render(Graphics graphics, int max_width, int height, int y)
		{
			// A value of 50 on a width of 300 draws 150 pixels.
			int width = (int)(max_width * m_Value / 100.0f);

			Rectangle r = new Rectangle(0, y, width, height);

			graphics.FillRectangle(m_Brush, r);
		}

		public void SetTargetValue(int target_value)
		{
			m_TargetValue = target_value;
		}

		public Color Colour
		{
			get
			{
				return m_Brush.Color;
			}
			set
			{
				m_Brush.Dispose();
				m_Brush = new SolidBrush(value);
			}
		}
	}
}
