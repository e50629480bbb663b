/*
 * Runs the MemProCLR engine's callstack leak analysis over sessions recorded through EngineSession
 * and checks the graphs it fills in. Graphs resets progress, asks the engine for graphs with a
 * minimum score, name filters and LeakFlags, and asserts that the task finished. BySize then picks
 * a graph by the size of its first allocation. One test reads a sample and captures a full memory
 * snapshot to check reachability and filtering. Another checks how each scoring flag reweights
 * m_SuspectLeakConfidence, and the last checks pages, virtual memory statistics and history after
 * a scripted heap.
 */
using System;
using System.Collections.Generic;
using MemProCLR;
using MemProCLR.MemProVMemStats;
using Xunit;

namespace MemPro.Tests
{
    public class EngineLeakTests
    {
        static List<CallstackGraph> Graphs(Snapshot snapshot, LeakFlags flags, float min_score = 0, params string[] filters)
        {
            List<CallstackGraph> graphs = new List<CallstackGraph>();
            // Resetting first means ProgressFinished reflects only this call.
            MemProCLR.MemPro.ResetProgress();
            MemProCLR.MemPro.GetCallstackLeakGraphs(snapshot, graphs, min_score, new List<string>(filters), flags);
            Assert.True(MemProCLR.MemPro.ProgressFinished);
            return graphs;
        }

        static CallstackGraph BySize(List<CallstackGraph> graphs, ulong size)
        {
            // Returns null when no graph's first allocation has this size. Tests use that to
            // assert a graph was filtered out.
            return graphs.Find(graph => graph.Allocs[0].m_Size == size);
        }

        [Fact]
        public void FullSnapshotFindsTheLeakAndScoresGrowthAboveSteady()
        {
            // With false the session returns as soon as the program sends its snapshot, instead of
            // waiting for it to close.
            using (new EngineSession(EngineSession.Sample("leaks.txt"), false))
            {
                // With ms -1 and capture true, the snapshot holds memory contents. Snapshot 0,
                // made without capture, holds none.
                Snapshot snapshot = MemProCLR.MemPro.GetSnapshot(EngineSession.Snapshot(-1, true));
                Assert.True(snapshot.ContainsMemorySnapshot);
                Assert.False(MemProCLR.MemPro.GetSnapshot(0).ContainsMemorySnapshot);
                string error = null;
                MemProCLR.MemPro.UpdateSymbols(ref error);

                // Only one graph has unreferenced allocations, and it is first in the list with
                // 512 such bytes.
                List<CallstackGraph> graphs = Graphs(snapshot, LeakFlags.MarkReachable);
                Assert.Equal(512, graphs[0].m_UnreferencedAllocSize);
                Assert.Equal(1, graphs.FindAll(graph => graph.m_UnreferencedAllocCount != 0).Count);
                // The 32-byte callstack, with 10 allocations outstanding, must score higher than
                // the 256-byte one.
                Assert.True(BySize(graphs, 32).m_SuspectLeakConfidence > BySize(graphs, 256).m_SuspectLeakConfidence);
                Assert.Equal(10, BySize(graphs, 32).m_OutstandingAllocCount);

                // The Leaky filter removes the 512-byte graph. A minimum score of 0.5 removes the
                // 256-byte one. Without MarkReachable, the unreferenced count stays 0.
                Assert.Null(BySize(Graphs(snapshot, LeakFlags.MarkReachable, 0, "Leaky"), 512));
                Assert.Null(BySize(Graphs(snapshot, LeakFlags.MarkReachable, 0.5f), 256));
                Assert.Equal(0, Graphs(snapshot, LeakFlags.None)[0].m_UnreferencedAllocCount);
            }
        }

        [Fact]
        public void EachScoringFlagChangesTheScore()
        {
            // Burst allocates once at the start. Then five rounds 100 ms apart each add one
            // allocation on the Uniform, Big and Decel stacks. Five more rounds add only Uniform
            // and Big, so Decel stops growing halfway.
            string script = EngineSession.Script(
                "alloc burst 16 main>Burst\n" +
                "repeat 5\nwait 100\nalloc u# 16 main>Uniform\nalloc big# 65536 main>Big\nalloc dec# 16 main>Decel\nend\n" +
                "repeat 5\nwait 100\nalloc v# 16 main>Uniform\nalloc large# 65536 main>Big\nend\nwait 50\nclose\n");
            using (new EngineSession(script))
            {
                Snapshot snapshot = MemProCLR.MemPro.GetSnapshot(EngineSession.Snapshot());
                // The graph is picked by first allocation size and outstanding count together,
                // because 16 bytes appears on three stacks.
                Func<LeakFlags, ulong, int, float> score = (flags, size, count) => Graphs(snapshot, flags).Find(graph => graph.Allocs[0].m_Size == size && graph.m_OutstandingAllocCount == count).m_SuspectLeakConfidence;
                // Uniform growth (16 and 65536 bytes, 10 each), growth that stops halfway (5), one early burst (1).
                Assert.Equal(new[] { 1f, 1f, 0.5f, 0.1f }, new[] { score(LeakFlags.None, 16, 10), score(LeakFlags.None, 65536, 10), score(LeakFlags.None, 16, 5), score(LeakFlags.None, 16, 1) });
                // AdjustForDeceleration drops the halted stack from 0.5 to 0 and leaves steady
                // growth at 1.
                Assert.Equal(0f, score(LeakFlags.AdjustForDeceleration, 16, 5));
                Assert.Equal(1f, score(LeakFlags.AdjustForDeceleration, 16, 10));
                // AdjustForAgeDistribution halves the halted stack's 0.5 to 0.25 and cuts the
                // early burst's 0.1 to about 0.025, compared to three decimals. Uniform growth
                // stays at 1.
                Assert.Equal(0.25f, score(LeakFlags.AdjustForAgeDistribution, 16, 5));
                Assert.Equal(0.025f, score(LeakFlags.AdjustForAgeDistribution, 16, 1), 3);
                Assert.Equal(1f, score(LeakFlags.AdjustForAgeDistribution, 16, 10));
                // AdjustForSizeOfAlloc keeps the 65536-byte stack at 1 and lowers the equally
                // growing 16-byte stack to 0.25, which puts the large stack first.
                Assert.Equal(new[] { 1f, 0.25f }, new[] { score(LeakFlags.AdjustForSizeOfAlloc, 65536, 10), score(LeakFlags.AdjustForSizeOfAlloc, 16, 10) });
                Assert.Equal(65536ul, Graphs(snapshot, LeakFlags.AdjustForSizeOfAlloc)[0].Allocs[0].m_Size);
            }
        }

        [Fact]
        public void PagesStatsAndHistoryFollowTheHeap()
        {
            // After a is freed, b and c are the only live allocations.
            string script = EngineSession.Script("alloc a 100 main>A\nalloc b 5000 main>B\nalloc c 40000 main>C\nfree a\nsnapshot\nclose\n");
            using (EngineSession session = new EngineSession(script))
            {
                // The 16-page image, a 64 KB region with b on its first two pages, c's own 64 KB region.
                List<Page> pages = MemProCLR.MemPro.GetSnapshot(session.RemoteIndex).Pages;
                Assert.Equal(48, pages.Count);
                Assert.Equal(16, pages.FindAll(page => page.Type == PageType.MEM_IMAGE).Count);
                // Of the 16 heap pages, b commits 2, leaving 14 reserved. c's 40000 bytes commit
                // 10 of its 16 pages (40960 bytes), leaving 6. That gives 14 + 6 = 20.
                Assert.Equal(20, pages.FindAll(page => page.State == PageState.PAGE_RESERVED).Count);
                Page first = pages.Find(page => page.Addr == 0x10000000);
                // b's 5000 bytes split as 3984 on the first page and 1016 on the next. So b starts
                // 112 bytes (0x70) into the region, after the space a had, and the history range
                // set later begins exactly at b.
                Assert.Equal(new ulong[] { 5000, 3984, 1016 }, new[] { Assert.Single(first.Allocs).Size, first.Usage, pages[pages.IndexOf(first) + 1].Usage });
                Assert.True(MemProCLR.MemPro.HasPageData && MemProCLR.MemPro.Profiling64BitApp);

                // The last statistics count b in the first coalesce heap: 5000 used, 8 of overhead
                // and one 64 KB region reserved. c's 40000 bytes count in the first large heap.
                VMemStats stats = MemProCLR.MemPro.GetVMemStats(MemProCLR.MemPro.VMemStatsCount - 1);
                Assert.Equal(new ulong[] { 5000, 8, 65536 }, new[] { stats.m_CoalesceHeaps[0].m_Stats.m_Used, stats.m_CoalesceHeaps[0].m_Stats.m_Overhead, stats.m_CoalesceHeaps[0].m_Stats.m_Reserved });
                Assert.Equal(40000ul, stats.m_LargeHeaps[0].m_Stats.m_Used);

                using (History history = MemProCLR.MemPro.GetHistory(0x10000000, 0x10010000))
                {
                    Assert.Equal(new ulong[] { 100, 5000 }, history.Allocs.ConvertAll(alloc => alloc.Size));
                    // The one event whose value is true lies at a's address.
                    Assert.Equal(0x10000000ul, Assert.Single(history.Events, e => e.Value).Key.Addr);
                    // Narrowing the range on the engine changes what the already open History
                    // returns: only b, from 0x10000070 on, and no event with a true value.
                    MemProCLR.MemPro.SetHistoryRange(0x10000070, ulong.MaxValue);
                    Assert.Equal(5000ul, Assert.Single(history.Allocs).Size);
                    Assert.DoesNotContain(history.Events, e => e.Value);
                }
            }
        }
    }
}
