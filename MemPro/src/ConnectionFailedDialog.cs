/*
 * An OK-only dialog, 460 pixels wide, listing what to check when no connection to the app could be
 * made on either port.
 */
using System.Windows.Forms;

namespace MemPro
{
	class ConnectionFailedDialog : DialogForm
	{
		public ConnectionFailedDialog()
			: base("MemPro: Connection failed", 460)
		{
			AddText("MemPro could not connect to the app on either port.\n\n" +
				"Please check that:\n" +
				"  - the app is running and includes the MemPro client library,\n" +
				"  - the app listens on the port set in the MemPro settings (or the secondary port),\n" +
				"  - no firewall blocks the connection,\n" +
				"  - no other MemPro is already connected to the app.", 130);
			AddButtons("OK", DialogResult.OK);
		}
	}
}
