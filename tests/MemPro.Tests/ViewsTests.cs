/*
 * Drives MemPro's analysis views through a live main form. MainFormSession starts the form,
 * connects it to a text script of allocations and frees, waits until a snapshot exists and selects
 * the newest one. Each fact then opens a view by calling the form's method by name and checks the
 * grid rows, summary texts or settings the view shows. The shared Script leaves five live
 * allocations totalling 100 + 48 + 48 + 4,000 + 40,000 = 44,196 bytes once f is freed, which is
 * where most figures below come from. Other facts build pages or callstack graphs directly, or
 * call private members by reflection, to test the leak summary, colours and page bar apart from a
 * script.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BRIVOBEX;
using Xunit;

namespace MemPro.Tests
{
    /// <summary>
    /// MemPro as Program.Main starts it past the install check (MemProHarness), connected to the
    /// stand-in playing script, whose last line asks for the snapshot the views show.
    /// </summary>
    sealed class MainFormSession : IDisposable
    {
        /// <summary>
        /// Started in a new folder with the units set to bytes, so memory figures read as "N Bytes"
        /// until CycleToNextUnit changes them.
        /// </summary>
        public readonly MainForm Form = MemProHarness.Start(MemProHarness.NewFolder(), settings => settings.Units = Units.Bytes);

        public MainFormSession(string script)
        {
            MemProHarness.Connect(Form, script);
            // WaitFor keeps calling this until it returns true. Each call selects the latest
            // snapshot if one exists, and the constructor fails the fact if WaitFor returns false.
            Assert.True(MemProHarness.WaitFor(() =>
            {
                if (MemProCLR.MemPro.SnapshotCount != 0)
                    Form.SelectSnapshot(MemProCLR.MemPro.GetSnapshot(MemProCLR.MemPro.SnapshotCount - 1));
                return Form.SelSnapshot != null;
            }));
        }

        public Settings Settings { get { return Form.Settings; } }

        public void Call(string name)
        {
            MemProHarness.Call(Form, name);
        }

        /// <summary>
        /// Single throws if the form holds no control of type T or more than one. So a view opened
        /// twice has to be the same instance for later lookups to work.
        /// </summary>
        public T View<T>() where T : Control
        {
            return MemProHarness.All<T>(Form).Single();
        }

        /// <summary>
        /// Opens a view as its button does and returns it.
        /// </summary>
        public T Show<T>(string show) where T : Control
        {
            Call(show);
            return View<T>();
        }

        public void Dispose()
        {
            // Closes the form when the using block of each fact ends.
            MemProHarness.Close(Form);
        }
    }

    public class ViewsTests
    {
        // Five callstacks: Node::Node from Parse twice and from Render, Load's Config and Texture.
        const string Script =
            "alloc a 100 main>Load>Config::Config\nalloc b 48 main>Parse>Node::Node\nalloc c 48 main>Parse>Node::Node\n" +
            "alloc d 4000 main>Render>Node::Node\nalloc e 40000 main>Load>Texture::Texture\nalloc f 16 main>Parse>Node::Node\nfree f\nwait 100\nsnapshot\n";

        /// <summary>
        /// Each view is expected to hold exactly one HDataGrid directly among its controls; Single
        /// throws otherwise.
        /// </summary>
        static HDataGrid Grid(Control view)
        {
            return view.Controls.OfType<HDataGrid>().Single();
        }

        /// <summary>
        /// Formats each cell as the view shows it, so numbers come back as text such as "44,196
        /// Bytes".
        /// </summary>
        static string[] Texts(Row row)
        {
            return row.Cells.ConvertAll(cell => Cell.TextOf(cell.Value)).ToArray();
        }

        /// <summary>
        /// Matches on the start of the first cell, because a name cell can carry more text after
        /// the name (the Split(' ') in the call-tree fact relies on this too). Single fails on no
        /// match or on two matches.
        /// </summary>
        static Row Find(RowCollection rows, string name)
        {
            return rows.Single(row => ((string)row.Cells[0].Value).StartsWith(name));
        }

        [Fact]
        public void CallTreeAddsEachCallstackToEveryFrameAndFollowsTheUnits()
        {
            using (MainFormSession session = new MainFormSession(Script))
            {
                CallTreeView view = session.Show<CallTreeView>("ShowCallTreeView");
                // Every callstack starts at main, so the tree has one root holding all five
                // allocations and 44,196 bytes.
                Row main = Assert.Single(Grid(view).Rows);
                Assert.Equal(new[] { "5", "44,196 Bytes" }, Texts(main).Skip(1));
                // Sorted by memory, the most first.
                Assert.Equal(new[] { "Load", "Render", "Parse" }, main.Rows.Select(row => ((string)row.Cells[0].Value).Split(' ')[0]));
                // Load gets Config's 100 bytes and Texture's 40,000, making 40,100 bytes from two
                // allocations.
                Assert.Equal(new[] { "2", "40,100 Bytes" }, Texts(main.Rows[0]).Skip(1));
                // Parse's Node::Node counts only b and c, 48 + 48 = 96 bytes; the freed f no
                // longer counts.
                Assert.Equal(new[] { "2", "96 Bytes" }, Texts(Find(Find(main.Rows, "Parse").Rows, "Node::Node")).Skip(1));

                // One step on from bytes gives kilobytes: 44,196 / 1,024 is about 43.2, shown as
                // 43 K.
                session.Call("CycleToNextUnit");
                Assert.Equal("43 K", Cell.TextOf(main.Cells[2].Value));
            }
        }

        [Fact]
        public void FunctionsHaveTheirOwnAndTotalFiguresAndSortByMemoryValue()
        {
            using (MainFormSession session = new MainFormSession(Script))
            {
                HDataGrid grid = Grid(session.Show<FunctionView>("ShowFunctionView"));
                // Node::Node calls nothing, so its own and total figures match: b, c and d give 48
                // + 48 + 4,000 = 4,096 bytes.
                Assert.Equal(new[] { "Node::Node", "3", "4,096 Bytes", "3", "4,096 Bytes" }, Texts(Find(grid.Rows, "Node::Node")));
                // main is in every callstack but allocates nothing itself, so its own figures are
                // 0 while its totals are everything.
                Assert.Equal(new[] { "main", "0", "0 Bytes", "5", "44,196 Bytes" }, Texts(grid.Rows[0]));
                // Parse allocates nothing itself; its total is the 96 bytes of its two Node::Node
                // calls.
                Assert.Equal(new[] { "0", "0 Bytes", "2", "96 Bytes" }, Texts(Find(grid.Rows, "Parse")).Skip(1));

                // By value, not by text ("96" would come after "44,196").
                grid.Sort(4, false);
                // The total-memory column in ascending order: 96, 100, 4,000, 4,096, 40,000,
                // 40,100 and 44,196.
                Assert.Equal(new[] { "Parse", "Config::Config", "Render", "Node::Node", "Texture::Texture", "Load", "main" }, grid.Rows.Select(row => (string)row.Cells[0].Value));
            }
        }

        [Fact]
        public void ButterflyShowsTheCallersAndCalleesOfAFunction()
        {
            using (MainFormSession session = new MainFormSession(Script))
            {
                // The butterfly gives one root row for the function, with Callers and Callees
                // child rows.
                session.Form.OpenButterflyView(session.Form.SelSnapshot, "Node::Node");
                ButterflyView view = session.View<ButterflyView>();
                Row node = Assert.Single(Grid(view).Rows);
                Assert.Equal(new[] { "Node::Node", "3", "4,096 Bytes" }, Texts(node));
                // Render with 4,000 bytes comes before Parse with 96. Node::Node calls nothing, so
                // Callees is empty.
                Assert.Equal(new[] { "Render", "Parse" }, Find(node.Rows, "Callers").Rows.Select(row => row.Tag));
                Assert.Equal(new[] { "2", "96 Bytes" }, Texts(Find(Find(node.Rows, "Callers").Rows, "Parse")).Skip(1));
                Assert.Empty(Find(node.Rows, "Callees").Rows);

                // Another function's butterfly shows in the snapshot's open view.
                session.Form.OpenButterflyView(session.Form.SelSnapshot, "Load");
                // Opening a second function reuses the same view and gives its tab the new
                // function's name.
                Assert.Same(view, session.View<ButterflyView>());
                Assert.Contains(session.Form.SelSnapshot.Name + " Butterfly: Load", MemProHarness.Tabs(session.Form));
                Row load = Assert.Single(Grid(view).Rows);
                // main is Load's only caller, carrying 40,100 bytes from two allocations. The
                // callees run Texture first, with 40,000 bytes ahead of Config's 100.
                Assert.Equal(new[] { "2", "40,100 Bytes" }, Texts(Find(load.Rows, "Callers").Rows.Single()).Skip(1));
                Assert.Equal(new[] { "Texture::Texture", "Config::Config" }, Find(load.Rows, "Callees").Rows.Select(row => row.Tag));
            }
        }

        [Fact]
        public void TypesGroupAllocationsByTheClassThatMadeThem()
        {
            using (MainFormSession session = new MainFormSession(Script))
            {
                HDataGrid grid = Grid(session.Show<TypesView>("ShowTypesView"));
                // Each type is the part of the name before "::". Rows run by memory: Texture
                // 40,000, Node 4,096, Config 100.
                Assert.Equal(new[] { "Texture", "Node", "Config" }, grid.Rows.Select(row => (string)row.Cells[0].Value));
                Row node = grid.Rows[1];
                Assert.Equal(new[] { "3", "4,096 Bytes" }, Texts(node).Skip(1));
                // All of Node's memory comes from its one constructor.
                Assert.Equal(new[] { "Node::Node", "3", "4,096 Bytes" }, Texts(Assert.Single(node.Rows)));
            }
        }

        static LeakSummaryControl Summary(LeakView view)
        {
            // Reads the view's private summary control by field name.
            return MemProHarness.Get<LeakSummaryControl>(view, "m_SummaryControl");
        }

        static void Raise(Control control, string on)
        {
            // Invokes the control's non-public handler that takes an EventArgs, as a click or
            // validation would.
            control.GetType().GetMethod(on, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(EventArgs) }, null).Invoke(control, new object[] { EventArgs.Empty });
        }

        [Fact]
        public void LeakViewFindsTheLeakAndTheGrowthAndItsSettingsChangeTheList()
        {
            // Long waits, so the real time the test takes is nothing beside the program's.
            string script = "alloc table 128 main>Init>Table::Table\nglobal 0 table\nalloc lost 512 main>Load>Leaky::Leaky\n" +
                "repeat 10\nwait 10000\nalloc item# 32 main>Update>Item::Item\nstore table # item#\nend\nsnapshot\n";
            // The 512 bytes of lost are reported as unreferenced. The ten 32-byte items stored
            // into table, 320 bytes, become the suspect once the size heuristic is off.
            using (MainFormSession session = new MainFormSession(script))
            {
                // The full snapshot is what provides the unreferenced figures; without one they
                // read "unknown", as the summary fact below shows.
                session.Call("TakeFullSnapshot");
                LeakView view = session.Show<LeakView>("ShowLeakView");
                LeakSummaryControl summary = Summary(view);
                Assert.Equal(new[] { "MemPro found 1 leak", "1", "1", "512 Bytes" }, new[] { summary.MainMessage, summary.CallstacksWithUnreferencedAllocs, summary.UnreferencedAllocCount, summary.UnreferencedAllocMemory });

                // Without the size heuristic the 32-byte items that grow all session look like a leak.
                MemProHarness.Get<CheckBox>(view, "m_SizeOfAllocCheckBox").Checked = false;
                // Unticking the box updates the setting straight away. The summary is checked only
                // after button1's click.
                Assert.False(session.Settings.LeakViewAllocSizeCheckBox);
                Raise(MemProHarness.Get<Button>(view, "button1"), "OnClick");
                Assert.Equal(new[] { "MemPro found 1 leak and 1 suspect leak", "320 Bytes" }, new[] { summary.MainMessage, summary.SuspectLeakedMemory });
                List<CallstackLeakControl> controls = MemProHarness.Get<List<CallstackLeakControl>>(view, "m_CallstackLeakControls");
                Assert.Equal(2, controls.Count);
                // Calls the first control's ExpandAll delegate. Afterwards every control has to
                // match its desired height, and the second has to sit directly under the first.
                MemProHarness.Get<CallstackLeakControl.ExpandHandler>(controls[0], "ExpandAll")();
                Assert.All(controls, control => Assert.Equal(control.DesiredHeight, control.Height));
                Assert.True(controls[1].Height > 24 && controls[1].Top == controls[0].Bottom);

                TextBox threshold = MemProHarness.Get<TextBox>(view, "m_MinimumSuspectLeakScoreTextBox");
                threshold.Text = "100";
                Raise(threshold, "OnValidated");
                // Typed as 100, the threshold is stored as 1.0. The suspect's score is not above
                // it, so only the leak remains.
                Assert.Equal(1f, session.Settings.MinSuspectedLeakConfidence);
                Assert.Equal("MemPro found 1 leak", summary.MainMessage);

                // An exclude filter typed into the grid's empty row drops the leak.
                HDataGrid exclude = MemProHarness.Get<HDataGrid>(view, "m_ExcludeDataGrid");
                // A new filter is typed into the grid's last, empty row.
                exclude.BeginEdit(exclude.Rows.Last(), 0);
                MemProHarness.Get<TextBox>(exclude, "m_EditBox").Text = "Leaky";
                exclude.EndEdit(true);
                Assert.Equal(new[] { "Leaky" }, session.Settings.LeakViewFilter);
                // A second one goes again with Delete, the key sent where the window's focus is.
                exclude.BeginEdit(exclude.Rows.Last(), 0);
                MemProHarness.Get<TextBox>(exclude, "m_EditBox").Text = "Bar";
                exclude.EndEdit(true);
                // Selects the row holding "Bar", index 1, before Delete is sent to the focused
                // control.
                exclude.SelectedRow = exclude.Rows[1];
                Control focused = MemProHarness.All<Control>(session.Form).Single(control => control.Focused);
                typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(focused, new object[] { new KeyEventArgs(Keys.Delete) });
                Assert.Equal(new[] { "Leaky" }, session.Settings.LeakViewFilter);
                // After the click, the only leak, whose callstack contains Leaky, is excluded.
                Raise(MemProHarness.Get<Button>(view, "button1"), "OnClick");
                Assert.Equal("Congratulations! MemPro did not find any leaks", summary.MainMessage);
            }
        }

        static MemProCLR.CallstackGraph Graph(long unreferenced_count, long unreferenced_size, float confidence, long outstanding)
        {
            // Builds a graph with just these four figures set and the rest left at their defaults.
            return new MemProCLR.CallstackGraph { m_UnreferencedAllocCount = unreferenced_count, m_UnreferencedAllocSize = unreferenced_size, m_SuspectLeakConfidence = confidence, m_OutstandingMemory = outstanding };
        }

        [Fact]
        public void LeakSummaryCountsLeaksAndSuspectsOnceAndSaysSo()
        {
            using (MainFormSession session = new MainFormSession(Script))
            {
                LeakView view = session.Show<LeakView>("ShowLeakView");
                LeakSummaryControl summary = Summary(view);
                // InitialiseSummary is private. Calling it with hand-made graphs tests the
                // counting separately from snapshot analysis.
                Action<MemProCLR.CallstackGraph[]> initialise = graphs => typeof(LeakView).GetMethod("InitialiseSummary", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(view, new object[] { graphs.ToList() });

                initialise(new MemProCLR.CallstackGraph[0]);
                Assert.Equal("Congratulations! MemPro did not find any leaks", summary.MainMessage);

                // A graph with unreferenced allocations is a leak only; a suspect needs more than the threshold (0.5).
                initialise(new[] { Graph(2, 64, 0.9f, 100), Graph(0, 0, 0.9f, 1000), Graph(0, 0, 0.5f, 5000) });
                // The first graph has 2 unreferenced allocations, so it is a leak and not also a
                // suspect despite 0.9. The second has none unreferenced and 0.9 > 0.5, so it is a
                // suspect of 1,000 bytes. The third, at exactly 0.5, is not counted.
                Assert.Equal(new[] { "MemPro found 1 leak and 1 suspect leak", "1", "1,000 Bytes" }, new[] { summary.MainMessage, summary.CallstacksThatLookLikeLeaks, summary.SuspectLeakedMemory });
                // Not a full or shutdown snapshot: the unreferenced figures can't be known.
                Assert.Equal(new[] { "unknown", "unknown", "unknown" }, new[] { summary.CallstacksWithUnreferencedAllocs, summary.UnreferencedAllocCount, summary.UnreferencedAllocMemory });

                // Two graphs with unreferenced allocations and zero confidence count as two leaks.
                initialise(new[] { Graph(1, 8, 0, 8), Graph(3, 24, 0, 24) });
                Assert.Equal("MemPro found 2 leaks", summary.MainMessage);
                // Both 0.6 and 1 exceed 0.5, so the suspect memory is 8 + 24 = 32 bytes.
                initialise(new[] { Graph(0, 0, 0.6f, 8), Graph(0, 0, 1, 24) });
                Assert.Equal(new[] { "MemPro found 2 suspected leaks", "32 Bytes" }, new[] { summary.MainMessage, summary.SuspectLeakedMemory });
            }
        }

        [Fact]
        public void MemoryViewShowsThePagesAndTheAllocationsOnTheSelectedOne()
        {
            using (MainFormSession session = new MainFormSession(Script))
            {
                MemoryView view = session.Show<MemoryView>("ShowMemoryView");
                // Shown again, the open view comes to the front.
                Assert.Same(view, session.Show<MemoryView>("ShowMemoryView"));
                PageBar bar = view.Controls.OfType<PageBar>().Single();
                List<MemProCLR.Page> pages = MemProHarness.Get<List<MemProCLR.Page>>(bar, "m_Pages");
                Assert.Equal(session.Form.SelSnapshot.Pages.Count, pages.Count);
                // The script's first allocation, a, sits at 0x10000000, as the row below shows, so
                // this page is the one the views' allocations are on.
                int heap = pages.FindIndex(page => page.Addr == 0x10000000);
                bar.SetSelPageIndex(heap);
                // The grid lists exactly the selected page's allocations.
                Assert.Equal(pages[heap].Allocs.Count, Grid(view).Rows.Count);
                Row config = Grid(view).Rows[0];
                Assert.Equal(new[] { "0x10000000", "100 Bytes" }, Texts(config).Skip(1));
                // The child rows are Config::Config's callers, innermost first.
                Assert.Equal(new[] { "Load", "main" }, config.Rows.Select(row => row.Tag));
            }
        }

        [Fact]
        public void ColoursGiveEachPageStateItsColourThroughTheFilter()
        {
            EngineSession.Reset();
            // Builds a page that varies only in state, type and usage, and reads back the colour
            // of the solid brush GetBrush returns.
            Func<MemProCLR.PageState, MemProCLR.PageType, int, PageFilter, System.Drawing.Color> colour = (state, type, usage, filter) =>
                ((System.Drawing.SolidBrush)Colours.GetBrush(new MemProCLR.Page(0x1000, state, type, 0, -1, usage), filter)).Color;
            PageFilter all = new PageFilter();
            Assert.Equal(Colours.Free, colour(MemProCLR.PageState.PAGE_FREE, MemProCLR.PageType.MEM_PRIVATE, 0, all));
            Assert.Equal(Colours.Reserved, colour(MemProCLR.PageState.PAGE_RESERVED, MemProCLR.PageType.MEM_PRIVATE, 0, all));
            Assert.Equal(Colours.Image, colour(MemProCLR.PageState.PAGE_COMMITTED, MemProCLR.PageType.MEM_IMAGE, 0, all));
            // A usage of 2,048 blends halfway from Committed to Allocated, which puts a full page
            // at 4,096. A usage of 8,192, more than a page, shows red.
            Assert.Equal(Utils.Lerp(Colours.Committed, Colours.Allocated, 0.5f), colour(MemProCLR.PageState.PAGE_COMMITTED, MemProCLR.PageType.MEM_PRIVATE, 2048, all));
            Assert.Equal(System.Drawing.Color.Red, colour(MemProCLR.PageState.PAGE_COMMITTED, MemProCLR.PageType.MEM_PRIVATE, 8192, all));
            // With a filter flag off, the page falls back: a hidden image or hidden allocated page
            // shows Committed, and hidden committed memory shows Reserved.
            Assert.Equal(Colours.Committed, colour(MemProCLR.PageState.PAGE_COMMITTED, MemProCLR.PageType.MEM_IMAGE, 0, new PageFilter { m_ShowImage = false }));
            Assert.Equal(Colours.Committed, colour(MemProCLR.PageState.PAGE_COMMITTED, MemProCLR.PageType.MEM_PRIVATE, 4096, new PageFilter { m_ShowAllocated = false }));
            Assert.Equal(Colours.Reserved, colour(MemProCLR.PageState.PAGE_COMMITTED, MemProCLR.PageType.MEM_PRIVATE, 4096, new PageFilter { m_ShowCommitted = false }));
            // A null page gets gray.
            Assert.Equal(System.Drawing.Color.Gray, ((System.Drawing.SolidBrush)Colours.GetBrush(null, all)).Color);
        }

        [Fact]
        public void PageBarMapsPixelsToPagesAndScrollsToPageAddresses()
        {
            // Before Initialise the bar takes the mouse and the arrow keys.
            PageBar unset = new PageBar();
            MemProHarness.Call(unset, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, 20, 30, 0));
            MemProHarness.Call(unset, "ProcessDialogKey", Keys.Right);

            List<MemProCLR.Page> pages = Enumerable.Range(0, 10).Select(i => new MemProCLR.Page(0x10000000 + (ulong)i * 4096, MemProCLR.PageState.PAGE_COMMITTED, MemProCLR.PageType.MEM_PRIVATE, 0, -1, 0)).ToList();
            // At 8 pixels a page, 41 pixels show five whole pages and part of a sixth, counted as
            // 6 visible.
            PageBar bar = new PageBar { Size = new System.Drawing.Size(41, 60) };
            bar.Initialise(null, pages, new PageFilter());
            List<int> selected = new List<int>();
            bar.PageSelected += index => selected.Add(index);
            Assert.Equal(6, bar.VisiblePageCount);

            bar.ScrollToPageIndex(3);
            // Page 3 starts 3 × 4,096 = 0x3000 above the first page.
            Assert.Equal(0x10003000ul, bar.ScrollAddr);
            // Pixel 20 past a scroll of 3 pages (24 pixels) is on page 5.
            typeof(PageBar).GetMethod("OnMouseDown", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(bar, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 20, 30, 0) });
            bar.SetSelPageIndex(5);
            bar.SetSelPageIndex(-4);
            bar.SetSelPageIndex(99);
            // Four selections raise three events, so one of the two selections of page 5 raises
            // nothing. Out-of-range indexes clamp: -4 to 0 and 99 to 9.
            Assert.Equal(new[] { 5, 0, 9 }, selected);

            bar.ScrollToPageIndex(20);
            // Scrolling past the end stops at the last page, index 9.
            Assert.Equal(0x10009000ul, bar.ScrollAddr);
        }

        [Fact]
        public void VMemViewSumsTheHeapsOfEachKind()
        {
            using (MainFormSession session = new MainFormSession(Script))
            {
                HDataGrid grid = Grid(session.Show<VMemView>("ShowVMemView"));
                Assert.Equal(new[] { "Internal", "Page", "FSA", "Coalesce", "Large" }, grid.Rows.Select(row => (string)row.Cells[0].Value));
                // Coalesce holds 100 + 48 + 48 + 4,000 = 4,196 bytes, and Large holds the
                // 40,000-byte texture.
                Assert.Equal("4,196 Bytes", Cell.TextOf(grid.Rows[3].Cells[1].Value));
                Assert.Equal("40,000 Bytes", Cell.TextOf(grid.Rows[4].Cells[1].Value));
            }
        }

        [Fact]
        public void RewindViewStepsThroughTheAllocationsAndFreesInARange()
        {
            // g takes the address f frees at the same time: the free comes first, as recorded.
            using (MainFormSession session = new MainFormSession(Script.Replace("free f\n", "free f\nalloc g 16 main>Load>Config::Config\n")))
            {
                RewindView view = session.Show<RewindView>("ShowRewindView");
                HDataGrid grid = Grid(view);
                TrackBar track_bar = view.Controls.OfType<TrackBar>().Single();
                // One step per event: the seven allocations a to g plus the free of f make 8.
                Assert.Equal(8, track_bar.Maximum);
                // At the last step six allocations are live, the same count the snapshot holds.
                Assert.Equal(6, grid.Rows.Count);
                Assert.Equal(6, session.Form.SelSnapshot.AllocsByCallstack.Values.Sum(allocs => allocs.Count));
                // One step back undoes the allocation of g, one more the free of f.
                track_bar.Value = 7;
                Assert.Equal(5, grid.Rows.Count);
                track_bar.Value = 6;
                Assert.Equal(6, grid.Rows.Count);
                track_bar.Value = 1;
                // At step 1 only a exists, at 0x10000000 with 100 bytes.
                Assert.Equal(new[] { "0x10000000", "100 Bytes" }, Texts(Find(grid.Rows, "Config::Config")).Skip(1).Take(2));
                Assert.Single(grid.Rows);

                // The range starts at a's address, so a's row is the one that stays.
                view.SetRange("0x10000000", "0x10000070");
                Assert.Equal("0x10000000", Texts(Assert.Single(grid.Rows))[1]);
            }
        }
    }
}
