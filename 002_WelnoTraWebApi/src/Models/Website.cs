/*
 * Describes one website entry as a mutable record, along with the enums for its kind, certificate
 * scope, destination protocol, filter and server services. The three list properties create an
 * empty list the first time they are read, so they never return null, even after being set to
 * null. NormalizeTags turns free-form tag input into a lowercase list without duplicates.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace WelnoTra.WebApi.Models
{
	public class Website
	{
		public string Id { get; set; } = "";
		public string Hostname { get; set; } = "";
        public CertificateScope Scope { get; set; } = CertificateScope.None;
		public string AcmeAccount { get; set; } = "";
		public WebsiteKind Kind { get; set; } = WebsiteKind.Offline;
		public string Destination { get; set; } = "";
		public DestinationProtocol DestinationProtocol { get; set; } = DestinationProtocol.Default;
        /// <summary>
        /// A null assigned here is replaced by a new empty list on the next read, because the
        /// getter checks the backing field.
        /// </summary>
        public List<string> Servers { get => _servers ?? (_servers = new List<string>()); set => _servers = value; }
        public FilterKind Filter { get; set; } = FilterKind.None;
		public string FilterDestination { get; set; } = "";
        public List<string> FilterAcl { get => _filterAcl ?? (_filterAcl = new List<string>()); set => _filterAcl = value; }
        public bool ForceRenew { get; set; }
		public string AcmeChallengeLabel { get; set; } = "";
		public string MaxRequestBodySize { get; set; } = "";
		public string MaxWebsiteDataSize { get; set; } = "";
		public bool HasWebsiteData { get; set; }
        public List<string> Tags { get => _tags ?? (_tags = new List<string>()); set => _tags = value; }
        public string Comments { get; set; } = "";
        /// <summary>
        /// Unlike the lists, Certificates has no lazy default and can be null.
        /// </summary>
        public WebsiteCertificate[] Certificates { get; set; }

        private List<string> _servers;
        private List<string> _filterAcl;
        private List<string> _tags;

        #region Clone...

        /// <summary>
        /// Shallow copy: if the lists or the Certificates array already exist, the clone shares
        /// them, so adding to a list on one object shows on the other; assign new lists to separate
        /// them.
        /// </summary>
        public Website Clone()
        {
            return (Website)MemberwiseClone();
        }

        #endregion

        /// <summary>
        /// Drops null or blank entries, splits each remaining entry on whitespace (the null
        /// separator array) into trimmed parts, lowercases them and removes duplicates; for example
        /// " Web  Prod", "web" and null give web and prod.
        /// </summary>
        public static List<string> NormalizeTags(IEnumerable<string> tags)
        {
            if (tags == null) return new List<string>();
            return tags
                .Where(t => !string.IsNullOrWhiteSpace(t))
                .SelectMany(t => t.Split((char[])null, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                .Select(t => t.ToLowerInvariant())
                .Distinct()
                .ToList();
        }

        /// <summary>
        /// Wraps one string so that it goes through the same splitting; "a b A" becomes a and b,
        /// and a null string gives an empty list because the blank filter drops it.
        /// </summary>
        public static List<string> NormalizeTags(string tags) => NormalizeTags(new[] { tags });
    }

	public class WebsiteCertificate
	{
		public DateTime ValidFrom { get; set; }
		public DateTime ValidTill { get; set; }
		public CertificateStates State { get; set; } = CertificateStates.Unknown;
    }
}

namespace WelnoTra.WebApi
{
	public enum CertificateScope { None, SingleDomain, Wildcard, WildcardWithApex }
	/// <summary>
	/// Info is pinned to 7, so no member has the value 6 and the members after it continue at 8, 9
	/// and so on.
	/// </summary>
	public enum WebsiteKind { Offline, Forward, Redirect, RedirectPermanent, NotFound, ForwardWithOriginalHostHeader, Info = 7, InfoExtended, ProxyApi, StaticSite, SecureServer, FilterRedirect }
	/// <summary>
	/// The values are explicit and out of order: Http10 is 10, Http2 is 2 and Default stays 0.
	/// </summary>
	public enum DestinationProtocol { Default, Http10 = 10, Http11 = 11, Http2 = 2, Http3 = 3 }
	public enum FilterKind { None, AllowAcl, BlockAcl, AllowAclRedirect, BlockAclRedirect }
	/// <summary>
	/// Bit flags: None is 0, Proxy is 1 and LetsEncrypt is 2, so both services together are 3.
	/// </summary>
	[Flags]
	public enum ServerServices { None, Proxy = 1, LetsEncrypt = Proxy * 2 }
}
