// Stand-in for the WelnoTra proxy server's web API, which can't be had here (that server commands
// the proxy machines). An ASP.NET Core minimal API that keeps everything in memory and serves every
// path WelnoTraApiClient calls, with the WebApi project's model classes; it issues self-signed
// certificates where the real server would obtain them over ACME.
// Start: dotnet run --project stubs/WelnoTraApiServer -- --urls http://127.0.0.1:5080 [--ApiKey KEY]
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Text.Json.Serialization;
using Lakerfield;
using Microsoft.AspNetCore.Http.Json;
using Microsoft.Extensions.Options;
using WelnoTra.WebApi;
using WelnoTra.WebApi.Models;

namespace WelnoTra.Stubs;

public static class ApiServer
{
    public static void Main(string[] args) => Create(args).Run();

    /// <summary>
    /// Builds the server; the setting ApiKey, when given, is required as "Authorization: bearer KEY".
    /// </summary>
    public static WebApplication Create(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.Converters.Add(new JsonStringEnumConverter()));
        var app = builder.Build();
        var json = app.Services.GetRequiredService<IOptions<JsonOptions>>().Value.SerializerOptions;

        var log = new Feed<LogEntry>();
        var acmeLog = new Feed<AcmeLogEntry>();
        void Log(string level, string message) =>
            log.Write(new LogEntry { Id = ShortGuid.NewGuid(), Date = DateTime.UtcNow, LogLevel = level, Message = message });

        var apiKey = app.Configuration["ApiKey"];
        if (!string.IsNullOrEmpty(apiKey))
        {
            app.Use(async (context, next) =>
            {
                if (AuthenticationHeaderValue.TryParse(context.Request.Headers.Authorization, out var auth)
                    && auth.Scheme.Equals("bearer", StringComparison.OrdinalIgnoreCase) && auth.Parameter == apiKey)
                {
                    await next(context);
                    return;
                }
                Log("Warn", $"Refused {context.Request.Method} {context.Request.Path}: no valid API key");
                context.Response.StatusCode = StatusCodes.Status401Unauthorized;
            });
        }

        var api = app.MapGroup("/api/v1");
        IResult Refuse(string reason)
        {
            Log("Warn", "Refused: " + reason);
            return Results.Text(reason, statusCode: StatusCodes.Status400BadRequest);
        }

        var users = new Table<ApiUser>(e => e.Id, (e, id) => e.Id = id);
        MapTable(api, "apiuser", users, Log, Refuse, e => string.IsNullOrWhiteSpace(e.Name) ? "An API user needs a name" : null);
        MapDelete(api, "apiuser", users, Log);
        var accounts = new Table<AcmeAccount>(e => e.Id, (e, id) => e.Id = id);
        MapTable(api, "acmeaccount", accounts, Log, Refuse, e => string.IsNullOrWhiteSpace(e.Name) ? "An ACME account needs a name" : null);
        var servers = new Table<Server>(e => e.Id, (e, id) => e.Id = id);
        MapTable(api, "server", servers, Log, Refuse, e => string.IsNullOrWhiteSpace(e.Name) ? "A server needs a name" : null);

        // Per website: its certificate and its uploaded data, kept apart from what the client sends.
        var certificates = new Dictionary<string, Certificate>();
        var websiteData = new Dictionary<string, byte[]>();
        var websites = new Table<Website>(e => e.Id, (e, id) => e.Id = id);
        MapTable(api, "website", websites, Log, Refuse, e => string.IsNullOrWhiteSpace(e.Hostname) ? "A website needs a hostname" : null,
            (website, stored) =>
            {
                website.AcmeChallengeLabel = stored?.AcmeChallengeLabel ?? Guid.NewGuid().ToString("N");
                website.HasWebsiteData = stored?.HasWebsiteData ?? false;
                lock (certificates)
                {
                    if (!certificates.TryGetValue(website.Id, out var certificate) || certificate.Hostname != website.Hostname || website.ForceRenew)
                    {
                        certificate = certificates[website.Id] = Issue(website.Hostname);
                        acmeLog.Write(new AcmeLogEntry
                        {
                            Id = ShortGuid.NewGuid(), Date = DateTime.UtcNow, Domain = website.Hostname,
                            Message = $"Certificate issued for {website.Hostname}, valid till {certificate.ValidTill:O}",
                        });
                    }
                    website.ForceRenew = false;
                    website.Certificates = [new WebsiteCertificate { ValidFrom = certificate.ValidFrom, ValidTill = certificate.ValidTill, State = certificate.State }];
                }
            });
        MapDelete(api, "website", websites, Log);

        api.MapGet("/websitecertificate/{id}", (string id) =>
        {
            lock (certificates)
            {
                return certificates.TryGetValue(id, out var certificate) ? Results.Ok(certificate) : Results.NotFound();
            }
        });
        api.MapGet("/certificate/{domain}/{name}", (string domain, string name) =>
        {
            var website = websites.All().FirstOrDefault(w => string.Equals(w.Hostname, name + "." + domain, StringComparison.OrdinalIgnoreCase));
            lock (certificates)
            {
                return website != null && certificates.TryGetValue(website.Id, out var certificate) ? Results.Ok(certificate) : Results.NotFound();
            }
        });

        api.MapPost("/website/{id}/websitedata", async (string id, HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            var file = form.Files["file"];
            if (file == null)
            {
                return Refuse("No file in the field \"file\"");
            }
            using var data = new MemoryStream();
            await file.CopyToAsync(data);
            return websites.Change(id, website =>
            {
                lock (websiteData) websiteData[id] = data.ToArray();
                website.HasWebsiteData = true;
                Log("Info", $"Website data {file.FileName} ({data.Length} bytes) uploaded for {website.Hostname}");
            });
        });
        api.MapDelete("/website/{id}/websitedata", (string id) => websites.Change(id, website =>
        {
            lock (websiteData) websiteData.Remove(id);
            website.HasWebsiteData = false;
            Log("Info", $"Website data deleted for {website.Hostname}");
        }));

        api.MapGet("/log", (int? take, DateTime? dateFrom, DateTime? dateTill) =>
            log.Query(e => InRange(e.Date, dateFrom, dateTill), take ?? 200));
        api.MapGet("/log/stream", (HttpContext context, int? history) =>
            log.StreamAsync(context, _ => true, history ?? 100, json));
        api.MapGet("/acmelog", (int? take, DateTime? dateFrom, DateTime? dateTill, string domain) =>
            acmeLog.Query(e => InRange(e.Date, dateFrom, dateTill) && OfDomain(e, domain), take ?? 200));
        api.MapGet("/acmelog/stream", (HttpContext context, int? history, string domain) =>
            acmeLog.StreamAsync(context, e => OfDomain(e, domain), history ?? 100, json));

        return app;
    }

    private static bool InRange(DateTime date, DateTime? from, DateTime? till) =>
        (from == null || date >= from.Value.ToUniversalTime()) && (till == null || date <= till.Value.ToUniversalTime());

    private static bool OfDomain(AcmeLogEntry entry, string domain) =>
        string.IsNullOrWhiteSpace(domain) || string.Equals(entry.Domain, domain, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// List, get, create and update of one collection; save runs on each accepted entity with the
    /// stored one (null when new) before it is kept.
    /// </summary>
    private static void MapTable<T>(RouteGroupBuilder api, string path, Table<T> table, Action<string, string> log,
        Func<string, IResult> refuse, Func<T, string> validate, Action<T, T> save = null) where T : class
    {
        api.MapGet("/" + path, () => table.All());
        api.MapGet("/" + path + "/{id}", (string id) => table.Get(id) is { } entity ? Results.Ok(entity) : Results.NotFound());
        api.MapPost("/" + path, (T entity) =>
        {
            if (validate(entity) is { } reason)
            {
                return refuse(reason);
            }
            table.SetId(entity, ShortGuid.NewGuid());
            save?.Invoke(entity, null);
            table.Put(entity);
            log("Info", $"Created {path} {table.GetId(entity)}");
            return Results.Ok(entity);
        });
        api.MapPut("/" + path + "/{id}", (string id, T entity) =>
        {
            var stored = table.Get(id);
            if (stored == null)
            {
                return Results.NotFound();
            }
            if (validate(entity) is { } reason)
            {
                return refuse(reason);
            }
            table.SetId(entity, id);
            save?.Invoke(entity, stored);
            table.Put(entity);
            log("Info", $"Updated {path} {id}");
            return Results.Ok(entity);
        });
    }

    private static void MapDelete<T>(RouteGroupBuilder api, string path, Table<T> table, Action<string, string> log) where T : class
    {
        api.MapDelete("/" + path + "/{id}", (string id) =>
        {
            if (!table.Remove(id))
            {
                return Results.NotFound();
            }
            log("Info", $"Deleted {path} {id}");
            return Results.Ok();
        });
    }

    /// <summary>
    /// A self-signed certificate for the hostname, valid for 90 days.
    /// </summary>
    private static Certificate Issue(string hostname)
    {
        using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var subject = new X500DistinguishedNameBuilder();
        subject.AddCommonName(hostname);
        var request = new CertificateRequest(subject.Build(), key, HashAlgorithmName.SHA256);
        var names = new SubjectAlternativeNameBuilder();
        names.AddDnsName(hostname);
        request.CertificateExtensions.Add(names.Build());
        var now = DateTime.UtcNow;
        using var certificate = request.CreateSelfSigned(now, now.AddDays(90));
        return new Certificate
        {
            Id = ShortGuid.NewGuid(),
            Hostname = hostname,
            ValidFrom = certificate.NotBefore.ToUniversalTime(),
            ValidTill = certificate.NotAfter.ToUniversalTime(),
            State = CertificateStates.Active,
            PemCertificate = certificate.ExportCertificatePem(),
            PemCertificateKey = key.ExportPkcs8PrivateKeyPem(),
            PfxCertificate = certificate.Export(X509ContentType.Pfx),
        };
    }
}

/// <summary>
/// One in-memory collection, keyed by Id.
/// </summary>
public class Table<T>(Func<T, string> getId, Action<T, string> setId) where T : class
{
    private readonly Dictionary<string, T> _entities = new();

    public string GetId(T entity) => getId(entity);

    public void SetId(T entity, string id) => setId(entity, id);

    public List<T> All()
    {
        lock (_entities) return _entities.Values.ToList();
    }

    public T Get(string id)
    {
        lock (_entities) return _entities.GetValueOrDefault(id);
    }

    public void Put(T entity)
    {
        lock (_entities) _entities[getId(entity)] = entity;
    }

    public bool Remove(string id)
    {
        lock (_entities) return _entities.Remove(id);
    }

    /// <summary>
    /// Changes the stored entity in place and returns it, or 404 for an unknown id.
    /// </summary>
    public IResult Change(string id, Action<T> change)
    {
        lock (_entities)
        {
            if (!_entities.TryGetValue(id, out var entity))
            {
                return Results.NotFound();
            }
            change(entity);
            return Results.Ok(entity);
        }
    }
}
