/*
 * Shows a warning with the days left only when a verify failed to connect, the registrar is
 * registered with a local server, and at least a day has passed since the last verify; other
 * results show nothing.
 */
using System.Windows.Forms;

using ElroTia.AlraDex;

namespace ElroTia.ElroTiaReg
{
	public class VerifyResultHandler
	{
		public static void Handle(VerifyRegistrationResult result, Registrar registrar)
		{
			if(result == VerifyRegistrationResult.FailedConnect)
			{
				if(registrar.IsRegisteredWithLocalServer && registrar.DaysSinceLastVerify  > 0)
				{
					// has done at least one check, so 
					int days_until_failed = System.Math.Max(0, registrar.MaxVerifyFailDays - registrar.DaysSinceLastVerify);
					// With MaxVerifyFailDays 7 and DaysSinceLastVerify 3 the message says 4 days;
					// at 9 days Max clamps it to 0.
					MessageBox.Show("WARNING: unable to verify registration with license server." +
									"\nFramePro will stop working in " + days_until_failed + " days",
									"FramePro Warning", MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
			}
		}
	}
}
