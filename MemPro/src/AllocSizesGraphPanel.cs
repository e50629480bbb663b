/*
 * Draws a bar chart of allocation counts by size, with sizes in steps of 4 along X and counts up
 * the Y axis, and a hover tooltip for the bar under the mouse. OnPaint pulls a new sample from
 * MemProCLR only when its sample time has changed, then draws both axes and the bars, but only
 * while the panel is expanded and Settings has been assigned. Settings drives the bar width, Y
 * maximum, saved height and update interval, and changes made here are written back to it. Mouse
 * moves set the highlighted size and restart a one-shot timer that shows the tooltip.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace MemPro
{
	class AllocSizesGraphPanel: Control
	{
		private Settings			m_Settings					= null;

		private Pen					m_AxisPen					= Pens.Black;
		private Pen					m_AxisMarkerPen				= Pens.Black;
		private Brush				m_AxisMarkerFontBrush		= new SolidBrush( Colours.GraphAxisFontColour );

		/// <summary>
		/// Pixel margins reserved left of and below the plot; the X axis sits m_OriginY pixels
		/// above the bottom edge.
		/// </summary>
		private const int			m_OriginX					= 50;
		private const int			m_OriginY					= 40;

		private Brush				m_GraphBrush				= new SolidBrush( Colours.AllocationSizes );
		private Brush				m_GraphHighlightBrush		= new SolidBrush( Colours.AllocationSizesHighlight );
		private Brush				m_GraphTotalBrush			= new SolidBrush( Colours.AllocationSizesTotal );
		private Brush				m_GraphTotalHighlightBrush	= new SolidBrush( Colours.AllocationSizesTotalHighlight );

		private long				m_LastSampleTime			= 0;

		private const int			m_AxisLineLength			= 4;
		private const int			m_XAxisIdealStepSizeInPixels	= 30;
		private const int			m_YAxisIdealStepSizeInPixels	= 50;

		/// <summary>
		/// Candidate label spacings, in size units for X and in counts for Y, handed to
		/// Utils.GetClosestMarkerStep.
		/// </summary>
		private int[]				m_XAxisMarkerSteps			= { 1, 2, 4, 8, 16, 32, 64, 128, 256, 512, 1024, 2048, 4096 };
		private int[]				m_YAxisMarkerSteps			= { 1, 10, 20, 50, 100, 500, 1000, 5000, 10000 };

		private MinimisedPanelBox	m_MinimisePanelBox			= null;

		private ContextMenuStrip	m_ContextMenu				= new ContextMenuStrip();
		private ToolStripMenuItem	m_SettingsMenuItem			= new ToolStripMenuItem( "Settings" );

		public AllocSizesGraphPanel()
		{
			SetStyle( ControlStyles.AllPaintingInWmPaint, true );
			SetStyle( ControlStyles.OptimizedDoubleBuffer, true );
			SetStyle( ControlStyles.Selectable, true );

			m_MinimisePanelBox = new MinimisedPanelBox();
			m_MinimisePanelBox.MinimisedChanged += MinimisePanelBoxMinimisedChanged;
			Controls.Add( m_MinimisePanelBox );

			MinimisePanelButton minimisePanelButton = new MinimisePanelButton();
			// Width is still the default at construction, so the right anchor is what keeps the
			// button at the top right after resizes.
			minimisePanelButton.Location = new Point( Width - 2 - minimisePanelButton.Width, 2 );
			minimisePanelButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			Controls.Add( minimisePanelButton );

			BackColor = Colours.GraphBackColour;

			m_ToolTipTimer.Interval		= c_ToolTipDelay;
			m_ToolTipTimer.Tick			+= ToolTipTimerTick;
			// The timer is not in Controls, so it is disposed by hand when the panel goes.
			Disposed					+= ( _sender, _e ) => m_ToolTipTimer.Dispose();
			SetupContextMenu();
		}

		/// <summary>
		/// Can only minimise; a visible setting leaves the panel as it is.
		/// </summary>
		public void UpdateMinimiseStatus()
		{
			if ( !MainForm.Inst.Settings.AllocSizesGraphVisible )
			{
				m_MinimisePanelBox.Minimise( this );
			}
		}

		/// <summary>
		/// Persists the new visibility before raising MinimiseChanged, so listeners see the saved
		/// state.
		/// </summary>
		private void MinimisePanelBoxMinimisedChanged(bool minimised)
		{
			MainForm.Inst.Settings.AllocSizesGraphVisible = !minimised;
			MainForm.Inst.Settings.Write();

			if ( MinimiseChanged != null )
			{
				MinimiseChanged( minimised );
			}
		}

		private void SetupContextMenu()
		{
			m_SettingsMenuItem.Click += SettingsMenuItemClick;

			m_ContextMenu.Items.Add( m_SettingsMenuItem );
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{			
			if ( e.Button == MouseButtons.Right )
			{			
				m_ContextMenu.Show( PointToScreen( e.Location ) );
			}

			base.OnMouseDown( e );
		}

		private void SettingsMenuItemClick(object sender, System.EventArgs e)
		{
			// Without settings there is nothing to edit, as OnPaint draws nothing.
			if ( m_Settings == null )
			{
				return;
			}
			// Settings is written after the dialog closes, whatever the dialog's result.
			AllocSizesGraphSettings allocSizesGraphSettings = new AllocSizesGraphSettings( m_Settings );
			allocSizesGraphSettings.ShowDialog();
			m_Settings.Write();
			Refresh();
		}

		protected override void OnResize(System.EventArgs e)
		{
			base.OnResize( e );
			Refresh();

			// Save for next time - but only when expanded
			if ( !Minimised && m_Settings != null && m_Settings.AllocSizeGraphHeight != Height )
			{
				m_Settings.AllocSizeGraphHeight = Height;
				m_Settings.Write();
			}
		}

		private void DrawXAxis(Graphics graphics)
		{
			string axisMarkerText = "Allocation Size";
			SizeF axisMarkerSize = graphics.MeasureString( axisMarkerText, Font );
			int XAxisLength = Width - m_OriginX - 50;

			graphics.DrawString( axisMarkerText, Font, m_AxisMarkerFontBrush, ( m_OriginX + XAxisLength / 2 - ( int ) axisMarkerSize.Width / 2 ), Height - ( int ) axisMarkerSize.Height - 4 );


			int lineHeight = Height - m_OriginY;
			graphics.DrawLine( m_AxisPen, m_OriginX, lineHeight, Width, lineHeight ); // Main X axis line

			// Calculate the maximum interval - only as far as the visible part of the axis
			int intervalXMaximum = 4 * XAxisLength / m_Settings.AllocSizesBarWidth;
			// A panel too narrow for one bar has no sizes to mark.
			if ( intervalXMaximum <= 0 )
			{
				return;
			}
			long XAxisStep = Utils.GetClosestMarkerStep( intervalXMaximum, m_XAxisMarkerSteps, XAxisLength, m_XAxisIdealStepSizeInPixels );
			int textY = lineHeight + m_AxisLineLength;

			// Runs one step past the maximum so the final label is drawn. With the numbers above,
			// size 8 maps to 50 + 8 * 300 / 240 = 60 px.
			for ( int xCount = 0; xCount < intervalXMaximum + XAxisStep; xCount += (int)XAxisStep )
			{
				int intervalX = m_OriginX + xCount * XAxisLength / intervalXMaximum;
				string count = xCount.ToString();
				graphics.DrawString( xCount.ToString(), Font, m_AxisMarkerFontBrush, intervalX, textY ); // DrawString takes the top left of the text
				SizeF countSize = graphics.MeasureString( count, Font );
				// The label's left edge is at intervalX, so the tick goes under the label's
				// centre.
				int lineX = intervalX + ( int ) ( 0.5f * countSize.Width );
				graphics.DrawLine( m_AxisMarkerPen, lineX, lineHeight, lineX, lineHeight + m_AxisLineLength );
			}
		}

		private void DrawYAxis(Graphics graphics)
		{
			string yAxisMarkerText = "Count";
			// 80 = m_OriginY plus 40 px of headroom above the top count; DrawGraph uses the same
			// length so bars and ticks agree.
			int YCountAxisLength = Height - 80; // The length of the axis for counts

			SizeF yAxisSize = graphics.MeasureString( yAxisMarkerText, Font );
			// Moves the origin to the point where the rotated "Count" label is centred, left of
			// the axis and level with the middle of the count range.
			graphics.TranslateTransform( 2 + .5f * yAxisSize.Height, ( Height - m_OriginY - YCountAxisLength / 2 ) );
			graphics.RotateTransform( -90 );
			graphics.DrawString( yAxisMarkerText, Font, m_AxisMarkerFontBrush, -.5f * yAxisSize.Width, -.5f * yAxisSize.Height );
			graphics.ResetTransform();

			int YLineHeight = Height - m_OriginY;
			graphics.DrawLine( m_AxisPen, m_OriginX, YLineHeight, m_OriginX, 0 );  // Main Y axis line

			long YAxisStep = Utils.GetClosestMarkerStep( (int) m_Settings.AllocSizesYAxisMaximum, m_YAxisMarkerSteps, YCountAxisLength, m_YAxisIdealStepSizeInPixels );

			for ( ulong yCount = 0; yCount <= ( ulong )( ( long ) m_Settings.AllocSizesYAxisMaximum + YAxisStep ); yCount += ( ulong ) YAxisStep )
			{
				string count = yCount.ToString();
				SizeF countSize = graphics.MeasureString( count, Font );
				int lineXOffset = m_OriginX - m_AxisLineLength;
				// Example: Height 200, axis length 120, maximum 1000, count 500 gives 200 - 40 - 1
				// - 60 = 99. Ticks beyond the maximum are clamped into the panel.
				int lineY = Height - m_OriginY - 1 - ( int )( ( ulong )( ( long ) yCount * YCountAxisLength ) / m_Settings.AllocSizesYAxisMaximum );
				lineY = BRIVOBEXCoreCLR.Misc.Clamp( lineY, 0, Height );
				graphics.DrawLine( m_AxisMarkerPen, lineXOffset, lineY, m_OriginX, lineY );
				int CountX = lineXOffset - 2 - ( int ) countSize.Width;
				int CountY = lineY - ( int )( .5f * countSize.Height );
				graphics.DrawString( count, Font, m_AxisMarkerFontBrush, CountX, CountY );
			}
		}

		/// <summary>
		/// Rebuilds both dictionaries only when MemProCLR reports a new sample time, so repaints
		/// from mouse moves reuse the last sample.
		/// </summary>
		private void UpdateCounts()
		{
			if ( MemProCLR.MemPro.GetLastAllocSizesSampleTime != m_LastSampleTime )
			{
				m_Counts.Clear();
				m_CountTotals.Clear();
				MemProCLR.MemPro.GetAllocSizesSample( m_Counts, m_CountTotals );
				m_LastSampleTime = MemProCLR.MemPro.GetLastAllocSizesSampleTime;
			}
		}

		private void DrawGraph(Graphics graphics)
		{
			// Bar count times 4 gives the first size past the right edge; Math.Max keeps it at 0
			// when the panel is narrower than the margin.
			UInt64 maximumX = ( UInt64 ) Math.Max( 0, ( Width - m_OriginX ) / m_Settings.AllocSizesBarWidth ) * 4; // Only need to go as far as the visible part

			int currentX = m_OriginX + 1;
			int axisY = Height - m_OriginY - 1;

			// Pixels per count. Example: Height 200 and maximum 1000 give 0.12, so a count of 500
			// is 60 px tall.
			float YScale = ( float ) ( ( double ) ( Height - 80 ) / m_Settings.AllocSizesYAxisMaximum );

			for ( UInt64 XVal = 0; XVal < maximumX; XVal += 4 )
			{
				// Draw the totals first, so that we just draw the in-use values over them

				UInt64 countTotal = GetCountTotal( XVal );

				if ( countTotal != 0 )
				{
					int heightTotal = ( int ) ( countTotal * YScale );

					// Caps bars at the plot height so counts above the Y maximum don't spill above
					// the panel.
					heightTotal = Math.Min( heightTotal, Height - m_OriginY );

					Brush totalBrush = ( XVal == m_HighlightSize ) ? m_GraphTotalHighlightBrush : m_GraphTotalBrush;
					graphics.FillRectangle( totalBrush, currentX, axisY - heightTotal, m_Settings.AllocSizesBarWidth, heightTotal );
				}

				UInt64 count = GetCount( XVal );

				if ( count != 0 )
				{
					int height = ( int ) ( count * YScale );

					height = Math.Min( height, Height - m_OriginY );

					Brush brush = ( XVal == m_HighlightSize ) ? m_GraphHighlightBrush : m_GraphBrush;
					graphics.FillRectangle( brush, currentX, axisY - height, m_Settings.AllocSizesBarWidth, height );
				}

				currentX += m_Settings.AllocSizesBarWidth;
			}
		}

		/// <summary>
		/// Sizes missing from the sample read as 0; a zero count or total draws no bar.
		/// </summary>
		private UInt64 GetCount(UInt64 size)
		{
			UInt64 count = 0;

			m_Counts.TryGetValue( size, out count );

			return count;
		}

		private UInt64 GetCountTotal(UInt64 size)
		{
			UInt64 countTotal = 0;

			m_CountTotals.TryGetValue( size, out countTotal );

			return countTotal;
		}

		private bool Minimised
		{
			get
			{
				return m_MinimisePanelBox.Minimised;
			}
		}

		/// <summary>
		/// Clearing is skipped while minimised, leaving painting to the base control.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			if ( !Minimised )
			{
				UpdateCounts();

				e.Graphics.Clear( Colours.GraphBackColour );

				if ( m_Settings != null )
				{
					DrawXAxis( e.Graphics );
					DrawYAxis( e.Graphics );
					DrawGraph( e.Graphics );
				}
			}

			base.OnPaint( e );
		}

		public long LastSampleTime
		{
			get
			{
				return m_LastSampleTime;
			}
		}

		public Settings Settings
		{
			set
			{
				m_Settings = value;

				if ( m_Settings != null )
				{
					// -1 means no height has been saved, so the current size is kept.
					if ( m_Settings.AllocSizeGraphHeight != -1 )
					{
						Size = new Size( Width, m_Settings.AllocSizeGraphHeight );
					}

					MemProCLR.MemPro.AllocSizesGraphUpdateInterval = m_Settings.AllocSizesUpdateOInterval;
				}
			}
			get
			{
				return m_Settings;
			}
		}
		
		/// <summary>
		/// Per-size counts from the last sample; the totals in m_CountTotals are drawn behind them.
		/// </summary>
		private Dictionary < UInt64, UInt64 >	m_Counts						= new Dictionary < UInt64, UInt64 >();
		private Dictionary < UInt64, UInt64 >	m_CountTotals					= new Dictionary < UInt64, UInt64 >();

		/// <summary>
		/// UInt64.MaxValue is odd, so it never equals a drawn size, which is always a multiple of
		/// 4; this is the no-highlight value.
		/// </summary>
		private UInt64							m_HighlightSize					= UInt64.MaxValue;

		private ToolTip							m_ToolTip						= new ToolTip();

		private Timer							m_ToolTipTimer					= new Timer();
		private const int						c_ToolTipDelay					= 1000;

		protected override void OnMouseMove( MouseEventArgs e )
		{
			base.OnMouseMove( e );

			if ( e.X > m_OriginX && m_Settings != null )
			{
				// Inverts DrawGraph's layout. Example: bar width 5 and mouse X 63 give (63 - 50 -
				// 1) / 5 = 2, size 8, the third bar, drawn from x 61.
				UInt64 highlight = ( UInt64 ) ( ( e.X - m_OriginX - 1 ) / m_Settings.AllocSizesBarWidth ) * 4;

				if ( highlight != m_HighlightSize )
				{
					m_ToolTip.Hide( this );
					m_HighlightSize = highlight;
					Refresh();

					// Restarting the timer means the tooltip shows only after the mouse has rested
					// on one bar for c_ToolTipDelay ms.
					m_ToolTipTimer.Stop();
					m_ToolTipTimer.Start();
				}
			}
		}

		private void ToolTipTimerTick(Object _sender, EventArgs _e)
		{
			if ( !Minimised )
			{
				// The tooltip is placed 10 px right of the cursor, and only when that point is
				// still inside the panel.
				Point mousePos = PointToClient( new Point( Cursor.Position.X + 10, Cursor.Position.Y ) );

				if ( ClientRectangle.Contains( mousePos ) )
				{
					UInt64 count = GetCount( m_HighlightSize );
					UInt64 countTotal = GetCountTotal( m_HighlightSize );

					string toolTipText = "Size: " + m_HighlightSize.ToString() + 
											"\nCount: " + count.ToString() +
											"\nTotal: " + countTotal.ToString();

					m_ToolTip.Show( toolTipText, this, mousePos );
				}
			}

			// Stopping on every tick makes the timer one-shot; it restarts only when the
			// highlighted size changes.
			m_ToolTipTimer.Stop();
		}

		protected override void OnMouseLeave( EventArgs e )
		{
			m_ToolTip.Hide( this );
			m_HighlightSize = UInt64.MaxValue; // Nothing will be highlighted as this value won't show up
			Refresh();

			base.OnMouseLeave( e );
		}

		protected override void OnLostFocus( EventArgs e )
		{
			// Clears the highlight without a repaint, so the old highlight stays drawn until the
			// next paint.
			m_ToolTip.Hide( this );
			m_HighlightSize = UInt64.MaxValue; // Nothing will be highlighted as this value won't show up

			base.OnLostFocus( e );
		}

		public event MinimisedChangedHandler	MinimiseChanged;
	}
}
