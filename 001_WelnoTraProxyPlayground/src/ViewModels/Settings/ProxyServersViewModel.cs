/*
 * Manages the list of proxy servers held by DataManager.Current.Root and offers new, edit, copy,
 * delete and select actions, whose Can guards follow SelectedProxyServer. New and Copy create
 * objects outside the list, edit them through Edit and add them only when the dialog returns OK.
 * Edit on an entry already in the list works on a clone and swaps it in on OK. The settings are
 * saved when the screen deactivates.
 */
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using WelnoTra.ProxyPlayground.Settings;

namespace WelnoTra.ProxyPlayground.ViewModels.Settings;

public class ProxyServersViewModel : Screen
{
    private ProxyServer _selectedProxyServer;

    public override string DisplayName
    {
        get => "Verbindingen";
        set { }
    }

    public ObservableCollection<ProxyServer> ProxyServers { get; set; }

    public ProxyServer SelectedProxyServer
    {
        get => _selectedProxyServer;
        set
        {
            // Returning early on an equal value means the four guard notifications are raised only
            // when the selection really changes.
            if (Equals(value, _selectedProxyServer))
            {
                return;
            }

            _selectedProxyServer = value;
            NotifyOfPropertyChange();
            NotifyOfPropertyChange(() => CanEdit);
            NotifyOfPropertyChange(() => CanCopy);
            NotifyOfPropertyChange(() => CanDelete);
            NotifyOfPropertyChange(() => CanSelect);
        }
    }

    public ProxyServersViewModel()
    {
        // Uses the collection held by the data root itself, so adds, replacements and removals
        // made here change the data that Save later writes.
        ProxyServers = DataManager.Current.Root.ProxyServers;
    }

    public async void New()
    {
        var proxyServer = new ProxyServer();

        var save = await Edit(proxyServer);
        if (save)
        {
            ProxyServers.Add(proxyServer);
        }
    }

    /// <summary>
    /// Returns true only when the dialog closed with OK; a null dialog result counts as cancel.
    /// </summary>
    public async Task<bool> Edit(ProxyServer proxyServer = null)
    {
        proxyServer = proxyServer ?? SelectedProxyServer;
        if (proxyServer == null)
        {
            return false;
        }

        // An entry of the list is edited on a clone that takes its place on OK, so a cancelled
        // edit keeps none of the changes typed. New and copied entries are edited in place.
        var index = ProxyServers.IndexOf(proxyServer);
        var edited = index >= 0 ? proxyServer.Clone() : proxyServer;
        var proxyServerVm = new ProxyServerViewModel(edited);

        var wm = IoC.Get<IWindowManager>();
        var result = await wm.ShowDialogAsync(proxyServerVm);
        if (result.GetValueOrDefault())
        {
            if (index >= 0)
            {
                ProxyServers[index] = edited;
                // Reselects the clone, because the object that was selected before has just been
                // taken out of the list.
                SelectedProxyServer = edited;
            }
            return true;
        }

        return false;
    }

    public bool CanEdit => SelectedProxyServer != null;

    public async Task<bool> Copy()
    {
        var proxyServer = SelectedProxyServer;
        if (proxyServer == null)
        {
            return false;
        }

        // The copy is not in the list yet, so Edit changes it in place, and it is added only on
        // OK.
        var copy = proxyServer.Clone();
        var save = await Edit(copy);
        if (save)
        {
            ProxyServers.Add(copy);
        }
        else
        {
            return false;
        }

        return true;
    }

    public bool CanCopy => SelectedProxyServer != null;

    public void Delete()
    {
        var proxyServer = SelectedProxyServer;
        if (proxyServer != null)
        {
            ProxyServers.Remove(proxyServer);
        }
    }

    public bool CanDelete => SelectedProxyServer != null;

    public async void Select()
    {
        await TryCloseAsync(true);
    }

    public bool CanSelect => SelectedProxyServer != null;

    /// <summary>
    /// Saves on every deactivation, whether or not the screen is closing, before handing over to
    /// the base screen.
    /// </summary>
    protected override async Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
    {
        DataManager.Current.Save();

        await base.OnDeactivateAsync(close, cancellationToken);
    }
}
