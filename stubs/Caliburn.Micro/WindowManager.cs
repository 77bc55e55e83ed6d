// Stand-in for the WPF part of Caliburn.Micro (the package Caliburn.Micro): the window manager.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;

namespace Caliburn.Micro
{
    public interface IWindowManager
    {
        Task<bool?> ShowDialogAsync(object rootModel, object context = null, IDictionary<string, object> settings = null);
    }

    public class WindowManager : IWindowManager
    {
        /// <summary>
        /// Windows shown modally; only these take a DialogResult when their view model closes.
        /// </summary>
        internal static readonly HashSet<Window> Dialogs = new();

        /// <summary>
        /// Shows the view of the view model as a modal window: the view model is activated before
        /// the window shows and deactivated with close after it closes.
        /// </summary>
        public async Task<bool?> ShowDialogAsync(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            var window = CreateWindow(rootModel, context, settings);
            await ScreenExtensions.TryActivateAsync(rootModel, CancellationToken.None);

            Dialogs.Add(window);
            bool? result;
            try
            {
                result = window.ShowDialog();
            }
            finally
            {
                Dialogs.Remove(window);
            }

            await ScreenExtensions.TryDeactivateAsync(rootModel, true);
            return result;
        }

        /// <summary>
        /// The view of the view model in a window, its title following DisplayName and each
        /// settings entry set on the window property it names.
        /// </summary>
        internal static Window CreateWindow(object rootModel, object context, IDictionary<string, object> settings)
        {
            var view = View.Create(rootModel, context);
            var window = view as Window ?? new Window { Content = view, SizeToContent = SizeToContent.WidthAndHeight };
            if (rootModel is IHaveDisplayName)
            {
                window.SetBinding(Window.TitleProperty, new Binding(nameof(IHaveDisplayName.DisplayName)) { Source = rootModel });
            }

            foreach (var setting in settings ?? new Dictionary<string, object>())
            {
                window.GetType().GetProperty(setting.Key)?.SetValue(window, setting.Value);
            }

            return window;
        }
    }
}
