/*
 * Integration tests that run DnsChecker against the dnsmasq started by DnsmasqFixture. Check first
 * resolves proxy1's addresses and tags each with "proxy1" as the expected set, so every website
 * result depends on ResolveServerAsync, NamesToCheck and CheckAsync working together against live
 * answers.
 */
using System.Net;
using System.Net.Sockets;
using WelnoTra.ProxyPlayground.Tools.DnsCheck;
using WelnoTra.WebApi;
using Xunit;

namespace WelnoTra.Tests;

public class DnsResolverTests : IClassFixture<DnsmasqFixture>
{
    /// <summary>
    /// One checker per test instance, pointed only at the fixture's resolver.
    /// </summary>
    private readonly DnsChecker _checker = new([DnsmasqFixture.Address]);

    private async Task<DnsCheckResult> Check(string hostname, CertificateScope scope, AddressFamily family, string label = "probe")
    {
        var addresses = await _checker.ResolveServerAsync("proxy1.welnotra.test", CancellationToken.None);
        var expected = addresses.Select(a => ("proxy1", a)).ToList();
        return await _checker.CheckAsync(DnsChecker.NamesToCheck(hostname, scope, label), scope, family, expected, CancellationToken.None);
    }

    [Fact]
    public async Task ServerAddressesMergeBothFamilies()
    {
        // Mixed case and a trailing dot must still resolve, and the IPv4 address is expected
        // before the IPv6 one.
        var addresses = await _checker.ResolveServerAsync("Proxy1.WelnoTra.Test.", CancellationToken.None);
        Assert.Equal([IPAddress.Parse("192.0.2.10"), IPAddress.Parse("2001:db8::10")], addresses);
    }

    [Fact]
    public async Task WebsitesAreCheckedAgainstTheServersAddresses()
    {
        Assert.Equal(DnsCheckStatus.Ok, (await Check("www.welnotra.test", CertificateScope.SingleDomain, AddressFamily.InterNetwork)).Status);
        Assert.Equal(DnsCheckStatus.Ok, (await Check("www.welnotra.test", CertificateScope.SingleDomain, AddressFamily.InterNetworkV6)).Status);
        Assert.Equal(DnsCheckStatus.Mismatch, (await Check("elsewhere.welnotra.test", CertificateScope.SingleDomain, AddressFamily.InterNetwork)).Status);
        Assert.Equal(DnsCheckStatus.NoDomain, (await Check("missing.welnotra.test", CertificateScope.SingleDomain, AddressFamily.InterNetwork)).Status);

        // A fresh probe label names no defined host, so only the fixture's --address rule for
        // wild.welnotra.test can answer it.
        var label = DnsChecker.NewProbeLabel();
        var wildcard = await Check("wild.welnotra.test", CertificateScope.WildcardWithApex, AddressFamily.InterNetwork, label);
        Assert.Equal(DnsCheckStatus.Ok, wildcard.Status);
        Assert.Equal([label + ".wild.welnotra.test", "wild.welnotra.test"], wildcard.Lookups.Select(l => l.Name));
        // The short text shows the matched address and marks that it came through the wildcard
        // probe.
        Assert.Equal("192.0.2.10 (wildcard)", wildcard.ShortText);
        // Only the probe name falls under the wildcard; the bare www host has no subdomains.
        Assert.Equal(DnsCheckStatus.NoDomain, (await Check("www.welnotra.test", CertificateScope.Wildcard, AddressFamily.InterNetwork)).Status);
    }

    [Fact]
    public async Task LookupsReportTheResolverRecordsAndDnssec()
    {
        var lookup = await _checker.LookupAsync("www.welnotra.test", AddressFamily.InterNetworkV6, CancellationToken.None);
        Assert.Null(lookup.Error);
        // The TTL of 300 below comes from the fixture's --local-ttl.
        Assert.StartsWith(DnsmasqFixture.Address.ToString(), lookup.Resolver);
        Assert.Equal([(IPAddress.Parse("2001:db8::10"), 300)], lookup.Records);

        var dnssec = await _checker.EvaluateDnssecAsync("www.welnotra.test", [lookup], CancellationToken.None);
        // The fixture serves no signatures, so the answer counts as Unsigned.
        Assert.Equal(DnssecStatus.Unsigned, dnssec.Status);
    }
}
