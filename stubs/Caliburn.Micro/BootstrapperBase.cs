// Stand-in for the WPF part of Caliburn.Micro (the package Caliburn.Micro), which no registry here
// serves. Only the members the manager calls, written from its callers; Caliburn.Micro.Core stays
// the real package.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Caliburn.Micro
{
    /// <summary>
    /// Joins the application to the container and shows the root view model.
    /// </summary>
    public abstract class BootstrapperBase
    {
        private readonly bool _useApplication;
        private bool _isInitialized;

        protected BootstrapperBase(bool useApplication = true)
        {
            _useApplication = useApplication;
        }

        public void Initialize()
        {
            if (_isInitialized)
            {
                return;
            }

            _isInitialized = true;
            PlatformProvider.Current = new XamlPlatformProvider();
            IoC.GetInstance = GetInstance;
            IoC.GetAllInstances = GetAllInstances;
            IoC.BuildUp = BuildUp;
            // Named buttons anywhere in the application call their view model's method.
            EventManager.RegisterClassHandler(typeof(Button), FrameworkElement.LoadedEvent, new RoutedEventHandler(View.BindGuard));
            EventManager.RegisterClassHandler(typeof(Button), ButtonBase.ClickEvent, new RoutedEventHandler(View.InvokeAction));

            Configure();

            if (_useApplication && Application.Current != null)
            {
                Application.Current.Startup += OnStartup;
            }
        }

        protected virtual void Configure()
        {
        }

        protected virtual object GetInstance(Type service, string key)
        {
            return Activator.CreateInstance(service);
        }

        protected virtual IEnumerable<object> GetAllInstances(Type service)
        {
            return new[] { Activator.CreateInstance(service) };
        }

        protected virtual void BuildUp(object instance)
        {
        }

        protected virtual void OnStartup(object sender, StartupEventArgs e)
        {
        }

        /// <summary>
        /// Shows the view of the view model as the main window and activates the view model;
        /// closing the window deactivates it with close.
        /// </summary>
        protected async Task DisplayRootViewForAsync<TViewModel>()
        {
            var rootModel = IoC.GetInstance(typeof(TViewModel), null);
            var window = WindowManager.CreateWindow(rootModel, null, null);
            Application.Current.MainWindow = window;
            window.Closed += async (_, _) => await ScreenExtensions.TryDeactivateAsync(rootModel, true);
            await ScreenExtensions.TryActivateAsync(rootModel, CancellationToken.None);
            window.Show();
        }
    }
}
