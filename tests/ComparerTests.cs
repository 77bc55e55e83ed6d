/*
 * Checks the website comparers in both directions: hostnames by domain then subdomains, servers by
 * the first one, certificates by the expiry of the best one, and DNS by rank with a hostname
 * tie-break.
 */
using System.ComponentModel;
using WelnoTra.ProxyPlayground.Tools;
using WelnoTra.ProxyPlayground.Tools.DnsCheck;
using WelnoTra.ProxyPlayground.ViewModels;
using WelnoTra.WebApi;
using WelnoTra.WebApi.Models;
using Xunit;

namespace WelnoTra.Tests;

public class ComparerTests
{
    /// <summary>
    /// No certificates gives null rather than an empty array, so the comparers meet the null case.
    /// </summary>
    private static WebsiteViewModel Site(string hostname, params WebsiteCertificate[] certificates) =>
        new(new Website { Hostname = hostname, Certificates = certificates.Length == 0 ? null : certificates });

    private static IEnumerable<string> Sorted(IComparer<WebsiteViewModel> comparer, params WebsiteViewModel[] sites) =>
        sites.Order(comparer).Select(s => s.Entity.Hostname);

    [Fact]
    public void HostnamesSortByDomainThenSubdomains()
    {
        // The domain moves to the front and the subdomain labels follow in reverse:
        // a.b.example.org becomes example.org.b.a.
        Assert.Equal("example.org.b.a", ComparerHelpers.DomainNameReorder("a.b.example.org"));
        string[] hostnames = ["b.example.org", "www.a.example.org", "example.org", "a.example.com"];
        string[] ascending = ["a.example.com", "example.org", "www.a.example.org", "b.example.org"];

        Assert.Equal(ascending, hostnames.Order(new HostnameComparer()));
        var sites = hostnames.Select(h => Site(h)).ToArray();
        Assert.Equal(ascending, Sorted(new WebsiteHostnameComparer(ListSortDirection.Ascending), sites));
        Assert.Equal(ascending.Reverse(), Sorted(new WebsiteHostnameComparer(ListSortDirection.Descending), sites));
    }

    [Fact]
    public void ServersSortOnTheFirstServer()
    {
        var none = Site("none");
        var alpha = new WebsiteViewModel(new Website { Hostname = "alpha", Servers = ["alpha", "zulu"] });
        var beta = new WebsiteViewModel(new Website { Hostname = "beta", Servers = ["beta"] });

        // Only the first server counts, so alpha sorts on alpha and zulu is ignored; a site
        // without servers comes first ascending and last descending.
        Assert.Equal(["none", "alpha", "beta"], Sorted(new WebsiteServersComparer(ListSortDirection.Ascending), beta, none, alpha));
        Assert.Equal(["beta", "alpha", "none"], Sorted(new WebsiteServersComparer(ListSortDirection.Descending), alpha, beta, none));
    }

    [Fact]
    public void CertificatesSortOnTheExpiryOfTheBestCertificate()
    {
        // The active certificate counts, not the newer expired one.
        var active = Site("active", WebsiteViewModelTests.Certificate(CertificateStates.Active, "2027-03-01"),
                                    WebsiteViewModelTests.Certificate(CertificateStates.Expired, "2027-09-01"));
        var requesting = Site("requesting", WebsiteViewModelTests.Certificate(CertificateStates.Requesting, "2027-04-01"));
        var expired = Site("expired", WebsiteViewModelTests.Certificate(CertificateStates.Expired, "2027-02-01"));
        var unknown = Site("unknown");

        // Expiries compared: none, 2027-02-01, then 2027-03-01 from the active certificate rather
        // than the expired 2027-09-01, then 2027-04-01.
        Assert.Equal(["unknown", "expired", "active", "requesting"],
            Sorted(new WebsiteCertificateExpireDateComparer(ListSortDirection.Ascending), active, requesting, expired, unknown));
        Assert.Equal(["requesting", "active", "expired", "unknown"],
            Sorted(new WebsiteCertificateExpireDateComparer(ListSortDirection.Descending), unknown, expired, active, requesting));
    }

    [Fact]
    public void DnsSortsOnRankThenHostname()
    {
        WebsiteViewModel Checked(string hostname, DnsCheckStatus status) =>
            new(new Website { Hostname = hostname }) { DnsV4 = new DnsCheckResult { Status = status } };
        var sites = new[] { Checked("b.example.org", DnsCheckStatus.Ok), Checked("a.example.org", DnsCheckStatus.Ok),
                            Checked("c.example.org", DnsCheckStatus.Error), Site("d.example.org") };
        // A site never checked counts as NotChecked, which ranks last.
        int Rank(WebsiteViewModel vm) => DnsCheckResult.Rank(vm.DnsV4?.Status ?? DnsCheckStatus.NotChecked);

        // Error ranks ahead of Ok; a and b tie on Ok and fall back to hostname order.
        Assert.Equal(["c.example.org", "a.example.org", "b.example.org", "d.example.org"],
            Sorted(new WebsiteDnsComparer(Rank, ListSortDirection.Ascending), sites));
        // The hostname tie-break stays ascending when the ranks are sorted descending.
        Assert.Equal(["d.example.org", "a.example.org", "b.example.org", "c.example.org"],
            Sorted(new WebsiteDnsComparer(Rank, ListSortDirection.Descending), sites));
    }
}
