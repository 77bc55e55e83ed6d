/*
 * Holds the DNSSEC verdict for a name together with the lookups it was read from.
 * DnsChecker.EvaluateDnssecAsync derives the verdict from the AD flag, the presence of RRSIG
 * records and, on SERVFAIL, a DS lookup. The static factories cover the pending, skipped and
 * failed states, and Failed reports Unknown rather than a separate error status. Rank orders
 * statuses from most alarming. ShortText and ToolTipText render the verdict and the DNSSEC signals
 * of each lookup.
 */
using System.Net.Sockets;
using System.Text;

namespace WelnoTra.ProxyPlayground.Tools.DnsCheck;

/// <summary>
/// What the resolvers say about DNSSEC for a name, from the AD flag and the
/// RRSIG records on their answers.
/// </summary>
public class DnssecCheckResult
{
    public DnssecStatus Status { get; init; }

    public IReadOnlyList<DnsLookup> Lookups { get; init; } = Array.Empty<DnsLookup>();

    /// <summary>Detail for the verdict, or why no verdict was possible.</summary>
    public string Message { get; init; } = "";

    public DateTime CheckedAt { get; init; } = DateTime.Now;

    public static DnssecCheckResult Checking() => new() { Status = DnssecStatus.Checking };

    public static DnssecCheckResult Skipped(string reason) => new() { Status = DnssecStatus.Skipped, Message = reason };

    /// <summary>
    /// There is no error status for DNSSEC, so a failed check is displayed as "unknown: " followed
    /// by the message.
    /// </summary>
    public static DnssecCheckResult Failed(string message) => new() { Status = DnssecStatus.Unknown, Message = message };

    public static int Rank(DnssecStatus status)
    {
        // Lower is more alarming: Broken is 0 and Signed is 4. NotChecked and any unlisted value
        // fall to 7, after Checking.
        return status switch
        {
            DnssecStatus.Broken => 0,
            DnssecStatus.Unknown => 1,
            DnssecStatus.NotValidated => 2,
            DnssecStatus.Unsigned => 3,
            DnssecStatus.Signed => 4,
            DnssecStatus.Skipped => 5,
            DnssecStatus.Checking => 6,
            _ => 7,
        };
    }

    /// <summary>One line for display.</summary>
    public string ShortText => Status switch
    {
        DnssecStatus.NotChecked => "",
        DnssecStatus.Checking => "...",
        DnssecStatus.Signed => "signed",
        DnssecStatus.Unsigned => "unsigned",
        DnssecStatus.Broken => "BROKEN",
        DnssecStatus.NotValidated => "not validated",
        DnssecStatus.Unknown => "unknown" + (string.IsNullOrWhiteSpace(Message) ? "" : ": " + Message),
        DnssecStatus.Skipped => "skipped",
        _ => Status.ToString()
    };

    /// <summary>
    /// For tooltips; null in <see cref="DnssecStatus.NotChecked"/> and
    /// <see cref="DnssecStatus.Checking"/>, whose short text is already their
    /// whole hint.
    /// </summary>
    public string? ToolTipText
    {
        get
        {
            if (Status is DnssecStatus.NotChecked or DnssecStatus.Checking)
            {
                return null;
            }

            var sb = new StringBuilder();
            sb.AppendLine($"DNSSEC: {Status}");
            if (!string.IsNullOrWhiteSpace(Message))
            {
                sb.AppendLine(Message);
            }
            sb.AppendLine($"Checked at {CheckedAt:yyyy-MM-dd HH:mm:ss}");
            foreach (var lookup in Lookups)
            {
                // The record type is derived from the family, matching the A or AAAA query that
                // LookupAsync issued for it.
                var type = lookup.Family == AddressFamily.InterNetworkV6 ? "AAAA" : "A";
                // SERVFAIL is tested before Error because a SERVFAIL lookup also carries an error
                // message. A validated answer reads, for example, "A name via resolver: AD=yes
                // RRSIG=yes".
                var state = lookup.ServerFailure
                    ? "SERVFAIL"
                    : lookup.Error != null
                        ? "error: " + lookup.Error
                        : $"AD={(lookup.AuthenticData ? "yes" : "no")} RRSIG={(lookup.HasRrsig ? "yes" : "no")}";
                sb.AppendLine($"  {type} {lookup.Name} via {lookup.Resolver}: {state}");
            }
            // TrimEnd drops the trailing newline from the last lookup line.
            return sb.ToString().TrimEnd();
        }
    }
}
