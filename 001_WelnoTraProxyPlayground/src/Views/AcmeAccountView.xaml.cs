/*
 * Code-behind for a window that only loads its XAML content.
 */
using System.Windows;

namespace WelnoTra.ProxyPlayground.Views;

public partial class AcmeAccountView : Window
{
    public AcmeAccountView()
    {
        InitializeComponent();
    }
}
