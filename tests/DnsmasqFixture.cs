/*
 * Starts a private dnsmasq process for the resolver tests, waits until it answers, and kills it
 * when the test class is done. InitializeAsync polls with DnsClient's LookupClient, because
 * Process.Start returns before dnsmasq is listening.
 */
using System.Diagnostics;
using System.Net;
using DnsClient;
using Xunit;

namespace WelnoTra.Tests;

/// <summary>
/// A dnsmasq (Debian's dnsmasq-base) on a loopback address at port 53, answering only the names
/// defined here under the reserved .test domain; other names of welnotra.test get NXDOMAIN.
/// </summary>
public class DnsmasqFixture : IAsyncLifetime
{
    /// <summary>
    /// Tests reach dnsmasq only through this address on port 53.
    /// </summary>
    public static readonly IPAddress Address = IPAddress.Parse("127.0.0.77");

    private Process _process;

    public async Task InitializeAsync()
    {
        // Config file, hosts file and upstream servers are switched off so only the records below
        // are served, and --local keeps other welnotra.test names from being forwarded.
        _process = Process.Start(new ProcessStartInfo("/usr/sbin/dnsmasq",
        [
            "--keep-in-foreground", "--conf-file=/dev/null", "--no-resolv", "--no-hosts", "--pid-file=",
            "--listen-address=" + Address, "--bind-interfaces", "--port=53", "--local-ttl=300",
            "--local=/welnotra.test/",
            "--host-record=proxy1.welnotra.test,192.0.2.10,2001:db8::10",
            "--host-record=www.welnotra.test,192.0.2.10,2001:db8::10",
            "--host-record=elsewhere.welnotra.test,198.51.100.7",
            "--address=/wild.welnotra.test/192.0.2.10",
            "--address=/wild.welnotra.test/2001:db8::10",
        ]) { RedirectStandardError = true, RedirectStandardOutput = true });

        // No cache and no retries, so each attempt is a fresh query that fails within 200 ms.
        var client = new LookupClient(new LookupClientOptions(new IPEndPoint(Address, 53)) { UseCache = false, Timeout = TimeSpan.FromMilliseconds(200), Retries = 0 });
        // At most 50 attempts of up to 300 ms each, about 15 seconds, stopping early if dnsmasq
        // exits.
        for (var attempt = 0; attempt < 50 && !_process.HasExited; attempt++)
        {
            try
            {
                if ((await client.QueryAsync("proxy1.welnotra.test", QueryType.A)).Answers.Count > 0)
                {
                    return;
                }
            }
            catch (DnsResponseException)
            {
            }
            await Task.Delay(100);
        }

        // Standard error is read only after an exit; a process still running just gets "no
        // answer".
        var output = _process.HasExited ? await _process.StandardError.ReadToEndAsync() : "no answer";
        throw new InvalidOperationException("dnsmasq did not start: " + output);
    }

    public Task DisposeAsync()
    {
        // The process is null if InitializeAsync threw before Process.Start returned.
        _process?.Kill();
        _process?.Dispose();
        return Task.CompletedTask;
    }
}
