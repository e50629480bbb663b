using System.Collections.Generic;
using System.Windows.Forms;

namespace MemPro
{
	/// <summary>
	/// The session's snapshots in the order MemPro holds them, so a row index is a snapshot index.
	/// A double click opens the snapshot's call tree; the snapshot context menu and renaming come
	/// from the main window.
	/// </summary>
	class SnapshotListView : UserControl
	{
		public delegate void SelectionChangedHandler();
		public delegate void SnapshotNameChangedHandler(int index, string new_name);

		public event SelectionChangedHandler SelectionChanged;
		public event SnapshotNameChangedHandler SnapshotNameChanged;

		private readonly ListView m_ListView = new ListView();
		private readonly List<MemProCLR.Snapshot> m_Snapshots = new List<MemProCLR.Snapshot>();

		public SnapshotListView()
		{
			m_ListView.Dock = DockStyle.Fill;
			m_ListView.View = View.Details;
			m_ListView.HeaderStyle = ColumnHeaderStyle.Nonclickable;
			m_ListView.Columns.Add("Snapshots", 180);
			m_ListView.FullRowSelect = true;
			m_ListView.HideSelection = false;
			m_ListView.MultiSelect = false;
			m_ListView.LabelEdit = true;
			m_ListView.SelectedIndexChanged += (sender, e) => { if (SelectionChanged != null) SelectionChanged(); };
			m_ListView.AfterLabelEdit += ListViewAfterLabelEdit;
			m_ListView.DoubleClick += (sender, e) => { if (SelectedIndex != -1) MainForm.Inst.ViewSnapshot(m_Snapshots[SelectedIndex]); };
			m_ListView.Resize += (sender, e) => m_ListView.Columns[0].Width = m_ListView.ClientSize.Width;
			if (MainForm.Inst != null)
			{
				m_ListView.ContextMenuStrip = MainForm.Inst.SnapshotContextMenuStrip;
			}
			Controls.Add(m_ListView);
		}

		public void Add(MemProCLR.Snapshot snapshot)
		{
			m_Snapshots.Add(snapshot);
			m_ListView.Items.Add(snapshot.Name);
		}

		public void Clear()
		{
			m_Snapshots.Clear();
			m_ListView.Items.Clear();
		}

		/// <summary>
		/// -1 when nothing is selected; setting -1 or an index out of range clears the selection.
		/// </summary>
		public int SelectedIndex
		{
			get
			{
				return m_ListView.SelectedIndices.Count != 0 ? m_ListView.SelectedIndices[0] : -1;
			}
			set
			{
				if (value >= 0 && value < m_ListView.Items.Count)
				{
					m_ListView.Items[value].Selected = true;
					m_ListView.Items[value].Focused = true;
					m_ListView.EnsureVisible(value);
				}
				else
				{
					m_ListView.SelectedIndices.Clear();
				}
			}
		}

		public void RenameSelectedSnapshot()
		{
			if (SelectedIndex != -1)
			{
				m_ListView.Items[SelectedIndex].BeginEdit();
			}
		}

		private void ListViewAfterLabelEdit(object sender, LabelEditEventArgs e)
		{
			// A cancelled or emptied edit keeps the old name.
			if (string.IsNullOrEmpty(e.Label) || e.Label.Trim().Length == 0)
			{
				e.CancelEdit = true;
				return;
			}
			if (SnapshotNameChanged != null)
			{
				SnapshotNameChanged(e.Item, e.Label.Trim());
			}
		}
	}
}
