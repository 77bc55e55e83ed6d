using System;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Velopack;
using Velopack.Sources;

namespace WelnoTra.ProxyPlayground;

/// <summary>
/// Updates via Velopack against the public WelnoTra feed. On startup it checks for a new
/// version; if one is available it downloads the package and asks
/// the user whether to restart to apply it. Failures (no network, no install,
/// dev build) are swallowed so the app always starts.
/// </summary>
public static class AppUpdater
{
    public const string UpdateUrl = "https://updates.vendor.example/manager";

    /// <summary>
    /// Lazy so the manager is only built on first use, after Velopack's startup hooks have run.
    /// </summary>
    private static readonly Lazy<UpdateManager> Manager = new(() =>
        new UpdateManager(UpdateUrl));

    /// <summary>True when running from a Velopack install.</summary>
    public static bool IsInstalled
    {
        // Any failure to query the install state counts as not installed.
        get { try { return Manager.Value.IsInstalled; } catch { return false; } }
    }

    /// <summary>Version of the running build: the installed Velopack version, else the assembly version.</summary>
    public static string CurrentVersion
    {
        get
        {
            try
            {
                // Falls through to the assembly version when not installed or when the manager
                // throws.
                if (Manager.Value.IsInstalled && Manager.Value.CurrentVersion is { } v)
                    return v.ToString();
            }
            catch { }

            var asm = typeof(AppUpdater).Assembly;
            var informational = asm.GetCustomAttribute<System.Reflection.AssemblyInformationalVersionAttribute>()?.InformationalVersion;
            if (!string.IsNullOrWhiteSpace(informational))
            {
                // Strips build metadata after '+', e.g. "1.4.2+abc123" becomes "1.4.2"; a '+' at
                // index 0 leaves the string whole.
                var plus = informational.IndexOf('+');
                return plus > 0 ? informational[..plus] : informational;
            }
            return asm.GetName().Version?.ToString() ?? "unknown";
        }
    }

    /// <summary>
    /// Fire-and-forget update check. The restart prompt is shown through
    /// the application's dispatcher.
    /// </summary>
    public static async Task CheckForUpdatesAsync()
    {
        try
        {
            var manager = Manager.Value;
            if (!manager.IsInstalled)
            {
                return; // not installed via Velopack (e.g. a dev/local build)
            }

            var update = await manager.CheckForUpdatesAsync();
            if (update is null)
            {
                return; // already on the latest version
            }

            // Downloads fully before asking, so a "Yes" can restart without further waiting.
            await manager.DownloadUpdatesAsync(update);

            // Continuations may resume off the UI thread, so the dialog is marshalled to the
            // dispatcher.
            var result = await Application.Current.Dispatcher.InvokeAsync(() =>
                MessageBox.Show(
                    $"WelnoTra Manager {update.TargetFullRelease.Version} has been downloaded.\n\nRestart now to install it?",
                    "Update available",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question));

            if (result == MessageBoxResult.Yes)
            {
                // Exits the process; nothing after this call runs when it succeeds.
                manager.ApplyUpdatesAndRestart(update);
            }
        }
        catch
        {
            // Never block startup on an update check failure.
        }
    }
}
