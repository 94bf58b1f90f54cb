namespace DataClasses
{
    public static class ErrorNameHelper
    {
        /// <summary>
        ///     Серийный номер для файла без объекта 1: ещё не занятый в DeviceContainer
        /// </summary>
        public static string GetSerial()
        {
            int number = 1;
            while (DeviceContainer.GetDeviseFromSerial("NoSerial" + number) != null) number++;
            return "NoSerial" + number;
        }
    }
}
