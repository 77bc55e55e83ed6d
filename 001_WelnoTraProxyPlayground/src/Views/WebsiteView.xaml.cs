/*
 * Window code-behind that loads its markup and hooks Loaded to a handler that does nothing.
 */
using WelnoTra.ProxyPlayground.ViewModels;
using System.Windows;

namespace WelnoTra.ProxyPlayground.Views
{
    public partial class WebsiteView : Window
    {
        public WebsiteView()
        {
            InitializeComponent();
            Loaded += ViewLoaded;
        }

        private void ViewLoaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
