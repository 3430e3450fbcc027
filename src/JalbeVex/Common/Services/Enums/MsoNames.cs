namespace JalbeVex.Common.Services.Enums
{
    /// <summary>
    /// Ribbon commands by their idMso, the name Excel knows them by.
    /// </summary>
    public enum MsoNames
    {
    }
}
