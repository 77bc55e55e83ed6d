using System.Net;
using System.Net.Sockets;
using DnsClient;
using DnsClient.Protocol;
using WelnoTra.WebApi;

namespace WelnoTra.ProxyPlayground.Tools.DnsCheck;

/// <summary>
/// Resolves the names a certificate covers and compares the answers with the
/// addresses the servers should have.
///
/// Each lookup also reports whether its answer carried the AD flag and any
/// RRSIG records, which is what the DNSSEC verdict is read from.
/// </summary>
public class DnsChecker
{
    /// <summary>
    /// Prefix of every probe label, see <see cref="NewProbeLabel"/>.
    /// </summary>
    public const string ProbePrefix = "welnotra-dnscheck-";

    /// <summary>
    /// Used by the parameterless constructor; the first query of every lookup goes to these, the
    /// machine's own resolvers only on failure.
    /// </summary>
    public static readonly IPAddress[] DefaultResolvers =
    [
        IPAddress.Parse("1.1.1.1"),
        IPAddress.Parse("8.8.8.8"),
    ];

    private readonly LookupClient _publicClient;
    private readonly Lazy<LookupClient?> _systemClient;

    public DnsChecker()
        : this(DefaultResolvers)
    {
    }

    public DnsChecker(IEnumerable<IPAddress> resolvers)
    {
        // The resolver list is copied into an array here, so later changes to the passed sequence
        // have no effect.
        _publicClient = new LookupClient(ConfigureOptions(new LookupClientOptions(resolvers.ToArray())));
        // Built on first fallback only, so a checker that never falls back never reads the
        // machine's DNS configuration; a null result sticks for the checker's lifetime.
        _systemClient = new Lazy<LookupClient?>(() =>
        {
            var servers = NameServer.ResolveNameServers(skipIPv6SiteLocal: true, fallbackToGooglePublicDns: false);
            // No system resolvers found means no fallback at all; LookupAsync then reports the
            // public error alone.
            if (servers == null || servers.Count == 0) { return null; }
            return new LookupClient(ConfigureOptions(new LookupClientOptions(servers.ToArray())));
        });
    }

    /// <summary>
    /// Shared by both clients so a fallback answer is read under the same rules as a public one.
    /// </summary>
    private static LookupClientOptions ConfigureOptions(LookupClientOptions options)
    {
        // Every check must hit the resolver; a cached answer would hide a DNS change made since
        // the last check.
        options.UseCache = false;
        options.Timeout = TimeSpan.FromSeconds(3);
        options.Retries = 1;
        // Error codes such as NXDOMAIN and SERVFAIL must come back as responses, because
        // LookupAsync reads them from the header instead of catching them.
        options.ThrowDnsErrors = false;
        options.UseTcpFallback = true;
        // Sets the DO bit, without which no RRSIG records come back and HasRrsig would always be
        // false.
        options.RequestDnsSecRecords = true;
        options.ContinueOnEmptyResponse = false;
        // Stops at the first resolver's error answer, so a SERVFAIL from one resolver is not
        // masked by another's success.
        options.ContinueOnDnsError = false;
        return options;
    }

    /// <summary>
    /// Fresh probe label for the wildcard names. Unique per call, so no
    /// resolver can answer from cache.
    /// </summary>
    public static string NewProbeLabel()
    {
        // The 32 hex digits of a GUID never repeat, and with the prefix stay within a DNS label's
        // 63 characters; the prefix keeps the probe recognisable in resolver logs.
        return ProbePrefix + Guid.NewGuid().ToString("N");
    }

    /// <summary>
    /// The names a certificate of the given scope has to cover: just the server for
    /// a single name, a probe name under the server for the wildcard scopes, and for
    /// <see cref="CertificateScope.WildcardWithApex"/> the server as well.
    /// <paramref name="probeLabel"/> stands in for the <c>*</c> so the name stays
    /// a valid DNS name.
    /// </summary>
    public static IReadOnlyList<string> NamesToCheck(string hostname, CertificateScope scope, string probeLabel)
    {
        hostname = Normalize(hostname);
        return scope switch
        {
            CertificateScope.WildcardWithApex => [probeLabel + "." + hostname, hostname],
            CertificateScope.Wildcard => [probeLabel + "." + hostname],
            _ => [hostname],
        };
    }

    public static string Normalize(string hostname)
    {
        // Drops a trailing root dot and case so "Host.Example." and "host.example" are one name;
        // null becomes empty.
        return (hostname ?? "").Trim().TrimEnd('.').ToLowerInvariant();
    }

    /// <summary>
    /// The A and AAAA answers DNS gives a server name, merged.
    /// </summary>
    public async Task<IReadOnlyList<IPAddress>> ResolveServerAsync(string hostname, CancellationToken ct)
    {
        hostname = Normalize(hostname);
        // An empty name would query the root; callers get no addresses instead.
        if (hostname.Length == 0) { return Array.Empty<IPAddress>(); }

        var v4 = LookupAsync(hostname, AddressFamily.InterNetwork, ct);
        var v6 = LookupAsync(hostname, AddressFamily.InterNetworkV6, ct);
        // Both families are queried concurrently; LookupAsync turns failures into DnsLookup
        // errors, so Result cannot throw here except on cancellation.
        await Task.WhenAll(v4, v6);

        return v4.Result.Addresses.Concat(v6.Result.Addresses).ToArray();
    }

    /// <summary>
    /// A/AAAA for the name: against the public resolvers first and, if that
    /// query fails, against the machine's own ones.
    ///
    /// Only a failing query falls back. A DNS error answer such as NXDOMAIN
    /// from a public resolver is returned as it is.
    /// </summary>
    public async Task<DnsLookup> LookupAsync(string name, AddressFamily family, CancellationToken ct)
    {
        var type = family == AddressFamily.InterNetworkV6 ? QueryType.AAAA : QueryType.A;
        try
        {
            // Exceptions here are transport failures (timeout, unreachable); error rcodes arrive
            // as normal responses because ThrowDnsErrors is off.
            return await LookupAsync(_publicClient, name, family, type, ct);
        }
        catch (OperationCanceledException) { throw; }
        catch (Exception publicException)
        {
            var systemClient = _systemClient.Value;
            if (systemClient == null)
            {
                return new DnsLookup
                {
                    Name = name,
                    Family = family,
                    Error = publicException.Message,
                };
            }
            try
            {
                // The public error is kept and joined with this one, so the tooltip shows why both
                // paths failed.
                return await LookupAsync(systemClient, name, family, type, ct);
            }
            catch (OperationCanceledException) { throw; }
            catch (Exception systemException)
            {
                return new DnsLookup
                {
                    Name = name,
                    Family = family,
                    Error = publicException.Message + "; system resolver: " + systemException.Message,
                };
            }
        }
    }

    private static async Task<DnsLookup> LookupAsync(LookupClient client, string name, AddressFamily family, QueryType queryType, CancellationToken ct)
    {
        var response = await client.QueryAsync(name, queryType, QueryClass.IN, ct);
        var resolver = response.NameServer?.ToString() ?? "";

        // ad_flag: the resolver claims it validated the answer.
        var ad = response.Header.IsAuthenticData;

        // rcode 3 is a definitive "no such name", which is an answer worth
        // reporting rather than an error.
        if (response.Header.ResponseCode == DnsHeaderResponseCode.NotExistentDomain)
        {
            // No records are read on NXDOMAIN; the AD flag is kept since a validated NXDOMAIN
            // still says something about DNSSEC.
            return new DnsLookup { Name = name, Family = family, NxDomain = true, Resolver = resolver, AuthenticData = ad };
        }

        // SERVFAIL: the resolver could not answer.
        if (response.Header.ResponseCode == DnsHeaderResponseCode.ServerFailure)
        {
            // ServerFailure is what EvaluateDnssecAsync keys on; Error is set too so Compare rates
            // it as an error.
            return new DnsLookup { Name = name, Family = family, Resolver = resolver, ServerFailure = true, Error = response.ErrorMessage };
        }

        if (response.HasError)
        {
            return new DnsLookup { Name = name, Family = family, Resolver = resolver, Error = response.ErrorMessage };
        }

        // Canonical names keep the answer's order, which for a CNAME chain is the order the names
        // were followed.
        var cnames = response.Answers.OfType<CNameRecord>().Select(c => c.CanonicalName.Value.TrimEnd('.')).ToArray();

        // Only the requested family's records are the resolution.
        var addresses = family == AddressFamily.InterNetworkV6
            ? response.Answers.OfType<AaaaRecord>().Select(r => ((IPAddress Address, int Ttl))(r.Address, r.TimeToLive)).ToArray()
            : response.Answers.OfType<ARecord>().Select(r => ((IPAddress Address, int Ttl))(r.Address, r.TimeToLive)).ToArray();

        return new DnsLookup
        {
            Name = name,
            Family = family,
            CnameChain = cnames,
            Records = addresses,
            Resolver = resolver,
            AuthenticData = ad,
            HasRrsig = response.Answers.OfType<RRSigRecord>().Any(),
        };
    }

    /// <summary>
    /// Whether a DS record exists for the name or for one of its parent
    /// names, walking up its labels. A query that fails moves on to the
    /// parent.
    /// </summary>
    public async Task<bool> HasDsRecordAsync(string hostname, CancellationToken ct)
    {
        var labels = Normalize(hostname).Split('.', StringSplitOptions.RemoveEmptyEntries);

        // A single label is a tld on its own, not asked for.
        for (var skip = 0; labels.Length - skip >= 2; skip++)
        {
            // For "a.b.example" the names asked are "a.b.example", then "b.example"; "example"
            // alone is never asked.
            var name = string.Join(".", labels.Skip(skip));
            try
            {
                var response = await _publicClient.QueryAsync(name, QueryType.DS, QueryClass.IN, ct);
                if (response.Answers.OfType<DsRecord>().Any())
                {
                    // The first DS found ends the walk; a failed query counts the same as no DS
                    // and moves to the parent.
                    return true;
                }
            }
            catch (OperationCanceledException) { throw; }
            catch (Exception)
            {
            }
        }
        return false;
    }

    /// <summary>
    /// Reads AD and RRSIG off the direct lookups; on SERVFAIL the presence of
    /// a DS record decides between a broken chain and no verdict.
    /// </summary>
    public async Task<DnssecCheckResult> EvaluateDnssecAsync(string hostname, IReadOnlyList<DnsLookup> lookups, CancellationToken ct)
    {
        // SERVFAIL is checked before anything else since a validating resolver answers SERVFAIL
        // for a broken signature, and only a DS record tells that apart from an unrelated failure.
        if (lookups.Any(l => l.ServerFailure))
        {
            var ds = await HasDsRecordAsync(hostname, ct);
            return new DnssecCheckResult
            {
                Status = ds ? DnssecStatus.Broken : DnssecStatus.Unknown,
                Lookups = lookups,
                Message = ds
                    ? "resolver returned SERVFAIL while a DS record exists: the signed zone fails validation"
                    : "server failure",
            };
        }

        // Errored lookups carry no AD or RRSIG information, so they are left out of the verdict.
        var answered = lookups.Where(l => l.Error == null).ToArray();
        if (answered.Length == 0)
        {
            return new DnssecCheckResult
            {
                Status = DnssecStatus.Unknown,
                Lookups = lookups,
                Message = lookups.FirstOrDefault()?.Error ?? "no answer",
            };
        }

        if (answered.All(l => l.AuthenticData))
        {
            return new DnssecCheckResult { Status = DnssecStatus.Signed, Lookups = lookups };
        }

        // Some answers were validated, some were not.
        if (answered.Any(l => l.AuthenticData))
        {
            return new DnssecCheckResult
            {
                Status = DnssecStatus.Signed,
                Lookups = lookups,
                Message = "not every answer carried the AD flag",
            };
        }

        // RRSIG without AD means signatures came back but the answering resolver did not vouch for
        // them, typically a non-validating resolver on the fallback path.
        if (answered.Any(l => l.HasRrsig))
        {
            return new DnssecCheckResult
            {
                Status = DnssecStatus.NotValidated,
                Lookups = lookups,
                Message = "zone is signed (RRSIG) but the resolver that answered did not validate it",
            };
        }

        return new DnssecCheckResult { Status = DnssecStatus.Unsigned, Lookups = lookups };
    }

    public async Task<DnsCheckResult> CheckAsync(
        IReadOnlyList<string> names,
        CertificateScope scope,
        AddressFamily family,
        IReadOnlyList<(string Server, IPAddress Address)> expected,
        CancellationToken ct)
    {
        // All names are queried in parallel in the one family; CNAME targets are not compared,
        // only the final addresses.
        var lookups = await Task.WhenAll(names.Select(n => LookupAsync(n, family, ct)));

        return Compare(scope, family, lookups, expected);
    }

    /// <summary>
    /// Compares the lookups with the expected addresses of the given family;
    /// the worst verdict of all lookups wins.
    /// </summary>
    public static DnsCheckResult Compare(
        CertificateScope scope,
        AddressFamily family,
        IReadOnlyList<DnsLookup> lookups,
        IReadOnlyList<(string Server, IPAddress Address)> expected)
    {
        // Expected entries of the other family are dropped, so an IPv4 check never counts IPv6
        // server addresses as missing.
        var expectedInFamily = expected.Where(e => e.Address.AddressFamily == family).ToArray();
        var expectedSet = new HashSet<IPAddress>(expectedInFamily.Select(e => e.Address));

        var worst = DnsCheckStatus.Ok;
        var message = "";

        foreach (var lookup in lookups)
        {
            var status = Evaluate(lookup, expectedSet);
            // Strictly lower rank only, so among equally bad lookups the first one's error message
            // is kept; with no lookups the result is Ok.
            if (DnsCheckResult.Rank(status) < DnsCheckResult.Rank(worst))
            {
                worst = status;
                message = status == DnsCheckStatus.Error ? lookup.Error : "";
            }
        }

        return new DnsCheckResult
        {
            Status = worst,
            Family = family,
            Scope = scope,
            Lookups = lookups,
            Expected = expectedInFamily,
            Message = message,
        };
    }

    private static DnsCheckStatus Evaluate(DnsLookup lookup, HashSet<IPAddress> expected)
    {
        if (lookup.Error != null) { return DnsCheckStatus.Error; }
        // Error is tested first, so a lookup with both set is rated Error.
        if (lookup.NxDomain) { return DnsCheckStatus.NoDomain; }

        var found = lookup.Addresses.ToArray();
        if (found.Length == 0) { return DnsCheckStatus.None; }

        if (expected.Count == 0)
        {
            // Nothing to compare against: the lookup still succeeded, the
            // verdict is that there is no verdict.
            return DnsCheckStatus.Unknown;
        }

        // Addresses found but not expected lower the verdict; expected addresses that DNS does not
        // return do not. E.g. found {a,b}, expected {a,c} gives Partial.
        var match = found.Count(expected.Contains);
        if (match == found.Length) { return DnsCheckStatus.Ok; }
        if (match > 0) { return DnsCheckStatus.Partial; }
        return DnsCheckStatus.Mismatch;
    }
}
