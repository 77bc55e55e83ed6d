/*
 * Hosts the main window's tabs for one connected proxy server. Connect shows a dialog to pick a
 * server, stores a clone of it with Enabled switched off as ConnectedServer, and opens the
 * Websites tab. Each Open action builds a tab view model on its own clone of that server and
 * activates it through the conductor. Every Can guard depends only on ConnectedServer, so its
 * setter re-raises them together and the Open actions become available once a connect succeeds.
 */
using Caliburn.Micro;
using WelnoTra.ProxyPlayground.Settings;
using WelnoTra.ProxyPlayground.ViewModels.Settings;
using System.Windows;

namespace WelnoTra.ProxyPlayground.ViewModels
{
    /// <summary>
    /// With AllActive every activated tab stays active alongside the others, and SelectedTab only
    /// records which one is in front.
    /// </summary>
    public class AppViewModel : Conductor<TabBaseViewModel>.Collection.AllActive
    {
        private TabBaseViewModel _selectedTab;
        private ProxyServer _connectedServer;

        /// <summary>
        /// The getter returns the fixed title whatever is assigned; a set value still reaches the
        /// base property.
        /// </summary>
        public override string DisplayName
        {
            get => "WelnoTra manager";
            set => base.DisplayName = value;
        }

        public TabBaseViewModel SelectedTab
        {
            get => _selectedTab;
            set
            {
                _selectedTab = value;
                NotifyOfPropertyChange(() => SelectedTab);
            }
        }

        public ProxyServer ConnectedServer
        {
            get => _connectedServer;
            private set
            {
                _connectedServer = value;
                NotifyOfPropertyChange(nameof(ConnectedServer));
                NotifyOfPropertyChange(() => ConnectedServerName);
                NotifyOfPropertyChange(() => CanOpenWebsites);
                NotifyOfPropertyChange(() => CanOpenUsers);
                NotifyOfPropertyChange(() => CanOpenServers);
                NotifyOfPropertyChange(() => CanOpenAcmeAccounts);
                NotifyOfPropertyChange(() => CanOpenLogs);
                NotifyOfPropertyChange(() => CanOpenAcmeLogs);
            }
        }

        public string ConnectedServerName => ConnectedServer?.Omschrijving ?? "- not connected -";

        public async void Connect()
        {
            var vm = new ProxyServersViewModel();

            dynamic settings = new System.Dynamic.ExpandoObject();
            settings.SizeToContent = SizeToContent.WidthAndHeight;
            IWindowManager manager = IoC.Get<IWindowManager>();

            var dialogResult = manager.ShowDialogAsync(vm, null, settings);

            // The dialog result is a nullable bool, so comparing with true ends the connect both
            // when it is cancelled (false) and when it is closed without a result (null).
            if (await dialogResult != true)
                return;

            var server = vm.SelectedProxyServer;
            if (server == null)
                return;

            var proxyServer = server.Clone();
            // ConnectedServer's setter then enables the Open actions, which OpenWebsites below
            // relies on because it clones ConnectedServer.
            proxyServer.Enabled = false;

            ConnectedServer = proxyServer;
            OpenWebsites();
        }

        /// <summary>
        /// ActivateItemAsync adds the tab to the conductor's items if it is new; setting
        /// SelectedTab afterwards brings it to the front.
        /// </summary>
        private async Task OpenTab(TabBaseViewModel vm)
        {
            await ActivateItemAsync(vm);
            SelectedTab = vm;
        }

        /// <summary>
        /// Each call creates a fresh tab, so repeated calls open several tabs of the same kind; the
        /// matching Can guard keeps the action disabled while ConnectedServer is null.
        /// </summary>
        public async void OpenWebsites() => await OpenTab(new WebsitesViewModel(ConnectedServer.Clone()));
        public bool CanOpenWebsites => ConnectedServer != null;

        public async void OpenUsers() => await OpenTab(new ApiUsersViewModel(ConnectedServer.Clone()));
        public bool CanOpenUsers => ConnectedServer != null;

        public async void OpenServers() => await OpenTab(new ServersViewModel(ConnectedServer.Clone()));
        public bool CanOpenServers => ConnectedServer != null;

        public async void OpenAcmeAccounts() => await OpenTab(new AcmeAccountsViewModel(ConnectedServer.Clone()));
        public bool CanOpenAcmeAccounts => ConnectedServer != null;

        public async void OpenLogs() => await OpenTab(new LogsViewModel(ConnectedServer.Clone()));
        public bool CanOpenLogs => ConnectedServer != null;

        public async void OpenAcmeLogs() => await OpenTab(new AcmeLogsViewModel(ConnectedServer.Clone()));
        public bool CanOpenAcmeLogs => ConnectedServer != null;

        public async void OpenSettingsFile() => System.Diagnostics.Process.Start("notepad.exe", DataManager.Current.SettingsFullname);

        /// <summary>
        /// Closing deactivates the tab with close set to true and removes it; LogsViewModel cancels
        /// its stream reader on exactly this close.
        /// </summary>
        public async void CloseItem(TabBaseViewModel vm)
        {
            await DeactivateItemAsync(vm, true);
        }

        protected override async Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {
            await base.OnDeactivateAsync(close, cancellationToken);
        }

    }
}
