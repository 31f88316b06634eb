/*
 * Builds directory listings for a connector. GetDirectoryResponse can pass the request straight to
 * the connector. When Initialize is set and the path is not "root", it hands the request to
 * InitializeDirectory instead. That method lists root, then walks the slash-separated path one
 * segment at a time, loading each matched folder's children into the tree and recording the trail
 * as PathItems. Either way, an empty listing with no error is given a fixed message.
 */
using lanleRa.Microservice.Shared;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.ConnectorLib.Rest
{
  public static class DirectoryHelper
  {
    public static async Task<DirectoryResponse> GetDirectoryResponse(IConnector connector, DirectoryEntriesRequest request)
    {
      DirectoryResponse directoryResponse;

      // Initialize directory if requesting from top-level (path contains parent directory entries; for instance on file search)
      if (request.Initialize && request.Path != "root")
      {
        directoryResponse = await InitializeDirectory(connector, request);
      }
      else
      {
        directoryResponse = await connector.GetDirectoryEntries(request);
      }

      if (directoryResponse.Status == "error")
      {
        return directoryResponse;
      }

      // The fixed message is only added when no error text is already present, so a connector's
      // own message is kept.
      if (directoryResponse.DirectoryEntries.Count == 0 && string.IsNullOrEmpty(directoryResponse.Error))
      {
        directoryResponse.Error = "This directory is empty";
      }

      return directoryResponse;
    }

    public static async Task<DirectoryResponse> InitializeDirectory(IConnector connector, DirectoryEntriesRequest request)
    {
      string[] pathSplit = request.Path.Split('/');
      // The caller's request object is reused and mutated, so after the walk its Path holds the
      // last id path sent.
      request.Path = "root";

      DirectoryResponse directoryResponse = await connector.GetDirectoryEntries(request);
      List<DirectoryEntry> directoryEntries = directoryResponse.DirectoryEntries;

      List<PathItem> pathItems = [];
      List<DirectoryEntry> children = directoryEntries;

      string error = string.Empty;

      for (int i = 0; i < pathSplit.Length; i++)
      {
        // Segments match entry names ignoring case, and the first match wins. An unmatched segment
        // ends the walk without an error, leaving the rest unloaded.
        DirectoryEntry? target = children.FirstOrDefault(entry => entry.Name?.Equals(pathSplit[i], StringComparison.CurrentCultureIgnoreCase) ?? false);
        if (target == null)
        {
          break;
        }

        // At step i, pathItems already holds i ids, so this joins every id so far plus the target.
        // For "Docs/Reports" the calls use "idDocs" and then "idDocs/idReports".
        request.Path = string.Join("/", pathItems.Take(i + 1).Select(pathItem => pathItem.Id).Append(target.Id));
        DirectoryResponse childResponse = await connector.GetDirectoryEntries(request);

        // A failed child load stops the walk, but the root entries and the branches loaded so far
        // are still returned.
        if (childResponse.Status != "ok")
        {
          error = childResponse.Error ?? "Something went wrong";
          break;
        }

        children = childResponse.DirectoryEntries;
        target.Children = children;
        target.ChildrenLoaded = true;
        pathItems.Add(new PathItem(target.Id, target.Name) { ChildrenLoaded = true });
      }

      // Only the root-level list is filtered; nested Children keep their files.
      if (request.FoldersOnly == true)
      {
        directoryEntries = directoryEntries.FoldersOnly();
      }

      return new DirectoryResponse
      {
        Error = error,
        DirectoryEntries = directoryEntries,
        Path = pathItems
      };
    }

    private static List<DirectoryEntry> FoldersOnly(this List<DirectoryEntry> directoryEntries)
    {
      return directoryEntries
        .Where(directoryEntry => directoryEntry.Type == Enum.GetName(DirectoryEntryType.FOLDER))
        .ToList();
    }
  }
}
