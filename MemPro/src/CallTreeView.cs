using MemProCLR;
using System.Collections.Generic;

namespace MemPro
{
    /// <summary>
    /// The snapshot's live allocations as a tree of callstack frames from the outermost caller in:
    /// each frame's row holds the allocations of every callstack that passes through it.
    /// </summary>
    class CallTreeView : SnapshotGridView
    {
        public CallTreeView(Snapshot snapshot, Settings settings)
            : base(snapshot, "Call Tree", "Function", "Allocations", "Memory")
        {
            foreach (KeyValuePair<int, List<Alloc>> stack in snapshot.AllocsByCallstack)
            {
                Callstack callstack = MemProCLR.MemPro.GetCallstack(stack.Key);
                callstack.Reverse();
                long size = Bytes(stack.Value);
                BRIVOBEX.RowCollection rows = m_Grid.Rows;
                foreach (string symbol in callstack.Symbols)
                    rows = AddTo(rows, symbol, FunctionName(symbol), 1, stack.Value.Count, size).Rows;
            }
            SortByMemory(2);
        }
    }
}
