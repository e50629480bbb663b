/*
 * Checks that DockManager shows each view as a tab page: the newest view is selected,
 * SetActiveControl switches tabs, and CloseControl disposes the view, removes its page and keeps a
 * remaining page selected. The form is shown so that the controls get window handles and focus can
 * be tested.
 */
using System.Windows.Forms;
using Docker;
using Xunit;

namespace MemPro.Tests
{
    public class DockManagerTests
    {
        [Fact]
        public void ViewsAreTabsThatActivateAndClose()
        {
            using (Form form = new Form())
            {
                DockManager dock = new DockManager(form, true) { Dock = DockStyle.Fill };
                dock.MaximiseMDIForms();
                form.Controls.Add(dock);
                form.Show();
                // The TabControl is the manager's first child control.
                TabControl tabs = (TabControl)dock.Controls[0];
                Control first = new UserControl { Text = "Call Tree" };
                Control second = new UserControl { Text = "Leaks" };
                bool destroyed = false;
                // The flag proves that closing a view destroys its window handle, not only its tab
                // page.
                first.HandleDestroyed += (sender, e) => destroyed = true;

                dock.AddMdiChild(first);
                dock.AddMdiChild(second);
                Assert.Equal(2, tabs.TabCount);
                Assert.Equal("Call Tree", tabs.TabPages[0].Text);
                // A view's parent is its tab page, and the last view added is the one selected.
                Assert.Same(second.Parent, tabs.SelectedTab);
                Assert.Equal(DockStyle.Fill, first.Dock);

                dock.SetActiveControl(first);
                Assert.Same(first.Parent, tabs.SelectedTab);

                // With first closed, its page goes away and second, the only page left, stays
                // selected.
                dock.CloseControl(first);
                Assert.True(first.IsDisposed);
                Assert.True(destroyed);
                Assert.Equal(1, tabs.TabCount);
                Assert.Same(second.Parent, tabs.SelectedTab);

                // The selected, last view closes with the focus inside it.
                Control third = new UserControl { Text = "Functions" };
                TextBox box = new TextBox();
                third.Controls.Add(box);
                dock.AddMdiChild(third);
                // The focus sits inside the view being closed, so closing it must still leave one
                // page, the remaining one, selected.
                box.Focus();
                Assert.True(box.Focused);
                dock.CloseControl(third);
                Assert.True(third.IsDisposed);
                Assert.Equal(1, tabs.TabCount);
                Assert.Same(second.Parent, tabs.SelectedTab);
            }
        }
    }
}
