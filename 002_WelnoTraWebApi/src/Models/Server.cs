using System;

namespace WelnoTra.WebApi.Models
{
    /// <summary>
    /// A machine of the proxy cluster; Services says what it runs.
    /// </summary>
    public class Server
    {
        public string Id { get; set; } = "";
        public string Name { get; set; } = "";
        public string Hostname { get; set; } = "";
        public ServerServices Services { get; set; }

        #region Clone...

        /// <summary>
        /// Shallow copy; all fields are strings or an enum, so the clone shares nothing mutable.
        /// </summary>
        public Server Clone()
        {
            return (Server)MemberwiseClone();
        }

        #endregion
    }
}
