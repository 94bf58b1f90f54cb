/*
 * Lets the user enter an address and builds a Device from it on Connect. On success it raises
 * NewConnectionEvent with the new device. If construction fails, the error is logged and shown in
 * a message box instead.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DataClasses;

namespace VALDAFEN.Controls
{
    /// <summary>
    ///     Подключение прибора по адресу host:port
    /// </summary>
    public partial class ConnectionSettings : UserControl
    {
        public event Action<Device> NewConnectionEvent;

        public ConnectionSettings()
        {
            InitializeComponent();
            // Throws KeyNotFoundException if the loaded strings lack this section or key.
            AddressLabel.Content = AppConstanst.LocalizationInterfaceAdapter["$Controls$"]["$Address"];
            ConnectButton.Content = AppConstanst.LocalizationInterfaceAdapter["$Controls$"]["$Connect"];
        }

        private void ConnectButton_OnClick(object sender, RoutedEventArgs e)
        {
            Device device;
            try
            {
                device = new Device(Address.Text);
            }
            catch (Exception ex)
            {
                // Gives "<ConnectionError text> <address>: <exception text>", the same string that
                // is logged and shown.
                string message = string.Format("{0} {1}: {2}", AppConstanst.LocalizationInterfaceAdapter["$ErrorList$"]["$ConnectionError"], Address.Text, ex.Message);
                Logger.Log(message);
                MessageBox.Show(message, AppConstanst.LocalizationInterfaceAdapter["$MessageBox$"]["$Attantion"]);
                return;
            }

            // Reached only after a successful construction; with no subscriber the device goes
            // nowhere.
            NewConnectionEvent?.Invoke(device);
        }
    }
}
