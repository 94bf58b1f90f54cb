// Stand-in for MahApps.Metro, which the package registry here does not serve:
// MetroWindow is a plain WPF Window, without Metro's styling.
using System.Windows;

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
    }
}
