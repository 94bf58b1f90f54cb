/*
 * Code-behind of the selected device's action buttons; it only sets their captions from the
 * $Controls$ section of the loaded strings.
 */
using System.Windows.Controls;
using DataClasses;

namespace VALDAFEN.Controls
{
    /// <summary>
    ///     Команды выбранного прибора
    /// </summary>
    public partial class DeviceActions : UserControl
    {
        public DeviceActions()
        {
            InitializeComponent();

            // Looked up once; a missing section or key throws here and the control is not created.
            var texts = AppConstanst.LocalizationInterfaceAdapter["$Controls$"];
            ReadAllButton.Content = texts["$ReadAll"];
            WriteAllButton.Content = texts["$WriteAll"];
            SaveToFileButton.Content = texts["$SaveToFile"];
            LoadFromFileButton.Content = texts["$LoadFromFile"];
            DisableConnectionButton.Content = texts["$DisableConnection"];
            CloseFileButton.Content = texts["$CloseFile"];
        }
    }
}
