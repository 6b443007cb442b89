/*
 * Window code-behind; its constructor builds the content defined in XAML.
 */
using System.Windows;

namespace FlatOut_Tools
{
    public partial class WindowColors : Window
    {
        public WindowColors()
        {
            this.InitializeComponent();
        }
    }
}
