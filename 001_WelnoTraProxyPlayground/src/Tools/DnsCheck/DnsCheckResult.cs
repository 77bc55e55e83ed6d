/*
 * Carries the verdict of a DNS check for one address family and renders it for display.
 * DnsChecker.Compare fills Status, Lookups and Expected after the names are looked up. The static
 * Checking, Skipped and Failed factories cover the states before a lookup or without one. Rank
 * orders statuses so that Compare can keep the most alarming one across several lookups. ShortText
 * and ToolTipText turn the stored data into a one-line label and a multi-line detail.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using WelnoTra.WebApi;

namespace WelnoTra.ProxyPlayground.Tools.DnsCheck;

/// <summary>
/// A/AAAA check against the servers' addresses. <see cref="Scope"/> says which
/// names were looked up: for a wildcard scope a generated probe label is
/// checked, so the relevant records show up in the result.
/// </summary>
public class DnsCheckResult
{
    public DnsCheckStatus Status { get; init; }

    public AddressFamily Family { get; init; }

    public CertificateScope Scope { get; init; }

    /// <summary>
    /// Both wildcard scopes count here, and either one adds the " (wildcard)" suffix to ShortText.
    /// </summary>
    public bool IsWildcard => Scope is CertificateScope.Wildcard or CertificateScope.WildcardWithApex;

    public IReadOnlyList<DnsLookup> Lookups { get; init; } = Array.Empty<DnsLookup>();

    /// <summary>What DNS should answer, per server name.</summary>
    public IReadOnlyList<(string Server, IPAddress Address)> Expected { get; init; } = Array.Empty<(string, IPAddress)>();

    /// <summary>Why there is no verdict, for the error and skipped states.</summary>
    public string Message { get; init; } = "";

    /// <summary>
    /// Set to local time when the object is constructed, and shown in the tooltip.
    /// </summary>
    public DateTime CheckedAt { get; init; } = DateTime.Now;

    /// <summary>
    /// Any family other than InterNetworkV6 is labelled IPv4, including an unset Family.
    /// </summary>
    public string FamilyName => Family == AddressFamily.InterNetworkV6 ? "IPv6" : "IPv4";

    public static DnsCheckResult Checking(AddressFamily family) => new() { Status = DnsCheckStatus.Checking, Family = family };

    public static DnsCheckResult Skipped(AddressFamily family, string reason) => new() { Status = DnsCheckStatus.Skipped, Family = family, Message = reason };

    /// <summary>
    /// A failure is reported as the Error status, and its message appears after "error: " in
    /// ShortText.
    /// </summary>
    public static DnsCheckResult Failed(AddressFamily family, string message) => new() { Status = DnsCheckStatus.Error, Family = family, Message = message };

    /// <summary>More alarming first, for picking the worst of several lookups.</summary>
    public static int Rank(DnsCheckStatus status)
    {
        // Lower is worse. Compare starts from Ok (6) and replaces its verdict only on a strictly
        // lower rank. For lookups giving Partial (3) and then Mismatch (2), the result is
        // Mismatch. On a tie the first lookup and its message are kept. NotChecked is not listed
        // and falls to 9.
        return status switch
        {
            DnsCheckStatus.Error => 0,
            DnsCheckStatus.NoDomain => 1,
            DnsCheckStatus.Mismatch => 2,
            DnsCheckStatus.Partial => 3,
            DnsCheckStatus.Unknown => 4,
            DnsCheckStatus.None => 5,
            DnsCheckStatus.Ok => 6,
            DnsCheckStatus.Skipped => 7,
            DnsCheckStatus.Checking => 8,
            _ => 9,
        };
    }

    /// <summary>Addresses the checked names resolved to, de-duplicated, for the short text.</summary>
    private string FoundText
    {
        get
        {
            // Flattens the addresses of all lookups, so with a wildcard-with-apex check the probe
            // name and the server name share one list. An address returned for both names appears
            // once.
            return string.Join(", ", Lookups
                .SelectMany(l => l.Addresses)
                .Distinct()
                .Select(ip => ip.ToString()));
        }
    }

    /// <summary>One line for display, "(wildcard)" for a wildcard scope.</summary>
    public string ShortText
    {
        get
        {
            // The suffix is added to every state that reports a lookup outcome. Error and Skipped
            // leave it off.
            var scope = IsWildcard ? " (wildcard)" : "";
            // Unknown means addresses were found but no server had an address in this family to
            // compare against, so the found addresses are still listed.
            return Status switch
            {
                DnsCheckStatus.NotChecked => "",
                DnsCheckStatus.Checking => "...",
                DnsCheckStatus.Ok => FoundText + scope,
                DnsCheckStatus.Partial => "partial " + FoundText + scope,
                DnsCheckStatus.Mismatch => "MISMATCH " + FoundText + scope,
                DnsCheckStatus.None => "none" + scope,
                DnsCheckStatus.NoDomain => "nxdomain" + scope,
                DnsCheckStatus.Unknown => "no server ip " + FoundText + scope,
                DnsCheckStatus.Error => "error: " + Message,
                DnsCheckStatus.Skipped => "skipped",
                _ => Status.ToString()
            };
        }
    }

    /// <summary>For tooltips; null in the hint states, their short text is already their whole meaning.</summary>
    public string? ToolTipText
    {
        get
        {
            if (Status is DnsCheckStatus.NotChecked or DnsCheckStatus.Checking)
            {
                return null;
            }

            var sb = new StringBuilder();

            // The first line names the family and the raw status, for example "IPv6: Mismatch".
            sb.AppendLine($"{FamilyName}: {Status}");
            if (!string.IsNullOrWhiteSpace(Message))
            {
                sb.AppendLine(Message);
            }
            sb.AppendLine($"Checked at {CheckedAt:yyyy-MM-dd HH:mm:ss}");

            // Each lookup gets its own block after a blank line. An error or NXDOMAIN line comes
            // first, followed by any CNAMEs and records.
            foreach (var lookup in Lookups)
            {
                sb.AppendLine();
                sb.AppendLine($"Lookup {lookup.Name} via {lookup.Resolver}");
                if (lookup.Error != null)
                {
                    sb.AppendLine("  error: " + lookup.Error);
                }
                else if (lookup.NxDomain)
                {
                    sb.AppendLine("  NXDOMAIN");
                }
                foreach (var name in lookup.CnameChain)
                {
                    sb.AppendLine("  CNAME -> " + name);
                }
                foreach (var (address, ttl) in lookup.Records)
                {
                    sb.AppendLine($"  {address} (ttl {ttl}s)");
                }
                // The placeholder is written only for a successful answer with no A/AAAA records,
                // such as a CNAME chain that ends without an address of this family.
                if (lookup.Error == null && !lookup.NxDomain && lookup.Records.Count == 0)
                {
                    sb.AppendLine("  (no records)");
                }
            }

            sb.AppendLine();
            sb.AppendLine("Expected:");
            // An empty Expected list is what makes Compare report Unknown, and the tooltip spells
            // that out.
            if (Expected.Count == 0)
            {
                sb.AppendLine($"  (no server with an {FamilyName} address)");
            }
            // Grouping by server gives one line per server, listing all of its addresses in this
            // family.
            foreach (var group in Expected.GroupBy(e => e.Server))
            {
                sb.AppendLine($"  {group.Key}: {string.Join(", ", group.Select(e => e.Address.ToString()))}");
            }

            // TrimEnd drops the trailing newline left by the last AppendLine.
            return sb.ToString().TrimEnd();
        }
    }
}
