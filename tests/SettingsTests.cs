/*
 * Tests the settings view models: ProxyServerViewModel's CanOk follows the wrapped ProxyServer's
 * validity and raises PropertyChanged as it changes, and ServerViewModel maps two boolean switches
 * onto the ServerServices flags.
 */
using WelnoTra.ProxyPlayground.Settings;
using WelnoTra.ProxyPlayground.ViewModels;
using WelnoTra.ProxyPlayground.ViewModels.Settings;
using WelnoTra.WebApi;
using WelnoTra.WebApi.Models;
using Xunit;

namespace WelnoTra.Tests;

public class SettingsTests
{
    [Fact]
    public void ConnectionIsValidWithADescriptionAndAUrl()
    {
        var proxyServer = new ProxyServer();
        var vm = new ProxyServerViewModel(proxyServer);
        var guardChanges = 0;
        // Counts only notifications for CanOk.
        vm.PropertyChanged += (_, e) => guardChanges += e.PropertyName == nameof(vm.CanOk) ? 1 : 0;

        Assert.False(vm.CanOk);
        proxyServer.Omschrijving = "localhost";
        Assert.False(vm.CanOk);
        proxyServer.Url = "  ";
        Assert.False(proxyServer.IsValid());
        proxyServer.Url = "http://localhost/";
        Assert.True(vm.CanOk);
        proxyServer.Omschrijving = "";
        Assert.False(proxyServer.IsValid());
        // Four entity changes give four notifications, including those where CanOk stays false.
        Assert.Equal(4, guardChanges);
    }

    [Fact]
    public void ServiceSwitchesKeepTheOtherService()
    {
        var vm = new ServerViewModel(new Server { Services = ServerServices.LetsEncrypt });
        // Each switch sets or clears only its own flag and leaves the other one as it was.
        vm.ServiceProxy = true;
        Assert.Equal(ServerServices.Proxy | ServerServices.LetsEncrypt, vm.Entity.Services);
        vm.ServiceLetsEncrypt = false;
        Assert.Equal(ServerServices.Proxy, vm.Entity.Services);
        Assert.True(vm.ServiceProxy);
        vm.ServiceProxy = false;
        Assert.Equal(ServerServices.None, vm.Entity.Services);
    }
}
