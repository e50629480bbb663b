using System.Windows.Forms;

namespace MemPro
{
	/// <summary>
	/// Offers a newer version: Yes or No, and whether to stop checking.
	/// </summary>
	class AutoUpdate : DialogForm
	{
		private readonly CheckBox m_DontAskAgain;

		public AutoUpdate()
			: base("MemPro Update", 380)
		{
			AddText("A new version of MemPro is available.\n\nWould you like to download it now?", 56);
			m_DontAskAgain = AddCheck("Don't check for updates again", false);
			AddButtons("Yes", DialogResult.Yes, "No", DialogResult.No);
		}

		public bool DontAskAgain
		{
			get { return m_DontAskAgain.Checked; }
		}
	}
}
