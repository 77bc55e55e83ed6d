/*
 * Top-level object written to and read from the settings file. It holds the list of proxy servers.
 */
using System;
using System.Collections.ObjectModel;

namespace WelnoTra.ProxyPlayground.Settings
{
    [Serializable]
    public class DataRoot
    {
        private ObservableCollection<ProxyServer> _proxyServers;
        public ObservableCollection<ProxyServer> ProxyServers
        {
            // Created on first read, so the getter never returns null, even when the file had no
            // list or null was assigned.
            get { return _proxyServers ?? (_proxyServers = new ObservableCollection<ProxyServer>()); }
            set { _proxyServers = value; }
        }
    }
}
