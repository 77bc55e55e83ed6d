/*
 * Binds to itself to show the running version, and the update feed URL for installed builds.
 */
using System.Windows.Controls;

namespace WelnoTra.ProxyPlayground.Views;

public partial class AppVersion : UserControl
{
    public string Version { get; set; }
    public string Location { get; set; }

    public AppVersion()
    {
        InitializeComponent();

        Version = "Version: " + AppUpdater.CurrentVersion;
        Location = AppUpdater.IsInstalled ? AppUpdater.UpdateUrl : "local build";

        // Assigned last because the properties raise no change notifications.
        DataContext = this;
    }
}
