/*
 * Builds the leak report for one snapshot and keeps it in step with the user's leak settings. The
 * constructor loads the saved check states, threshold and exclude filters into the controls, then
 * calls Initialise. Initialise turns the check boxes into LeakFlags and has the native library
 * fill m_Graphs on a worker thread while a progress bar runs. It then fills the summary and stacks
 * one CallstackLeakControl per graph, up to MaxLeakControls. Expand and collapse events restack
 * those controls. The Refresh button and threshold changes rerun Initialise, while check box and
 * filter edits only update Settings.
 */
using MemProCLR;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace MemPro
{
    /// <summary>
    /// Leak report for one snapshot: a summary, a settings panel and one expandable callstack
    /// control per graph. Every setting change is written to Settings straight away.
    /// </summary>
    class LeakView : UserControl, ISnapshotView, IMemoryView
    {
        #region Variables
        /// <summary>
        /// Read by CheckBoxCheckChanged and set true only during the constructor's load of the
        /// saved check states.
        /// </summary>
        private bool m_IgnoreCheckBoxChangedEvents = false;
        private Settings m_Settings;
        Snapshot m_Snapshot;
        /// <summary>
        /// Filled in place by the native call on the worker thread, then read on the UI thread once
        /// the progress bar returns.
        /// </summary>
        List<CallstackGraph> m_Graphs = new List<CallstackGraph>();
        private const int m_NoLeaksPanelHeight = 100;

        /// <summary>
        /// Holds the controls built for the first MaxLeakControls graphs, in graph order.
        /// RefreshCallstackGraphLayout restacks them in this order.
        /// </summary>
        List<CallstackLeakControl> m_CallstackLeakControls = new List<CallstackLeakControl>();
        /// <summary>
        /// Set by ExpandAllCallstackGraphs and CollapseAllCallstackGraphs so that each control's
        /// Expanded or Collapsed event does not trigger its own relayout.
        /// </summary>
        private bool m_IgnoreRefreshCallstackGraphLayout = false;
        /// <summary>
        /// These byte totals are kept so that OnUnitsChanged can reformat them without running the
        /// analysis again.
        /// </summary>
        private long m_LeakedMemory = 0;
        private long m_SuspectedLeakedMemory = 0;


        /// <summary>
        /// True when the snapshot holds memory or is a shutdown snapshot. It decides whether the
        /// unreferenced-allocation figures are shown or read "unknown".
        /// </summary>
        bool m_TrackedUnreferencedAllocs;
        #endregion

        #region Constructor
        /// <summary>
        /// Every saved setting is pushed into its control before Initialise runs, because
        /// Initialise reads the flags from the check boxes and the threshold from the text box.
        /// </summary>
        public LeakView(Snapshot snapshot, Settings settings)
        {
            m_Snapshot = snapshot;
            m_Settings = settings;

            InitializeComponent();

            // The grid has a single proportional-width column, so each filter string spans the
            // grid's width.
            BRIVOBEX.Column col = new BRIVOBEX.Column();
            col.WidthMode = BRIVOBEX.Column.EWidthMode.eProportion;
            m_ExcludeDataGrid.Add(col);

            // Seed the text box before Initialise runs. The analysis reads the threshold from the
            // text box, not from m_Settings.
            MinimumSuspectLeakScore = m_Settings.MinSuspectedLeakConfidence;

            // The stored filter strings are inserted at increasing indices, so they keep their
            // saved order.
            int i = 0;
            foreach (string str in m_Settings.LeakViewFilter)
                m_ExcludeDataGrid.Rows.Insert(i++, new BRIVOBEX.Row(str));
            m_ExcludeDataGrid.RefreshDataGrid();
            m_ExcludeDataGrid.ScrollIntoView(m_ExcludeDataGrid.Rows[0]);



            // Suppress CheckBoxCheckChanged while the saved states load. Otherwise the first
            // assignment would write all three settings while the other two boxes still hold their
            // designer defaults, and the stored values would be overwritten.
            m_IgnoreCheckBoxChangedEvents = true;
            m_DecelerationCheckBox.Checked = m_Settings.LeakViewDecelerationChecked;
            m_AgeDistributionCheckBox.Checked = m_Settings.LeakViewAgeDistributionChecked;
            m_SizeOfAllocCheckBox.Checked = m_Settings.LeakViewAllocSizeCheckBox;
            m_IgnoreCheckBoxChangedEvents = false;
            // If the settings panel was hidden last time, it starts collapsed to the minimised
            // bar.
            if (!m_Settings.LeakViewSettingsVisible)
                m_MinimisedPanel.Minimise(m_SettingsPanel);

            // Runs last, once the check boxes and threshold text hold the saved values.
            Initialise();
            Text = snapshot.Name + " Leaks";

        }
        #endregion
        public Snapshot Snapshot { get { return m_Snapshot; } }
        /// <summary>
        /// Worker thread body. It unboxes the flags and has the native library fill m_Graphs, using
        /// the threshold parsed from the text box and the stored filter list.
        /// </summary>
        private void GetCallstackLeakGraphs(object arg)
        {
            LeakFlags flags = (LeakFlags)arg;
            MemProCLR.MemPro.GetCallstackLeakGraphs(m_Snapshot, m_Graphs, MinimumSuspectLeakScore, m_Settings.LeakViewFilter, flags);
        }
        #region Initialise
        /// <summary>
        /// Rebuilds the whole report from the current control states. It runs from the constructor,
        /// the Refresh button and threshold changes.
        /// </summary>
        private void Initialise()
        {
            // Clear only removes the last search's controls, so they are disposed after it.
            List<Control> old_controls = m_Panel.Controls.Cast<Control>().ToList();
            m_Panel.Controls.Clear();
            old_controls.ForEach(control => control.Dispose());

            // MarkReachable is always requested. Each checked heuristic adds its own adjustment
            // flag.
            LeakFlags flags = LeakFlags.MarkReachable;
            if (m_DecelerationCheckBox.Checked)
                flags |= LeakFlags.AdjustForDeceleration;
            if (m_AgeDistributionCheckBox.Checked)
                flags |= LeakFlags.AdjustForAgeDistribution;
            if (m_SizeOfAllocCheckBox.Checked)
                flags |= LeakFlags.AdjustForSizeOfAlloc;

            // Resets the native progress counter before the worker starts, so the progress bar
            // shown next reflects this run.
            MemProCLR.MemPro.ResetProgress();
            // GetCallstackLeakGraphs fills m_Graphs on a worker thread. It receives the flags
            // boxed as the thread argument.
            Utils.StartThread(new ParameterizedThreadStart(GetCallstackLeakGraphs), flags);
            // If the progress bar reports false, nothing is rebuilt. m_Panel stays empty because
            // it was cleared above.
            if (!MainForm.Inst.ShowProgressBar("Looking for leaks..."))
                return;
            
            // The totals cover every graph, not only the first MaxLeakControls that get a control.
            InitialiseSummary(m_Graphs);

            // yPos accumulates each control's height, so the controls stack top to bottom with no
            // gaps.
            int yPos = 0;
            // Drops the references to the previous run's controls, which were disposed above.
            m_CallstackLeakControls.Clear();
            // At most MaxLeakControls controls are created. A note row is added below when graphs
            // were dropped.
            int count = Math.Min(m_Graphs.Count, m_Settings.MaxLeakControls);
            for (int i = 0; i < count; ++i)
            {
                CallstackGraph graph = m_Graphs[i];
                // Each control receives the graph's callstack ID, the graph itself and the
                // snapshot time.
                CallstackLeakControl control = new CallstackLeakControl(graph.m_CallstackID, graph, m_Snapshot.Time);
                m_CallstackLeakControls.Add(control);
                // Expanded and Collapsed trigger a restack, while ExpandAll and CollapseAll apply
                // to every control in the list.
                control.Expanded += CallstackGraphControlExpanded;
                control.Collapsed += CallstackGraphControlCollapsed;
                control.ExpandAll += ExpandAllCallstackGraphs;
                control.CollapseAll += CollapseAllCallstackGraphs;
                control.Location = new Point(0, yPos);
                // The control is sized to the panel's client width and anchored left and right, so
                // it stretches when the view is resized.
                control.Size = new Size(m_Panel.ClientSize.Width, control.Height);
                control.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
                m_Panel.Controls.Add(control);
                yPos += control.Height;
            }

            // With 80 graphs and a MaxLeakControls of 50, for example, 50 controls are stacked and
            // this note panel is placed at yPos, just below the last one.
            if (m_Graphs.Count > m_Settings.MaxLeakControls)
            {
                Label label = new Label();
                label.AutoSize = false;
                label.Size = new Size(m_Panel.ClientSize.Width, label.Height);
                label.Text = "Only showing first " + m_Settings.MaxLeakControls + " callstacks. This can be changed in the settings";

                // The note panel is not added to m_CallstackLeakControls, so
                // RefreshCallstackGraphLayout does not reposition it.
                Panel panel = new Panel();
                panel.Size = new Size(m_Panel.ClientSize.Width, label.Height);
                panel.Controls.Add(label);
                panel.Location = new Point(0, yPos);
                m_Panel.Controls.Add(panel);

            }
        }

        /// <summary>
        /// Expanded and Collapsed both lead to the same full restack.
        /// </summary>
        private void CallstackGraphControlExpanded()
        {
            RefreshCallstackGraphLayout();
        }
        private void CallstackGraphControlCollapsed()
        {
            RefreshCallstackGraphLayout();
        }

        /// <summary>
        /// Restacks every leak control by its DesiredHeight. It is skipped while a bulk expand or
        /// collapse is in progress.
        /// </summary>
        private void RefreshCallstackGraphLayout()
        {
            if (m_IgnoreRefreshCallstackGraphLayout)
                return;

            // SuspendLayout and ResumeLayout bracket the moves, so all location and size changes
            // are applied in one layout pass.
            SuspendLayout();
            // Restack starting from the first control's current Y, so its offset is kept instead
            // of being reset to zero.
            int yPos = m_CallstackLeakControls.Count != 0 ? m_CallstackLeakControls[0].Location.Y : 0;
            foreach (CallstackLeakControl ctrl in m_CallstackLeakControls)
            {
                ctrl.Location = new Point(0, yPos);
                // Height follows DesiredHeight, so an expanded or collapsed control pushes the
                // ones below it.
                ctrl.Size = new Size(ctrl.Width, ctrl.DesiredHeight);
                // For example, if the first control sits at -120 and the controls are 40 and 300
                // high, the second and third are placed at -80 and 220.
                yPos += ctrl.DesiredHeight;
            }
            ResumeLayout();
        }

        /// <summary>
        /// Expands every control with the relayout guard set, then restacks once when the guard is
        /// cleared.
        /// </summary>
        private void ExpandAllCallstackGraphs()
        {
            // Expanding each control fires Expanded. Skip the per-control relayout and do a single
            // pass afterwards.
            m_IgnoreRefreshCallstackGraphLayout = true;
            foreach (CallstackLeakControl ctrl in m_CallstackLeakControls)
                ctrl.Expand();
            m_IgnoreRefreshCallstackGraphLayout = false;
            RefreshCallstackGraphLayout();
        }

        /// <summary>
        /// Mirrors ExpandAllCallstackGraphs, collapsing every control and then restacking once.
        /// </summary>
        private void CollapseAllCallstackGraphs()
        {
            m_IgnoreRefreshCallstackGraphLayout = true;
            foreach (CallstackLeakControl ctrl in m_CallstackLeakControls)
                ctrl.Collapse();
            m_IgnoreRefreshCallstackGraphLayout = false;
            RefreshCallstackGraphLayout();
        }

        /// <summary>
        /// Totals are computed over every graph passed in, and the stored byte totals are reset
        /// first so a rerun does not add to the previous run's figures.
        /// </summary>
        private void InitialiseSummary(List<CallstackGraph> graphs)
        {
            m_LeakedMemory = 0;
            m_SuspectedLeakedMemory = 0;
            long unreferenced_alloc_count = 0;
            int suspect_count = 0;
            int callstack_count = 0;
            foreach (CallstackGraph graph in graphs)
            {
                // A graph with any unreferenced allocation counts only as a leak. It is never also
                // counted as a suspect.
                if (graph.m_UnreferencedAllocCount != 0)
                {
                    ++callstack_count;
                    unreferenced_alloc_count += graph.m_UnreferencedAllocCount;
                    m_LeakedMemory += graph.m_UnreferencedAllocSize;
                }
                else if (graph.m_SuspectLeakConfidence > m_Settings.MinSuspectedLeakConfidence)
                {
                    ++suspect_count;
                    m_SuspectedLeakedMemory += graph.m_OutstandingMemory;
                }
            }

            bool containsMemorySnapshot = m_Snapshot.ContainsMemorySnapshot;
            // Asks the native library whether this snapshot was taken at shutdown.
            bool shutdownSnapshot = MemProCLR.MemPro.IsShutdownSnapshot(m_Snapshot);
            // Unreferenced-allocation figures are only shown when the snapshot holds memory or is
            // a shutdown snapshot. Otherwise they read "unknown" and the info text box is shown.
            m_TrackedUnreferencedAllocs = containsMemorySnapshot || shutdownSnapshot;

            m_SummaryControl.CallstacksWithUnreferencedAllocs = m_TrackedUnreferencedAllocs ? callstack_count.ToString() : "unknown";
            m_SummaryControl.UnreferencedAllocCount = m_TrackedUnreferencedAllocs ? unreferenced_alloc_count.ToString() : "unknown";
            m_SummaryControl.UnreferencedAllocMemory = m_TrackedUnreferencedAllocs ? ToMemString(m_LeakedMemory) : "unknown";
            m_SummaryControl.CallstacksThatLookLikeLeaks = suspect_count.ToString();
            m_SummaryControl.SuspectLeakedMemory = ToMemString(m_SuspectedLeakedMemory);

            // The message is built from the two counts. For example, 2 leaks and 1 suspect give
            // "MemPro found 2 leaks and 1 suspect leak".
            if( callstack_count == 0 && suspect_count == 0)
                m_SummaryControl.MainMessage = "Congratulations! MemPro did not find any leaks";
            else if ( callstack_count != 0 && suspect_count != 0 )
                m_SummaryControl.MainMessage = "MemPro found " + callstack_count + LeakString(callstack_count) +" and " + suspect_count +" suspect" + LeakString(suspect_count);
            else if( callstack_count != 0)
                m_SummaryControl.MainMessage = "MemPro found " + callstack_count + LeakString(callstack_count);
            else if( suspect_count != 0)
                m_SummaryControl.MainMessage = "MemPro found " + suspect_count + " suspected" + LeakString(suspect_count);

            // The info text box is shown only when the unreferenced figures read "unknown".
            m_SummaryControl.InfoTextBoxVisible = !m_TrackedUnreferencedAllocs;

            m_SummaryControl.Refresh();
        }
        static private string LeakString(int count)
        {
            // Zero and one both take the singular form, so 0 gives " leak".
            return count <= 1 ? " leak" : " leaks";
        }
        /// <summary>
        /// Formats a byte count with Utils.GetMemString and appends the current units from
        /// MainForm. A change of units therefore needs these strings to be rebuilt.
        /// </summary>
        static private string ToMemString(long value)
        {
            return Utils.GetMemString(value) + " " + MainForm.Inst.Units;
        }

        #endregion
        #region Event handlers

        /// <summary>
        /// Collapses the settings panel and saves that it is hidden.
        /// </summary>
        private void HideButtonClicked(object sender, EventArgs e)
        {
            m_MinimisedPanel.Minimise(m_SettingsPanel);
            m_Settings.LeakViewSettingsVisible = false;
            m_Settings.Write();
        }

        /// <summary>
        /// Restores the settings panel from the minimised bar and saves that it is visible.
        /// </summary>
        private void SettingsButtonClicked(object sender, EventArgs e)
        {
            m_MinimisedPanel.Restore(m_SettingsPanel);
            m_Settings.LeakViewSettingsVisible = true;
            m_Settings.Write();
        }

        /// <summary>
        /// Reruns the analysis with the current check boxes, threshold text and filters.
        /// </summary>
        private void RefreshButtonClicked(object sender, EventArgs e)
        {
            Initialise();
        }
        #endregion 

        /// <summary>
        /// A cell edit rebuilds the stored filter list but does not rerun the analysis.
        /// </summary>
        private void ExcludeDataGridCellChanged(ICollection<BRIVOBEX.ColRow> sel_cells)
        {
            RefreshSettingsExcludeList();
        }

        private void RefreshSettingsExcludeList()
        {
            // The filter list is rebuilt from the grid on every edit or row removal. Rows without
            // cells and blank cells are skipped.
            m_Settings.LeakViewFilter.Clear();
            foreach (BRIVOBEX.Row row in m_ExcludeDataGrid.Rows)
            {
                // Only the first cell of each row is read as the filter text.
                string str = row.Cells.Count != 0 ? (string)row.Cells[0].Value : null;
                if (!string.IsNullOrEmpty(str))
                    m_Settings.LeakViewFilter.Add(str);
            }
            m_Settings.Write();
        }
        /// <summary>
        /// All three states are written together, whichever box changed. A change only takes effect
        /// on the next Refresh.
        /// </summary>
        private void CheckBoxCheckChanged(object sender, EventArgs e)
        {
            // Ignore the change while the constructor loads the saved states.
            if (m_IgnoreCheckBoxChangedEvents)
                return;

            m_Settings.LeakViewDecelerationChecked = m_DecelerationCheckBox.Checked;
            m_Settings.LeakViewAgeDistributionChecked = m_AgeDistributionCheckBox.Checked;
            m_Settings.LeakViewAllocSizeCheckBox = m_SizeOfAllocCheckBox.Checked;
            m_Settings.Write();
        }

        /// <summary>
        /// Raised by the summary control's MinimumLeakScoreChanged event and by text box
        /// validation. The new value is read from the text box.
        /// </summary>
        private void MinimumLeakScoreChangedEvent()
        {
            // Store the new threshold before Initialise, because InitialiseSummary compares
            // against m_Settings.MinSuspectedLeakConfidence.
            m_Settings.MinSuspectedLeakConfidence = MinimumSuspectLeakScore;
            m_Settings.Write();
            Initialise();
        }

        /// <summary>
        /// The analysis reruns only when the parsed value differs from the stored one. For example,
        /// a stored 0.755 is shown as 76, parses to 0.76 and triggers a rerun, while a stored 0.75
        /// shown as 75 does not.
        /// </summary>
        private void MinimumSuspectLeakScoreValidated(object sender, EventArgs e)
        {
            if (MinimumSuspectLeakScore != m_Settings.MinSuspectedLeakConfidence)
                MinimumLeakScoreChangedEvent();
        }

        /// <summary>
        /// Removing a row rebuilds the stored filter list from the rows that remain.
        /// </summary>
        private void ExcludeRowRemoved(BRIVOBEX.Row parent_row, int index)
        {
            RefreshSettingsExcludeList();
        }

        /// <summary>
        /// Only the memory strings depend on units. They are rebuilt from the stored byte totals,
        /// and the counts are left unchanged.
        /// </summary>
        public void OnUnitsChanged()
        {
            // Only the suspected-memory string is rebuilt here. The counts keep their text.
            m_SummaryControl.SuspectLeakedMemory = ToMemString(m_SuspectedLeakedMemory);
            m_SummaryControl.Refresh();

            // Each leak control reformats its own memory figures.
            foreach (CallstackLeakControl control in m_CallstackLeakControls)
                control.OnUnitsChanged();

            m_SummaryControl.UnreferencedAllocMemory = m_TrackedUnreferencedAllocs ? ToMemString(m_LeakedMemory) : "unknown";
            m_SummaryControl.Refresh();
        }

        /// <summary>
        /// The getter parses the text box and the setter writes it. Both the constructor and the
        /// worker thread read this value.
        /// </summary>
        private float MinimumSuspectLeakScore
        {
            get
            {
                try
                {
                    // The text box holds a whole percentage. "75" gives 0.75. The int is cast to
                    // float before dividing, so the result is not truncated to 0. Empty or
                    // non-integer text gives 0.
                    return (float)Convert.ToInt32(m_MinimumSuspectLeakScoreTextBox.Text) / 100;
                }
                catch (Exception )
                {
                    return 0;
                }
            }
            set
            {
                // Rounds up to a whole percent, so 0.755 is shown as 76.
                m_MinimumSuspectLeakScoreTextBox.Text = ((int)Math.Ceiling(100f*value)).ToString();
            }
        }

        #region Component Designer generated code

        private IContainer components = null;

        /// <summary>
        /// Disposes the designer's component container, which holds the tooltip, before the base
        /// disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. The three check boxes share CheckBoxCheckChanged, the threshold text
        /// box raises Validated, and the grid raises CellChanged and RowRemoved. The minimise
        /// button hides the settings panel, clicking the minimised bar restores it, and the summary
        /// control raises MinimumLeakScoreChanged.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LeakView));
            BRIVOBEX.RowCollection rowCollection1 = new BRIVOBEX.RowCollection();
            this.m_Panel = new System.Windows.Forms.Panel();
            this.m_SettingsPanel = new System.Windows.Forms.Panel();
            this.label5 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.m_MinimumSuspectLeakScoreTextBox = new System.Windows.Forms.TextBox();
            this.richTextBox2 = new System.Windows.Forms.RichTextBox();
            this.button1 = new System.Windows.Forms.Button();
            this.m_DecelerationCheckBox = new System.Windows.Forms.CheckBox();
            this.label2 = new System.Windows.Forms.Label();
            this.m_AgeDistributionCheckBox = new System.Windows.Forms.CheckBox();
            this.m_SizeOfAllocCheckBox = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.m_ExcludeDataGrid = new BRIVOBEX.HDataGrid();
            this.richTextBox1 = new System.Windows.Forms.RichTextBox();
            this.m_LeakViewToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.helpButton1 = new HelpButton();
            this.minimisePanelButton1 = new MinimisePanelButton();
            this.m_MinimisedPanel = new MinimisedPanelBox();
            this.m_SummaryControl = new LeakSummaryControl();
            this.panel2 = new System.Windows.Forms.Panel();
            this.panel3 = new System.Windows.Forms.Panel();
            this.label3 = new System.Windows.Forms.Label();
            this.m_SettingsPanel.SuspendLayout();
            this.panel1.SuspendLayout();
            this.panel3.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_Panel
            // 
            this.m_Panel.AutoScroll = true;
            this.m_Panel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_Panel.Location = new System.Drawing.Point(0, 286);
            this.m_Panel.Name = "m_Panel";
            this.m_Panel.Size = new System.Drawing.Size(1124, 445);
            this.m_Panel.TabIndex = 0;
            // 
            // m_SettingsPanel
            // 
            this.m_SettingsPanel.Controls.Add(this.label5);
            this.m_SettingsPanel.Controls.Add(this.label8);
            this.m_SettingsPanel.Controls.Add(this.m_MinimumSuspectLeakScoreTextBox);
            this.m_SettingsPanel.Controls.Add(this.richTextBox2);
            this.m_SettingsPanel.Controls.Add(this.button1);
            this.m_SettingsPanel.Controls.Add(this.m_DecelerationCheckBox);
            this.m_SettingsPanel.Controls.Add(this.label2);
            this.m_SettingsPanel.Controls.Add(this.m_AgeDistributionCheckBox);
            this.m_SettingsPanel.Controls.Add(this.m_SizeOfAllocCheckBox);
            this.m_SettingsPanel.Controls.Add(this.minimisePanelButton1);
            this.m_SettingsPanel.Controls.Add(this.label1);
            this.m_SettingsPanel.Controls.Add(this.m_MinimisedPanel);
            this.m_SettingsPanel.Controls.Add(this.panel1);
            this.m_SettingsPanel.Controls.Add(this.m_ExcludeDataGrid);
            this.m_SettingsPanel.Controls.Add(this.richTextBox1);
            this.m_SettingsPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.m_SettingsPanel.Location = new System.Drawing.Point(0, 120);
            this.m_SettingsPanel.Name = "m_SettingsPanel";
            this.m_SettingsPanel.Size = new System.Drawing.Size(1124, 128);
            this.m_SettingsPanel.TabIndex = 1;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label5.Location = new System.Drawing.Point(14, 5);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(76, 24);
            this.label5.TabIndex = 21;
            this.label5.Text = "Settings";
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(392, 92);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(98, 13);
            this.label8.TabIndex = 20;
            this.label8.Text = "Certainty Threshold";
            // 
            // m_MinimumSuspectLeakScoreTextBox
            // 
            this.m_MinimumSuspectLeakScoreTextBox.BackColor = System.Drawing.SystemColors.Control;
            this.m_MinimumSuspectLeakScoreTextBox.Location = new System.Drawing.Point(496, 89);
            this.m_MinimumSuspectLeakScoreTextBox.Name = "m_MinimumSuspectLeakScoreTextBox";
            this.m_MinimumSuspectLeakScoreTextBox.Size = new System.Drawing.Size(52, 20);
            this.m_MinimumSuspectLeakScoreTextBox.TabIndex = 19;
            this.m_MinimumSuspectLeakScoreTextBox.Validated += new System.EventHandler(this.MinimumSuspectLeakScoreValidated);
            // 
            // richTextBox2
            // 
            this.richTextBox2.BackColor = System.Drawing.SystemColors.Control;
            this.richTextBox2.Location = new System.Drawing.Point(708, 37);
            this.richTextBox2.Name = "richTextBox2";
            this.richTextBox2.ReadOnly = true;
            this.richTextBox2.Size = new System.Drawing.Size(296, 72);
            this.richTextBox2.TabIndex = 15;
            this.richTextBox2.Text = resources.GetString("richTextBox2.Text");
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(18, 37);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(62, 72);
            this.button1.TabIndex = 9;
            this.button1.Text = "Refresh";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.RefreshButtonClicked);
            // 
            // m_DecelerationCheckBox
            // 
            this.m_DecelerationCheckBox.AutoSize = true;
            this.m_DecelerationCheckBox.Location = new System.Drawing.Point(580, 68);
            this.m_DecelerationCheckBox.Name = "m_DecelerationCheckBox";
            this.m_DecelerationCheckBox.Size = new System.Drawing.Size(86, 17);
            this.m_DecelerationCheckBox.TabIndex = 1;
            this.m_DecelerationCheckBox.Text = "Deceleration";
            this.m_LeakViewToolTip.SetToolTip(this.m_DecelerationCheckBox, "Callstacks graph that decelerate in th second half are scored lower. Use this to eliminate callstacks that allocate lots and then level off.");
            this.m_DecelerationCheckBox.UseVisualStyleBackColor = true;
            this.m_DecelerationCheckBox.CheckedChanged += new System.EventHandler(this.CheckBoxCheckChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(253, 17);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(88, 16);
            this.label2.TabIndex = 14;
            this.label2.Text = "Exclude Filter";
            // 
            // m_AgeDistributionCheckBox
            // 
            this.m_AgeDistributionCheckBox.AutoSize = true;
            this.m_AgeDistributionCheckBox.Location = new System.Drawing.Point(580, 46);
            this.m_AgeDistributionCheckBox.Name = "m_AgeDistributionCheckBox";
            this.m_AgeDistributionCheckBox.Size = new System.Drawing.Size(100, 17);
            this.m_AgeDistributionCheckBox.TabIndex = 2;
            this.m_AgeDistributionCheckBox.Text = "Age Distribution";
            this.m_LeakViewToolTip.SetToolTip(this.m_AgeDistributionCheckBox, "Callstacks that have a high uniform frequency of allocations are scored higher");
            this.m_AgeDistributionCheckBox.UseVisualStyleBackColor = true;
            this.m_AgeDistributionCheckBox.CheckedChanged += new System.EventHandler(this.CheckBoxCheckChanged);
            // 
            // m_SizeOfAllocCheckBox
            // 
            this.m_SizeOfAllocCheckBox.AutoSize = true;
            this.m_SizeOfAllocCheckBox.Location = new System.Drawing.Point(580, 90);
            this.m_SizeOfAllocCheckBox.Name = "m_SizeOfAllocCheckBox";
            this.m_SizeOfAllocCheckBox.Size = new System.Drawing.Size(111, 17);
            this.m_SizeOfAllocCheckBox.TabIndex = 13;
            this.m_SizeOfAllocCheckBox.Text = "Size of allocations";
            this.m_LeakViewToolTip.SetToolTip(this.m_SizeOfAllocCheckBox, "Score suspected leak callstacks larger allocations higher than those with small allocations");
            this.m_SizeOfAllocCheckBox.UseVisualStyleBackColor = true;
            this.m_SizeOfAllocCheckBox.CheckedChanged += new System.EventHandler(this.CheckBoxCheckChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(577, 18);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(201, 16);
            this.label1.TabIndex = 3;
            this.label1.Text = "Suspect Leak Scoring Heuristics";
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.DimGray;
            this.panel1.Controls.Add(this.panel2);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 124);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(1124, 4);
            this.panel1.TabIndex = 10;
            // 
            // m_ExcludeDataGrid
            // 
            this.m_ExcludeDataGrid.AddEmptyRow = true;
            this.m_ExcludeDataGrid.AlternateRowColours = false;
            this.m_ExcludeDataGrid.BackColor = System.Drawing.SystemColors.AppWorkspace;
            this.m_ExcludeDataGrid.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.m_ExcludeDataGrid.CanAddRemoveRows = true;
            this.m_ExcludeDataGrid.CanRenameCell = true;
            this.m_ExcludeDataGrid.CanResizeColumnTitleBar = false;
            this.m_ExcludeDataGrid.CanResizeRows = false;
            this.m_ExcludeDataGrid.CanResizeRowTitleBar = false;
            this.m_ExcludeDataGrid.CanSortByColumn = true;
            this.m_ExcludeDataGrid.ClearSelectionOnMouseLeave = false;
            this.m_ExcludeDataGrid.ColumnTitlePanelVisible = false;
            this.m_ExcludeDataGrid.HighlightRow = false;
            this.m_ExcludeDataGrid.HighlightSelectedRow = false;
            this.m_ExcludeDataGrid.HorizontalTextOffset = 4;
            this.m_ExcludeDataGrid.Location = new System.Drawing.Point(86, 36);
            this.m_ExcludeDataGrid.MoveCellsEnabled = false;
            this.m_ExcludeDataGrid.Name = "m_ExcludeDataGrid";
            this.m_ExcludeDataGrid.PadEmptyRows = true;
            this.m_ExcludeDataGrid.ReadOnly = false;
            this.m_ExcludeDataGrid.RowHeightPadding = 3;
            this.m_ExcludeDataGrid.Rows = rowCollection1;
            this.m_ExcludeDataGrid.RowTitelPanelVisible = false;
            this.m_ExcludeDataGrid.ScrollColumnsHorz = false;
            this.m_ExcludeDataGrid.SelectedCellColour = System.Drawing.Color.FromArgb(((int)(((byte)(188)))), ((int)(((byte)(180)))), ((int)(((byte)(250)))));
            this.m_ExcludeDataGrid.SelectedRowColour = System.Drawing.Color.FromArgb(((int)(((byte)(210)))), ((int)(((byte)(210)))), ((int)(((byte)(255)))));
            this.m_ExcludeDataGrid.SelectNextCellAfterEdit = true;
            this.m_ExcludeDataGrid.ShowSelectBox = true;
            this.m_ExcludeDataGrid.Size = new System.Drawing.Size(255, 73);
            this.m_ExcludeDataGrid.SlideDrag = false;
            this.m_ExcludeDataGrid.TabIndex = 5;
            this.m_ExcludeDataGrid.RowRemoved += new BRIVOBEX.RowRemovedHandler(this.ExcludeRowRemoved);
            this.m_ExcludeDataGrid.CellChanged += new BRIVOBEX.CellChangedHandler(this.ExcludeDataGridCellChanged);
            // 
            // richTextBox1
            // 
            this.richTextBox1.BackColor = System.Drawing.SystemColors.Control;
            this.richTextBox1.Location = new System.Drawing.Point(347, 35);
            this.richTextBox1.Name = "richTextBox1";
            this.richTextBox1.ReadOnly = true;
            this.richTextBox1.Size = new System.Drawing.Size(201, 48);
            this.richTextBox1.TabIndex = 4;
            this.richTextBox1.Text = "Sometimes the scoring heuristics can bring up false positives. Use the exclude filters  to eliminate these.";
            // 
            // helpButton1
            // 
            this.helpButton1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.helpButton1.ForeColor = System.Drawing.Color.Gray;
            this.helpButton1.HelpPage = "LeaksView.htm";
            this.helpButton1.Location = new System.Drawing.Point(1103, 3);
            this.helpButton1.Name = "helpButton1";
            this.helpButton1.Size = new System.Drawing.Size(18, 18);
            this.helpButton1.TabIndex = 3;
            this.helpButton1.Text = "helpButton1";
            // 
            // minimisePanelButton1
            // 
            this.minimisePanelButton1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.minimisePanelButton1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(235)))), ((int)(((byte)(235)))));
            this.minimisePanelButton1.Location = new System.Drawing.Point(1106, 106);
            this.minimisePanelButton1.Name = "minimisePanelButton1";
            this.minimisePanelButton1.Size = new System.Drawing.Size(16, 16);
            this.minimisePanelButton1.TabIndex = 12;
            this.minimisePanelButton1.Text = "minimisePanelButton1";
            this.minimisePanelButton1.Click += new System.EventHandler(this.HideButtonClicked);
            // 
            // m_MinimisedPanel
            // 
            this.m_MinimisedPanel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(215)))), ((int)(((byte)(215)))), ((int)(((byte)(215)))));
            this.m_MinimisedPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.m_MinimisedPanel.Location = new System.Drawing.Point(0, 0);
            this.m_MinimisedPanel.Name = "m_MinimisedPanel";
            this.m_MinimisedPanel.Size = new System.Drawing.Size(1124, 10);
            this.m_MinimisedPanel.TabIndex = 11;
            this.m_MinimisedPanel.Text = "minimisedPanelBox1";
            this.m_MinimisedPanel.Visible = false;
            this.m_MinimisedPanel.Click += new System.EventHandler(this.SettingsButtonClicked);
            // 
            // m_SummaryControl
            // 
            this.m_SummaryControl.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.m_SummaryControl.CallstacksThatLookLikeLeaks = "00000000";
            this.m_SummaryControl.CallstacksWithUnreferencedAllocs = "00000000";
            this.m_SummaryControl.Dock = System.Windows.Forms.DockStyle.Top;
            this.m_SummaryControl.InfoTextBoxVisible = true;
            this.m_SummaryControl.Location = new System.Drawing.Point(0, 0);
            this.m_SummaryControl.MainMessage = "MemPro did not find any leaks";
            this.m_SummaryControl.Name = "m_SummaryControl";
            this.m_SummaryControl.Size = new System.Drawing.Size(1124, 120);
            this.m_SummaryControl.SuspectLeakedMemory = "00000000";
            this.m_SummaryControl.TabIndex = 2;
            this.m_SummaryControl.UnreferencedAllocCount = "00000000";
            this.m_SummaryControl.UnreferencedAllocMemory = "00000000";
            this.m_SummaryControl.MinimumLeakScoreChanged += new LeakSummaryControl.MinimumLeakScoreChangedHandler(this.MinimumLeakScoreChangedEvent);
            // 
            // panel2
            // 
            this.panel2.AutoScroll = true;
            this.panel2.Location = new System.Drawing.Point(0, 3);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(1124, 214);
            this.panel2.TabIndex = 4;
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.label3);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel3.Location = new System.Drawing.Point(0, 248);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(1124, 38);
            this.panel3.TabIndex = 4;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label3.Location = new System.Drawing.Point(14, 5);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(59, 24);
            this.label3.TabIndex = 22;
            this.label3.Text = "Leaks";
            // 
            // LeakView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_Panel);
            this.Controls.Add(this.panel3);
            this.Controls.Add(this.helpButton1);
            this.Controls.Add(this.m_SettingsPanel);
            this.Controls.Add(this.m_SummaryControl);
            this.Name = "LeakView";
            this.Size = new System.Drawing.Size(1124, 731);
            this.m_SettingsPanel.ResumeLayout(false);
            this.m_SettingsPanel.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// m_Panel is the auto-scrolling container that Initialise fills with the leak controls and
        /// the note panel.
        /// </summary>
        private System.Windows.Forms.Panel m_Panel;
        private System.Windows.Forms.Panel m_SettingsPanel;
        private System.Windows.Forms.RichTextBox richTextBox1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.CheckBox m_AgeDistributionCheckBox;
        private System.Windows.Forms.CheckBox m_DecelerationCheckBox;
        private BRIVOBEX.HDataGrid m_ExcludeDataGrid;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Panel panel1;
        private MinimisedPanelBox m_MinimisedPanel;
        private MinimisePanelButton minimisePanelButton1;
        private System.Windows.Forms.CheckBox m_SizeOfAllocCheckBox;
        private LeakSummaryControl m_SummaryControl;
        private HelpButton helpButton1;
        private System.Windows.Forms.ToolTip m_LeakViewToolTip;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.RichTextBox richTextBox2;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.TextBox m_MinimumSuspectLeakScoreTextBox;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Label label3;

        #endregion
    }
}
