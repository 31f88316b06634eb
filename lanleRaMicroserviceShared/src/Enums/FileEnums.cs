/*
 * Directory entry kinds, only FOLDER here, and file name conflict behaviours.
 */
namespace lanleRa.Microservice.Shared.Enums;

public enum DirectoryEntryType
{
    FOLDER,
}

public enum FileNameConflictResolutionBehavior
{
}
