using System.Net;
using System.Net.Sockets;

namespace WelnoTra.ProxyPlayground.Tools.DnsCheck;

/// <summary>
/// The answer for one name from one record type.
/// </summary>
public class DnsLookup
{
    /// <summary>
    /// The name as queried, after normalisation, possibly a probe name.
    /// </summary>
    public string Name { get; init; } = "";

    public AddressFamily Family { get; init; }

    /// <summary>CNAMEs the answer went through, canonical names in order.</summary>
    public IReadOnlyList<string> CnameChain { get; init; } = Array.Empty<string>();

    /// <summary>The A/AAAA answers with their TTLs, the CNAMEs dropped.</summary>
    public IReadOnlyList<(IPAddress Address, int Ttl)> Records { get; init; } = Array.Empty<(IPAddress, int)>();

    public IEnumerable<IPAddress> Addresses => Records.Select(r => r.Address);

    /// <summary>
    /// Set only for an NXDOMAIN answer; Records is then empty and Error null.
    /// </summary>
    public bool NxDomain { get; init; }

    /// <summary>
    /// The resolver answered SERVFAIL.
    /// </summary>
    public bool ServerFailure { get; init; }

    /// <summary>
    /// The resolver's AD (authenticated data) flag on this answer: the
    /// resolver that answered claims it validated it.
    /// </summary>
    public bool AuthenticData { get; init; }

    /// <summary>The answer included RRSIG records at all.</summary>
    public bool HasRrsig { get; init; }

    /// <summary>Why the lookup gave no usable answer.</summary>
    public string? Error { get; init; }

    /// <summary>Which resolver gave the answer.</summary>
    public string Resolver { get; init; } = "";
}
