/*
 * Configures Caliburn.Micro: Configure registers the window manager, the event aggregator and one
 * prebuilt AppViewModel in a SimpleContainer and tunes process-wide HTTP connection settings. The
 * framework then resolves services through the overrides, and startup shows AppViewModel as the
 * root window.
 */
using Caliburn.Micro;
using WelnoTra.ProxyPlayground.ViewModels;
using System;
using System.Collections.Generic;
using System.Windows;

namespace WelnoTra.ProxyPlayground;

public class AppBootstrapper : BootstrapperBase
{
    private SimpleContainer _container;

    /// <summary>
    /// Passing true ties the bootstrapper to the running Application's events, which is how
    /// OnStartup below gets called.
    /// </summary>
    public AppBootstrapper()
        : base(true)
    {
        Initialize();
    }

    protected override void Configure()
    {
        _container = new SimpleContainer();

        _container.Singleton<IWindowManager, WindowManager>();
        _container.Singleton<IEventAggregator, EventAggregator>();

        // A single instance, created here, so every resolve returns the same view model.
        _container.RegisterInstance(typeof(AppViewModel), null, new AppViewModel());

        // These settings apply process-wide. They allow up to 20 connections per endpoint, send
        // request bodies without waiting for a 100-Continue reply, and send small packets without
        // Nagle batching.
        System.Net.ServicePointManager.DefaultConnectionLimit = 20;
        System.Net.ServicePointManager.Expect100Continue = false;
        System.Net.ServicePointManager.ReusePort = true;
        System.Net.ServicePointManager.UseNagleAlgorithm = false;
    }

    protected override object GetInstance(Type service, string key)
    {
        var instance = _container.GetInstance(service, key);
        if (instance != null)
        {
            return instance;
        }

        // A null lookup fails loudly instead of handing null to the framework.
        throw new InvalidOperationException("Could not locate any instances.");
    }

    protected override IEnumerable<object> GetAllInstances(Type service)
    {
        return _container.GetAllInstances(service);
    }

    protected override void BuildUp(object instance)
    {
        _container.BuildUp(instance);
    }

    protected override void OnStartup(object sender, StartupEventArgs e)
    {
        // Not awaited, so the root window appears asynchronously.
        DisplayRootViewForAsync<AppViewModel>();
    }
}
