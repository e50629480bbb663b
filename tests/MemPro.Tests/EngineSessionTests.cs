/*
 * Tests saving, reading, symbol lookup, callstack filters and CSV export on the shared MemProCLR
 * engine after EngineSession has played a script into it. The helpers build paths under the shared
 * temp folder, read a file while checking that the read finished, and find the top symbol of the
 * 40000-byte allocation in the last snapshot. SaveBasicSession writes a session file with
 * everything embedded, which the read-failure test then opens under broken settings. Each test
 * opens an EngineSession, whose Reset calls Create and clears the path and filter settings, so the
 * Set calls made here last only until the next session.
 */
using System;
using System.IO;
using MemProCLR;
using Xunit;

namespace MemPro.Tests
{
    public class EngineSessionTests
    {
        static string Temp(string name)
        {
            return Path.Combine(EngineSession.TempDir, name);
        }

        static string TextureSymbol()
        {
            // Uses the last snapshot, and returns null if it holds no 40000-byte allocation.
            foreach (Alloc alloc in EngineSession.Allocs(MemProCLR.MemPro.GetSnapshot(MemProCLR.MemPro.SnapshotCount - 1)))
            {
                if (alloc.Size == 40000)
                {
                    // Symbols[0] is the innermost frame, the one that made the allocation. It
                    // reads as a raw 0x address until symbols resolve.
                    return MemProCLR.MemPro.GetCallstack(alloc.StackID).Symbols[0];
                }
            }
            return null;
        }

        static ReadResult Read(string path)
        {
            MemProCLR.MemPro.ResetProgress();
            MemProCLR.MemPro.Read(path);
            Assert.True(MemProCLR.MemPro.ProgressFinished);
            return MemProCLR.MemPro.LastReadResult;
        }

        /// <summary>
        /// The basic script's session, with symbols and type names, saved with everything embedded.
        /// </summary>
        static string SaveBasicSession()
        {
            // The default session waits for the script to close, so the snapshot sees the
            // program's final heap.
            using (new EngineSession(EngineSession.Sample("basic.txt")))
            {
                EngineSession.Snapshot();
            }
            string error = null;
            MemProCLR.MemPro.UpdateSymbols(ref error);
            MemProCLR.MemPro.UpdateTypeNames();
            MemProCLR.MemPro.GetSnapshot(0).Name = "Loaded";
            string path = Temp("session.mempro");
            // The read-failure test depends on the symbol file being embedded, because one of its
            // cases fails while unpacking it.
            Assert.True(MemProCLR.MemPro.Write(path, true, true, true));
            return path;
        }

        [Fact]
        public void EachReadFailureGivesItsResult()
        {
            string path = SaveBasicSession();
            byte[] file = File.ReadAllBytes(path);
            Assert.Equal(ReadResult.FailedToOpenFile, Read(Temp("missing.mempro")));
            // Overwriting byte 4 with 4 must give BadVersion, and overwriting byte 8 must give
            // FailedBecauseWrongBitness.
            foreach (int offset in new[] { 4, 8 })
            {
                // Each case patches a fresh copy, so only one byte differs from the saved file.
                byte[] patched = (byte[])file.Clone();
                patched[offset] = 4;
                File.WriteAllBytes(Temp("patched.mempro"), patched);
                Assert.Equal(offset == 4 ? ReadResult.BadVersion : ReadResult.FailedBecauseWrongBitness, Read(Temp("patched.mempro")));
            }

            // The embedded symbol file cannot be unpacked under a local folder that is a file.
            File.WriteAllText(Temp("not_a_folder"), "");
            MemProCLR.MemPro.SetUserLocalFolder(Temp("not_a_folder"));
            Assert.Equal(ReadResult.FailedToReadSymbols, Read(path));
            // A usable local folder is restored so the later cases get past the symbol step.
            MemProCLR.MemPro.SetUserLocalFolder(Temp("local"));

            MemProCLR.MemPro.SetAllocsFilename(Path.Combine(Temp("no_such_folder"), "x.mempro_dump"));
            Assert.Equal(ReadResult.FailedToUnpackAllocs, Read(path));
            // A failed unpack leaves no snapshots loaded.
            Assert.Equal(0, MemProCLR.MemPro.SnapshotCount);

            MemProCLR.MemPro.ResetProgress();
            // The cancel is set after ResetProgress and before Read, so the read sees it from its
            // start.
            MemProCLR.MemPro.CancelCurrentTask();
            MemProCLR.MemPro.Read(path);
            Assert.Equal(ReadResult.Cancelled, MemProCLR.MemPro.LastReadResult);
        }

        [Fact]
        public void SymbolsAreFoundOnTheirPathsOnly()
        {
            using (new EngineSession(EngineSession.Sample("basic.txt")))
            {
                EngineSession.Snapshot();
            }
            // The client's symbol file sits beside its assembly with a .sym extension. Moving it
            // into the symbols folder leaves a symbol path as the only way to find it.
            string module = typeof(MemProClient.Client).Assembly.Location;
            string module_symbols = Path.ChangeExtension(module, ".sym");
            Directory.CreateDirectory(Temp("symbols"));
            File.Copy(module_symbols, Path.Combine(Temp("symbols"), "MemProClient.sym"), true);
            File.Delete(module_symbols);

            string error = null;
            MemProCLR.MemPro.SetSymbolPaths(new[] { Temp("wrong") });
            MemProCLR.MemPro.UpdateSymbols(ref error);
            // With only a wrong path, the error names the module and the frame stays a raw
            // address.
            Assert.Contains("No symbol file found for " + module, error);
            Assert.StartsWith("0x", TextureSymbol());

            error = null;
            MemProCLR.MemPro.SetSymbolPaths(new[] { Temp("wrong"), Temp("symbols") });
            MemProCLR.MemPro.SetSourceFilePaths(new[] { Path.GetDirectoryName(EngineSession.Sample("basic.txt")) });
            MemProCLR.MemPro.UpdateSymbols(ref error);
            Assert.Null(error);
            Assert.Equal("Texture::Texture (" + EngineSession.Sample("basic.txt") + ":9)", TextureSymbol());
            // The reported symbol file size equals that one copied file.
            Assert.Equal((ulong)new FileInfo(Path.Combine(Temp("symbols"), "MemProClient.sym")).Length, MemProCLR.MemPro.GetSymbolFileFilesSizes());
        }

        [Fact]
        public void FiltersDropFramesAndSetTheType()
        {
            using (new EngineSession(EngineSession.Sample("basic.txt")))
            {
                EngineSession.Snapshot();
            }
            string error = null;
            MemProCLR.MemPro.UpdateSymbols(ref error);
            MemProCLR.MemPro.UpdateTypeNames();
            Alloc texture = EngineSession.Allocs(MemProCLR.MemPro.GetSnapshot(1)).Find(alloc => alloc.Size == 40000);
            Assert.Equal("Texture", MemProCLR.MemPro.GetCallstack(texture.StackID).TypeName);

            // "mai" alone matches no whole function; "*Texture::*" drops the allocating frame.
            MemProCLR.MemPro.SetCallstackFilters(new[] { "*Texture::*", "mai" });
            MemProCLR.MemPro.UpdateTypeNames();
            Callstack callstack = MemProCLR.MemPro.GetCallstack(texture.StackID);
            // LoadTexture and main are left. With the allocating frame gone, UpdateTypeNames falls
            // back to Unknown.
            Assert.Equal(2, callstack.Symbols.Length);
            Assert.StartsWith("LoadTexture (", callstack.Symbols[0]);
            Assert.Equal("Unknown", callstack.TypeName);
        }

        [Fact]
        public void FunctionCsvCountsEachAllocationOncePerFunction()
        {
            // a is 100 bytes through main, Walk, Walk, Node::Node, and b is 20 bytes through main
            // and Node::Node.
            using (new EngineSession(EngineSession.Script("alloc a 100 main>Walk>Walk>Node::Node\nalloc b 20 main>Node::Node\nclose\n")))
            {
                EngineSession.Snapshot();
            }
            string error = null;
            MemProCLR.MemPro.UpdateSymbols(ref error);
            Assert.True(MemProCLR.MemPro.ExportFunctionMemoryToCsv(Temp("functions.csv")));
            // Walk appears twice in a's stack but counts once, giving 1 allocation and 100 bytes.
            // Node::Node and main each have both allocations: 2 allocations and 120 bytes.
            Assert.Equal(new[] { "Function,Allocations,Bytes", "Node::Node,2,120", "main,2,120", "Walk,1,100" }, File.ReadAllLines(Temp("functions.csv")));
        }
    }
}
