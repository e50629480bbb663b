using System.Windows.Forms;

namespace MemPro
{
	/// <summary>
	/// Asks for the address and port of a running program to connect to.
	/// </summary>
	class ConnectDialog : DialogForm
	{
		private readonly TextBox m_IPTextBox;
		private readonly TextBox m_PortTextBox;

		public ConnectDialog(string ip_address, string port)
			: base("Connect", 360)
		{
			m_IPTextBox = AddField("IP address:", ip_address);
			m_PortTextBox = AddField("Port:", port);
			AddButtons("Connect", DialogResult.OK, "Cancel", DialogResult.Cancel);
		}

		public string IPAddress
		{
			get { return m_IPTextBox.Text.Trim(); }
		}

		public string Port
		{
			get { return m_PortTextBox.Text.Trim(); }
		}
	}
}
