using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace WorksheetMapping
{
    /// <summary>
    /// Draws a worksheet of xmax columns by ymax rows as square cells of zoom pixels, with the
    /// gridlines when they are on and the x (column) and y (row) markers as shaded bands; sizes
    /// itself to the scaled sheet and raises events for the cell and markers under the mouse and
    /// for those clicked.
    /// </summary>
    public class UcWorksheetMap : UserControl
    {
        public delegate void ItemEventHandler(MapItem item);

        public delegate void CellEventHandler(CellReference cell);

        /// <summary>Raised for each marker at the cell the mouse moves onto.</summary>
        public ItemEventHandler OnMarkerHover;
        /// <summary>Raised for each marker at the cell clicked.</summary>
        public ItemEventHandler OnMarkerClick;
        /// <summary>Raised for the cell the mouse moves onto.</summary>
        public CellEventHandler OnCellHover;
        /// <summary>Raised for the cell clicked.</summary>
        public CellEventHandler OnCellClick;
        private List<MapItem> xMarkers = new List<MapItem>();
        private List<MapItem> yMarkers = new List<MapItem>();
        private int columns;
        private int rows;
        private bool showGrid = true;
        private int zoom = 10;
        private CellReference lastCell;

        public void Init(List<MapItem> xmarkers, List<MapItem> ymarkers, long xmax, long ymax)
        {
            xMarkers = xmarkers;
            yMarkers = ymarkers;
            columns = (int)xmax;
            rows = (int)ymax;
            FitToSheet();
        }

        public void SetMarkerHoverHandler(ItemEventHandler handler)
        {
            OnMarkerHover = handler;
        }

        public void SetCellHoverHandler(CellEventHandler handler)
        {
            OnCellHover = handler;
        }

        public void SetGridlines(bool gridlines)
        {
            showGrid = gridlines;
            Invalidate();
        }

        public int GetZoom()
        {
            return zoom;
        }

        public void SetZoom(int value)
        {
            zoom = value;
            FitToSheet();
        }

        private void FitToSheet()
        {
            // One pixel more than the cells so the last gridline shows.
            ClientSize = new Size(columns * zoom + 1, rows * zoom + 1);
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            using (var band = new SolidBrush(Color.FromArgb(90, Color.SteelBlue)))
            {
                foreach (MapItem item in xMarkers)
                    e.Graphics.FillRectangle(band, item.Position * zoom, 0, zoom, rows * zoom);
                foreach (MapItem item in yMarkers)
                    e.Graphics.FillRectangle(band, 0, item.Position * zoom, columns * zoom, zoom);
            }
            if (!showGrid)
                return;
            for (int x = 0; x <= columns; x++)
                e.Graphics.DrawLine(Pens.LightGray, x * zoom, 0, x * zoom, rows * zoom);
            for (int y = 0; y <= rows; y++)
                e.Graphics.DrawLine(Pens.LightGray, 0, y * zoom, columns * zoom, y * zoom);
        }

        private CellReference CellAt(Point point)
        {
            int column = point.X / zoom;
            int row = point.Y / zoom;
            return column < columns && row < rows ? new CellReference(column, row) : null;
        }

        private void RaiseMarkers(ItemEventHandler handler, CellReference cell)
        {
            if (handler == null)
                return;
            foreach (MapItem item in xMarkers.Where(m => m.Position == cell.Column()).Concat(yMarkers.Where(m => m.Position == cell.Row())))
                handler(item);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            CellReference cell = CellAt(e.Location);
            // Only a move onto another cell is reported.
            if (cell == null || lastCell != null && lastCell.Column() == cell.Column() && lastCell.Row() == cell.Row())
                return;
            lastCell = cell;
            OnCellHover?.Invoke(cell);
            RaiseMarkers(OnMarkerHover, cell);
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            CellReference cell = CellAt(e.Location);
            if (cell == null)
                return;
            OnCellClick?.Invoke(cell);
            RaiseMarkers(OnMarkerClick, cell);
        }

        /// <summary>
        /// A marker at a zero-based column (x marker) or row (y marker).
        /// </summary>
        public class MapItem
        {
            public MapItem(int position)
            {
                Position = position;
            }

            public int Position { get; }
        }

        /// <summary>
        /// A cell of the map by zero-based column and row.
        /// </summary>
        public class CellReference
        {
            private readonly int column;
            private readonly int row;

            public CellReference(int column, int row)
            {
                this.column = column;
                this.row = row;
            }

            public int Column()
            {
                return column;
            }

            public int Row()
            {
                return row;
            }
        }
    }
}
