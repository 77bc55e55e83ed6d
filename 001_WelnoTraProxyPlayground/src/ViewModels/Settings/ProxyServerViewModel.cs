/*
 * Runs a dialog for editing one proxy server. It listens to the server's property changes to
 * refresh CanOk, closes with true only while the server reports itself valid, and closes with
 * false on cancel.
 */
using Caliburn.Micro;
using WelnoTra.ProxyPlayground.Settings;
using WelnoTra.ProxyPlayground.Tools;
using System;

namespace WelnoTra.ProxyPlayground.ViewModels.Settings;

public class ProxyServerViewModel : Screen
{
    private ProxyServer _proxyServer;

    public override string DisplayName
    {
        get => "Proxy instellingen";
        set { }
    }

    public ProxyServer ProxyServer
    {
        get => _proxyServer;
        set
        {
            // The old server is unhooked before the swap, so an object that has been replaced no
            // longer refreshes CanOk for this dialog.
            if (_proxyServer != null)
            {
                _proxyServer.PropertyChanged -= ProxyServerPropertyChanged;
            }

            _proxyServer = value;

            NotifyOfPropertyChange();
            if (_proxyServer != null)
            {
                _proxyServer.PropertyChanged += ProxyServerPropertyChanged;
            }
        }
    }

    public ProxyServerViewModel(ProxyServer proxyServer)
    {
        ProxyServer = proxyServer;
    }

    private void ProxyServerPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        NotifyOfPropertyChange(() => CanOk);
    }

    public async void Ok()
    {
        if (!CanOk)
        {
            return;
        }

        await TryCloseAsync(true);
    }

    /// <summary>
    /// Re-evaluated each time the bound server raises PropertyChanged, so the OK action follows the
    /// server's validity as fields are typed.
    /// </summary>
    public bool CanOk => ProxyServer.IsValid();

    public async void Cancel()
    {
        await TryCloseAsync(false);
    }
}
