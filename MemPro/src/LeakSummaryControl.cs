/*
 * Lays out a fixed summary panel of labels at hard-coded pixel positions and exposes each value
 * label's text as a string property for the owner to fill in. AddFigure creates each title label
 * and returns the paired value label, which the properties then read and write. A read-only box
 * holds a fixed note, and InfoTextBoxVisible switches it on or off.
 */
using System.Drawing;
using System.Windows.Forms;

namespace MemPro
{
    /// <summary>
    /// The top of the leak view: the main message, the unreferenced allocation figures, the
    /// suspected leak figures and, when unreferenced allocations can't be known, a note saying why.
    /// </summary>
    class LeakSummaryControl : UserControl
    {
        public delegate void MinimumLeakScoreChangedHandler();
        public event MinimumLeakScoreChangedHandler MinimumLeakScoreChanged;

        private Label m_MainMessage = new Label();
        private Label m_CallstacksWithUnreferencedAllocs;
        private Label m_UnreferencedAllocCount;
        private Label m_UnreferencedAllocMemory;
        private Label m_CallstacksThatLookLikeLeaks;
        private Label m_SuspectLeakedMemory;
        private RichTextBox m_InfoTextBox = new RichTextBox();

        public LeakSummaryControl()
        {
            m_MainMessage.AutoSize = true;
            // Only the main message gets the larger font; the figure labels use the control's
            // inherited font.
            m_MainMessage.Font = new Font("Microsoft Sans Serif", 14.25F);
            m_MainMessage.Location = new Point(14, 8);
            Controls.Add(m_MainMessage);

            // The figures form two columns, unreferenced ones at x 18 and suspected-leak ones at x
            // 360, with rows 20 pixels apart starting at y 44.
            m_CallstacksWithUnreferencedAllocs = AddFigure("Callstacks with unreferenced allocations", 18, 44);
            m_UnreferencedAllocCount = AddFigure("Unreferenced allocations", 18, 64);
            m_UnreferencedAllocMemory = AddFigure("Unreferenced memory", 18, 84);
            m_CallstacksThatLookLikeLeaks = AddFigure("Callstacks that look like leaks", 360, 44);
            m_SuspectLeakedMemory = AddFigure("Suspected leaked memory", 360, 64);

            // The Control background colour and ReadOnly make the box read as a note rather than
            // an input field.
            m_InfoTextBox.BackColor = SystemColors.Control;
            m_InfoTextBox.ReadOnly = true;
            m_InfoTextBox.Location = new Point(650, 40);
            m_InfoTextBox.Size = new Size(360, 60);
            m_InfoTextBox.Text = "Unreferenced allocations are only found in a full snapshot (with memory capture) or in the snapshot taken when the program shuts down.";
            Controls.Add(m_InfoTextBox);
        }

        /// <summary>
        /// Adds a title label with a colon at (x, y) and an empty value label 220 pixels to its
        /// right; for example, x 360 puts the value at 580. Only the value label is returned, so a
        /// title cannot be changed later.
        /// </summary>
        private Label AddFigure(string title, int x, int y)
        {
            Label title_label = new Label();
            title_label.AutoSize = true;
            title_label.Location = new Point(x, y);
            title_label.Text = title + ":";
            Controls.Add(title_label);

            Label value_label = new Label();
            value_label.AutoSize = true;
            value_label.Location = new Point(x + 220, y);
            Controls.Add(value_label);
            return value_label;
        }

        /// <summary>
        /// Each property passes straight through to its label's Text, so setting a figure updates
        /// the display at once, and reading one gives whatever was last set, which is empty at
        /// first.
        /// </summary>
        public string MainMessage { get { return m_MainMessage.Text; } set { m_MainMessage.Text = value; } }
        public string CallstacksWithUnreferencedAllocs { get { return m_CallstacksWithUnreferencedAllocs.Text; } set { m_CallstacksWithUnreferencedAllocs.Text = value; } }
        public string UnreferencedAllocCount { get { return m_UnreferencedAllocCount.Text; } set { m_UnreferencedAllocCount.Text = value; } }
        public string UnreferencedAllocMemory { get { return m_UnreferencedAllocMemory.Text; } set { m_UnreferencedAllocMemory.Text = value; } }
        public string CallstacksThatLookLikeLeaks { get { return m_CallstacksThatLookLikeLeaks.Text; } set { m_CallstacksThatLookLikeLeaks.Text = value; } }
        public string SuspectLeakedMemory { get { return m_SuspectLeakedMemory.Text; } set { m_SuspectLeakedMemory.Text = value; } }
        public bool InfoTextBoxVisible { get { return m_InfoTextBox.Visible; } set { m_InfoTextBox.Visible = value; } }
    }
}
