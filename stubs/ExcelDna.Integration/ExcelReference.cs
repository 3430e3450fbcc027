// Stand-in for Excel-DNA (ExcelDna.Integration): a reference to a block of cells on a sheet of
// the in-memory Excel (ExcelStandIn). Indices are zero-based, as in Excel-DNA.
using ExcelStandIn;

namespace ExcelDna.Integration
{
    public class ExcelReference
    {
        public ExcelReference(int rowFirst, int rowLast, int columnFirst, int columnLast, XlWorksheet sheet)
        {
            RowFirst = rowFirst;
            RowLast = rowLast;
            ColumnFirst = columnFirst;
            ColumnLast = columnLast;
            Sheet = sheet;
        }

        public int RowFirst { get; }
        public int RowLast { get; }
        public int ColumnFirst { get; }
        public int ColumnLast { get; }

        /// <summary>The sheet of the in-memory Excel the reference points into.</summary>
        public XlWorksheet Sheet { get; }

        /// <summary>
        /// A single cell's value, or a zero-based array for a block: numbers, text, logical values,
        /// ExcelError, and null for empty cells.
        /// </summary>
        public object GetValue()
        {
            if (RowFirst == RowLast && ColumnFirst == ColumnLast)
                return ToExcel(Sheet.CellValue(RowFirst + 1, ColumnFirst + 1));
            var values = new object[RowLast - RowFirst + 1, ColumnLast - ColumnFirst + 1];
            for (int row = RowFirst; row <= RowLast; row++)
                for (int column = ColumnFirst; column <= ColumnLast; column++)
                    values[row - RowFirst, column - ColumnFirst] = ToExcel(Sheet.CellValue(row + 1, column + 1));
            return values;
        }

        private static object ToExcel(object value)
        {
            return value is XlError error ? (object)ExcelErrors.ByText[error.Text] : value;
        }
    }
}
