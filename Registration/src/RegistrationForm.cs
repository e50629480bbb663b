/*
 * A Windows Forms dialog that shows the product's registration or trial status and lets the user
 * submit an email and registration key. A submit event from the embedded registration control
 * reaches SubmitButtonClicked. That handler passes a VerifyRegArgs object and VerifyRegistration
 * to BusyForm.Show. VerifyRegistration writes its outcome into that same object, and the handler
 * then reads it to choose a message box. A key that passes verification is stored either through a
 * caller-supplied callback or through Registration.SetRegistryRegKey.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;


namespace Registration
{
	public class RegistrationForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Returns a result and may set error by ref. VerifyRegistration passes
		/// VerifyRegArgs.m_Error straight through, so the callback can replace the message shown to
		/// the user.
		/// </summary>
		public delegate RegVerifyResult RegisterCallback(string email, string reg_key, ref string error);

		/// <summary>
		/// Stays null when the four-argument constructor is used, which makes VerifyRegistration
		/// fall back to Registration.SetRegistryRegKey.
		/// </summary>
		private RegisterCallback m_SetRegistryKeyFn = null;

		/// <summary>
		/// Forwards to the full constructor with no storage callback.
		/// </summary>
		public RegistrationForm(string email, string reg_key, bool show_in_taskbar, Icon icon)
			: this(email, reg_key, show_in_taskbar, icon, null)
		{
		}

		// multiple constructors
		public RegistrationForm(string email, string reg_key, bool show_in_taskbar, Icon icon, RegisterCallback set_reg_key_callback)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			//
			// Set the icon for this form
			//
			this.Icon = icon;

			// My Construction
			Text = Registration.ProductName + " Registration";
			ShowInTaskbar = show_in_taskbar;

			m_SetRegistryKeyFn = set_reg_key_callback;

			// Pre-fills the entry fields from the values the caller passed in.
			m_RegControl.SetInitialValues(email, reg_key);

			string text = null;
			// The status text is chosen in priority order: registered first, then a valid trial
			// count, then neither.
			if (Registration.Registered)
			{
				text = "This software has been successfully registered.\n\n";
				text += "Registration type: " + Registration.RegType;

				// Trims 170 pixels off the bottom. The client height drops from 445 to 275, so the
				// separator, purchase text and purchase button, which start at y 289, no longer
				// show.
				Size = new Size(Size.Width, Size.Height - 170);
			}
			else if (Demo.DaysLeftValid)
			{
				// A count of zero or less counts as expired. For example, 3 gives "expire in 3
				// days".
				if (Demo.DaysLeft > 0)
				{
					text = "This free trial will expire in " + Demo.DaysLeft + " days.\n\n";
					text += "If you have a registration key please enter it below";
				}
				else
				{
					text = "This free trial has expired\n\n";
					text += "Please enter a registration key to continue using this software.";
				}
			}
			else
			{
				// Used when the product is neither registered nor has a valid trial count.
				text = "\n\n";
				text += "Please enter a registration key to continue using this software.";
			}

			m_TextBox1.Text = text;
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			String email = m_RegControl.EMail;
			String key = m_RegControl.Key;

			base.OnClosing(e);
		}

		/// <summary>
		/// Handles the control's SubmitButtonClicked event, which InitializeComponent wires up.
		/// </summary>
		void SubmitButtonClicked()
		{
			String reg_key = m_RegControl.Key;

			// The handler shares this object with VerifyRegistration. m_Result holds its default,
			// Passed, until VerifyRegistration assigns it, and it is read right after
			// BusyForm.Show returns.
			VerifyRegArgs args = new VerifyRegArgs();
			args.m_RegKey = reg_key;
			args.m_EMail = m_RegControl.EMail;

			// Now verify the registration key
			BusyForm.Show("Verifying registration key...", "ElroTia Software",
			  new BRIVOBEXCoreCLR.ThreadJobMain(VerifyRegistration), args);

			RegVerifyResult result = args.m_Result;
			switch (result)
			{
				// Only Passed and ProblemWritingToRegistry close the form. Every other outcome
				// leaves it open so the user can try again.
				case RegVerifyResult.Passed:
					{
						MessageBox.Show(Registration.ProductName + " has been sucessfully registered", "Registration Success!");
						Close();
					} break;
				case RegVerifyResult.ProblemWritingToRegistry:
					{
						MessageBox.Show("There was a problem storing the license key in your registry.\n" +
								"Please contact support@elrotiasoftware.example for support.", Registration.ProductName + " Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
						Close();
					} break;
				case RegVerifyResult.LimitExceeded:
					{
						MessageBox.Show("Activation limit exceeded.\n\n" +
							"This registration key has already been activated for 2 machines.\n\n" +
							"Please contact support@elrotiasoftware.example to unregister one of the old machines.", "Error");
					} break;
				case RegVerifyResult.FailedToConnect:
					{
						String message = "There was a problem verifying the registration key. Failed to connect to the elrotia server." +
							"To resolve this issue:\n\n";
						message += "* Check your internet connection.\n";
						message += "* Try rebooting your PC.\n";
						message += "* Make sure that your anti-virus software isn't blocking outgoing connections for " + Registration.ProductName + ".\n";
						message += "* check that you can access this page in your browser: https://www.elrotiasoftware.example/registration/machine_id_v2.php";
						
						message += "\n\n" + Registration.ProductName + " uses an HttpWebRequest to post details to a php form. As long as you can see the php page in your browser " + Registration.ProductName + " should be able to connect.";

						MessageBox.Show(message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
					} break;
				// Failed and any unlisted value log the numeric result. They also append the error
				// text from the verification or storage step when one was set.
				case RegVerifyResult.Failed:
				default:
					{
						BRIVOBEXCoreCLR.Log.WriteLine("VerifyRegistration Result: " + (int)args.m_Result);

						String message = "There was a problem registering " + Registration.ProductName + ", please check your registration key and try again.";
						if (args.m_Error != null)
						{
							message += "\n" + args.m_Error;
						}
						MessageBox.Show(message, Registration.ProductName + " registration error");
					} break;
			}

		}

		/// <summary>
		/// Checks the key with Registration.SubmitRegistrationKey and stores it only if that check
		/// passed. The storage outcome then replaces m_Result, so a passed check followed by a
		/// failed store ends as Failed in the fallback path, or as whatever the callback returns.
		/// Always returns null, because the result travels in args.
		/// </summary>
		object VerifyRegistration(object args, BRIVOBEXCoreCLR.ThreadJobContext context)
		{

			VerifyRegArgs vargs = (VerifyRegArgs)args;

			BRIVOBEXCoreCLR.Log.WriteLine("VerifyRegistration");
			BRIVOBEXCoreCLR.Log.WriteLine("email: " + vargs.m_EMail);
			// Logs only whether the key is empty, never the key itself.
			BRIVOBEXCoreCLR.Log.WriteLine("key: " + (string.IsNullOrEmpty(vargs.m_RegKey) ? "<empty>" : "<hidden>"));
			vargs.m_Result = Registration.SubmitRegistrationKey(vargs.m_EMail, vargs.m_RegKey, ref vargs.m_Error);

			BRIVOBEXCoreCLR.Log.WriteLine("SubmitRegistrationKey result: " + (int)vargs.m_Result);

			if (vargs.m_Result == RegVerifyResult.Passed)
			{
				if (m_SetRegistryKeyFn != null)
				{
					vargs.m_Result = m_SetRegistryKeyFn(vargs.m_EMail, vargs.m_RegKey, ref vargs.m_Error);
					BRIVOBEXCoreCLR.Log.WriteLine("m_SetRegistryKeyFn returned " + (int)vargs.m_Result);
				}
				else
				{
					// The fallback reads email and key from the control again instead of from
					// vargs.
					vargs.m_Result = Registration.SetRegistryRegKey(m_RegControl.EMail, m_RegControl.Key, ref vargs.m_Error) ? RegVerifyResult.Passed : RegVerifyResult.Failed;
					BRIVOBEXCoreCLR.Log.WriteLine("Registration.SetRegistryRegKey " + (int)vargs.m_Result);
				}
			}

			return null;
		}


		/// <summary>
		/// Carries inputs and outputs between the click handler and VerifyRegistration. m_Error is
		/// passed by ref to both the verification and the storage step, so the later step can
		/// overwrite an earlier message.
		/// </summary>
		private class VerifyRegArgs
		{
			public String m_EMail;
			public String m_RegKey;
			public string m_Error;
			public RegVerifyResult m_Result;
		}


		public string EMail { get { return m_RegControl.EMail; } }
		public string RegKey { get { return m_RegControl.Key; } }


		/////////////////////////////////////////////////////////////////////
		// Cleanup any resources being used.
		protected override void Dispose(bool disposing)
		{
			// The designer container is disposed only on explicit disposal, not during
			// finalization.
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		// Required designer variable.
		private System.ComponentModel.IContainer components = null;
		private RichTextBox m_TextBox2;
		private RichTextBox m_TextBox1;
		private Panel panel1;
		private Button button1;
		private RegistrationControl m_RegControl;

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			m_TextBox2 = new RichTextBox();
			m_TextBox1 = new RichTextBox();
			panel1 = new Panel();
			button1 = new Button();
			m_RegControl = new RegistrationControl();
			SuspendLayout();
			// 
			// m_TextBox2
			// 
			m_TextBox2.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			m_TextBox2.BorderStyle = BorderStyle.None;
			m_TextBox2.Enabled = false;
			m_TextBox2.Font = new Font("Microsoft Sans Serif", 15.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			m_TextBox2.Location = new Point(12, 300);
			m_TextBox2.Name = "m_TextBox2";
			m_TextBox2.ReadOnly = true;
			m_TextBox2.Size = new Size(472, 64);
			m_TextBox2.TabIndex = 19;
			m_TextBox2.Text = "To continue using this product please purchase a license key.";
			// 
			// m_TextBox1
			// 
			m_TextBox1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			m_TextBox1.BackColor = System.Drawing.SystemColors.ButtonFace;
			m_TextBox1.BorderStyle = BorderStyle.None;
			m_TextBox1.Enabled = false;
			m_TextBox1.Font = new Font("Microsoft Sans Serif", 15.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			m_TextBox1.Location = new Point(12, 12);
			m_TextBox1.Name = "m_TextBox1";
			m_TextBox1.ReadOnly = true;
			m_TextBox1.Size = new Size(472, 107);
			m_TextBox1.TabIndex = 32;
			m_TextBox1.Text = "\n\nIf you have a registration key please enter it below:";
			// 
			// panel1
			// 
			panel1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			panel1.BorderStyle = BorderStyle.Fixed3D;
			panel1.Location = new Point(12, 289);
			panel1.Name = "panel1";
			panel1.Size = new Size(472, 5);
			panel1.TabIndex = 38;
			// 
			// button1
			// 
			button1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			button1.Font = new Font("Microsoft Sans Serif", 15.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			button1.Location = new Point(12, 364);
			button1.Name = "button1";
			button1.Size = new Size(472, 55);
			button1.TabIndex = 44;
			button1.Text = "Purchase License...";
			button1.UseVisualStyleBackColor = true;
			button1.Click += PurchaseLicenseButtonClicked;
			// 
			// m_RegControl
			// 
			m_RegControl.Location = new Point(12, 125);
			m_RegControl.Name = "m_RegControl";
			m_RegControl.Size = new Size(474, 141);
			m_RegControl.TabIndex = 45;
			m_RegControl.SubmitButtonClicked += SubmitButtonClicked;

			// 
			// RegistrationForm
			// 
			AutoScaleDimensions = new SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			ClientSize = new Size(496, 445);
			Controls.Add(m_RegControl);
			Controls.Add(button1);
			Controls.Add(panel1);
			Controls.Add(m_TextBox1);
			Controls.Add(m_TextBox2);
			FormBorderStyle = FormBorderStyle.FixedSingle;
			Margin = new Padding(2, 2, 2, 2);
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "RegistrationForm";
			StartPosition = FormStartPosition.CenterScreen;
			Text = "Product Registration";
			ResumeLayout(false);
		}

		/// <summary>
		/// Hands Registration.PurchaseWebsite to Process.Start.
		/// </summary>
		private void PurchaseLicenseButtonClicked(object sender, EventArgs e)
		{
			System.Diagnostics.Process.Start(Registration.PurchaseWebsite);
		}

		#endregion
	}
}
