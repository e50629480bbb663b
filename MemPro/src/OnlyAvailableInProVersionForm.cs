/*
 * A fixed notice that a feature needs the Professional version. Closing it with Purchase, which
 * returns DialogResult.Yes, opens the purchase website once the form has closed.
 */
using System.Windows.Forms;

namespace MemPro
{
	class OnlyAvailableInProVersionForm : DialogForm
	{
		public OnlyAvailableInProVersionForm()
			: base("MemPro", 380)
		{
			AddText("This feature is only available in the Professional version of MemPro.", 36);
			AddButtons("Purchase...", DialogResult.Yes, "OK", DialogResult.Cancel);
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
