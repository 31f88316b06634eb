/*
 * Kinds of response location a paging value can be read from.
 */
namespace lanleRa.ConnectorLib.Pagination;

public enum PagingSourceType
{
    JsonBody,
    Header,
    LinkHeader
}
