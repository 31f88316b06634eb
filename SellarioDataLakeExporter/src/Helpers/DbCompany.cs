namespace Sellario.DataLakeExporter.Helpers
{
    /// <summary>
    /// Company entry that the API returns in a connector's company list.
    /// </summary>
    public class DbCompany
    {
        public string? DatabaseName { get; set; }
    }
}
