using MemProCLR;
using System.Collections.Generic;

namespace MemPro
{
    /// <summary>
    /// One function of a snapshot: its row holds its total, and under it the functions that call
    /// it and the functions it calls, each with the allocations of the callstacks they share with
    /// it. Opening another function from here shows that function in this view.
    /// </summary>
    class ButterflyView : SnapshotGridView
    {
        private string m_Function;

        public ButterflyView(Snapshot snapshot, string function)
            : base(snapshot, "Butterfly", "Function", "Allocations", "Memory")
        {
            SetFunction(function);
        }

        public void SetFunction(string function)
        {
            m_Function = function;
            Text = m_Title.Text = m_Snapshot.Name + " Butterfly: " + function;
            m_Grid.Rows.Clear();
            BRIVOBEX.Row callers = new BRIVOBEX.Row("Callers");
            BRIVOBEX.Row callees = new BRIVOBEX.Row("Callees");
            BRIVOBEX.Row total = AddTo(m_Grid.Rows, function, null, 1, 0, 0);
            total.Rows.Add(callers);
            total.Rows.Add(callees);
            foreach (KeyValuePair<int, List<Alloc>> stack in m_Snapshot.AllocsByCallstack)
            {
                // Frame 0 is the allocating function, so a frame's caller is the next one.
                List<string> frames = new List<string>(System.Array.ConvertAll(MemProCLR.MemPro.GetCallstack(stack.Key).Symbols, FunctionName));
                if (!frames.Contains(function))
                    continue;
                long size = Bytes(stack.Value);
                AddTo(m_Grid.Rows, function, null, 1, stack.Value.Count, size);
                // A recursive callstack counts once for each function next to this one.
                HashSet<string> caller_names = new HashSet<string>();
                HashSet<string> callee_names = new HashSet<string>();
                for (int i = 0; i < frames.Count; ++i)
                {
                    if (frames[i] != function)
                        continue;
                    if (i + 1 < frames.Count && caller_names.Add(frames[i + 1]))
                        AddTo(callers.Rows, frames[i + 1], frames[i + 1], 1, stack.Value.Count, size);
                    if (i > 0 && callee_names.Add(frames[i - 1]))
                        AddTo(callees.Rows, frames[i - 1], frames[i - 1], 1, stack.Value.Count, size);
                }
            }
            total.Expanded = true;
            callers.Expanded = true;
            callees.Expanded = true;
            SortByMemory(2);
        }

        public string Function { get { return m_Function; } }

        protected override void OpenButterflyView()
        {
            if (m_Grid.SelectedRow != null && m_Grid.SelectedRow.Tag is string)
                SetFunction((string)m_Grid.SelectedRow.Tag);
        }
    }
}
