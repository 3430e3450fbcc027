namespace JalbeVex.Common.Services
{
    /// <summary>
    /// The add-in's settings.
    /// </summary>
    public interface IDataAccess
    {
        int FormulaBarIndentSize { get; }

        bool TryUpdateSetting(string key, string value);
    }
}
