/*
 * Wraps one Website entity for display and editing and exposes derived text for tags, certificate
 * expiry, DNS check results and the ACME challenge CNAME record. DNS and DNSSEC results are set
 * from outside, and each setter also raises change notifications for its short text and tooltip.
 * The clipboard actions copy the CNAME name and value, and OK always closes with true.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Caliburn.Micro;
using WelnoTra.ProxyPlayground.Tools.DnsCheck;
using WelnoTra.WebApi;
using WelnoTra.WebApi.Models;

namespace WelnoTra.ProxyPlayground.ViewModels;

public class WebsiteViewModel : Screen
{
    private Website _entity;

    public override string DisplayName
    {
        // Shows the name of the entity type, Website; assignments are ignored.
        get => typeof(Website).Name;
        set { }
    }

    public Website Entity
    {
        get => _entity;
        set
        {
            // Only Entity is announced here; derived texts such as CertificateInfo and TagsText
            // are not notified.
            _entity = value;
            NotifyOfPropertyChange();
        }
    }

    private DnsCheckResult _dnsV4;
    private DnsCheckResult _dnsV6;
    private DnssecCheckResult _dnssec;

    public WebsiteViewModel(Website entity)
    {
        Entity = entity;
    }

    /// <summary>
    /// Wraps a clone of the entity in a new view model; the DNS results are not carried over.
    /// </summary>
    public WebsiteViewModel Clone()
    {
        return new WebsiteViewModel(Entity.Clone());
    }

    public string TagsText
    {
        get => string.Join(" ", Entity.Tags);
        set
        {
            // Tags are shown separated by spaces, and typed text passes through
            // Website.NormalizeTags before it is stored.
            Entity.Tags = Website.NormalizeTags(value);
            NotifyOfPropertyChange();
        }
    }

    public DnsCheckResult DnsV4
    {
        get => _dnsV4;
        set
        {
            _dnsV4 = value;
            NotifyOfPropertyChange();
            NotifyOfPropertyChange(() => DnsV4Info);
            NotifyOfPropertyChange(() => DnsV4ToolTip);
        }
    }

    public DnsCheckResult DnsV6
    {
        get => _dnsV6;
        set
        {
            _dnsV6 = value;
            NotifyOfPropertyChange();
            NotifyOfPropertyChange(() => DnsV6Info);
            NotifyOfPropertyChange(() => DnsV6ToolTip);
        }
    }

    public DnssecCheckResult Dnssec
    {
        get => _dnssec;
        set
        {
            _dnssec = value;
            NotifyOfPropertyChange();
            NotifyOfPropertyChange(() => DnssecInfo);
            NotifyOfPropertyChange(() => DnssecToolTip);
        }
    }

    /// <summary>
    /// A missing result shows as empty text, while its tooltip stays null.
    /// </summary>
    public string DnssecInfo => Dnssec?.ShortText ?? "";
    public string DnssecToolTip => Dnssec?.ToolTipText;
    public string DnsV4Info => DnsV4?.ShortText ?? "";
    public string DnsV4ToolTip => DnsV4?.ToolTipText;
    public string DnsV6Info => DnsV6?.ShortText ?? "";
    public string DnsV6ToolTip => DnsV6?.ToolTipText;

    public string CertificateInfo
    {
        get
        {
            if (Entity.Certificates == null)
            {
                // A null list reads as unknown, while a list with no active, requesting or expired
                // certificate reads as none.
                return "- unknown -";
            }

            // Newest first, so within each state the latest expiry wins; an active certificate
            // always beats a newer requesting or expired one.
            var certificates = Entity.Certificates.OrderByDescending(c => c.ValidTill).ToArray();
            var cert = certificates.FirstOrDefault(c => c.State == CertificateStates.Active) ??
                       certificates.FirstOrDefault(c => c.State == CertificateStates.Requesting) ??
                       certificates.FirstOrDefault(c => c.State == CertificateStates.Expired);

            if (cert == null)
            {
                return "- none -";
            }

            // An active certificate shows its expiry with a four-digit year, hours and minutes;
            // any other state shows a date with a two-digit year followed by the state name.
            switch (cert.State)
            {
                case CertificateStates.Active:
                    return $"{cert.ValidTill:yyyy-MM-dd HH:mm}";
                case CertificateStates.Expired:
                case CertificateStates.Requesting:
                default:
                    return $"{cert.ValidTill:yy-MM-dd} {cert.State}";
            }
        }
    }

    public string DnsCnameName
    {
        get
        {
            // Example: " *.shop.example.com. " trims to "*.shop.example.com", loses the wildcard
            // prefix and yields "_acme-challenge.shop.example.com"; a blank hostname yields an
            // empty string.
            var host = (Entity.Hostname ?? "").Trim().TrimEnd('.');
            if (host.StartsWith("*."))
            {
                host = host.Substring(2);
            }

            return host.Length == 0 ? "" : "_acme-challenge." + host;
        }
    }

    public string DnsCnameValue
    {
        get
        {
            return string.IsNullOrWhiteSpace(Entity.AcmeChallengeLabel)
                ? "- available after first save -"
                : Entity.AcmeChallengeLabel;
        }
    }

    public void CopyDnsName()
    {
        Clipboard.SetText(DnsCnameName);
    }

    public bool CanCopyDnsName => !string.IsNullOrWhiteSpace(DnsCnameName);

    public void CopyDnsValue()
    {
        // Copies the raw label, never the placeholder that DnsCnameValue shows before the first
        // save; CanCopyDnsValue keeps this action disabled while the label is blank.
        Clipboard.SetText(Entity.AcmeChallengeLabel);
    }

    public bool CanCopyDnsValue => !string.IsNullOrWhiteSpace(Entity.AcmeChallengeLabel);

    public async void Ok()
    {
        if (!CanOk)
        {
            return;
        }

        await TryCloseAsync(true);
    }

    /// <summary>
    /// No validation applies here, so OK always closes the dialog with true.
    /// </summary>
    public bool CanOk => true;

    public async void Cancel()
    {
        await TryCloseAsync(false);
    }
}
