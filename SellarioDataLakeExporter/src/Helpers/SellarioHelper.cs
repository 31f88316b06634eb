/*
 * Talks to the Sellario web API over HTTP: it reads connectors, accounts, companies, entities and
 * fields, and creates companies, data lake entities and entity splits. Every request runs through
 * Send, which gets a bearer token from GetToken and sends once through SendOnce. On a 401 it
 * renews the token and retries once, and failures come back as a (false, message) pair instead of
 * exceptions. List reads go through GetList, which pages with limit and offset until TotalCount is
 * reached. The token, refresh token and expiry live in the settings object, which GetToken updates
 * under a process-wide lock.
 */
using Bugsnag;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Response;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net;
using System.Text;

namespace Sellario.DataLakeExporter.Helpers
{
    public class SellarioHelper
    {
        /// <summary>
        /// Both ids are sent together, comma-joined, as the ConnectorSetupId filter in
        /// GetDataLakeConnectors.
        /// </summary>
        private static readonly string[] DataLakeConnectorSetupIds = ["7e21115b-13a3-4de5-8d13-3084e332f2f2", "8e6533e4-7bfc-4614-a135-5c3d186e9e07"];
        /// <summary>
        /// Static, so every SellarioHelper instance waits on the same lock and only one refresh runs
        /// at a time across the process.
        /// </summary>
        private static readonly SemaphoreSlim refreshLock = new(1, 1);

        /// <summary>
        /// Page size for GetList; each request asks for this many items, starting at the count
        /// already collected.
        /// </summary>
        private const int PageSize = 1000;

        /// <summary>
        /// One static client is shared by all instances and requests; the bearer header is set on
        /// each HttpRequestMessage, not on the client.
        /// </summary>
        private static readonly HttpClient httpClient = new();

        private SellarioSettings settings;

        public SellarioHelper(SellarioSettings settings)
        {
            this.settings = settings ?? new SellarioSettings();
        }

        /// <summary>
        /// Returns null, not an empty list, when any page fails, because GetList returns null on
        /// error.
        /// </summary>
        public async Task<List<EntityResponseModel>> GetEntities(Guid connectorId, TextWriter logger)
        {
            return await GetList<EntityResponseModel>($"api/v3/connector/{connectorId}/entity", logger, "Failed to retrieve Sellario entities.");
        }

        public async Task<List<DbCompany>> GetCompanies(Guid connectorId, TextWriter logger)
        {
            // Unlike GetEntities, a failed read becomes an empty list, so only the log tells a
            // failure apart from having no companies.
            return await GetList<DbCompany>($"api/v3/connector/{connectorId}/company", logger, "Failed to retrieve Sellario companies.") ?? [];
        }

        public async Task CreateCompany(Guid connectorId, CompanyMetadata company, TextWriter logger)
        {
            // Keeps only the segment after the first colon: "srv:Sales" gives "Sales" and "a:b:c"
            // gives "b"; a name without a colon is used whole.
            var database = company.Database.Contains(':') ? company.Database.Split(':')[1] : company.Database;
            database = FileHelper.GetFolderName(database);

            var dto = new { connectorId, name = company.Name, database };
            (bool success, string result) = await Send(HttpMethod.Post, @"api/v3/company", dto);

            if (!success)
            {
                logger.WriteLine($@"{DateTime.Now} ERROR Failed create Sellario company. {result}");
            }
        }

        public async Task<Guid?> CreateEntity(Guid connectorId, string filename, EntityMetadata entity, List<FieldMetadata> fields, TextWriter logger)
        {
            // Missing item names fall back to the entity name; for each field, missing decimal
            // places become 2 and a missing default flag becomes false.
            var dto = new
            {
                connectorId,
                name = entity.Name,
                itemName = entity.ItemName ?? entity.Name,
                itemSingular = entity.ItemSingular ?? entity.Name,
                filename,
                fileFormat = (int?)entity.FileFormat,
                fields = fields.Select(field =>
                {
                    // An unparsable or null method leaves summaryMethod at its default value of 0,
                    // which is still sent; the TryParse result is discarded.
                    _ = Enum.TryParse(field.SummaryMethod, out SummaryMethod summaryMethod);
                    return new
                    {
                        field = field.Field,
                        name = field.Name,
                        fieldType = field.FieldType,
                        tableName = field.TableName,
                        decimalPlaces = field.DecimalPlaces ?? 2,
                        summaryMethod = (int?)summaryMethod,
                        keyNumber = field.KeyNumber,
                        defaultField = field.DefaultField ?? false,
                        listItems = field.ListItems?.Select(listItem => new { value = listItem.Value, label = listItem.Label }).ToList()
                    };
                }).ToList()
            };

            (bool success, string result) = await Send(HttpMethod.Post, @"api/v3/data-lake/entity", dto);

            if (!success)
            {
                logger.WriteLine($@"{DateTime.Now} ERROR {entity.Entity} Failed to create Sellario entity. {result}");
                return null;
            }

            // The response body is expected to be the created entity; a null result or an empty
            // EntityId counts as failure.
            var created = JsonConvert.DeserializeObject<EntityResponseModel>(result);

            if (created == null || created.EntityId == Guid.Empty)
            {
                logger.WriteLine($@"{DateTime.Now} ERROR {entity.Entity} Failed to create Sellario entity. No entity returned");
                return null;
            }

            return created.EntityId;
        }

        public async Task<List<ConnectorResponseModel>> GetDataLakeConnectors(TextWriter logger)
        {
            return await GetList<ConnectorResponseModel>($"api/v3/connector?ConnectorSetupId={string.Join(",", DataLakeConnectorSetupIds)}", logger, "Failed to retrieve data lake connectors.");
        }

        public async Task<List<SellarioAccount>> GetAccounts(TextWriter logger)
        {
            return await GetList<SellarioAccount>(@"api/v3/account", logger, "Failed to retrieve accounts.");
        }

        public async Task<Guid?> GetCurrentAccountId(TextWriter logger)
        {
            (bool success, string response) = await Send(HttpMethod.Get, @"api/v3/me", null);

            if (success)
            {
                try
                {
                    // A missing Account or AccountId yields null without a log line; only a failed
                    // request or a parse or conversion exception is logged below.
                    return JObject.Parse(response)["Account"]?["AccountId"]?.ToObject<Guid?>();
                }
                catch (Exception e) when (e is JsonException or FormatException or ArgumentException)
                {
                    response = e.Message;
                }
            }

            logger.WriteLine($@"{DateTime.Now} ERROR Failed to retrieve the current account. {response}");

            return null;
        }

        /// <summary>
        /// Returns the stored token, renewing it first when it is within five minutes of expiry and
        /// a refresh token exists.
        /// </summary>
        public Task<string> GetAccessToken()
        {
            return GetToken(null);
        }

        /// <summary>
        /// rejected is a token the server just refused, and matching it counts as expired even with
        /// time left. With no refresh token, the stored token is returned as is, whether or not it
        /// has expired.
        /// </summary>
        private async Task<string> GetToken(string? rejected = null)
        {
            // Renew early enough that the export never races the expiry.
            bool Expired() => settings.Token == rejected || DateTime.UtcNow >= settings.TokenExpiresAt.AddMinutes(-5);

            if (settings.RefreshToken == null || !Expired())
            {
                return settings.Token;
            }

            // Only callers that need a refresh reach the lock; the common path returns without
            // waiting.
            await refreshLock.WaitAsync();

            try
            {
                // Another caller may have renewed the token while this one waited.
                if (Expired())
                {
                    // If the refresh throws, the exception leaves GetToken after finally releases
                    // the lock, and Send turns it into a failure result.
                    SellarioLogin.TokenSet refreshed = await SellarioLogin.RefreshAsync(settings.RefreshToken, CancellationToken.None);
                    settings.Token = refreshed.AccessToken;
                    // A response without a new refresh token keeps the previous one.
                    settings.RefreshToken = refreshed.RefreshToken ?? settings.RefreshToken;
                    settings.TokenExpiresAt = refreshed.ExpiresAt;
                }

                return settings.Token;
            }
            finally
            {
                refreshLock.Release();
            }
        }

        /// <summary>
        /// Never throws: network errors, refresh errors and bad URIs all come back as (false,
        /// exception message). An HTTP failure returns the status name and the body, e.g. "NotFound
        /// {...}".
        /// </summary>
        private async Task<(bool success, string result)> Send(HttpMethod method, string path, object? body = null)
        {
            try
            {
                var token = await GetToken();
                var response = await SendOnce(method, path, body, token);

                // When the token is rejected, renew it and retry once.
                if (response.StatusCode == HttpStatusCode.Unauthorized && settings.RefreshToken != null)
                {
                    // The first response is disposed before the variable is reused, since only the
                    // final one is disposed below.
                    response.Dispose();
                    response = await SendOnce(method, path, body, await GetToken(token));
                }

                using var finalResponse = response;

                var result = await response.Content.ReadAsStringAsync();

                return response.IsSuccessStatusCode ? (true, result) : (false, $"{response.StatusCode} {result}");
            }
            catch (Exception e)
            {
                return (false, e.Message);
            }
        }

        /// <summary>
        /// Builds and sends one request; the request is disposed on return, while the caller owns
        /// the response. Standard Uri joining applies, so if the path in settings.Api does not end
        /// in a slash, its last segment is replaced by path.
        /// </summary>
        private async Task<HttpResponseMessage> SendOnce(HttpMethod method, string path, object? body, string token)
        {
            // Each call resolves the path against settings.Api, so a changed address takes effect
            // on the next request.
            using var request = new HttpRequestMessage(method, new Uri(new Uri(settings.Api), path));
            request.Headers.Authorization = new("Bearer", token);

            if (body != null)
            {
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            }

            return await httpClient.SendAsync(request);
        }

        /// <summary>
        /// Returns null if any page fails, discarding items already gathered. With a TotalCount of
        /// 2500, offsets 0, 1000 and 2000 are fetched, results reach 2500 and the loop ends.
        /// </summary>
        private async Task<List<T>?> GetList<T>(string path, TextWriter logger, string error)
        {
            List<T> results = [];
            // path can already carry a query string, so the page options have to fit in behind it.
            var separator = path.Contains('?') ? '&' : '?';
            int total;

            do
            {
                (bool success, string result) = await Send(HttpMethod.Get, $"{path}{separator}limit={PageSize}&offset={results.Count}");

                if (!success)
                {
                    logger.WriteLine($@"{DateTime.Now} ERROR {error} {result}");
                    return null;
                }

                JObject page;

                try
                {
                    page = JObject.Parse(result);
                }
                catch (JsonException)
                {
                    // Connection errors can answer with an HTML error page instead of JSON.
                    logger.WriteLine($@"{DateTime.Now} ERROR {error} The response was not JSON. {result}");
                    return null;
                }

                // A page without a Data property counts as empty and ends the loop below.
                var items = page["Data"]?.ToObject<List<T>>() ?? [];
                results.AddRange(items);

                // One empty page protects against a paging response that never reaches TotalCount.
                if (items.Count == 0) break;

                // Re-read on every page; a missing TotalCount becomes 0, so only the first page is
                // fetched.
                total = page["TotalCount"]?.Value<int>() ?? 0;
            }
            while (results.Count < total);

            return results;
        }

        public async Task<List<EntityFieldResponseModel>> GetEntityFields(Guid entityId, TextWriter logger)
        {
            return await GetList<EntityFieldResponseModel>($"api/v3/entity/{entityId}/field", logger, "Failed to retrieve fields.");
        }

        public async Task CreateEntitySplit(Guid fieldId, TextWriter logger)
        {
            (bool success, string result) = await Send(HttpMethod.Post, $@"api/v3/data-lake/entity-split/{fieldId}");

            if (!success)
            {
                // Failure is only logged; callers get nothing back.
                logger.WriteLine($@"{DateTime.Now} ERROR  Failed to create split. {result}");
            }
        }

        /// <summary>
        /// Numeric text passes through unchanged ("7" gives 7), and a known name maps by the table
        /// ("Currency" gives 3). "Unknown" and any unlisted name give 1, the same as "String".
        /// </summary>
        public int GetFieldType(string type)
        {
            // The DataLake endpoints send FieldType as text ("Currency") rather than a number,
            // so map each known name back to the int the endpoint expects.

            return int.TryParse(type, out int fieldType)
                ? fieldType
                : type switch
                {
                    "Unknown" => 1,
                    "String" => 1,
                    "Date" => 2,
                    "Currency" => 3,
                    "Integer" => 4,
                    "Phone" => 5,
                    "Enum" => 6,
                    "Percentage" => 7,
                    "YesNo" => 8,
                    "Time" => 9,
                    "Quantity" => 10,
                    "Email" => 11,
                    "Url" => 12,
                    "Image" => 13,
                    "Skype" => 14,
                    "Twitter" => 15,
                    "Color" => 16,
                    "Address" => 17,
                    "Text" => 18,
                    "Guid" => 19,
                    "Icon" => 20,
                    "TimeSpan" => 21,
                    _ => 1
                };
        }

        public async Task CreateDownloadAttachmentAction(Guid entityId, List<FieldMetadata> fields, TextWriter logger)
        {
        }

        public class SellarioAccount
        {
            public Guid AccountId { get; set; }

            public string? Name { get; set; }
        }
    }
}
