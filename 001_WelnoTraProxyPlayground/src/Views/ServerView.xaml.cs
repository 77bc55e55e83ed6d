/*
 * Code-behind for a window that only loads its XAML content.
 */
using System.Windows;
using System.Windows.Controls;

namespace WelnoTra.ProxyPlayground.Views;

public partial class ServerView : Window
{
    public ServerView()
    {
        InitializeComponent();
    }
}
