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
    }
}
