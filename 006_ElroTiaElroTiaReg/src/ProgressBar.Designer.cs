using System.Windows.Forms;

namespace ElroTia.ElroTiaReg
{
	internal delegate void ProgressBarCancelledHandler();
}
