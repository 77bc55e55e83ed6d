/*
 * Window for the list of proxy servers, with its view model held in DataContext. Double-clicking
 * the grid calls the view model's Select.
 */
using WelnoTra.ProxyPlayground.ViewModels.Settings;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace WelnoTra.ProxyPlayground.Views.Settings
{
    public partial class ProxyServersView : Window
    {
        public ProxyServersViewModel ViewModel
        {
            // This returns null when DataContext holds any other type.
            get => DataContext as ProxyServersViewModel;
            set => DataContext = value;
        }

        public ProxyServersView()
        {
            InitializeComponent();
        }

        private void ConnectionDataGridMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ViewModel.Select();
        }
    }
}
