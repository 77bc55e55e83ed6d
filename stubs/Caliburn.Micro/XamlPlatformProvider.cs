// Stand-in for the WPF part of Caliburn.Micro (the package Caliburn.Micro): the platform provider
// that runs work on the WPF Dispatcher and closes views.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace Caliburn.Micro
{
    /// <summary>
    /// Runs actions on the current WPF Application's dispatcher, calls a handler once on a view's
    /// Loaded or LayoutUpdated, and closes a view model through its conductor or its views'
    /// windows.
    /// </summary>
    public class XamlPlatformProvider : IPlatformProvider
    {
        public bool InDesignMode => DesignerProperties.GetIsInDesignMode(new DependencyObject());

        public bool PropertyChangeNotificationsOnUIThread => true;

        private static System.Windows.Threading.Dispatcher Dispatcher => Application.Current.Dispatcher;

        public void BeginOnUIThread(Action action) => Dispatcher.BeginInvoke(action);

        public Task OnUIThreadAsync(Func<Task> action) => Dispatcher.InvokeAsync(action).Task.Unwrap();

        public void OnUIThread(Action action)
        {
            if (Dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                Dispatcher.Invoke(action);
            }
        }

        /// <summary>
        /// This stub returns any view unchanged, unlike Caliburn.Micro, which unwraps a view it
        /// generated itself.
        /// </summary>
        public object GetFirstNonGeneratedView(object view) => view;

        public void ExecuteOnFirstLoad(object view, Action<object> handler)
        {
            if (view is not FrameworkElement element)
            {
                return;
            }

            if (element.IsLoaded)
            {
                handler(element);
                return;
            }

            RoutedEventHandler loaded = null;
            loaded = (_, _) =>
            {
                element.Loaded -= loaded;
                handler(element);
            };
            element.Loaded += loaded;
        }

        public void ExecuteOnLayoutUpdated(object view, Action<object> handler)
        {
            if (view is not FrameworkElement element)
            {
                return;
            }

            EventHandler updated = null;
            updated = (_, _) =>
            {
                element.LayoutUpdated -= updated;
                handler(element);
            };
            element.LayoutUpdated += updated;
        }

        /// <summary>
        /// A conducted view model is closed by its conductor; otherwise its window closes, taking
        /// the result as DialogResult when it is shown as a dialog.
        /// </summary>
        public Func<CancellationToken, Task> GetViewCloseAction(object viewModel, ICollection<object> views, bool? dialogResult)
        {
            return async cancellationToken =>
            {
                if (viewModel is IChild { Parent: IConductor conductor })
                {
                    await conductor.CloseItemAsync(viewModel, cancellationToken);
                    return;
                }

                foreach (var window in views.OfType<DependencyObject>().Select(Window.GetWindow).Where(w => w != null).Distinct().ToList())
                {
                    if (dialogResult != null && WindowManager.Dialogs.Contains(window))
                    {
                        window.DialogResult = dialogResult;
                    }
                    else
                    {
                        window.Close();
                    }
                }
            };
        }
    }
}
