/*
 * Holds one certificate as a mutable record in both PEM text and PFX byte form, with its validity
 * dates and state; State starts as Unknown and PfxCertificate as an empty array rather than null.
 */
using System;

namespace WelnoTra.WebApi.Models
{
	public class Certificate
	{
		public string Id { get; set; } = "";
        public string Hostname { get; set; } = "";
		public DateTime ValidFrom { get; set; }
		public DateTime ValidTill { get; set; }
		public CertificateStates State { get; set; } = CertificateStates.Unknown;
		public string PemCertificate { get; set; } = "";
        public string PemCertificateKey { get; set; } = "";
        public byte[] PfxCertificate { get; set; } = new byte[0];
    }
}

namespace WelnoTra.WebApi
{
	public enum CertificateStates { Unknown, Requesting, Active, Expired }
}
