/*
 * Kinds of request location a paging value can be written to.
 */
namespace lanleRa.ConnectorLib.Pagination;

public enum PagingDestinationType
{
    None,
    QueryParam,
    Header,     
    JsonBodyString,
    JsonBodyInt 
}
