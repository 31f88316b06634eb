/*
 * Wraps a single request in the paginator interface. PaginateResponses runs one query and yields
 * its response at most once, and Paginate turns that response into its body text.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using lanleRa.ConnectorLib.Rest;
using RestSharp;

namespace lanleRa.ConnectorLib.Pagination;

/// <summary>
/// A paginator that doesn't paginate.
/// </summary>
public class NonePaginator : IPaginator
{
	/// <inheritdoc />
	public async IAsyncEnumerable<RestResponse> PaginateResponses(
		SellarioRestClient client,
		RestRequest request,
		int? count = null,
		[System.Runtime.CompilerServices.EnumeratorCancellation]
		CancellationToken cancellationToken = default)
	{
		var response = await client.Query(request, null, cancellationToken);
		// A null or empty body ends the sequence, so callers get zero items rather than an empty
		// page.
		if (String.IsNullOrEmpty(response.Content))
		{
			yield break;
		}

		yield return response;
	}

	/// <inheritdoc />
	public async IAsyncEnumerable<string> Paginate(
		SellarioRestClient client,
		RestRequest request,
		int? count = null,
		[System.Runtime.CompilerServices.EnumeratorCancellation()]
		CancellationToken cancellationToken = default)
	{
		// Enumerating this sends exactly one query.
		await foreach (var response in PaginateResponses(client, request, count, cancellationToken))
		{
			// PaginateResponses already rejected empty content, so the fallback to "" only
			// satisfies the nullable type.
			yield return response.Content ?? "";
		}
	}
}
