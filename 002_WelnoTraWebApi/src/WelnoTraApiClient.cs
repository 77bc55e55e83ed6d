/*
 * Typed client for a REST API under /api/v1, covering API users, ACME accounts, servers, websites,
 * certificate lookups and two kinds of logs. Each call builds a relative request through
 * CreateRequest, sends it through the shared HttpClient, checks the status and reads JSON with one
 * shared set of serializer options. Both clients get their base address and bearer key from the
 * options given to the constructor. The two stream methods use a second, lazily created client
 * with no timeout and parse Server-Sent Events line by line into objects yielded to the caller.
 * Failures surface two ways: some calls throw WebException carrying the response body text, while
 * the others throw HttpRequestException from EnsureSuccessStatusCode.
 */
using System.Collections.Generic;
using System.Net;
using WelnoTra.WebApi.Models;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using System;

namespace WelnoTra.WebApi
{
  public class WelnoTraApiClient
  {
    /// <summary>
    /// Empty Id
    /// </summary>
    public const string EmptyId = "AAAAAAAAAAAAAAAAAAAAAA";

    #region Classpart

    private readonly HttpClient _httpClient;

    private readonly WelnoTraApiOptions _options;

    private readonly JsonSerializerOptions _jsonSerializerOptions;

    /// <summary>
    /// Creates a new instance of the API client.
    /// </summary>
    public WelnoTraApiClient(WelnoTraApiOptions options, HttpClient httpClient = null)
    {
      // Null options throw before either client or the serializer options are set up.
      _options = options ?? throw new ArgumentNullException(nameof(options));
      // With no client supplied, redirects are disabled, so a 3xx response is not followed;
      // EnsureSuccessStatusCode counts only 200-299 as success, so a redirect throws instead. A
      // supplied client keeps its own handler and timeout.
      _httpClient = httpClient ?? new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
      // A blank base URL leaves BaseAddress as it was; with no base at all, the relative paths
      // used below cannot be sent and HttpClient throws. A supplied client must not have sent a
      // request yet, because HttpClient refuses changes to these properties after its first send.
      if (!string.IsNullOrWhiteSpace(options.ApiBaseUrl))
        _httpClient.BaseAddress = new Uri(options.ApiBaseUrl);
      if (!string.IsNullOrWhiteSpace(options.ApiKey))
        _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("bearer", options.ApiKey);

      // One options instance is shared by every request body, response body and streamed event, so
      // these settings apply to all of them.
      _jsonSerializerOptions = new JsonSerializerOptions();
      // Enums travel as their names rather than numbers, in both directions.
      _jsonSerializerOptions.Converters.Add(new JsonStringEnumConverter());
      _jsonSerializerOptions.PropertyNameCaseInsensitive = true;
    }

    /// <summary>
    /// Stays null until the first LogStream or AcmeLogStream call creates it, then is reused for
    /// every later stream.
    /// </summary>
    private HttpClient _streamingHttpClient;

    /// <summary>
    /// Client used for long-lived streams (longpolling, log streaming). Has no
    /// request timeout so the connection stays open until cancelled or the
    /// server closes it; HttpClient.Timeout is set once on first creation and
    /// is immutable.
    /// </summary>
    private HttpClient StreamingHttpClient
    {
      get
      {
        if (_streamingHttpClient != null)
          return _streamingHttpClient;

        // Built from the options, not from the injected client, so a caller-supplied HttpClient's
        // handler and settings do not reach the stream calls. Redirects are off here as well.
        var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false })
        {
          // The default timeout would cut a stream that is meant to stay open indefinitely. The
          // timeout must be set before the first send.
          Timeout = System.Threading.Timeout.InfiniteTimeSpan,
        };
        // Repeats the constructor's base address and bearer setup, so both clients hit the same
        // server with the same key.
        if (!string.IsNullOrWhiteSpace(_options.ApiBaseUrl))
          client.BaseAddress = new Uri(_options.ApiBaseUrl);
        if (!string.IsNullOrWhiteSpace(_options.ApiKey))
          client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("bearer", _options.ApiKey);
        // Caches the client in the field and returns it in one step; later calls return early at
        // the null check.
        return _streamingHttpClient = client;
      }
    }

    #endregion

    /// <summary>
    /// The url is used as given. Path segments passed by callers are not escaped, so an id
    /// containing '/' or '?' changes the path or adds a query.
    /// </summary>
    private HttpRequestMessage CreateRequest(HttpMethod method, string url)
    {
      return new HttpRequestMessage(method, url);
    }

    private HttpRequestMessage CreateRequest<T>(HttpMethod method, string url, T data)
    {
      var request = this.CreateRequest(method, url);
      // The body is produced by the AsJsonStringContent extension with the shared serializer
      // options, so enum and naming settings match the ones used for reading responses.
      request.Content = data.AsJsonStringContent(_jsonSerializerOptions);
      return request;
    }

    /// <summary>
    /// Wraps the bytes as one multipart field named "file" with file name "photo.jpg" and content
    /// type image/jpeg.
    /// </summary>
    private HttpRequestMessage CreateRequest(HttpMethod method, string url, byte[] data)
    {
      var request = this.CreateRequest(method, url);
      var formData = new MultipartFormDataContent();
      var fileContent = new ByteArrayContent(data);
      fileContent.Headers.ContentType = MediaTypeHeaderValue.Parse("image/jpeg");
      formData.Add(fileContent, "file", "photo.jpg");
      request.Content = formData;
      return request;
    }


    /// <summary>
    /// GET /api/v1/apiuser
    /// </summary>
    public async Task<IReadOnlyCollection<ApiUser>> ApiUserGet()
    {
      var request = this.CreateRequest(HttpMethod.Get, "/api/v1/apiuser");
      // No cancellation token is passed, so the call is bounded only by the client's timeout.
      var response = await _httpClient.SendAsync(request);
      // Any non-2xx status throws HttpRequestException before the body is read, so the server's
      // error text is lost.
      response.EnsureSuccessStatusCode();

      // A JSON array becomes a List returned as a read-only collection; a literal null body yields
      // null.
      return await response.Content.ReadFromJsonAsync<List<ApiUser>>(_jsonSerializerOptions);
    }

    /// <summary>
    /// GET /api/v1/apiuser/{id}
    /// </summary>
    public async Task<ApiUser> ApiUserGetById(string id)
    {
      // The id is appended as is, with no escaping and no null check; a null id requests the
      // collection path with a trailing slash.
      var request = this.CreateRequest(HttpMethod.Get, "/api/v1/apiuser/" + id);
      var response = await _httpClient.SendAsync(request);
      response.EnsureSuccessStatusCode();

      return await response.Content.ReadFromJsonAsync<ApiUser>(_jsonSerializerOptions);
    }

    /// <summary>
    /// POST /api/v1/apiuser
    /// </summary>
    public async Task<ApiUser> ApiUserPost(ApiUser apiUser)
    {
      var request = this.CreateRequest(HttpMethod.Post, "/api/v1/apiuser", apiUser);
      var response = await _httpClient.SendAsync(request);
      // The raw response body becomes the exception message, so server-side error text reaches the
      // caller, unlike the GET, PUT and DELETE calls here.
      if (!response.IsSuccessStatusCode)
        throw new WebException(await response.Content.ReadAsStringAsync());
      response.EnsureSuccessStatusCode();

      return await response.Content.ReadFromJsonAsync<ApiUser>(_jsonSerializerOptions);
    }

    /// <summary>
    /// PUT /api/v1/apiuser/{id}
    /// </summary>
    public async Task<ApiUser> ApiUserPut(ApiUser apiUser)
    {
      // The URL is built from apiUser.Id, so a null apiUser throws NullReferenceException before
      // any request is sent.
      var request = this.CreateRequest(HttpMethod.Put, "/api/v1/apiuser/" + apiUser.Id, apiUser);
      var response = await _httpClient.SendAsync(request);
      // This PUT reports failure through HttpRequestException, while AcmeAccountPut and ServerPut
      // throw WebException with the body; callers catching one type miss the other.
      response.EnsureSuccessStatusCode();

      return await response.Content.ReadFromJsonAsync<ApiUser>(_jsonSerializerOptions);
    }

    /// <summary>
    /// DELETE /api/v1/apiuser/{id}
    /// </summary>
    public async Task ApiUserDelete(string id)
    {
      // The response body is not read; success is judged only by the status code.
      var request = this.CreateRequest(HttpMethod.Delete, "/api/v1/apiuser/" + id);
      var response = await _httpClient.SendAsync(request);
      response.EnsureSuccessStatusCode();
    }

    /// <summary>
    /// GET /api/v1/acmeaccount
    /// </summary>
    public async Task<IReadOnlyCollection<AcmeAccount>> AcmeAccountGet()
    {
      var request = this.CreateRequest(HttpMethod.Get, "/api/v1/acmeaccount");
      var response = await _httpClient.SendAsync(request);
      response.EnsureSuccessStatusCode();

      return await response.Content.ReadFromJsonAsync<List<AcmeAccount>>(_jsonSerializerOptions);
    }

    /// <summary>
    /// GET /api/v1/acmeaccount/{id}
    /// </summary>
    public async Task<AcmeAccount> AcmeAccountGetById(string id)
    {
      var request = this.CreateRequest(HttpMethod.Get, "/api/v1/acmeaccount/" + id);
      var response = await _httpClient.SendAsync(request);
      response.EnsureSuccessStatusCode();

      return await response.Content.ReadFromJsonAsync<AcmeAccount>(_jsonSerializerOptions);
    }

    /// <summary>
    /// POST /api/v1/acmeaccount
    /// </summary>
    public async Task<AcmeAccount> AcmeAccountPost(AcmeAccount acmeAccount)
    {
      var request = this.CreateRequest(HttpMethod.Post, "/api/v1/acmeaccount", acmeAccount);
      var response = await _httpClient.SendAsync(request);
      if (!response.IsSuccessStatusCode)
        throw new WebException(await response.Content.ReadAsStringAsync());
      response.EnsureSuccessStatusCode();

      return await response.Content.ReadFromJsonAsync<AcmeAccount>(_jsonSerializerOptions);
    }

    /// <summary>
    /// PUT /api/v1/acmeaccount/{id}
    /// </summary>
    public async Task<AcmeAccount> AcmeAccountPut(AcmeAccount acmeAccount)
    {
      // Unlike ApiUserPut, failure here throws WebException carrying the server's body text.
      var request = this.CreateRequest(HttpMethod.Put, "/api/v1/acmeaccount/" + acmeAccount.Id, acmeAccount);
      var response = await _httpClient.SendAsync(request);
      if (!response.IsSuccessStatusCode)
        throw new WebException(await response.Content.ReadAsStringAsync());
      response.EnsureSuccessStatusCode();

      return await response.Content.ReadFromJsonAsync<AcmeAccount>(_jsonSerializerOptions);
    }

    /// <summary>
    /// GET /api/v1/server
    /// </summary>
    public async Task<IReadOnlyCollection<Server>> ServerGet()
    {
      var request = this.CreateRequest(HttpMethod.Get, "/api/v1/server");
      var response = await _httpClient.SendAsync(request);
      response.EnsureSuccessStatusCode();

      return await response.Content.ReadFromJsonAsync<List<Server>>(_jsonSerializerOptions);
    }

    /// <summary>
    /// GET /api/v1/server/{id}
    /// </summary>
    public async Task<Server> ServerGetById(string id)
    {
      var request = this.CreateRequest(HttpMethod.Get, "/api/v1/server/" + id);
      var response = await _httpClient.SendAsync(request);
      response.EnsureSuccessStatusCode();

      return await response.Content.ReadFromJsonAsync<Server>(_jsonSerializerOptions);
    }

    /// <summary>
    /// POST /api/v1/server
    /// </summary>
    public async Task<Server> ServerPost(Server server)
    {
      var request = this.CreateRequest(HttpMethod.Post, "/api/v1/server", server);
      var response = await _httpClient.SendAsync(request);
      if (!response.IsSuccessStatusCode)
        throw new WebException(await response.Content.ReadAsStringAsync());
      response.EnsureSuccessStatusCode();

      return await response.Content.ReadFromJsonAsync<Server>(_jsonSerializerOptions);
    }

    /// <summary>
    /// PUT /api/v1/server/{id}
    /// </summary>
    public async Task<Server> ServerPut(Server server)
    {
      // Same pattern as AcmeAccountPut: the id in the URL comes from the object, and failure
      // carries the body text.
      var request = this.CreateRequest(HttpMethod.Put, "/api/v1/server/" + server.Id, server);
      var response = await _httpClient.SendAsync(request);
      if (!response.IsSuccessStatusCode)
        throw new WebException(await response.Content.ReadAsStringAsync());
      response.EnsureSuccessStatusCode();

      return await response.Content.ReadFromJsonAsync<Server>(_jsonSerializerOptions);
    }

    /// <summary>
    /// GET /api/v1/certificate/{domain}/{name}
    /// </summary>
    public async Task<Certificate> CertificateGetByName(string domain, string name)
    {
      // Domain and name are concatenated raw into two path segments, so a value containing '/'
      // shifts the route.
      var request = this.CreateRequest(HttpMethod.Get, "/api/v1/certificate/" + domain + "/" + name);
      var response = await _httpClient.SendAsync(request);
      response.EnsureSuccessStatusCode();

      return await response.Content.ReadFromJsonAsync<Certificate>(_jsonSerializerOptions);
    }

    /// <summary>
    /// GET /api/v1/websitecertificate/{id}
    /// </summary>
    public async Task<Certificate> WebsiteCertificateGetById(string id)
    {
      // Reads a Certificate by id from a separate websitecertificate route, not from the
      // certificate route above.
      var request = this.CreateRequest(HttpMethod.Get, "/api/v1/websitecertificate/" + id);
      var response = await _httpClient.SendAsync(request);
      response.EnsureSuccessStatusCode();

      return await response.Content.ReadFromJsonAsync<Certificate>(_jsonSerializerOptions);
    }

    /// <summary>
    /// GET /api/v1/website
    /// </summary>
    public async Task<IReadOnlyCollection<Website>> WebsiteGet()
    {
      var request = this.CreateRequest(HttpMethod.Get, "/api/v1/website");
      var response = await _httpClient.SendAsync(request);
      response.EnsureSuccessStatusCode();

      return await response.Content.ReadFromJsonAsync<List<Website>>(_jsonSerializerOptions);
    }

    /// <summary>
    /// GET /api/v1/website/{id}
    /// </summary>
    public async Task<Website> WebsiteGetById(string id)
    {
      var request = this.CreateRequest(HttpMethod.Get, "/api/v1/website/" + id);
      var response = await _httpClient.SendAsync(request);
      response.EnsureSuccessStatusCode();

      return await response.Content.ReadFromJsonAsync<Website>(_jsonSerializerOptions);
    }

    /// <summary>
    /// POST /api/v1/website
    /// </summary>
    public async Task<Website> WebsitePost(Website website)
    {
      var request = this.CreateRequest(HttpMethod.Post, "/api/v1/website", website);
      var response = await _httpClient.SendAsync(request);
      if (!response.IsSuccessStatusCode)
        throw new WebException(await response.Content.ReadAsStringAsync());
      response.EnsureSuccessStatusCode();

      return await response.Content.ReadFromJsonAsync<Website>(_jsonSerializerOptions);
    }

    /// <summary>
    /// PUT /api/v1/website/{id}
    /// </summary>
    public async Task<Website> WebsitePut(Website website)
    {
      // Like ApiUserPut, this PUT throws HttpRequestException on failure rather than WebException.
      var request = this.CreateRequest(HttpMethod.Put, "/api/v1/website/" + website.Id, website);
      var response = await _httpClient.SendAsync(request);
      response.EnsureSuccessStatusCode();

      return await response.Content.ReadFromJsonAsync<Website>(_jsonSerializerOptions);
    }

    /// <summary>
    /// DELETE /api/v1/website/{id}
    /// </summary>
    public async Task WebsiteDelete(string id)
    {
      // Only the status is checked; nothing is returned.
      var request = this.CreateRequest(HttpMethod.Delete, "/api/v1/website/" + id);
      var response = await _httpClient.SendAsync(request);
      response.EnsureSuccessStatusCode();
    }

    /// <summary>
    /// POST /api/v1/website/{id}/websitedata — multipart/form-data med zip-filen.
    /// </summary>
    public async Task<Website> WebsiteUploadWebsiteData(string id, string fileName, byte[] zipData)
    {
      // The multipart body is built here instead of through the byte[] CreateRequest overload,
      // because the file name comes from the caller and the content type is zip, not image/jpeg.
      var request = this.CreateRequest(HttpMethod.Post, "/api/v1/website/" + id + "/websitedata");
      var formData = new MultipartFormDataContent();
      var fileContent = new ByteArrayContent(zipData);
      fileContent.Headers.ContentType = MediaTypeHeaderValue.Parse("application/x-zip-compressed");
      formData.Add(fileContent, "file", fileName);
      request.Content = formData;
      var response = await _httpClient.SendAsync(request);
      // On success no further status check follows; the updated Website is read straight from the
      // response.
      if (!response.IsSuccessStatusCode)
        throw new WebException(await response.Content.ReadAsStringAsync());
      return await response.Content.ReadFromJsonAsync<Website>(_jsonSerializerOptions);
    }

    /// <summary>
    /// DELETE /api/v1/website/{id}/websitedata
    /// </summary>
    public async Task<Website> WebsiteDeleteWebsiteData(string id)
    {
      // Removes the uploaded data but keeps the site; the response carries the updated Website,
      // read after the failure check.
      var request = this.CreateRequest(HttpMethod.Delete, "/api/v1/website/" + id + "/websitedata");
      var response = await _httpClient.SendAsync(request);
      if (!response.IsSuccessStatusCode)
        throw new WebException(await response.Content.ReadAsStringAsync());
      return await response.Content.ReadFromJsonAsync<Website>(_jsonSerializerOptions);
    }

    /// <summary>
    /// Get log entries from the main server.
    /// GET /api/v1/log
    /// </summary>
    public async Task<IReadOnlyCollection<LogEntry>> LogGet(DateTime? dateFrom = null, DateTime? dateTill = null, int take = 200)
    {
      // take is always sent; the dates are added only when given. Example: take 50 and no dates
      // give "?take=50".
      string query = $"?take={take}";
      if (dateFrom.HasValue)
        query += "&dateFrom=" + Uri.EscapeDataString(dateFrom.Value.ToString("O"));
      if (dateTill.HasValue)
        query += "&dateTill=" + Uri.EscapeDataString(dateTill.Value.ToString("O"));

      var request = this.CreateRequest(HttpMethod.Get, "/api/v1/log" + query);
      var response = await _httpClient.SendAsync(request);
      response.EnsureSuccessStatusCode();

      return await response.Content.ReadFromJsonAsync<List<LogEntry>>(_jsonSerializerOptions);
    }

    /// <summary>
    /// Stream log entries as they are written, using Server-Sent Events.
    /// GET /api/v1/log/stream
    /// </summary>
    public async IAsyncEnumerable<LogEntry> LogStream(int history = 100, [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
      // The request is built only when enumeration starts, because an async iterator runs nothing
      // until the first MoveNextAsync.
      var request = this.CreateRequest(HttpMethod.Get, $"/api/v1/log/stream?history={history}");
      // ResponseHeadersRead lets SendAsync return once headers arrive instead of waiting for a
      // body that never ends. The using disposes the response when enumeration finishes, throws or
      // is abandoned.
      using var response = await this.StreamingHttpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
      // An error status surfaces as HttpRequestException on the caller's first await of the
      // enumerator, not when LogStream is called.
      response.EnsureSuccessStatusCode();

      using var stream = await response.Content.ReadAsStreamAsync(cancellationToken);
      using var reader = new System.IO.StreamReader(stream);
      // Collects the data lines of the event being read; null means no data has arrived since the
      // last blank line.
      string eventData = null;

      // Cancellation is checked between lines; if it fires while ReadLineAsync is waiting, that
      // call throws OperationCanceledException instead.
      while (!cancellationToken.IsCancellationRequested)
      {
        string line = await reader.ReadLineAsync(cancellationToken);
        // Null means the server closed the stream. Data collected without a closing blank line is
        // dropped, and enumeration simply ends.
        if (line == null)
          break;

        // In Server-Sent Events a blank line ends an event, so the collected data is parsed only
        // here.
        if (line.Length == 0)
        {
          // End of an event. Ignore keep-alive comments by requiring data.
          if (eventData != null)
          {
            // Malformed JSON throws JsonException out of the enumeration and ends the stream; an
            // event whose data is the JSON literal null is skipped by the check below.
            var entry = System.Text.Json.JsonSerializer.Deserialize<LogEntry>(eventData, _jsonSerializerOptions);
            // Cleared before yielding so the next event starts empty even if the consumer stops
            // after this entry.
            eventData = null;
            if (entry != null)
              yield return entry;
          }
          continue;
        }

        if (line[0] == ':')
          continue; // comment / keep-alive

        // Only data fields are used; event, id and retry lines fall through and are ignored.
        // Example: the lines "data: [1," and "data: 2]" join as "[1,\n2]".
        if (line.StartsWith("data:", StringComparison.Ordinal))
        {
          // Drops the 5-character "data:" prefix, then all leading whitespace, not just the single
          // optional space the format allows.
          string chunk = line.Substring(5).TrimStart();
          eventData = eventData == null ? chunk : eventData + "\n" + chunk;
        }
      }
    }

    /// <summary>
    /// Get ACME protocol log entries from the main server.
    /// GET /api/v1/acmelog
    /// </summary>
    public async Task<IReadOnlyCollection<AcmeLogEntry>> AcmeLogGet(DateTime? dateFrom = null, DateTime? dateTill = null, string domain = null, int take = 200)
    {
      // Builds the same take, date and round-trip query as LogGet, plus an optional domain filter.
      string query = $"?take={take}";
      if (dateFrom.HasValue)
        query += "&dateFrom=" + Uri.EscapeDataString(dateFrom.Value.ToString("O"));
      if (dateTill.HasValue)
        query += "&dateTill=" + Uri.EscapeDataString(dateTill.Value.ToString("O"));
      // A blank or whitespace-only domain is left out, so the server returns entries for all
      // domains.
      if (!string.IsNullOrWhiteSpace(domain))
        query += "&domain=" + Uri.EscapeDataString(domain);

      var request = this.CreateRequest(HttpMethod.Get, "/api/v1/acmelog" + query);
      var response = await _httpClient.SendAsync(request);
      response.EnsureSuccessStatusCode();

      return await response.Content.ReadFromJsonAsync<List<AcmeLogEntry>>(_jsonSerializerOptions);
    }

    /// <summary>
    /// Stream ACME log entries as they are written, using Server-Sent Events.
    /// GET /api/v1/acmelog/stream
    /// </summary>
    public async IAsyncEnumerable<AcmeLogEntry> AcmeLogStream(int history = 100, string domain = null, [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
      // history is always sent; the domain is escaped, since any text can be passed.
      string query = $"?history={history}";
      if (!string.IsNullOrWhiteSpace(domain))
        query += "&domain=" + Uri.EscapeDataString(domain);
      var request = this.CreateRequest(HttpMethod.Get, "/api/v1/acmelog/stream" + query);
      // Uses the shared no-timeout streaming client and returns at headers, as LogStream does.
      using var response = await this.StreamingHttpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
      response.EnsureSuccessStatusCode();

      using var stream = await response.Content.ReadAsStreamAsync(cancellationToken);
      using var reader = new System.IO.StreamReader(stream);
      string eventData = null;

      while (!cancellationToken.IsCancellationRequested)
      {
        // The parsing below matches LogStream exactly; a change to one stream's format rules must
        // be made in both.
        string line = await reader.ReadLineAsync(cancellationToken);
        if (line == null)
          break;

        if (line.Length == 0)
        {
          // End of an event. Ignore keep-alive comments by requiring data.
          if (eventData != null)
          {
            // Each finished event becomes an AcmeLogEntry; JSON errors end the stream and a null
            // result is skipped.
            var entry = System.Text.Json.JsonSerializer.Deserialize<AcmeLogEntry>(eventData, _jsonSerializerOptions);
            eventData = null;
            if (entry != null)
              yield return entry;
          }
          continue;
        }

        if (line[0] == ':')
          continue; // comment / keep-alive

        if (line.StartsWith("data:", StringComparison.Ordinal))
        {
          // The "data:" prefix and leading whitespace are stripped, and multi-line data is joined
          // with newlines, as in LogStream.
          string chunk = line.Substring(5).TrimStart();
          eventData = eventData == null ? chunk : eventData + "\n" + chunk;
        }
      }
    }
  }
}
