/*
 * Checks DirectoryHelper and DownloadHelper against FileStore, a ConnectorBase whose only working
 * call returns fixed listings keyed by the requested path id. "root" holds folder d1 and a file,
 * d1 holds folder r1 and a file, and every other id is empty. The tree test resolves a name path
 * to ids through these listings; the download test checks extension and content-type lookups.
 */
using lanleRa.ConnectorLib;
using lanleRa.ConnectorLib.Download;
using lanleRa.ConnectorLib.Rest;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;

namespace BackEnd.Tests.ConnectorLib;

public class FileHelpersTests
{
    private sealed class FileStore : ConnectorBase
    {
        public override Task<ValidateResponse> Validate(ValidateRequest request) => throw new NotSupportedException();
        public override Task<QueryResponse> Query(QueryRequest request) => throw new NotSupportedException();

        private static DirectoryEntry Entry(string id, string name, string type = "FOLDER") => new() { Id = id, Name = name, Type = type };

        public override Task<DirectoryResponse> GetDirectoryEntries(DirectoryEntriesRequest request) => Task.FromResult(new DirectoryResponse
        {
            Status = "ok",
            DirectoryEntries = request.Path switch
            {
                "root" => [Entry("d1", "Docs"), Entry("f1", "readme.txt", "FILE")],
                "d1" => [Entry("r1", "Reports"), Entry("f2", "a.pdf", "FILE")],
                _ => [],
            },
        });
    }

    [Fact]
    public async Task Directory_tree_is_rebuilt_from_the_root_down_to_a_named_path()
    {
        // With Initialize set, the path is read as names and matched level by level from "root",
        // ignoring case as "docs" finds "Docs", giving the id path d1 then r1 and returning Docs
        // with its children listed and Reports loaded.
        var tree = await DirectoryHelper.GetDirectoryResponse(new FileStore(),
            new DirectoryEntriesRequest { Initialize = true, Path = "docs/Reports", FoldersOnly = true });

        var docs = Assert.Single(tree.DirectoryEntries);
        Assert.Equal(["Reports", "a.pdf"], docs.Children.Select(c => c.Name));
        Assert.True(docs.Children[0].ChildrenLoaded);
        Assert.Equal(["d1", "r1"], tree.Path.Select(p => p.Id));

        // Without Initialize the path is read as ids, and the last one, r1, gets the empty
        // listing, which comes back as an error message.
        var empty = await DirectoryHelper.GetDirectoryResponse(new FileStore(), new DirectoryEntriesRequest { Path = "d1/r1" });
        Assert.Equal("This directory is empty", empty.Error);
    }

    [Fact]
    public void Download_types_map_between_extensions_and_content_types()
    {
        // Extensions are matched ignoring case, an unknown one gets the generic binary type, and
        // content types are trimmed and matched ignoring case before mapping back to an extension.
        Assert.Equal("application/pdf", DownloadHelper.GetContentType("PDF"));
        Assert.Equal("application/octet-stream", DownloadHelper.GetContentType("xyz"));
        Assert.Equal("jpg", DownloadHelper.GetFileExtension(" Image/JPEG "));
    }
}
