extern alias mempro;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using BRIVOBEX;
using Xunit;
using mempro::MemPro;

namespace MemPro.Tests
{
    /// <summary>
    /// What Program.Main does past the install check (engine set-up, a MainForm), then a session with
    /// the stand-in client through MainForm's own connect.
    /// </summary>
    sealed class MainFormSession : IDisposable
    {
        public readonly MainForm Form;
        public readonly Settings Settings;
        Thread m_Client;

        public MainFormSession(string script)
        {
            EngineSession.Reset();
            MemProCLR.MemPro.SetUserLocalFolder(EngineSession.TempDir);
            Settings = new Settings(Path.Combine(EngineSession.TempDir, "MemPro.settings")) { ShownReadme = true, Units = Units.Bytes };
            // Never shown: showing starts the registration verification, which ends the process on
            // a machine without an install. Handles let the hidden form work as a shown one.
            Form = new MainForm(null, Settings, EngineSession.TempDir);
            CreateHandles(Form);
            MemProClient.Client client = new MemProClient.Client(EngineSession.Script(script), 0);
            m_Client = new Thread(client.Run) { IsBackground = true };
            m_Client.Start();
            Settings.ConnectIP = "127.0.0.1";
            Settings.ConnectPort = client.Port.ToString();
            Call("Connect");
            // The script ends by asking for a snapshot, and the session stays connected.
            Pump(() =>
            {
                if (MemProCLR.MemPro.SnapshotCount != 0)
                    Form.SelectSnapshot(MemProCLR.MemPro.GetSnapshot(MemProCLR.MemPro.SnapshotCount - 1));
                return Form.SelSnapshot != null;
            });
        }

        static void CreateHandles(Control control)
        {
            GC.KeepAlive(control.Handle);
            foreach (Control child in control.Controls)
                CreateHandles(child);
        }

        public object Call(string name, params object[] args)
        {
            return typeof(MainForm).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, args.Select(arg => arg.GetType()).ToArray(), null).Invoke(Form, args);
        }

        public T Field<T>(string name)
        {
            return Get<T>(Form, name);
        }

        public static T Get<T>(object target, string name)
        {
            return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
        }

        /// <summary>
        /// Opens a view as its button does and returns it.
        /// </summary>
        public T Show<T>(string show) where T : Control
        {
            Call(show);
            Application.DoEvents();
            return Field<List<Control>>("m_Views").OfType<T>().Single();
        }

        public void Pump(Func<bool> done)
        {
            DateTime end = DateTime.Now.AddSeconds(20);
            while (!done() && DateTime.Now < end)
            {
                // A hidden window gets no messages of its own; the engine's callbacks wait for one.
                Message message = Message.Create(Form.Handle, 0, IntPtr.Zero, IntPtr.Zero);
                typeof(MainForm).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Form, new object[] { message });
                Application.DoEvents();
                Thread.Sleep(10);
            }
            Assert.True(done());
        }

        public void Dispose()
        {
            MemProCLR.MemPro.Disconnect();
            m_Client.Join(10000);
            Form.Dispose();
        }
    }

    public class ViewsTests
    {
        // Five callstacks: Node::Node from Parse twice and from Render, Load's Config and Texture.
        const string Script =
            "alloc a 100 main>Load>Config::Config\nalloc b 48 main>Parse>Node::Node\nalloc c 48 main>Parse>Node::Node\n" +
            "alloc d 4000 main>Render>Node::Node\nalloc e 40000 main>Load>Texture::Texture\nalloc f 16 main>Parse>Node::Node\nfree f\nwait 100\nsnapshot\n";

        static HDataGrid Grid(Control view)
        {
            return view.Controls.OfType<HDataGrid>().Single();
        }

        static string[] Texts(Row row)
        {
            return row.Cells.ConvertAll(cell => cell.Text).ToArray();
        }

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
                Row main = Assert.Single(Grid(view).Rows);
                Assert.Equal(new[] { "5", "44,196 Bytes" }, Texts(main).Skip(1));
                // Sorted by memory, the most first.
                Assert.Equal(new[] { "Load", "Render", "Parse" }, main.Rows.Select(row => ((string)row.Cells[0].Value).Split(' ')[0]));
                Assert.Equal(new[] { "2", "40,100 Bytes" }, Texts(main.Rows[0]).Skip(1));
                Assert.Equal(new[] { "2", "96 Bytes" }, Texts(Find(Find(main.Rows, "Parse").Rows, "Node::Node")).Skip(1));

                session.Call("CycleToNextUnit");
                Assert.Equal("43 K", main.Cells[2].Text);
            }
        }

        [Fact]
        public void FunctionsHaveTheirOwnAndTotalFiguresAndSortByMemoryValue()
        {
            using (MainFormSession session = new MainFormSession(Script))
            {
                HDataGrid grid = Grid(session.Show<FunctionView>("ShowFunctionView"));
                Assert.Equal(new[] { "Node::Node", "3", "4,096 Bytes", "3", "4,096 Bytes" }, Texts(Find(grid.Rows, "Node::Node")));
                Assert.Equal(new[] { "main", "0", "0 Bytes", "5", "44,196 Bytes" }, Texts(grid.Rows[0]));
                Assert.Equal(new[] { "0", "0 Bytes", "2", "96 Bytes" }, Texts(Find(grid.Rows, "Parse")).Skip(1));

                // By value, not by text ("96" would come after "44,196").
                grid.Sort(4, false);
                Assert.Equal(new[] { "Parse", "Config::Config", "Render", "Node::Node", "Texture::Texture", "Load", "main" }, grid.Rows.Select(row => (string)row.Cells[0].Value));
            }
        }

        [Fact]
        public void ButterflyShowsTheCallersAndCalleesOfAFunction()
        {
            using (MainFormSession session = new MainFormSession(Script))
            {
                session.Form.OpenButterflyView(session.Form.SelSnapshot, "Node::Node");
                ButterflyView view = session.Field<List<Control>>("m_Views").OfType<ButterflyView>().Single();
                Row node = Assert.Single(Grid(view).Rows);
                Assert.Equal(new[] { "Node::Node", "3", "4,096 Bytes" }, Texts(node));
                Assert.Equal(new[] { "Render", "Parse" }, Find(node.Rows, "Callers").Rows.Select(row => row.Tag));
                Assert.Equal(new[] { "2", "96 Bytes" }, Texts(Find(Find(node.Rows, "Callers").Rows, "Parse")).Skip(1));
                Assert.Empty(Find(node.Rows, "Callees").Rows);

                view.SetFunction("Load");
                Row load = Assert.Single(Grid(view).Rows);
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
                Assert.Equal(new[] { "Texture", "Node", "Config" }, grid.Rows.Select(row => (string)row.Cells[0].Value));
                Row node = grid.Rows[1];
                Assert.Equal(new[] { "3", "4,096 Bytes" }, Texts(node).Skip(1));
                Assert.Equal(new[] { "Node::Node", "3", "4,096 Bytes" }, Texts(Assert.Single(node.Rows)));
            }
        }
    }
}
