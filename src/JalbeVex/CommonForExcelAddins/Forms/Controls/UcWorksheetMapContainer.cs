/*
 * Wraps a worksheet map in a scrollable white panel above a bar holding a grid toggle and a zoom
 * slider. The map's marker hover, marker click and cell click events are passed on through the
 * public delegate fields. Cell hover instead shows the cell's address as a tooltip. Zoom changes
 * from the slider or the mouse wheel are pushed to the map, and the label shows the zoom the map
 * reports back.
 */
using Addressing;
using WorksheetMapping;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace JalbeVex.CommonForExcelAddins.Forms.Controls
{
    public sealed class UcWorksheetMapContainer : UserControl
    {
        public UcWorksheetMap.ItemEventHandler OnMarkerHover;
        public UcWorksheetMap.ItemEventHandler OnMarkerClick;
        public UcWorksheetMap.CellEventHandler OnCellClick;
        private IContainer components;
        private Panel panel1;
        private UcWorksheetMap ucWorksheetMap1;
        private Panel panel2;
        private CheckBox checkBoxGridlines;
        private Label label1;
        private TrackBar trackBar1;
        private ToolTip toolTip;

        public UcWorksheetMapContainer()
        {
            InitializeComponent();
            // InitializeComponent gave the map a FixedSingle border, so it stays borderless until
            // Init supplies data.
            ucWorksheetMap1.BorderStyle = BorderStyle.None;
            // register events
            ucWorksheetMap1.OnMarkerHover += ForwardMarkerHover;
            ucWorksheetMap1.OnMarkerClick += ForwardMarkerClick;
            ucWorksheetMap1.OnCellHover += ShowCellToolTip;
            ucWorksheetMap1.OnCellClick += ForwardCellClick;

            // Syncs the slider with the zoom of 10 set in InitializeComponent, which lies inside
            // the slider's 1 to 25 range.
            trackBar1.Value = ucWorksheetMap1.GetZoom();
            trackBar1.MouseWheel += UcWorksheetMapContainer_MouseWheel;
            // Wheel events on the slider always zoom, while wheel events on the container zoom
            // only with Ctrl held.
            MouseWheel += UcWorksheetMapContainer_MouseWheel;
        }

        private void UcWorksheetMapContainer_MouseWheel(object sender, MouseEventArgs e)
        {
            if (sender != trackBar1 && !ModifierKeys.HasFlag(Keys.Control))
                return;
            ((HandledMouseEventArgs) e).Handled = true;
            // Moves one step per event whatever the Delta size, clamped to the range: at 25 a
            // wheel-up leaves 25.
            if (e.Delta > 0)
            {
                if (trackBar1.Value < trackBar1.Maximum)
                    ++trackBar1.Value;
            }
            else if (trackBar1.Value > trackBar1.Minimum)
                --trackBar1.Value;
            // A programmatic Value change does not raise Scroll, so the map and label are updated
            // here as trackBar1_Scroll does.
            ucWorksheetMap1.SetZoom(trackBar1.Value);
            label1.Text = string.Format("Zoom ({0}):", ucWorksheetMap1.GetZoom());
        }

        public void Init(List<UcWorksheetMap.MapItem> xmarkers, List<UcWorksheetMap.MapItem> ymarkers, long xmax, long ymax)
        {
            ucWorksheetMap1.BorderStyle = BorderStyle.FixedSingle;
            ucWorksheetMap1.Init(xmarkers, ymarkers, xmax, ymax);
        }

        private void ShowCellToolTip(UcWorksheetMap.CellReference cell)
        {
            // Cell coordinates are zero-based: Column 0 and Row 4 give ToColumnLabel(1) followed
            // by "5".
            string address = string.Format("{0}{1}", WindowNativeMethods.ToColumnLabel(cell.Column() + 1), cell.Row() + 1);
            toolTip.SetToolTip(ucWorksheetMap1, address);
        }

        private void ForwardCellClick(UcWorksheetMap.CellReference cell)
        {
            // With no subscriber assigned, the map's event is dropped.
            if (OnCellClick == null)
                return;
            OnCellClick(cell);
        }

        private void ForwardMarkerHover(UcWorksheetMap.MapItem item)
        {
            if (OnMarkerHover == null)
                return;
            OnMarkerHover(item);
        }

        private void ForwardMarkerClick(UcWorksheetMap.MapItem item)
        {
            if (OnMarkerClick == null)
                return;
            OnMarkerClick(item);
        }

        /// <summary>
        /// Scroll fires on user moves of the slider, so this covers dragging and keys.
        /// </summary>
        private void trackBar1_Scroll(object sender, EventArgs e)
        {
            ucWorksheetMap1.SetZoom(trackBar1.Value);
            label1.Text = string.Format("Zoom ({0}):", ucWorksheetMap1.GetZoom());
        }

        private void checkBoxGridlines_CheckedChanged(object sender, EventArgs e)
        {
            ucWorksheetMap1.SetGridlines(checkBoxGridlines.Checked);
        }

        protected override void Dispose(bool disposing)
        {
            // components owns the tooltip, so disposing it also releases the tooltip.
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
            panel1 = new Panel();
            ucWorksheetMap1 = new UcWorksheetMap();
            panel2 = new Panel();
            checkBoxGridlines = new CheckBox();
            label1 = new Label();
            trackBar1 = new TrackBar();
            toolTip = new ToolTip(components);
            panel1.SuspendLayout();
            panel2.SuspendLayout();
            trackBar1.BeginInit();
            SuspendLayout();
            panel1.AutoScroll = true;
            panel1.BackColor = Color.White;
            panel1.Controls.Add(ucWorksheetMap1);
            panel1.Dock = DockStyle.Fill;
            panel1.Location = new Point(0, 0);
            panel1.Name = "panel1";
            panel1.Size = new Size(577, 313);
            panel1.TabIndex = 4;
            ucWorksheetMap1.BackColor = Color.White;
            ucWorksheetMap1.BorderStyle = BorderStyle.FixedSingle;
            ucWorksheetMap1.SetGridlines(true);
            ucWorksheetMap1.Location = new Point(0, 0);
            ucWorksheetMap1.Name = "ucWorksheetMap1";
            ucWorksheetMap1.SetMarkerHoverHandler(null);
            ucWorksheetMap1.SetZoom(10);
            ucWorksheetMap1.Size = new Size(96, 83);
            ucWorksheetMap1.TabIndex = 0;
            ucWorksheetMap1.SetCellHoverHandler(null);
            panel2.BackColor = SystemColors.ControlDark;
            panel2.Controls.Add(checkBoxGridlines);
            panel2.Controls.Add(label1);
            panel2.Controls.Add(trackBar1);
            panel2.Dock = DockStyle.Bottom;
            panel2.Location = new Point(0, 313);
            panel2.Name = "panel2";
            panel2.Size = new Size(577, 31);
            panel2.TabIndex = 5;
            checkBoxGridlines.AutoSize = true;
            checkBoxGridlines.Checked = true;
            checkBoxGridlines.CheckState = CheckState.Checked;
            checkBoxGridlines.Location = new Point(12, 6);
            checkBoxGridlines.Name = "checkBoxGridlines";
            checkBoxGridlines.Size = new Size(73, 17);
            checkBoxGridlines.TabIndex = 3;
            checkBoxGridlines.Text = "Show grid";
            checkBoxGridlines.UseVisualStyleBackColor = true;
            checkBoxGridlines.CheckedChanged += new EventHandler(checkBoxGridlines_CheckedChanged);
            label1.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            label1.AutoSize = true;
            label1.Location = new Point(372, 7);
            label1.Name = "label1";
            label1.Size = new Size(37, 13);
            label1.TabIndex = 2;
            label1.Text = "Zoom:";
            trackBar1.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            trackBar1.LargeChange = 2;
            trackBar1.Location = new Point(415, 3);
            trackBar1.Maximum = 25;
            trackBar1.Minimum = 1;
            trackBar1.Name = "trackBar1";
            trackBar1.Size = new Size(162, 45);
            trackBar1.TabIndex = 1;
            trackBar1.TickStyle = TickStyle.None;
            trackBar1.Value = 1;
            trackBar1.Scroll += new EventHandler(trackBar1_Scroll);
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(panel1);
            Controls.Add(panel2);
            Name = "UcWorksheetMapContainer";
            Size = new Size(577, 344);
            panel1.ResumeLayout(false);
            panel2.ResumeLayout(false);
            panel2.PerformLayout();
            trackBar1.EndInit();
            ResumeLayout(false);
        }
    }
}
