using System.Windows.Forms;

namespace MemPro
{
	/// <summary>
	/// Asks once, after enough use, for the user's opinion. "Later" closes with Retry, which
	/// postpones the form; any other close means it is not shown again.
	/// </summary>
	class FeedbackForm : DialogForm
	{
		private const string m_FeedbackAddress = "mailto:support@examplevendor.example?subject=MemPro%20feedback";

		public FeedbackForm(Settings settings)
			: base("MemPro Feedback", 420)
		{
			AddText("You have used MemPro for " + (settings.UpTime / 3600) + " hours over " + settings.Launches + " sessions.\n\n" +
				"We would love to hear what you think of it, and what would make it better for you.", 70);
			AddButtons("Give Feedback...", DialogResult.OK, "Later", DialogResult.Retry, "No Thanks", DialogResult.Cancel);
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			base.OnFormClosed(e);
			if (DialogResult == DialogResult.OK)
			{
				Browse(m_FeedbackAddress);
			}
		}
	}
}
