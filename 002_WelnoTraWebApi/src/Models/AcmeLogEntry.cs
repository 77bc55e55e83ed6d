using System;

namespace WelnoTra.WebApi.Models
{
    /// <summary>
    /// One line of the certificate-issuance log, for one domain.
    /// </summary>
    public class AcmeLogEntry
    {
        public string Id { get; set; } = "";
        public DateTime Date { get; set; }
        public string Domain { get; set; } = "";
        public string Message { get; set; } = "";
    }
}
