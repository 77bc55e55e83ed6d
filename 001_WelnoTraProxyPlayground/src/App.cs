/*
 * Hosts the WPF entry point: Main runs Velopack's startup handling before creating App, whose
 * constructor hooks both the dispatcher and AppDomain exception events, and OnStartup then starts
 * an update check without waiting for it. Unhandled exceptions end up in one error message box
 * that lists the exception's message and the message of each inner exception below it.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using Velopack;
using Velopack.Sources;

namespace WelnoTra.ProxyPlayground;

public partial class App : Application
{
    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        // The returned task is discarded, so startup goes on while the check runs; the check
        // catches its own failures.
        _ = AppUpdater.CheckForUpdatesAsync();
    }

    public App()
    {
        InitializeComponent();
        // Reports exceptions from any thread.
        AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
        // Reports exceptions from the UI thread.
        DispatcherUnhandledException += App_DispatcherUnhandledException;
    }

    private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
    {
        // Skips exceptions that an earlier handler has already dealt with, so no second dialog
        // appears.
        if (e.Handled)
        {
            return;
        }

        ShowException("Unhandled exception", e.Exception);
        // Marking the exception handled keeps the application running after the dialog closes.
        e.Handled = true;
    }

    private void Dispatcher_UnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
    {
        if (e.Handled)
        {
            return;
        }

        ShowException("Unhandled exception", e.Exception);
        e.Handled = true;
    }

    private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
        // ExceptionObject can be any object, so only real Exceptions get a dialog.
        if (e.ExceptionObject is not Exception)
        {
            return;
        }

        ShowException("Unhandled exception in appdomain", e.ExceptionObject as Exception);
    }

    public static void ShowException(string title, Exception? exception)
    {
        var sb = new System.Text.StringBuilder();

        AddExceptionToStringBuilder(sb, exception);

        MessageBox.Show(sb.ToString(), title, MessageBoxButton.OK, MessageBoxImage.Error);
    }

    /// <summary>
    /// Each inner exception adds one asterisk to the prefix. For example, outer "A" holding inner
    /// "B" gives the lines " A" and "* B".
    /// </summary>
    private static void AddExceptionToStringBuilder(System.Text.StringBuilder sb, Exception? exception, string prefix = "")
    {
        sb.Append($"{prefix} {exception.Message}");
        sb.AppendLine();

        if (exception.InnerException != null)
        {
            AddExceptionToStringBuilder(sb, exception.InnerException, prefix + "*");
        }
    }

    /// <summary>
    /// WPF needs the UI thread to be single-threaded apartment.
    /// </summary>
    [STAThread]
    public static void Main(string[] args)
    {
        // Velopack's startup handling must run before any WPF object is created.
        VelopackApp.Build().Run();
        var app = new App();
        app.Run();
    }
}
