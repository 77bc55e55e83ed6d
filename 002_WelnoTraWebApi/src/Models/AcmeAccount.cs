/*
 * Holds the settings of one ACME account as a plain mutable class, together with the enums for
 * account type and challenge type. Most string properties start as empty strings, but
 * AcmeDiscoveryUrl has no initializer and starts as null, so code reading it must allow for that.
 */
using System;

namespace WelnoTra.WebApi.Models
{
	public class AcmeAccount
    {
        public string Id { get; set; } = "";
        public string Code { get; set; } = "";
        public string Name { get; set; } = "";
        /// <summary>
        /// Type has no initializer, so a new account gets value 0, which is Unknown because it is
        /// declared first.
        /// </summary>
        public AcmeAccountTypes Type { get; set; }
        public string AcmeDiscoveryUrl { get; set; }
        public string Mail { get; set; } = "";
        public bool Default { get; set; } = false;
        public bool UseEab { get; set; }
        public string EabKeyIdentifier { get; set; } = "";
        public string EabKey { get; set; } = "";
        public string EabKeyAlgorithm { get; set; } = "";
        public string PreferredRootCertificate { get; set; } = "";
        public string AccountUrl { get; set; } = "";
        public string CertificateCountryName { get; set; } = "";
        public string CertificateState { get; set; } = "";
        public string CertificateLocality { get; set; } = "";
        public string CertificateOrganization { get; set; } = "";
        public string CertificateOrganizationUnit { get; set; } = "";

        #region Clone...

        /// <summary>
        /// MemberwiseClone makes a shallow copy; since every field is a string, bool or enum,
        /// changing a property on the clone leaves the original unchanged.
        /// </summary>
        public AcmeAccount Clone()
        {
            return (AcmeAccount)MemberwiseClone();
        }

        #endregion
    }
}

namespace WelnoTra.WebApi
{
    public enum AcmeAccountTypes { Unknown, LetsEncrypt, LetsEncryptStaging, Custom, ZeroSsl }
    public enum AcmeChallengeType { Auto, Http01, Dns01 }
}
