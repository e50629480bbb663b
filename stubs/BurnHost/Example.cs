// Stand-in for a product's own installer built on AlvoZo: its bootstrapper application (named in
// BurnHost.exe.config and found by the attribute below) and one small MainFormI window: the panel as
// a label, Install / Repair / Uninstall / Cancel buttons and AlvoZo's progress bar. The window runs
// its own WinForms thread (Mono's Dispatcher pumps no window messages) and shows nothing in a quiet
// run.
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using AlvoZo;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

[assembly: BootstrapperApplication(typeof(BurnHost.Example))]

namespace BurnHost
{
	public class Example : AlvoZo.AlvoZo
	{
		public ExampleForm m_Form;

		protected override void Run()
		{
			m_Form = new ExampleForm(Command.Display != Display.None);
			Run(m_Form);
		}
	}

	public class ExampleForm : Form, MainFormI
	{
		public InstallerPanel m_Panel;
		bool m_Visible;
		Label m_PanelLabel = new Label { Dock = DockStyle.Top, Height = 30, Font = new Font(FontFamily.GenericSansSerif, 14) };
		Label m_Info = new Label { Dock = DockStyle.Top, Height = 50 };
		AlvoZo.ProgressBar m_Progress = new AlvoZo.ProgressBar { Dock = DockStyle.Top, Height = 28 };

		public event SetMainFormHandleHandler SetMainFormHandle;
		public event SetWixVariableHandler SetWixVariable;
		public event InstallerEventHandler StartInstall;
		public event InstallerEventHandler StartRepair;
		public event InstallerEventHandler StartUninstall;
		public event InstallerEventHandler Cancelled;
		public event MainformClosedHandler MainFormClosed;

		public ExampleForm(bool visible)
		{
			m_Visible = visible;
			ClientSize = new Size(460, 160);
			FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 34 };
			buttons.Controls.Add(MakeButton("Install", () => StartInstall()));
			buttons.Controls.Add(MakeButton("Repair", () => StartRepair()));
			buttons.Controls.Add(MakeButton("Uninstall", () => StartUninstall()));
			buttons.Controls.Add(MakeButton("Cancel", () => Cancelled()));
			Controls.AddRange(new Control[] { m_Progress, m_Info, m_PanelLabel, buttons });
			HandleCreated += (sender, e) => SetMainFormHandle?.Invoke(Handle);
			FormClosed += (sender, e) => MainFormClosed();
		}

		static Button MakeButton(string text, Action click)
		{
			Button button = new Button { Text = text };
			button.Click += (sender, e) => click();
			return button;
		}

		// Runs on the window's thread once it is shown.
		void Do(Action action)
		{
			try
			{
				if (IsHandleCreated)
					BeginInvoke(action);
				else
					action();
			}
			catch (InvalidOperationException)
			{
				// the window has closed
			}
		}

		void MainFormI.Show()
		{
			if (!m_Visible)
				return;
			ManualResetEvent shown = new ManualResetEvent(false);
			Load += (sender, e) => shown.Set();
			Thread thread = new Thread(() => Application.Run(this));
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			shown.WaitOne();
		}

		void MainFormI.Close()
		{
			Do(Close);
		}

		public void SetVersion(string version)
		{
			Do(() => Text = "MemPro " + version + " Setup");
		}

		public void SetInstallPath(string install_path, string code_install_path)
		{
			Do(() => m_Info.Text = "Install folder: " + install_path);
		}

		public void ShowPanel(InstallerPanel panel)
		{
			m_Panel = panel;
			Do(() => m_PanelLabel.Text = panel.ToString());
		}

		public void SetProgress(ProgressValues progress)
		{
			Do(() => m_Progress.SetValues(progress));
		}

		public void ShowMessage(string message)
		{
			Do(() => m_Info.Text = message);
		}
	}
}
