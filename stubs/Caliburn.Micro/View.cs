// Stand-in for the WPF part of Caliburn.Micro (the package Caliburn.Micro): view location, the
// View.Model attached property and the button conventions the manager's views rely on.
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace Caliburn.Micro
{
    public static class View
    {
        /// <summary>
        /// Set on a ContentControl, shows the view of the view model it is given.
        /// </summary>
        public static readonly DependencyProperty ModelProperty = DependencyProperty.RegisterAttached(
            "Model", typeof(object), typeof(View), new PropertyMetadata(null, OnModelChanged));

        public static void SetModel(DependencyObject d, object value) => d.SetValue(ModelProperty, value);

        public static object GetModel(DependencyObject d) => d.GetValue(ModelProperty);

        private static void OnModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ContentControl host)
            {
                host.Content = e.NewValue == null ? null : Create(e.NewValue, null);
            }
        }

        /// <summary>
        /// The view of a view model, found by name in the view model's assembly
        /// (…ViewModels.XViewModel gives …Views.XView), with the view model as its DataContext and
        /// attached to it.
        /// </summary>
        internal static UIElement Create(object viewModel, object context)
        {
            var modelType = viewModel.GetType();
            var viewName = modelType.FullName.Replace(".ViewModels.", ".Views.");
            viewName = viewName.Substring(0, viewName.Length - "Model".Length);
            var viewType = modelType.Assembly.GetType(viewName)
                           ?? throw new InvalidOperationException("No view found for " + modelType.FullName + ": " + viewName);

            var view = (FrameworkElement)Activator.CreateInstance(viewType);
            view.DataContext = viewModel;
            (viewModel as IViewAware)?.AttachView(view, context);
            return view;
        }

        /// <summary>
        /// A named button calls the public method of its name on the nearest DataContext up the
        /// element tree that has one; a parameter gets its default when optional, else the
        /// button's DataContext. A returned Task is not waited on.
        /// </summary>
        internal static void InvokeAction(object sender, RoutedEventArgs e)
        {
            var button = (Button)sender;
            var (target, method) = FindAction(button);
            if (method == null)
            {
                return;
            }

            var arguments = method.GetParameters()
                .Select(p => p.IsOptional ? p.DefaultValue : button.DataContext)
                .ToArray();
            method.Invoke(target, arguments);
        }

        /// <summary>
        /// The button is enabled only while the target's Can&lt;Name&gt; property, where there is one, is true.
        /// </summary>
        internal static void BindGuard(object sender, RoutedEventArgs e)
        {
            var button = (Button)sender;
            var (target, method) = FindAction(button);
            var guard = method == null ? null : target.GetType().GetProperty("Can" + button.Name);
            if (guard != null)
            {
                button.SetBinding(UIElement.IsEnabledProperty, new Binding(guard.Name) { Source = target });
            }
        }

        private static (object Target, MethodInfo Method) FindAction(Button button)
        {
            if (string.IsNullOrEmpty(button.Name))
            {
                return (null, null);
            }

            for (DependencyObject element = button; element != null; element = Parent(element))
            {
                var target = (element as FrameworkElement)?.DataContext;
                var method = target?.GetType().GetMethod(button.Name, BindingFlags.Public | BindingFlags.Instance);
                if (method != null)
                {
                    return (target, method);
                }
            }

            return (null, null);
        }

        private static DependencyObject Parent(DependencyObject element)
        {
            return (element is Visual ? VisualTreeHelper.GetParent(element) : null) ?? LogicalTreeHelper.GetParent(element);
        }
    }
}
