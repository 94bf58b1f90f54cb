using System.Windows;

namespace VALDAFEN
{
    public partial class App : Application
    {
    }
}
