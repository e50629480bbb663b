namespace MemPro
{
	/// <summary>
	/// A view of one snapshot. MainForm brings an open view of the same type and snapshot to the
	/// front instead of opening a second one.
	/// </summary>
	interface ISnapshotView
	{
		MemProCLR.Snapshot Snapshot { get; }
	}

	/// <summary>
	/// A view showing memory figures. MainForm calls OnUnitsChanged when the units change; other
	/// views are only refreshed.
	/// </summary>
	interface IMemoryView
	{
		void OnUnitsChanged();
	}
}
