using System;
using System.Drawing;
using System.Windows.Forms;

namespace MemPro
{
	delegate void MinimisedChangedHandler(bool minimised);

	/// <summary>
	/// The thin bar that stands in for a minimised panel: Minimise hides the panel and puts this
	/// bar in its place in the panel's parent; clicking the bar (or Restore) brings the panel back.
	/// The bar starts as a hidden child of the panel it minimises.
	/// </summary>
	class MinimisedPanelBox : Control
	{
		private Control m_Panel;
		private Control m_Home;

		public event MinimisedChangedHandler MinimisedChanged;

		public MinimisedPanelBox()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
			BackColor = Color.FromArgb(215, 215, 215);
			Height = 10;
			Visible = false;
			Cursor = Cursors.Hand;
		}

		public bool Minimised
		{
			get { return m_Panel != null; }
		}

		public void Minimise(Control panel)
		{
			if (m_Panel != null || panel.Parent == null)
			{
				return;
			}
			m_Panel = panel;
			m_Home = Parent;
			Control parent = panel.Parent;
			parent.SuspendLayout();
			Dock = panel.Dock == DockStyle.None ? DockStyle.None : (panel.Dock == DockStyle.Fill ? DockStyle.Top : panel.Dock);
			if (Dock == DockStyle.Left || Dock == DockStyle.Right)
			{
				Width = 10;
			}
			else
			{
				Height = 10;
				SetBounds(panel.Left, panel.Top, panel.Width, 10);
			}
			parent.Controls.Add(this);
			parent.Controls.SetChildIndex(this, parent.Controls.GetChildIndex(panel));
			panel.Visible = false;
			Visible = true;
			parent.ResumeLayout();
			OnMinimisedChanged(true);
		}

		public void Restore(Control panel)
		{
			if (m_Panel != panel)
			{
				return;
			}
			Visible = false;
			panel.Visible = true;
			if (m_Home != null)
			{
				m_Home.Controls.Add(this);
			}
			m_Panel = null;
			OnMinimisedChanged(false);
		}

		private void OnMinimisedChanged(bool minimised)
		{
			if (MinimisedChanged != null)
			{
				MinimisedChanged(minimised);
			}
		}

		protected override void OnClick(EventArgs e)
		{
			base.OnClick(e);
			if (m_Panel != null)
			{
				Restore(m_Panel);
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			e.Graphics.Clear(BackColor);
			// A small arrow in the middle shows that the bar opens.
			int x = Width / 2;
			int y = Height / 2;
			e.Graphics.FillPolygon(Brushes.DimGray, new Point[] { new Point(x - 4, y - 2), new Point(x + 4, y - 2), new Point(x, y + 2) });
			base.OnPaint(e);
		}
	}

	/// <summary>
	/// The small button that minimises the panel it sits on, through the MinimisedPanelBox beside it.
	/// </summary>
	class MinimisePanelButton : Control
	{
		public MinimisePanelButton()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint, true);
			Size = new Size(16, 16);
			BackColor = Color.FromArgb(235, 235, 235);
			Cursor = Cursors.Hand;
		}

		protected override void OnClick(EventArgs e)
		{
			base.OnClick(e);
			if (Parent == null)
			{
				return;
			}
			foreach (Control control in Parent.Controls)
			{
				if (control is MinimisedPanelBox)
				{
					((MinimisedPanelBox)control).Minimise(Parent);
					return;
				}
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			e.Graphics.Clear(BackColor);
			e.Graphics.DrawRectangle(Pens.Gray, 0, 0, Width - 1, Height - 1);
			e.Graphics.DrawLine(Pens.Black, 4, Height / 2, Width - 5, Height / 2);
			base.OnPaint(e);
		}
	}
}
