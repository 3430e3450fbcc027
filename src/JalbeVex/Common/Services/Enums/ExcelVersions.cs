namespace JalbeVex.Common.Services.Enums
{
    /// <summary>
    /// Excel versions by their Office version number, so a version number casts to a member and
    /// back. Unknown means the version has not been read yet.
    /// </summary>
    public enum ExcelVersions
    {
        Unknown = 0,
        Excel_2010 = 14,
        Excel_2013 = 15,
        Excel_2016 = 16
    }
}
