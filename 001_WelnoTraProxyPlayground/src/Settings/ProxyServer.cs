/*
 * Settings entry for one proxy server: its URL and credentials are added to the shared Enabled,
 * group, description and comments fields, with change notification on each property.
 */
namespace WelnoTra.ProxyPlayground.Settings
{
    public class ProxyServer : EtradeBase<ProxyServer>
    {
        private string _url;
        public string Url
        {
            get { return _url; }
            set
            {
                _url = value;
                NotifyOfPropertyChange("Url");
            }
        }

        private string _username;
        public string Username
        {
            get { return _username; }
            set
            {
                _username = value;
                NotifyOfPropertyChange("Username");
            }
        }

        private string _password;
        public string Password
        {
            get { return _password; }
            set
            {
                _password = value;
                NotifyOfPropertyChange("Password");
            }
        }

        /// <summary>
        /// Default Class Constructor
        /// </summary>
        public ProxyServer()
        {
            // New entries start enabled. When a saved entry has no Enabled element,
            // deserialization also leaves it true.
            Enabled = true;
        }

        public override ProxyServer Clone()
        {
            // A member-by-member copy. All the fields declared here are strings or a bool, so
            // editing the copy does not change the original's values.
            return (ProxyServer)MemberwiseClone();
        }

        public override bool IsValid()
        {
            // The non-short-circuit & evaluates every check. The result is true only when both
            // Omschrijving and Url contain more than whitespace.
            return (base.IsValid() & !string.IsNullOrWhiteSpace(Omschrijving) & !string.IsNullOrWhiteSpace(Url));
        }
    }
}
