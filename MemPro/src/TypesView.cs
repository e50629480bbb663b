/*
 * Builds the grid once in its constructor. Each callstack's allocation count and bytes go to its
 * type's row and to a child row for its first frame's function, and the rows are then sorted by
 * memory.
 */
using MemProCLR;
using System.Collections.Generic;

namespace MemPro
{
    /// <summary>
    /// The snapshot's live allocations by type (MemPro.UpdateTypeNames), each type with the
    /// functions that allocate it.
    /// </summary>
    class TypesView : SnapshotGridView
    {
        public TypesView(Snapshot snapshot)
            : base(snapshot, "Types", "Type", "Allocations", "Memory")
        {
            foreach (KeyValuePair<int, List<Alloc>> stack in snapshot.AllocsByCallstack)
            {
                Callstack callstack = MemProCLR.MemPro.GetCallstack(stack.Key);
                long size = Bytes(stack.Value);
                // Callstacks without a type name share one "Unknown" row.
                BRIVOBEX.Row type = AddTo(m_Grid.Rows, callstack.TypeName ?? "Unknown", null, 1, stack.Value.Count, size);
                if (callstack.Symbols.Length != 0)
                {
                    string function = FunctionName(callstack.Symbols[0]);
                    AddTo(type.Rows, function, function, 1, stack.Value.Count, size);
                }
            }
            SortByMemory(2);
        }
    }
}
