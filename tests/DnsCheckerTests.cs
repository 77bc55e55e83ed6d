/*
 * Unit tests for DnsChecker that need no network: they build DnsLookup answers by hand and check
 * how Compare turns them into one status, how NamesToCheck derives the names to query from a
 * hostname and certificate scope, and how EvaluateDnssecAsync combines AD flags, signatures and
 * errors. Found and Compare fix the name, resolver, TTL, scope and family, so that only the
 * answered addresses vary between cases.
 */
using System.Net;
using System.Net.Sockets;
using WelnoTra.ProxyPlayground.Tools.DnsCheck;
using WelnoTra.WebApi;
using Xunit;

namespace WelnoTra.Tests;

public class DnsCheckerTests
{
    /// <summary>
    /// Two addresses for proxy1 of different families and one for proxy2, so family filtering and
    /// matching against several servers can both be exercised.
    /// </summary>
    private static readonly (string Server, IPAddress Address)[] Expected =
    [
        ("proxy1", IPAddress.Parse("192.0.2.10")),
        ("proxy1", IPAddress.Parse("2001:db8::10")),
        ("proxy2", IPAddress.Parse("192.0.2.11")),
    ];

    /// <summary>
    /// Every record gets a TTL of 60; with no arguments Records is an empty array, which Compare
    /// reports as None.
    /// </summary>
    internal static DnsLookup Found(params string[] addresses) => new()
    {
        Name = "www.example.test",
        Resolver = "127.0.0.1:53",
        Records = addresses.Select(a => (IPAddress.Parse(a), 60)).ToArray(),
    };

    /// <summary>
    /// Always compares as IPv4 under SingleDomain, so the IPv6 entry of Expected takes no part in
    /// these results.
    /// </summary>
    private static DnsCheckResult Compare(params DnsLookup[] lookups) =>
        DnsChecker.Compare(CertificateScope.SingleDomain, AddressFamily.InterNetwork, lookups, Expected);

    [Fact]
    public void CompareGivesTheWorstVerdictOfItsLookups()
    {
        // Ok when every answered address is expected, Partial when only some are, and Mismatch
        // when none are.
        Assert.Equal(DnsCheckStatus.Ok, Compare(Found("192.0.2.10", "192.0.2.11")).Status);
        Assert.Equal(DnsCheckStatus.Partial, Compare(Found("192.0.2.10", "198.51.100.1")).Status);
        Assert.Equal(DnsCheckStatus.Mismatch, Compare(Found("198.51.100.1")).Status);
        Assert.Equal(DnsCheckStatus.None, Compare(Found()).Status);
        Assert.Equal(DnsCheckStatus.NoDomain, Compare(new DnsLookup { NxDomain = true }).Status);

        // An Error lookup outranks the Mismatch of the third lookup, and its text becomes the
        // result's Message.
        var error = Compare(Found("192.0.2.10"), new DnsLookup { Error = "timed out" }, Found("198.51.100.1"));
        Assert.Equal(DnsCheckStatus.Error, error.Status);
        Assert.Equal("timed out", error.Message);
        // Without an error, one Mismatch outranks both an Ok and an empty answer.
        Assert.Equal(DnsCheckStatus.Mismatch, Compare(Found("192.0.2.10"), Found("198.51.100.1"), Found()).Status);
    }

    [Fact]
    public void CompareDropsExpectedAddressesOfTheOtherFamily()
    {
        // With IPv6 as the family only proxy1's 2001:db8::10 stays in result.Expected, and the
        // IPv6 answer matches it.
        var result = DnsChecker.Compare(CertificateScope.SingleDomain, AddressFamily.InterNetworkV6,
            [Found("2001:db8::10")], Expected);
        Assert.Equal(DnsCheckStatus.Ok, result.Status);
        Assert.Equal([("proxy1", IPAddress.Parse("2001:db8::10"))], result.Expected);

        // Only IPv6 addresses are expected, so an IPv4 answer has nothing to compare with.
        var unknown = DnsChecker.Compare(CertificateScope.SingleDomain, AddressFamily.InterNetwork,
            [Found("192.0.2.10")], [("proxy1", IPAddress.Parse("2001:db8::10"))]);
        // With nothing left to compare, the result is Unknown rather than Mismatch.
        Assert.Equal(DnsCheckStatus.Unknown, unknown.Status);
        Assert.Empty(unknown.Expected);
    }

    [Fact]
    public void NamesToCheckFollowTheCertificateScope()
    {
        // The hostname is trimmed, lowercased and loses its trailing dot; the probe label is
        // ignored for a single domain.
        Assert.Equal(["www.example.test"], DnsChecker.NamesToCheck(" WWW.Example.Test. ", CertificateScope.SingleDomain, "probe"));
        Assert.Equal(["probe.example.test"], DnsChecker.NamesToCheck("Example.Test.", CertificateScope.Wildcard, "probe"));
        // WildcardWithApex yields the probe name first and then the bare domain.
        Assert.Equal(["probe.example.test", "example.test"], DnsChecker.NamesToCheck("Example.Test", CertificateScope.WildcardWithApex, "probe"));
        Assert.StartsWith(DnsChecker.ProbePrefix, DnsChecker.NewProbeLabel());
    }

    [Fact]
    public async Task EvaluateDnssecReadsTheAdFlagAndSignatures()
    {
        // The resolver list is only needed by the constructor here; every lookup passed in is
        // built by hand.
        var checker = new DnsChecker([IPAddress.Loopback]);
        static DnsLookup Lookup(bool ad, bool rrsig = false, string error = null) => new() { AuthenticData = ad, HasRrsig = rrsig, Error = error };
        Task<DnssecCheckResult> Evaluate(params DnsLookup[] lookups) => checker.EvaluateDnssecAsync("www.example.test", lookups, CancellationToken.None);

        // Signed with an empty message when every answer carries AD; one answer without AD keeps
        // Signed but adds a message.
        var signed = await Evaluate(Lookup(true), Lookup(true));
        Assert.Equal((DnssecStatus.Signed, ""), (signed.Status, signed.Message));
        var partly = await Evaluate(Lookup(true), Lookup(false));
        Assert.Equal((DnssecStatus.Signed, "not every answer carried the AD flag"), (partly.Status, partly.Message));
        // Signatures without any AD flag give NotValidated.
        Assert.Equal(DnssecStatus.NotValidated, (await Evaluate(Lookup(false, rrsig: true), Lookup(false))).Status);
        // A failed lookup carries no DNSSEC information and is left out.
        Assert.Equal(DnssecStatus.Unsigned, (await Evaluate(Lookup(false), Lookup(true, error: "timed out"))).Status);
        // When every lookup failed the status is Unknown and the first error becomes the message.
        var unknown = await Evaluate(Lookup(false, error: "timed out"), Lookup(false, error: "refused"));
        Assert.Equal((DnssecStatus.Unknown, "timed out"), (unknown.Status, unknown.Message));
    }
}
