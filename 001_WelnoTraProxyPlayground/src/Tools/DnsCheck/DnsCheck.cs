/*
 * Status values for DNS record checks and for DNSSEC signing checks, each including not-checked,
 * in-progress and skipped states.
 */
using System.Net.Http;
using DnsClient;

namespace WelnoTra.ProxyPlayground.Tools.DnsCheck;

public enum DnsCheckStatus
{
	NotChecked,
	Checking,
	Ok,
	Partial,
	Mismatch,
	None,
	NoDomain,
	Unknown,
	Error,
	Skipped
}

public enum DnssecStatus
{
	NotChecked,
	Checking,
	Signed,
	Unsigned,
	Broken,
	NotValidated,
	Unknown,
	Skipped
}
