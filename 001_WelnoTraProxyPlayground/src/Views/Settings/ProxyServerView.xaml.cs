/*
 * Fills the URL and group combo boxes when the window loads. The URL list gets one fixed
 * suggestion. The group list gets each distinct, non-blank group name from the saved proxy
 * servers, in the order they are first found.
 */
using WelnoTra.ProxyPlayground.Settings;
using WelnoTra.ProxyPlayground.ViewModels.Settings;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace WelnoTra.ProxyPlayground.Views.Settings
{
    public partial class ProxyServerView : Window
    {
        public ProxyServerView()
        {
            InitializeComponent();
            Loaded += ProxyServerViewLoaded;
        }

        private void ProxyServerViewLoaded(object sender, RoutedEventArgs e)
        {
            AddComboBoxItem(ComboBoxUrl,
                "https://proxy.example/"
                );
            // Distinct uses the default case-sensitive comparison, so "Prod" and "prod" both
            // appear.
            foreach (var group in DataManager.Current.Root.ProxyServers.Select(c => c.Groep).Where(g => !string.IsNullOrWhiteSpace(g)).Distinct())
            {
                AddComboBoxItem(ComboBoxGroep,
                    group
                    );
            }
        }

        /// <summary>
        /// Each string is wrapped in its own ComboBoxItem, and params lets one call add several
        /// values.
        /// </summary>
        private void AddComboBoxItem(ComboBox comboBox, params string[] values)
        {
            foreach (var value in values)
            {
                var item = new ComboBoxItem();
                item.Content = value;
                comboBox.Items.Add(item);
            }
        }
    }
}
