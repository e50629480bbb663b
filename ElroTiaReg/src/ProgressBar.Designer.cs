using System.Windows.Forms;

namespace ElroTia.ElroTiaReg
{
	internal delegate void ProgressBarCancelledHandler();

	partial class ProgressBar
	{
		private System.ComponentModel.IContainer components = new System.ComponentModel.Container();
		private System.Windows.Forms.ProgressBar m_ProgressBar;
		private Button m_CancelButton;
		private Timer m_Timer;

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.m_ProgressBar = new System.Windows.Forms.ProgressBar();
			this.m_CancelButton = new Button();
			this.m_Timer = new Timer(this.components);
			this.SuspendLayout();
			// 
			// m_ProgressBar
			// 
			this.m_ProgressBar.Location = new System.Drawing.Point(12, 12);
			this.m_ProgressBar.Name = "m_ProgressBar";
			this.m_ProgressBar.Size = new System.Drawing.Size(330, 23);
			// 
			// m_CancelButton
			// 
			this.m_CancelButton.Location = new System.Drawing.Point(267, 45);
			this.m_CancelButton.Name = "m_CancelButton";
			this.m_CancelButton.Size = new System.Drawing.Size(75, 23);
			this.m_CancelButton.Text = "Cancel";
			this.m_CancelButton.Click += new System.EventHandler(this.CancelButtonClick);
			// 
			// m_Timer
			// 
			this.m_Timer.Interval = 100;
			this.m_Timer.Tick += new System.EventHandler(this.TimerTick);
			// 
			// ProgressBar
			// 
			this.ClientSize = new System.Drawing.Size(354, 80);
			this.Controls.Add(this.m_ProgressBar);
			this.Controls.Add(this.m_CancelButton);
			this.ControlBox = false;
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.Name = "ProgressBar";
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Downloading";
			this.ResumeLayout(false);
		}
	}
}
