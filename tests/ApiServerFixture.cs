/*
 * Starts the API server for xUnit tests and hands out clients for it. InitializeAsync starts the
 * app and then reads its bound address into Url, so Client only works after xUnit has run
 * InitializeAsync; DisposeAsync stops the app. The server's key and each client's key are both
 * Username followed by a password, so they match only with the default password.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;
using WelnoTra.Stubs;
using WelnoTra.ProxyPlayground.Settings;
using WelnoTra.WebApi;
using Xunit;

namespace WelnoTra.Tests;

/// <summary>
/// The stand-in API server on a free port of 127.0.0.1, requiring the connection's key.
/// </summary>
public class ApiServerFixture : IAsyncLifetime
{
    public const string Username = "manager";
    public const string Password = "secret";

    private WebApplication _app;

    public string Url { get; private set; }

    public async Task InitializeAsync()
    {
        // Port 0 lets the system choose a free port; the key given here is "managersecret".
        _app = ApiServer.Create(["--urls", "http://127.0.0.1:0", "--ApiKey", Username + Password, "--Logging:LogLevel:Default", "Warning"]);
        await _app.StartAsync();
        // Read after StartAsync, once the chosen port is known.
        Url = AddressOf(_app);
    }

    public async Task DisposeAsync() => await _app.DisposeAsync();

    internal static string AddressOf(WebApplication app) =>
        app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();

    /// <summary>
    /// The client as the view models make it from a saved connection.
    /// </summary>
    public WelnoTraApiClient Client(string password = Password)
    {
        var settings = new ProxyServer { Omschrijving = "test", Url = Url, Username = Username, Password = password };
        return new WelnoTraApiClient(new WelnoTraApiOptions
        {
            ApiBaseUrl = settings.Url,
            ApiKey = settings.Username + settings.Password
        });
    }
}
