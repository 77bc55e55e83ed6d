/*
 * Tests WebsiteViewModel's display text: CertificateInfo summarises one chosen certificate,
 * TagsText normalises the entity's tags in both directions, and the DNS fields derive the ACME
 * CNAME name from the hostname.
 */
using WelnoTra.ProxyPlayground.ViewModels;
using WelnoTra.WebApi;
using WelnoTra.WebApi.Models;
using Xunit;

namespace WelnoTra.Tests;

public class WebsiteViewModelTests
{
    internal static WebsiteCertificate Certificate(CertificateStates state, string validTill) =>
        new() { State = state, ValidTill = DateTime.Parse(validTill) };

    private static string CertificateInfo(params WebsiteCertificate[] certificates) =>
        new WebsiteViewModel(new Website { Certificates = certificates }).CertificateInfo;

    [Fact]
    public void CertificateInfoShowsTheBestCertificate()
    {
        // Null Certificates give "- unknown -", while an empty array or only Unknown certificates
        // give "- none -".
        Assert.Equal("- unknown -", new WebsiteViewModel(new Website()).CertificateInfo);
        Assert.Equal("- none -", CertificateInfo());
        Assert.Equal("- none -", CertificateInfo(Certificate(CertificateStates.Unknown, "2027-01-01")));

        var expired = Certificate(CertificateStates.Expired, "2027-06-01 10:00");
        var requesting = Certificate(CertificateStates.Requesting, "2027-05-01 10:00");
        // Active wins over Requesting and Expired, and among Active certificates the latest
        // ValidTill is shown as a full date and time.
        Assert.Equal("2027-02-03 04:05", CertificateInfo(expired, requesting,
            Certificate(CertificateStates.Active, "2027-01-02 03:04"), Certificate(CertificateStates.Active, "2027-02-03 04:05")));
        // Without Active, Requesting wins over Expired despite its earlier date, shown as a
        // two-digit-year date plus the state.
        Assert.Equal("27-05-01 Requesting", CertificateInfo(expired, requesting));
        Assert.Equal("27-06-01 Expired", CertificateInfo(expired));
    }

    [Fact]
    public void TagsTextAndDnsNameFollowTheEntity()
    {
        var vm = new WebsiteViewModel(new Website { Hostname = "*.example.test." });
        // Words are split on whitespace, lowercased and deduplicated in first-seen order, and
        // TagsText joins them back with single spaces.
        vm.TagsText = " Web  API web";
        Assert.Equal(["web", "api"], vm.Entity.Tags);
        Assert.Equal("web api", vm.TagsText);

        // The wildcard label and trailing dot are removed before _acme-challenge is prepended.
        Assert.Equal("_acme-challenge.example.test", vm.DnsCnameName);
        // For an unsaved website the value is a placeholder that cannot be copied.
        Assert.Equal("- available after first save -", vm.DnsCnameValue);
        Assert.False(vm.CanCopyDnsValue);
        // A hostname of only a dot and spaces gives an empty name.
        Assert.Equal("", new WebsiteViewModel(new Website { Hostname = " . " }).DnsCnameName);
    }
}
