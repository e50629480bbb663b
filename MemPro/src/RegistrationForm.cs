using System.Windows.Forms;

namespace MemPro
{
	/// <summary>
	/// Entering a product key, with the licence library the settings choose: the Registration
	/// library's own form, or the ElroTiaReg registration control for the registrar. The key goes to
	/// that library to check; MemPro stores nothing itself.
	/// </summary>
	class RegistrationForm : DialogForm
	{
		private static bool m_ShowingForm;

		/// <summary>
		/// True while a registration form is open, so the main window holds back its own
		/// registration messages.
		/// </summary>
		public static bool ShowingForm
		{
			get { return m_ShowingForm; }
		}

		public static void ShowForm(Settings settings, bool show_in_taskbar)
		{
			if (m_ShowingForm)
			{
				return;
			}
			m_ShowingForm = true;
			try
			{
				Form form = settings.RegisterUsingElroTiaReg
					? (Form)new RegistrationForm(show_in_taskbar)
					: new Registration.RegistrationForm("", "", show_in_taskbar, Resource1.Icon);
				using (form)
				{
					form.ShowDialog();
				}
			}
			finally
			{
				m_ShowingForm = false;
			}
		}

		private RegistrationForm(bool show_in_taskbar)
			: base("MemPro Registration", 500)
		{
			ShowInTaskbar = show_in_taskbar;
			ElroTia.ElroTiaReg.RegistrationControl control = new ElroTia.ElroTiaReg.RegistrationControl();
			// The control scales itself to the font; the form takes its width.
			ClientSize = new System.Drawing.Size(control.Width + 24, ClientSize.Height);
			ElroTia.AlraDex.Registrar registrar = Program.Registrar;
			string text;
			if (registrar.Registered)
			{
				text = "This software has been successfully registered.\n\nRegistration type: " + registrar.GetCurrentRegisteredKeyType();
			}
			else if (!registrar.TrialExpired)
			{
				text = "This free trial will expire in " + registrar.TrialDaysLeft + " days.\n\nIf you have a registration key please enter it below.";
			}
			else
			{
				text = "This free trial has expired.\n\nPlease enter a registration key to continue using this software.";
			}
			AddText(text, 60);
			control.Location = new System.Drawing.Point(12, 84);
			Controls.Add(control);
			control.Initialise(registrar, "", "", Resource1.Icon);
			AddText("", control.Height);
			AddButtons("Purchase License...", DialogResult.Yes, "Close", DialogResult.Cancel);
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			base.OnFormClosed(e);
			if (DialogResult == DialogResult.Yes)
			{
				Browse(Registration.Registration.PurchaseWebsite);
			}
		}
	}
}
