/*
 * Code-behind of the About window; it only loads its XAML.
 */
using System.Windows;

namespace DevConf
{
    public partial class About : Window
    {
        public About()
        {
            InitializeComponent();
        }
    }
}
