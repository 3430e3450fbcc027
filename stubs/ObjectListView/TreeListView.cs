// Stand-in for ObjectListView (BrightIdeasSoftware): the tree list the formula tree screen uses,
// built on Windows Forms' list view. Rows come from the root objects and the children getter;
// a column's text is the row object's property named by the column's aspect name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace BrightIdeasSoftware
{
    /// <summary>
    /// A row per root object and, below an expanded row, a row per child, indented, with "+" or
    /// "-" before the rows that have children. A left click on that sign expands or collapses the
    /// row, unless a CellClick handler handled the click.
    /// </summary>
    public class TreeListView : ListView
    {
        private const int Indent = 4;
        private readonly HashSet<object> expanded = new HashSet<object>();
        private List<object> roots = new List<object>();

        public TreeListView()
        {
            OwnerDraw = true;
        }

        public Color HighlightBackgroundColor { get; set; } = SystemColors.Highlight;
        public bool UseCustomSelectionColors { get; set; }
        public bool UseCellFormatEvents { get; set; }
        public bool CellEditUseWholeCell { get; set; }
        public bool UseHotItem { get; set; }
        public bool UseHyperlinks { get; set; }
        public List<OLVColumn> AllColumns { get; } = new List<OLVColumn>();
        public Func<object, bool> CanExpandGetter { get; set; }
        public Func<object, IEnumerable> ChildrenGetter { get; set; }

        public event EventHandler<FormatRowEventArgs> FormatRow;
        public event EventHandler<FormatCellEventArgs> FormatCell;
        public event EventHandler<CellClickEventArgs> CellClick;

        /// <summary>Setting the roots collapses every row.</summary>
        public IEnumerable Roots
        {
            get { return roots; }
            set
            {
                roots = value.Cast<object>().ToList();
                expanded.Clear();
                BuildRows();
            }
        }

        public IEnumerable RootObjects => roots;

        public int RootObjectCount => roots.Count;

        public IEnumerable GetObjects() => roots;

        /// <summary>The selected row, or null unless exactly one row is selected.</summary>
        public OLVListItem SelectedItem => SelectedItems.Count == 1 ? (OLVListItem)SelectedItems[0] : null;

        public void ClearObjects() => Roots = new object[0];

        public void Collapse(object model)
        {
            if (expanded.Remove(model))
                BuildRows();
        }

        public void CollapseAll()
        {
            expanded.Clear();
            BuildRows();
        }

        public void ExpandAll()
        {
            var pending = new Stack<object>(roots);
            while (pending.Count > 0)
            {
                object model = pending.Pop();
                if (!CanExpand(model) || !expanded.Add(model))
                    continue;
                foreach (object child in ChildrenGetter(model))
                    pending.Push(child);
            }
            BuildRows();
        }

        /// <summary>Scrolls to the row of the model; does nothing when no row shows it.</summary>
        public void EnsureModelVisible(object model)
        {
            Items.Cast<OLVListItem>().FirstOrDefault(item => Equals(item.RowObject, model))?.EnsureVisible();
        }

        private bool CanExpand(object model) => CanExpandGetter != null && ChildrenGetter != null && CanExpandGetter(model);

        private string Sign(object model) => CanExpand(model) ? (expanded.Contains(model) ? "- " : "+ ") : "   ";

        private void BuildRows()
        {
            BeginUpdate();
            Items.Clear();
            foreach (object root in roots)
                AddRow(root, 0);
            EndUpdate();
        }

        /// <summary>
        /// Adds the row, formatted by FormatRow and then, with UseCellFormatEvents, each cell by
        /// FormatCell, and below it the rows of its children when it is expanded.
        /// </summary>
        private void AddRow(object model, int depth)
        {
            string[] texts = Columns.Cast<ColumnHeader>().Select(column => Convert.ToString(Aspect(model, (column as OLVColumn)?.AspectName))).ToArray();
            var item = new OLVListItem(model, depth) { UseItemStyleForSubItems = false, Text = new string(' ', Indent * depth) + Sign(model) + texts.FirstOrDefault() };
            FormatRow?.Invoke(this, new FormatRowEventArgs { Item = item });
            foreach (string text in texts.Skip(1))
                item.SubItems.Add(text, item.ForeColor, item.BackColor, item.Font);
            for (int column = 0; UseCellFormatEvents && column < texts.Length; column++)
                FormatCell?.Invoke(this, new FormatCellEventArgs { Item = item, ColumnIndex = column, SubItem = item.SubItems[column] });
            Items.Add(item);
            if (expanded.Contains(model))
                foreach (object child in ChildrenGetter(model))
                    AddRow(child, depth + 1);
        }

        private static object Aspect(object model, string aspectName)
        {
            return aspectName == null ? null : model.GetType().GetProperty(aspectName)?.GetValue(model, null);
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            ListViewHitTestInfo hit = HitTest(e.Location);
            var item = (OLVListItem)hit.Item;
            var location = HitTestLocation.Nothing;
            if (item != null)
            {
                int signEnd = item.Bounds.Left + TextRenderer.MeasureText(new string(' ', Indent * item.Depth) + Sign(item.RowObject), Font).Width;
                location = hit.SubItem == item.SubItems[0] && CanExpand(item.RowObject) && e.X < signEnd ? HitTestLocation.ExpandButton : HitTestLocation.InCell;
            }
            var args = new CellClickEventArgs { Button = e.Button, Item = item, HitTest = new OlvListViewHitTestInfo { HitTestLocation = location } };
            CellClick?.Invoke(this, args);
            if (!args.Handled && e.Button == MouseButtons.Left && location == HitTestLocation.ExpandButton)
            {
                if (!expanded.Remove(item.RowObject))
                    expanded.Add(item.RowObject);
                BuildRows();
            }
        }

        protected override void OnDrawColumnHeader(DrawListViewColumnHeaderEventArgs e)
        {
            e.DrawDefault = true;
        }

        /// <summary>
        /// Draws each cell in its own font and colours; with UseCustomSelectionColors, the
        /// selected row's background is HighlightBackgroundColor.
        /// </summary>
        protected override void OnDrawSubItem(DrawListViewSubItemEventArgs e)
        {
            bool selected = e.Item.Selected && UseCustomSelectionColors;
            using (var back = new SolidBrush(selected ? HighlightBackgroundColor : e.SubItem.BackColor))
                e.Graphics.FillRectangle(back, e.Bounds);
            TextRenderer.DrawText(e.Graphics, e.SubItem.Text, e.SubItem.Font, e.Bounds, e.SubItem.ForeColor,
                TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
        }
    }

    /// <summary>A row: the model object it shows, and how deep in the tree it is.</summary>
    public class OLVListItem : ListViewItem
    {
        public OLVListItem(object rowObject, int depth)
        {
            RowObject = rowObject;
            Depth = depth;
        }

        public object RowObject { get; }

        public int Depth { get; }
    }

    public class OLVColumn : ColumnHeader
    {
        /// <summary>The name of the row object's property the column shows.</summary>
        public string AspectName { get; set; }
    }

    public class FormatRowEventArgs : EventArgs
    {
        public OLVListItem Item { get; set; }
    }

    public class FormatCellEventArgs : FormatRowEventArgs
    {
        public int ColumnIndex { get; set; }

        public ListViewItem.ListViewSubItem SubItem { get; set; }
    }

    public enum HitTestLocation
    {
        Nothing,
        InCell,
        Text,
        ExpandButton
    }

    public class OlvListViewHitTestInfo
    {
        public HitTestLocation HitTestLocation;
    }

    /// <summary>A click in the list, with the button; Handled stops the list's own handling.</summary>
    public class CellClickEventArgs : EventArgs
    {
        public MouseButtons Button { get; set; }

        public OlvListViewHitTestInfo HitTest { get; set; }

        public bool Handled { get; set; }

        public OLVListItem Item { get; set; }
    }

    /// <summary>
    /// The colours of a bar that draws a cell's value as a bar. The screen sets them but gives
    /// the renderer to no column, so nothing draws with it.
    /// </summary>
    public class BarRenderer
    {
        public Color BackgroundColor { get; set; }
        public Color FillColor { get; set; }
        public Color FrameColor { get; set; }
        public Color GradientEndColor { get; set; }
        public Color GradientStartColor { get; set; }
        public bool UseStandardBar { get; set; }
    }
}
