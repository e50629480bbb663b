using System;
using System.Windows.Forms;

namespace ElroTia.ElroTiaReg
{
	/// <summary>
	/// Modal download progress window. The download thread sets the percent and asks for the close;
	/// a timer on the window's own thread applies both, so the window may be closed before it shows.
	/// </summary>
	internal partial class ProgressBar : Form
	{
		public event ProgressBarCancelledHandler ProgressBarCancelled;

		private volatile int m_Percent;
		private volatile bool m_CloseRequested;

		public ProgressBar()
		{
			InitializeComponent();
		}

		public void SetPercent(int percent)
		{
			m_Percent = Math.Max(0, Math.Min(100, percent));
		}

		public void ThreadSafeClose()
		{
			m_CloseRequested = true;
		}

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			m_Timer.Start();
		}

		private void TimerTick(object sender, EventArgs e)
		{
			m_ProgressBar.Value = m_Percent;

			if (m_CloseRequested)
			{
				m_Timer.Stop();
				Close();
			}
		}

		private void CancelButtonClick(object sender, EventArgs e)
		{
			m_CancelButton.Enabled = false;
			ProgressBarCancelled?.Invoke();
		}
	}
}
