/*
 * Reads every snapshot from the engine into an array when the dialog is built and shows their
 * names in two drop-down lists. Subtract keeps the form open until both lists have a choice. The
 * caller then reads SnapshotA and SnapshotB, which index the array by each list's selection.
 */
using System.Windows.Forms;

namespace MemPro
{
	/// <summary>
	/// Picks two of the session's snapshots to subtract; the last two are chosen at first.
	/// </summary>
	class DiffSnapshotsDialog : DialogForm
	{
		private readonly MemProCLR.Snapshot[] m_Snapshots;
		private readonly ComboBox m_SnapshotA;
		private readonly ComboBox m_SnapshotB;

		public DiffSnapshotsDialog()
			: base("Subtract Snapshots", 400)
		{
			int count = MemProCLR.MemPro.SnapshotCount;
			m_Snapshots = new MemProCLR.Snapshot[count];
			string[] names = new string[count];
			for (int i = 0; i < count; ++i)
			{
				m_Snapshots[i] = MemProCLR.MemPro.GetSnapshot(i);
				names[i] = m_Snapshots[i].Name;
			}
			m_SnapshotA = AddChoice("Snapshot:", names, count - 1);
			// With only one snapshot, both lists start on it. With none, both start at -1, which
			// OnFormClosing catches.
			m_SnapshotB = AddChoice("Minus snapshot:", names, count > 1 ? count - 2 : count - 1);
			AddButtons("Subtract", DialogResult.OK, "Cancel", DialogResult.Cancel);
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			if (DialogResult == DialogResult.OK && (m_SnapshotA.SelectedIndex == -1 || m_SnapshotB.SelectedIndex == -1))
			{
				MessageBox.Show("Please choose two snapshots");
				e.Cancel = true;
			}
			base.OnFormClosing(e);
		}

		public MemProCLR.Snapshot SnapshotA
		{
			get { return m_Snapshots[m_SnapshotA.SelectedIndex]; }
		}

		public MemProCLR.Snapshot SnapshotB
		{
			get { return m_Snapshots[m_SnapshotB.SelectedIndex]; }
		}
	}
}
