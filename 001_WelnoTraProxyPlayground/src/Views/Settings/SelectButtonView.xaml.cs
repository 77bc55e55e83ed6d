/*
 * Window code-behind that only loads its XAML markup.
 */
using System.Windows;

namespace WelnoTra.ProxyPlayground.Views.Settings
{
    public partial class SelectButtonView : Window
    {
        public SelectButtonView()
        {
            InitializeComponent();
        }
    }
}
