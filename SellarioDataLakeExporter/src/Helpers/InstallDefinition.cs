namespace Sellario.DataLakeExporter.Helpers;

/// <summary>
/// What one choice on the welcome page exports: its connector, whether companies or databases are
/// chosen, and which kinds of entity are listed.
/// </summary>
public class InstallDefinition
{
    public string Name { get; set; }
    public string Connector { get; set; }
    public CompanyType CompanyType { get; set; }
    public EntityType EntityType { get; set; }
    public string DatabaseInstructionText { get; set; }
    /// <summary>
    /// Shown name to stored value; null hides the version picker.
    /// </summary>
    public Dictionary<string, string>? Versions { get; set; }

    /// <summary>
    /// One definition per install type, in the order of <see cref="InstallType"/>.
    /// </summary>
    public static readonly Dictionary<InstallType, InstallDefinition> InstallDefinitions = new()
    {
        [InstallType.GP_Entities] = new()
        {
            Name = "Dynamics GP - lists", Connector = "Dynamics GP", CompanyType = CompanyType.Company, EntityType = EntityType.Entity,
            DatabaseInstructionText = "Enter the credentials of the SQL Server that holds your Dynamics GP system database.",
        },
        [InstallType.GP_TablesAndViews] = new()
        {
            Name = "Dynamics GP - tables and views", Connector = "Dynamics GP", CompanyType = CompanyType.Database, EntityType = EntityType.Table | EntityType.View,
            DatabaseInstructionText = "Enter the credentials of the SQL Server that holds your Dynamics GP system database.",
        },
        [InstallType.SL_QuickQueries] = new()
        {
            Name = "Dynamics SL - quick queries", Connector = "Dynamics SL", CompanyType = CompanyType.Company, EntityType = EntityType.Entity,
            DatabaseInstructionText = "Enter the credentials of the SQL Server that holds your Dynamics SL system database.",
        },
        [InstallType.SL_TablesAndViews] = new()
        {
            Name = "Dynamics SL - tables and views", Connector = "Dynamics SL", CompanyType = CompanyType.Database, EntityType = EntityType.Table | EntityType.View,
            DatabaseInstructionText = "Enter the credentials of the SQL Server that holds your Dynamics SL system database.",
        },
        [InstallType.NAV_Entities] = new()
        {
            Name = "Dynamics NAV - lists", Connector = "Dynamics NAV", CompanyType = CompanyType.Company, EntityType = EntityType.Entity,
            DatabaseInstructionText = "Enter the credentials of the SQL Server and the name of your Dynamics NAV database.",
        },
        [InstallType.NAV_TablesAndViews] = new()
        {
            Name = "Dynamics NAV - tables and views", Connector = "Dynamics NAV Tables", CompanyType = CompanyType.Company, EntityType = EntityType.Entity,
            DatabaseInstructionText = "Enter the credentials of the SQL Server and the name of your Dynamics NAV database.",
        },
        [InstallType.SQL_Tables] = new()
        {
            Name = "SQL Server - tables", Connector = "SQL Server", CompanyType = CompanyType.Database, EntityType = EntityType.Table,
            DatabaseInstructionText = "Enter the credentials of your SQL Server and the database to copy.",
        },
        [InstallType.SQL_Views] = new()
        {
            Name = "SQL Server - views", Connector = "SQL Server", CompanyType = CompanyType.Database, EntityType = EntityType.View,
            DatabaseInstructionText = "Enter the credentials of your SQL Server and the database to copy.",
        },
    };
}
