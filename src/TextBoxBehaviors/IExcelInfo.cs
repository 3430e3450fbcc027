namespace TextBoxBehaviors
{
    /// <summary>
    /// What the session knows of the Excel it runs in; IAppServices extends it.
    /// </summary>
    public interface IExcelInfo
    {
    }
}
