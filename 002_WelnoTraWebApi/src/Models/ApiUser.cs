/*
 * Describes one API user as a mutable record and defines the user's rights as bit flags. ApiKey
 * has no initializer, so it is null on a new user while the other strings start empty.
 */
using System;

namespace WelnoTra.WebApi.Models
{
    public class ApiUser
    {
        public string Id { get; set; } = "";
        public string Name { get; set; } = "";
        public string Hostname { get; set; } = "";
        public string Server { get; set; } = "";
        public string Website { get; set; } = "";
        public string AcmeAccount { get; set; } = "";
        public ApiUserRights Rights { get; set; }
        public string Comments { get; set; } = "";
        public string ApiKey { get; set; }

        #region Clone...

        /// <summary>
        /// Shallow copy; all fields are strings or an enum, so edits to the clone stay local to it.
        /// </summary>
        public ApiUser Clone()
        {
            return (ApiUser)MemberwiseClone();
        }

        #endregion
    }
}

namespace WelnoTra.WebApi
{
    [Flags]
    public enum ApiUserRights
    {
        None = 0,
        Login = 1,
        DownloadCertificate = Login * 2,
        ManageWebsites = Login * 4,
        ManageApiUsers = Login * 8,
        UploadWebsiteData = Login * 16,
        /// <summary>
        /// Each role adds distinct single bits, so the sum equals a bitwise OR: RoleCertificate is
        /// 1 + 2 = 3, and a HasFlag check against it needs both bits set.
        /// </summary>
        RoleCertificate = Login + DownloadCertificate,
        RoleWebsiteDeploy = Login + UploadWebsiteData,
        RoleFullAccess = Login + DownloadCertificate + ManageWebsites,
        /// <summary>
        /// RoleAdministrator is 1 + 2 + 4 + 8 = 15; UploadWebsiteData (16) appears only in
        /// RoleWebsiteDeploy (17).
        /// </summary>
        RoleAdministrator = Login + DownloadCertificate + ManageWebsites + ManageApiUsers,
    }
}
