using System;
using System.Drawing;
using System.Windows.Forms;

namespace Docker
{
    /// <summary>
    /// Holds the main window's child views, one tab a view, the tab titled with the view's Text.
    /// Closing a view disposes it.
    /// </summary>
    public class DockManager : UserControl
    {
        private TabControl m_Tabs = new TabControl();
        private ImageList m_Images = new ImageList();
        private bool m_Maximise;

        /// <param name="form">the main window the views belong to</param>
        /// <param name="user_can_close">the tabs' context menu closes a view</param>
        public DockManager(Form form, bool user_can_close)
        {
            m_Tabs.Dock = DockStyle.Fill;
            m_Tabs.ImageList = m_Images;
            Controls.Add(m_Tabs);
            if (user_can_close)
            {
                m_Tabs.ContextMenuStrip = new ContextMenuStrip();
                m_Tabs.ContextMenuStrip.Items.Add("Close", null, (sender, e) => CloseTab(m_Tabs.SelectedTab));
                m_Tabs.ContextMenuStrip.Opening += TabsMenuOpening;
            }
        }

        /// <summary>
        /// Shown on every tab.
        /// </summary>
        public Icon Icon
        {
            set
            {
                m_Images.Images.Clear();
                if (value != null)
                {
                    m_Images.Images.Add(value);
                }
                foreach (TabPage page in m_Tabs.TabPages)
                {
                    page.ImageIndex = m_Images.Images.Count - 1;
                }
            }
        }

        /// <summary>
        /// Views fill their tab from now on, instead of keeping their own size.
        /// </summary>
        public void MaximiseMDIForms()
        {
            m_Maximise = true;
            foreach (TabPage page in m_Tabs.TabPages)
            {
                foreach (Control control in page.Controls)
                {
                    control.Dock = DockStyle.Fill;
                }
            }
        }

        /// <summary>
        /// Adds the view (a control, or a form that then shows inside its tab) and makes it active.
        /// </summary>
        public void AddMdiChild(Control control)
        {
            Form form = control as Form;
            if (form != null)
            {
                form.TopLevel = false;
                form.FormBorderStyle = FormBorderStyle.None;
                form.Visible = true;
            }
            TabPage page = new TabPage(control.Text);
            page.ImageIndex = m_Images.Images.Count - 1;
            if (m_Maximise)
            {
                control.Dock = DockStyle.Fill;
            }
            control.TextChanged += (sender, e) => page.Text = control.Text;
            page.Controls.Add(control);
            m_Tabs.TabPages.Add(page);
            m_Tabs.SelectedTab = page;
        }

        public void SetActiveControl(Control control)
        {
            TabPage page = FindPage(control);
            if (page != null)
            {
                m_Tabs.SelectedTab = page;
            }
        }

        /// <summary>
        /// Removes the view's tab and disposes the view.
        /// </summary>
        public void CloseControl(Control control)
        {
            CloseTab(FindPage(control));
        }

        private TabPage FindPage(Control control)
        {
            TabPage page = control.Parent as TabPage;
            return page != null && page.Parent == m_Tabs ? page : null;
        }

        private void CloseTab(TabPage page)
        {
            if (page == null)
            {
                return;
            }
            if (page.ContainsFocus)
            {
                // Mono's tab control fails to find its selected tab when the focus leaves with the removed page.
                m_Tabs.Focus();
            }
            m_Tabs.TabPages.Remove(page);
            page.Dispose();
        }

        private TabPage TabAt(Point point)
        {
            for (int i = 0; i < m_Tabs.TabCount; ++i)
            {
                if (m_Tabs.GetTabRect(i).Contains(point))
                {
                    return m_Tabs.TabPages[i];
                }
            }
            return null;
        }

        private void TabsMenuOpening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The menu closes the tab it was opened on.
            TabPage page = TabAt(m_Tabs.PointToClient(Cursor.Position));
            e.Cancel = page == null;
            if (page != null)
            {
                m_Tabs.SelectedTab = page;
            }
        }
    }
}
