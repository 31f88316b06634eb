using System;
using lanleRa.Microservice.Shared.Enums;

namespace Sellario.DataLakeExporter.Helpers;

public enum CompanyType
{
    Company,
    Database,
}

/// <summary>
/// Values are distinct bits so kinds can combine, e.g. Table | View is 6; a new member needs the
/// next unused power of two.
/// </summary>
[Flags]
public enum EntityType
{
    Entity = 1,
    Table = 2,
    View = 4,
}

public enum InstallType
{
    GP_Entities,
    GP_TablesAndViews,
    SL_QuickQueries,
    SL_TablesAndViews,
    NAV_Entities,
    NAV_TablesAndViews,
    SQL_Tables,
    SQL_Views,
}

public enum TransactionStatus
{
    Pending,
    Succeeded,
    Failed,
    NoFields,
    NoData,
}

public enum TransactionState
{
    Pending,            // The data has not been initiated to be processed yet
    Copying,            // The data is currently being copied to the file system
    Uploading,          // The data is currently being uploaded through the microservice to the Data Lake
    NoFields,
    NoData,
    CopyError,
    UploadError,
    CreateSellarioEntityError,
    Success,
}
