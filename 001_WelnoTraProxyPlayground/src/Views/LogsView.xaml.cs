/*
 * Code-behind for a user control that only loads its XAML content.
 */
using System.Windows.Controls;

namespace WelnoTra.ProxyPlayground.Views;

public partial class LogsView : UserControl
{
    public LogsView()
    {
        InitializeComponent();
    }
}
