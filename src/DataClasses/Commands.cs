/*
 * Defines the main window's routed commands as static fields. Each is built by Create from its own
 * field name, taken through nameof so that a rename keeps the two equal.
 */
using System.Windows.Input;

namespace DataClasses
{
    /// <summary>
    ///     Команды главного окна; Name каждой совпадает с именем поля
    /// </summary>
    public static class Commands
    {
        public static readonly RoutedUICommand OpenFile = Create(nameof(OpenFile));
        public static readonly RoutedUICommand SaveToFile = Create(nameof(SaveToFile));
        public static readonly RoutedUICommand ReadBlock = Create(nameof(ReadBlock));
        public static readonly RoutedUICommand WriteBlock = Create(nameof(WriteBlock));
        public static readonly RoutedUICommand WriteAll = Create(nameof(WriteAll));
        public static readonly RoutedUICommand ReadAll = Create(nameof(ReadAll));
        public static readonly RoutedUICommand LoadFromFile = Create(nameof(LoadFromFile));
        public static readonly RoutedUICommand CloseFile = Create(nameof(CloseFile));
        public static readonly RoutedUICommand DisableConnection = Create(nameof(DisableConnection));
        public static readonly RoutedUICommand ActionButtonCommand = Create(nameof(ActionButtonCommand));
        public static readonly RoutedUICommand QueryButtonCommand = Create(nameof(QueryButtonCommand));

        /// <summary>
        /// Passes the name as both the text and the Name of the command, with Commands as the owner
        /// type; for OpenFile both are "OpenFile".
        /// </summary>
        static RoutedUICommand Create(string name)
        {
            return new RoutedUICommand(name, name, typeof(Commands));
        }
    }
}
