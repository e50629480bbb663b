using MemProCLR;
using System.Collections.Generic;

namespace MemPro
{
    /// <summary>
    /// Every function of the snapshot's callstacks: its own figures are the allocations it made
    /// itself (frame 0), its total those of every callstack it is on, each counted once.
    /// </summary>
    class FunctionView : SnapshotGridView
    {
        public FunctionView(Snapshot snapshot)
            : base(snapshot, "Functions", "Function", "Own Allocations", "Own Memory", "Total Allocations", "Total Memory")
        {
            foreach (KeyValuePair<int, List<Alloc>> stack in snapshot.AllocsByCallstack)
            {
                string[] symbols = MemProCLR.MemPro.GetCallstack(stack.Key).Symbols;
                long size = Bytes(stack.Value);
                HashSet<string> counted = new HashSet<string>();
                for (int i = 0; i < symbols.Length; ++i)
                {
                    string function = FunctionName(symbols[i]);
                    if (i == 0)
                        AddTo(m_Grid.Rows, function, function, 1, stack.Value.Count, size);
                    if (counted.Add(function))
                        AddTo(m_Grid.Rows, function, function, 3, stack.Value.Count, size);
                }
            }
            SortByMemory(4);
        }
    }
}
