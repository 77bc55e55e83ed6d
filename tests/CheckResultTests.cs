/*
 * Pins down the short texts and tool tips that DnsCheckResult and DnssecCheckResult build from a
 * status, scope, lookups and expected servers, and the order their Rank gives to every status.
 */
using System.Net;
using System.Net.Sockets;
using WelnoTra.ProxyPlayground.Tools.DnsCheck;
using WelnoTra.WebApi;
using Xunit;

namespace WelnoTra.Tests;

public class CheckResultTests
{
    [Fact]
    public void DnsShortTextNamesTheAddressesAndTheWildcard()
    {
        var ok = new DnsCheckResult
        {
            Status = DnsCheckStatus.Ok,
            Scope = CertificateScope.WildcardWithApex,
            Lookups = [DnsCheckerTests.Found("192.0.2.10"), DnsCheckerTests.Found("192.0.2.10", "192.0.2.11")],
        };
        Assert.Equal("192.0.2.10, 192.0.2.11 (wildcard)", ok.ShortText);
        Assert.Equal("nxdomain (wildcard)", new DnsCheckResult { Status = DnsCheckStatus.NoDomain, Scope = CertificateScope.Wildcard }.ShortText);
        // A single-domain scope adds nothing, and a mismatch is written in capitals ahead of the
        // addresses found.
        Assert.Equal("MISMATCH 198.51.100.1",
            new DnsCheckResult { Status = DnsCheckStatus.Mismatch, Scope = CertificateScope.SingleDomain, Lookups = [DnsCheckerTests.Found("198.51.100.1")] }.ShortText);
        Assert.Equal("error: timed out", DnsCheckResult.Failed(AddressFamily.InterNetwork, "timed out").ShortText);
        Assert.Equal("...", DnsCheckResult.Checking(AddressFamily.InterNetwork).ShortText);
    }

    [Fact]
    public void DnsToolTipListsLookupsAndExpectedServers()
    {
        // A check still running has no tool tip.
        Assert.Null(DnsCheckResult.Checking(AddressFamily.InterNetworkV6).ToolTipText);

        var result = new DnsCheckResult
        {
            Status = DnsCheckStatus.Partial,
            Family = AddressFamily.InterNetwork,
            Lookups = [DnsCheckerTests.Found("192.0.2.10"), new DnsLookup { Name = "gone.example.test", Resolver = "127.0.0.1:53", NxDomain = true }],
            Expected = [("proxy1", IPAddress.Parse("192.0.2.10")), ("proxy1", IPAddress.Parse("192.0.2.12"))],
        };
        var text = result.ToolTipText;
        Assert.StartsWith("IPv4: Partial", text);
        // Each lookup gives a header with its name and resolver, then one indented line per
        // address with its TTL, or NXDOMAIN; line endings are normalized before matching.
        Assert.Contains("Lookup www.example.test via 127.0.0.1:53\n  192.0.2.10 (ttl 60s)", text.ReplaceLineEndings("\n"));
        Assert.Contains("Lookup gone.example.test via 127.0.0.1:53\n  NXDOMAIN", text.ReplaceLineEndings("\n"));
        // The expected addresses of one server share one line, and that section ends the text.
        Assert.EndsWith("Expected:\n  proxy1: 192.0.2.10, 192.0.2.12", text.ReplaceLineEndings("\n"));

        // A lookup without addresses prints "(no records)", and with no expected servers the text
        // names the missing IPv6 family.
        var none = new DnsCheckResult { Status = DnsCheckStatus.None, Family = AddressFamily.InterNetworkV6, Lookups = [DnsCheckerTests.Found()] };
        Assert.Contains("(no records)", none.ToolTipText);
        Assert.Contains("(no server with an IPv6 address)", none.ToolTipText);
    }

    [Fact]
    public void DnssecTextsTellTheVerdictPerLookup()
    {
        Assert.Equal("unknown: timed out", DnssecCheckResult.Failed("timed out").ShortText);
        Assert.Equal("not validated", new DnssecCheckResult { Status = DnssecStatus.NotValidated }.ShortText);
        Assert.Null(DnssecCheckResult.Checking().ToolTipText);

        var text = new DnssecCheckResult
        {
            Status = DnssecStatus.Broken,
            Lookups =
            [
                new DnsLookup { Name = "a.example.test", Resolver = "r1", ServerFailure = true, Error = "Server Failure" },
                new DnsLookup { Name = "a.example.test", Family = AddressFamily.InterNetworkV6, Resolver = "r2", AuthenticData = true },
                new DnsLookup { Name = "b.example.test", Resolver = "r3", Error = "timed out" },
            ],
        }.ToolTipText.ReplaceLineEndings("\n");
        Assert.StartsWith("DNSSEC: Broken", text);
        // Per lookup: A, or AAAA for IPv6, then name and resolver; a server failure prints
        // SERVFAIL even when an error text is set, a success prints its AD and RRSIG flags, and
        // any other error prints its text.
        Assert.Contains("  A a.example.test via r1: SERVFAIL\n  AAAA a.example.test via r2: AD=yes RRSIG=no\n  A b.example.test via r3: error: timed out", text);
    }

    [Fact]
    public void RankPutsTheMoreAlarmingFirst()
    {
        // Each array names every member, so a status added without its place in the order fails
        // the test; as OrderBy is stable, equal ranks would keep declaration order.
        DnsCheckStatus[] dns = [DnsCheckStatus.Error, DnsCheckStatus.NoDomain, DnsCheckStatus.Mismatch, DnsCheckStatus.Partial,
                                DnsCheckStatus.Unknown, DnsCheckStatus.None, DnsCheckStatus.Ok, DnsCheckStatus.Skipped,
                                DnsCheckStatus.Checking, DnsCheckStatus.NotChecked];
        Assert.Equal(dns, Enum.GetValues<DnsCheckStatus>().OrderBy(DnsCheckResult.Rank));
        DnssecStatus[] dnssec = [DnssecStatus.Broken, DnssecStatus.Unknown, DnssecStatus.NotValidated, DnssecStatus.Unsigned,
                                 DnssecStatus.Signed, DnssecStatus.Skipped, DnssecStatus.Checking, DnssecStatus.NotChecked];
        Assert.Equal(dnssec, Enum.GetValues<DnssecStatus>().OrderBy(DnssecCheckResult.Rank));
    }
}
