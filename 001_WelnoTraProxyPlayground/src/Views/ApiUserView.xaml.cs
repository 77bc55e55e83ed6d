/*
 * Code-behind for a window that loads its XAML and subscribes to its Loaded event.
 */
using System.Windows;

namespace WelnoTra.ProxyPlayground.Views;

public partial class ApiUserView : Window
{
    public ApiUserView()
    {
        InitializeComponent();

        Loaded += ViewLoaded;
    }

    private void ViewLoaded(object sender, RoutedEventArgs e)
    {

    }
}
