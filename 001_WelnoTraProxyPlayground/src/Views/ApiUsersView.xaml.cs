/*
 * Code-behind that exposes the DataContext as the API users view model and forwards grid
 * double-clicks to it.
 */
using WelnoTra.ProxyPlayground.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WelnoTra.ProxyPlayground.Views;

public partial class ApiUsersView : UserControl
{
    public ApiUsersViewModel ViewModel
    {
        get { return DataContext as ApiUsersViewModel; }
        set { DataContext = value; }
    }

    public ApiUsersView()
    {
        InitializeComponent();
    }

    private void ConnectionDataGridMouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        // Passes null, so Edit receives no row from the click.
        ViewModel.Edit(null);
    }
}
