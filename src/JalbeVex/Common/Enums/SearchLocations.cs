namespace JalbeVex.Common.Enums
{
    /// <summary>
    /// Where a search looks; the order and the names follow the "Look in" items ("All Sheets" is
    /// AllSheets).
    /// </summary>
    public enum SearchLocations
    {
        Selection = 0,
        CurrentSheet = 1,
        AllSheets = 2
    }
}
