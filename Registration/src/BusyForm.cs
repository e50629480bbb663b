/*
 * Shows a modal window whose row of bars is swept back and forth by an orange highlight while a
 * background job runs, then returns that job's result. The static Show overloads wrap a delegate
 * and its argument in a ThreadJob and build the form. The constructor lays out the bars, starts a
 * 100 ms timer and starts the job. Each timer tick either closes the form once the job reports
 * Finished, which ends ShowDialog, or recolours the bars from the elapsed time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;
using BRIVOBEXCoreCLR;

namespace Registration
{
    public class BusyForm : Form
    {
        /// <summary>
        /// Job started by the constructor. Each tick polls its Finished flag, and its Result is
        /// what Show returns.
        /// </summary>
        private ThreadJob m_ThreadJob;
        private Timer m_Timer = new Timer();
        /// <summary>
        /// Bar panels in left-to-right order. CreateBars fills the list once and TimerTick
        /// recolours it.
        /// </summary>
        private List<Panel> m_Bars = new List<Panel>();

        private const int m_BarWidth = 20;
        private const int m_BarHighlightWidth = 100;
        private const int m_BarGap = 4;
        private const int m_BarBorder = 4;
        /// <summary>
        /// Milliseconds for the highlight to cross the form one way. A full there-and-back cycle
        /// takes twice this.
        /// </summary>
        private const int m_SweepTime = 1000;
        private Color m_BarIdleColour = SystemColors.Control;
        private Color m_BarHighlightColour = Color.Orange;
        /// <summary>
        /// Environment.TickCount when the constructor ran. The sweep phase is measured from it.
        /// </summary>
        private int m_StartTime;

        private System.ComponentModel.IContainer components;

        public static object Show(string message, string title, ThreadJob thread_job, bool topmost)
        {
            BusyForm busy_form = new BusyForm(message, title, thread_job, topmost);
            // ShowDialog blocks until TimerTick closes the form, which happens only after the job
            // reports Finished.
            busy_form.ShowDialog();
            busy_form.Dispose();

            return busy_form.m_ThreadJob.Result;
        }

        public static object Show(string message, string title, ThreadJobMain thread_job_main)
        {
            ThreadJob thread_job = new ThreadJob(thread_job_main, null);
            return Show(message, title, thread_job, false);
        }

        public static object Show(string message, string title, ThreadJobMain thread_job_main, object arg)
        {
            ThreadJob thread_job = new ThreadJob(thread_job_main, arg);
            return Show(message, title, thread_job, false);
        }

        /// <summary>
        /// Titled with the product name the library was initialised with.
        /// </summary>
        public static object Show(string message, ThreadJobMain thread_job_main, object arg)
        {
            return Show(message, Registration.ProductName, thread_job_main, arg);
        }

        public static object ShowTopMost(string message, string title, ThreadJobMain thread_job_main, object arg)
        {
            ThreadJob thread_job = new ThreadJob(thread_job_main, arg);
            return Show(message, title, thread_job, true);
        }

        private BusyForm(string message, string title, ThreadJob thread_job, bool topmost)
        {
            InitializeComponent();

            // Set form title
            this.Text = title;

            this.TopMost = topmost;

            // CreateBars reads ClientSize, so it must run after InitializeComponent sets the
            // 438x48 client area.
            CreateBars();

            // The message follows the title, giving a caption of the form "title : message".
            this.Text += " : " + message;

            m_ThreadJob = thread_job;

            m_StartTime = System.Environment.TickCount;

            m_Timer.Interval = 100;
            m_Timer.Tick += new EventHandler(TimerTick);
            m_Timer.Start();

            // The job starts after the timer is running, so even a job that finishes at once is
            // caught by the next tick.
            thread_job.Run();
        }

        private void CreateBars()
        {
            // Each bar takes its width and a gap but the last, so the 438-pixel client width makes
            // 18 bars, 428 pixels in all, and the first bar starts at x = (438 - 428) / 2 = 5.
            int count = (this.ClientSize.Width + m_BarGap) / (m_BarWidth + m_BarGap);
            int x = (this.ClientSize.Width - count * (m_BarWidth + m_BarGap) + m_BarGap) / 2;

            for (int i = 0; i < count; i++)
            {
                Panel panel = new Panel();
                panel.BackColor = Color.Orange;
                panel.Location = new Point(x, m_BarBorder);
                // Bars fill the height less a 4-pixel border above and below, so 48 - 8 = 40
                // pixels tall.
                panel.Size = new Size(m_BarWidth, this.ClientSize.Height - 2 * m_BarBorder);
                this.Controls.Add(panel);
                m_Bars.Add(panel);

                x += m_BarWidth + m_BarGap;
            }
        }

        private void TimerTick(object sender, EventArgs e)
        {
            // The tick runs on the UI thread, so Close can be called directly, and it ends the
            // modal loop in Show.
            if (m_ThreadJob.Finished)
            {
                m_Timer.Stop();
                this.Close();
                return;
            }

            // t bounces between 0 and m_SweepTime over a 2000 ms cycle. For example, 1300 ms elapsed
            // gives t = 1300, which folds back to 700.
            int t = (System.Environment.TickCount - m_StartTime) % (m_SweepTime * 2);

            if (t > m_SweepTime)
                t = m_SweepTime * 2 - t;

            // Maps t from 0..1000 onto 0..438 pixels. For t = 700, pos = 700 * 438 / 1000 = 306 in
            // integer division.
            int pos = t * this.ClientSize.Width / m_SweepTime;
            foreach (Panel panel in m_Bars)
            {
                // blend is the distance from the bar centre to pos, capped at 100 and scaled to
                // 0..1. A bar centred at 296 gets 10 / 100 = 0.1 and is nearly full orange. Any
                // bar 100 or more pixels away gets 1, the idle colour.
                float blend = Math.Min(Math.Abs(panel.Location.X + panel.Width / 2 - pos), m_BarHighlightWidth);
                blend /= m_BarHighlightWidth;
                panel.BackColor = Color.FromArgb(
                    (int)Lerp(m_BarHighlightColour.R, m_BarIdleColour.R, blend),
                    (int)Lerp(m_BarHighlightColour.G, m_BarIdleColour.G, blend),
                    (int)Lerp(m_BarHighlightColour.B, m_BarIdleColour.B, blend));

            }
        }

        /// <summary>
        /// Linear interpolation: t = 0 gives a and t = 1 gives b.
        /// </summary>
        private static float Lerp(float a, float b, float t)
        {
            return a + (b - a) * t;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            m_Timer.Stop();
            // Removing a fresh delegate instance works because delegates compare equal by target
            // and method.
            m_Timer.Tick -= new EventHandler(TimerTick);
            base.OnClosing(e);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BusyForm));
            this.SuspendLayout();
            // 
            // BusyForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(438, 48);
            this.ControlBox = false;
            this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "BusyForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.UseWaitCursor = true;
            this.ResumeLayout(false);

        }
    }
}
