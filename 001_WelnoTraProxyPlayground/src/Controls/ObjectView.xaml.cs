/*
 * Code-behind for a WPF view: pressing the right mouse button on a TextBlock wired to this handler
 * copies that TextBlock's text to the clipboard, and any other sender is ignored.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WelnoTra.ProxyPlayground.Controls
{
    public partial class ObjectView
    {
        public ObjectView()
        {
            InitializeComponent();
        }

        private void UIElement_OnMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is not TextBlock tb)
            {
                return;
            }

            Clipboard.SetText(tb.Text);
        }
    }
}
