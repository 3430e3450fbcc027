/*
 * Turns an Excel-DNA reference into a sheet-qualified address string: it asks Excel for the sheet
 * name, then writes one cell or a first:last range.
 */
using Addressing;
using ExcelDna.Integration;

namespace App.Extensions
{
    internal static class ExcelReferenceFormatter
    {
        public static string FormatAddress(this ExcelReference reference)
        {
	        object worksheetName = XlCall.Excel(XlCall.xlSheetNm, reference);
	        bool isSingleCell = reference.RowFirst == reference.RowLast && reference.ColumnFirst == reference.ColumnLast;

	        string address = "";
	        // Reference indices are zero-based, so one is added to each; RowFirst 0 becomes row 1.
	        int colfirst = reference.ColumnFirst+1;
	        int collast  = reference.ColumnLast+1;
	        int rowfirst = reference.RowFirst+1;
	        int rowlast  = reference.RowLast+1;

	        address = "!" + WindowNativeMethods.ToColumnLabel(colfirst) + rowfirst;
	        if (!isSingleCell)
		        address += ":" + WindowNativeMethods.ToColumnLabel(collast) + rowlast;
            // Quotes the sheet name and doubles any quote inside it, so Q'1 becomes 'Q''1'.
            return  "'" + worksheetName.ToString().Replace("'", "''") + "'" + address;
        }
    }
}
