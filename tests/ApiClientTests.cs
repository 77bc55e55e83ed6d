/*
 * Runs WelnoTraApiClient and some view models against a shared API server from ApiServerFixture:
 * each collection's round trip, website data, certificate lookups, log queries and streams, and
 * the errors the client raises. The fixture lives for the whole class, so entities and log entries
 * from one test stay visible to the next, and assertions look for their own ids and unique
 * hostnames instead of counting everything. The last test starts its own small server to feed the
 * client a hand-written event stream.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using WelnoTra.ProxyPlayground.ViewModels;
using WelnoTra.WebApi;
using WelnoTra.WebApi.Models;
using Xunit;

namespace WelnoTra.Tests;

/// <summary>
/// xUnit builds one ApiServerFixture for the class and runs the class's tests one after another,
/// which the stream test's history count relies on.
/// </summary>
public class ApiClientTests(ApiServerFixture server) : IClassFixture<ApiServerFixture>
{
    private readonly WelnoTraApiClient _client = server.Client();

    [Fact]
    public async Task UsersAreCreatedWithAGeneratedKeyChangedAndDeleted()
    {
        var vm = new ApiUserViewModel(new ApiUser { Name = "deploy", Hostname = "www.example.test", Rights = ApiUserRights.RoleWebsiteDeploy });
        vm.GenerateApiKey();
        // Exactly 22 characters of the URL-safe base64 alphabet (letters, digits, underscore,
        // hyphen), with no padding.
        Assert.Matches("^[A-Za-z0-9_-]{22}$", vm.Entity.ApiKey);

        var created = await _client.ApiUserPost(vm.Entity);
        // The id comes from the server, so only its length is checked; the key set by the view
        // model must come back unchanged.
        Assert.Equal(22, created.Id.Length);
        Assert.Equal(vm.Entity.ApiKey, created.ApiKey);
        Assert.Contains(await _client.ApiUserGet(), u => u.Id == created.Id && u.Rights == ApiUserRights.RoleWebsiteDeploy);

        var changed = created.Clone();
        changed.Rights = ApiUserRights.ManageWebsites | ApiUserRights.Login;
        await _client.ApiUserPut(changed);
        Assert.Equal(ApiUserRights.ManageWebsites | ApiUserRights.Login, (await _client.ApiUserGetById(created.Id)).Rights);

        await _client.ApiUserDelete(created.Id);
        // After the delete, the 404 surfaces as an HttpRequestException rather than a null result.
        var missing = await Assert.ThrowsAsync<HttpRequestException>(() => _client.ApiUserGetById(created.Id));
        Assert.Equal(HttpStatusCode.NotFound, missing.StatusCode);
    }

    [Fact]
    public async Task AcmeAccountsAreCreatedAndChanged()
    {
        var created = await _client.AcmeAccountPost(new AcmeAccount { Code = "le", Name = "Let's Encrypt", Type = AcmeAccountTypes.LetsEncrypt, Default = true });
        Assert.Contains(await _client.AcmeAccountGet(), a => a.Id == created.Id && a.Type == AcmeAccountTypes.LetsEncrypt && a.Default);

        var changed = created.Clone();
        changed.Mail = "hostmaster@example.test";
        await _client.AcmeAccountPut(changed);
        Assert.Equal("hostmaster@example.test", (await _client.AcmeAccountGetById(created.Id)).Mail);
    }

    [Fact]
    public async Task ServersAreCreatedAndTheirServicesSwitched()
    {
        var created = await _client.ServerPost(new Server { Name = "proxy1", Hostname = "proxy1.example.test", Services = ServerServices.Proxy });
        Assert.Contains(await _client.ServerGet(), s => s.Id == created.Id && s.Hostname == "proxy1.example.test");

        var vm = new ServerViewModel(created).Clone();
        // Setting ServiceLetsEncrypt is expected to add that flag to Entity.Services and keep
        // Proxy, so the round trip gives Proxy | LetsEncrypt.
        vm.ServiceLetsEncrypt = true;
        await _client.ServerPut(vm.Entity);
        Assert.Equal(ServerServices.Proxy | ServerServices.LetsEncrypt, (await _client.ServerGetById(created.Id)).Services);
    }

    [Fact]
    public async Task WebsitesMakeARoundTripWithEnumsAsNames()
    {
        var created = await _client.WebsitePost(new Website
        {
            Hostname = "shop.example.test", Scope = CertificateScope.WildcardWithApex, Kind = WebsiteKind.Forward,
            Destination = "http://192.0.2.80", DestinationProtocol = DestinationProtocol.Http2, Filter = FilterKind.AllowAcl,
            FilterAcl = ["192.0.2.0/24"], Servers = ["proxy1"], Tags = ["shop"],
        });
        Assert.Equal(22, created.Id.Length);
        // The website was sent without a challenge label or certificates; the server fills both in
        // on create.
        Assert.NotEmpty(created.AcmeChallengeLabel);
        Assert.Equal(CertificateStates.Active, Assert.Single(created.Certificates).State);

        // A plain HttpClient sees the raw JSON the typed client hides; its bearer token is the
        // fixture's username and password joined with nothing between.
        using var raw = new HttpClient { BaseAddress = new Uri(server.Url) };
        raw.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("bearer", ApiServerFixture.Username + ApiServerFixture.Password);
        var json = await raw.GetStringAsync("/api/v1/website/" + created.Id);
        Assert.Contains("\"WildcardWithApex\"", json);
        Assert.Contains("\"Http2\"", json);

        var vm = new WebsiteViewModel(created).Clone();
        vm.Entity.Kind = WebsiteKind.Redirect;
        await _client.WebsitePut(vm.Entity);
        var fetched = await _client.WebsiteGetById(created.Id);
        Assert.Equal((WebsiteKind.Redirect, DestinationProtocol.Http2, FilterKind.AllowAcl), (fetched.Kind, fetched.DestinationProtocol, fetched.Filter));
        Assert.Equal(["192.0.2.0/24"], fetched.FilterAcl);
        // The PUT kept the hostname and forced no renewal, so the certificate is still the one
        // from create, and CertificateInfo must show its expiry as yyyy-MM-dd HH:mm.
        Assert.Equal($"{created.Certificates[0].ValidTill:yyyy-MM-dd HH:mm}", new WebsiteViewModel(fetched).CertificateInfo);

        await _client.WebsiteDelete(created.Id);
        Assert.DoesNotContain(await _client.WebsiteGet(), w => w.Id == created.Id);
    }

    [Fact]
    public async Task WebsiteDataIsUploadedAndDeleted()
    {
        var website = await _client.WebsitePost(new Website { Hostname = "static.example.test" });
        Assert.False(website.HasWebsiteData);

        // Upload and delete both return the changed website, so the flag is read from their
        // results; the GET in between proves the upload was stored.
        Assert.True((await _client.WebsiteUploadWebsiteData(website.Id, "site.zip", [0x50, 0x4b, 0x05, 0x06])).HasWebsiteData);
        Assert.True((await _client.WebsiteGetById(website.Id)).HasWebsiteData);
        Assert.False((await _client.WebsiteDeleteWebsiteData(website.Id)).HasWebsiteData);
    }

    [Fact]
    public async Task CertificatesAreFoundByWebsiteAndByName()
    {
        var website = await _client.WebsitePost(new Website { Hostname = "api.example.test" });

        var certificate = await _client.WebsiteCertificateGetById(website.Id);
        Assert.Equal((CertificateStates.Active, "api.example.test"), (certificate.State, certificate.Hostname));
        // The PEM certificate and PEM key must load together into one certificate with its private
        // key attached.
        using var x509 = X509Certificate2.CreateFromPem(certificate.PemCertificate, certificate.PemCertificateKey);
        Assert.True(x509.HasPrivateKey);
        Assert.Equal("CN=api.example.test", x509.Subject);

        // The domain comes first and the leftmost label second: example.test and api join to
        // api.example.test.
        Assert.Equal(certificate.Id, (await _client.CertificateGetByName("example.test", "api")).Id);
    }

    [Fact]
    public async Task LogsAreListedWithTheirFilters()
    {
        // Taken before the calls, so a range starting here holds this test's entries and a range
        // ending here does not.
        var from = DateTime.UtcNow;
        var created = await _client.ServerPost(new Server { Name = "logged" });
        await _client.WebsitePost(new Website { Hostname = "logs.example.test" });

        var logs = await _client.LogGet(from, DateTime.UtcNow.AddMinutes(1));
        Assert.Contains(logs, l => l.LogLevel == "Info" && l.Message == $"Created server {created.Id}");
        Assert.DoesNotContain(await _client.LogGet(dateTill: from), l => l.Message == $"Created server {created.Id}");
        Assert.Single(await _client.LogGet(take: 1));

        // Filtered to this test's hostname and start time, the ACME log holds exactly the one
        // issue from the create.
        var acme = Assert.Single(await _client.AcmeLogGet(from, domain: "logs.example.test"));
        Assert.StartsWith("Certificate issued for logs.example.test", acme.Message);
    }

    [Fact]
    public async Task LogStreamsSendTheirHistoryThenLiveEntries()
    {
        // The timeout cancels a stream that never yields, so a missing entry fails the test
        // instead of hanging it.
        using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(20));
        var before = await _client.ServerPost(new Server { Name = "before stream" });
        // A history of 1 replays only the latest entry, the server just created, since no other
        // test writes to the log meanwhile.
        await using var log = _client.LogStream(1, cts.Token).GetAsyncEnumerator(cts.Token);
        Assert.True(await log.MoveNextAsync());
        Assert.Equal($"Created server {before.Id}", log.Current.Message);
        var during = await _client.ServerPost(new Server { Name = "during stream" });
        Assert.True(await log.MoveNextAsync());
        Assert.Equal($"Created server {during.Id}", log.Current.Message);

        var website = await _client.WebsitePost(new Website { Hostname = "stream.example.test" });
        await _client.WebsitePost(new Website { Hostname = "other.example.test" });
        // With a history of 10 and the domain filter, the issue for other.example.test is skipped
        // and the first entry is the one for stream.example.test.
        await using var acme = _client.AcmeLogStream(10, "stream.example.test", cts.Token).GetAsyncEnumerator(cts.Token);
        Assert.True(await acme.MoveNextAsync());
        var issued = acme.Current;
        Assert.Equal("stream.example.test", issued.Domain);
        // ForceRenew on the update issues a new certificate, whose entry must arrive live with a
        // new id.
        website.ForceRenew = true;
        await _client.WebsitePut(website);
        Assert.True(await acme.MoveNextAsync());
        Assert.Equal("stream.example.test", acme.Current.Domain);
        Assert.NotEqual(issued.Id, acme.Current.Id);
    }

    [Fact]
    public async Task RefusedRequestsThrowWithTheServersReason()
    {
        // A 400 surfaces as a WebException whose message is the reason text the server sent back.
        var refused = await Assert.ThrowsAsync<WebException>(() => _client.WebsitePost(new Website { Hostname = " " }));
        Assert.Equal("A website needs a hostname", refused.Message);
        await Assert.ThrowsAsync<WebException>(() => _client.ServerPost(new Server()));

        // A client built with a wrong password sends a key the server refuses with 401.
        var wrongKey = await Assert.ThrowsAsync<HttpRequestException>(() => server.Client(password: "wrong").ServerGet());
        Assert.Equal(HttpStatusCode.Unauthorized, wrongKey.StatusCode);
        var unknown = await Assert.ThrowsAsync<HttpRequestException>(() => _client.WebsitePut(new Website { Id = "unknown", Hostname = "x.example.test" }));
        Assert.Equal(HttpStatusCode.NotFound, unknown.StatusCode);
    }

    [Fact]
    public async Task LogStreamFollowsTheServerSentEventsRules()
    {
        // Port 0 lets the system pick a free port; the Warning level quiets this server's logging.
        await using var app = WebApplication.Create(["--urls", "http://127.0.0.1:0", "--Logging:LogLevel:Default", "Warning"]);
        // A comment-only block yields nothing; the first event spreads its JSON over two data
        // lines joined by a newline, skipping the comment between and stripping only one space
        // after "data:"; "data: null" gives no entry; the last event lacks its closing blank line.
        app.MapGet("/api/v1/log/stream", () => Results.Text(
            ": keep-alive\n\n" +
            "event: log\nid: 7\ndata: {\"id\":\"1\",\n: comment inside an event\ndata:   \"message\":\"joined\"}\n\n" +
            "data: null\n\n" +
            "data: {\"Id\":\"2\",\"logLevel\":\"Warn\"}\n\n" +
            "data: {\"id\":\"3\"}\n", "text/event-stream"));
        await app.StartAsync();
        var client = new WelnoTraApiClient(new WelnoTraApiOptions { ApiBaseUrl = ApiServerFixture.AddressOf(app) });

        var entries = await client.LogStream().ToListAsync();

        // Only 1 and 2: the null event and the unterminated last event give nothing, the SSE id 7
        // is not the entry id, and reading "Id" and "id" alike needs case-insensitive names.
        Assert.Equal(["1", "2"], entries.Select(e => e.Id));
        Assert.Equal("joined", entries[0].Message);
        Assert.Equal("Warn", entries[1].LogLevel);
    }
}
