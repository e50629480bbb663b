using System;
using System.Drawing;
using System.Windows.Forms;

namespace MemPro
{
	/// <summary>
	/// Polled for a task's progress (0 to 100) and completion. cancelled comes in true once the user
	/// has pressed Cancel, so the callback can pass the cancel on.
	/// </summary>
	delegate void ProgressCallback(ref int progress, ref bool complete, ref bool cancelled);

	/// <summary>
	/// Modal progress window for a task running on another thread. It polls the callback and
	/// closes itself once the task reports complete; Cancel only asks, the task still has to finish.
	/// </summary>
	class ProgressBar : Form
	{
		private const int m_PollInterval = 50;
		private readonly ProgressCallback m_Callback;
		private readonly System.Windows.Forms.ProgressBar m_Bar = new System.Windows.Forms.ProgressBar();
		private readonly Button m_CancelButton = new Button();
		private readonly Timer m_Timer = new Timer();
		private bool m_Cancelled;

		public static void Show(string message, ProgressCallback callback, IWin32Window owner)
		{
			using (ProgressBar form = new ProgressBar(message, callback))
			{
				// A task that has already finished never shows the window.
				if (!form.Poll())
				{
					form.ShowDialog(owner);
				}
			}
		}

		private ProgressBar(string message, ProgressCallback callback)
		{
			m_Callback = callback;
			Text = message;
			ClientSize = new Size(420, 60);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			ControlBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			m_Bar.SetBounds(10, 18, 310, 22);
			m_CancelButton.SetBounds(330, 17, 80, 24);
			m_CancelButton.Text = "Cancel";
			m_CancelButton.Click += (sender, e) => { m_Cancelled = true; m_CancelButton.Enabled = false; };
			Controls.Add(m_Bar);
			Controls.Add(m_CancelButton);
			m_Timer.Interval = m_PollInterval;
			m_Timer.Tick += (sender, e) => { if (Poll()) { m_Timer.Stop(); Close(); } };
			m_Timer.Start();
		}

		private bool Poll()
		{
			int progress = 0;
			bool complete = false;
			m_Callback(ref progress, ref complete, ref m_Cancelled);
			m_Bar.Value = Math.Max(0, Math.Min(100, progress));
			return complete;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				m_Timer.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
