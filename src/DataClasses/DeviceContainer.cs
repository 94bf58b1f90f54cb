/*
 * Keeps the open devices and files in one list, and every access locks that list. AddDevice
 * refuses a serial that is already present, and DeviceList hands out a copy.
 */
using System.Collections.Generic;
using System.Linq;

namespace DataClasses
{
    /// <summary>
    ///     Открытые приборы и файлы, по серийному номеру
    /// </summary>
    public static class DeviceContainer
    {
        static readonly List<Device> Devices = new List<Device>();

        public static bool AddDevice(Device device, out string errMsg)
        {
            lock (Devices)
            {
                string serial = device.SerialNo();
                // Runs inside the same lock, which is reentrant, so this check and the Add below
                // are one step and two callers cannot add the same serial.
                if (GetDeviseFromSerial(serial) != null)
                {
                    errMsg = "Device " + serial + " is already open";
                    return false;
                }

                Devices.Add(device);
                errMsg = null;
                return true;
            }
        }

        public static Device GetDeviseFromSerial(string serial)
        {
            lock (Devices)
            {
                // Ordinal, case-sensitive match on SerialNo(); null when none matches.
                return Devices.FirstOrDefault(device => device.SerialNo() == serial);
            }
        }

        public static void RemoveDevice(string serial)
        {
            lock (Devices)
            {
                Devices.RemoveAll(device => device.SerialNo() == serial);
            }
        }

        public static List<Device> DeviceList()
        {
            lock (Devices)
            {
                // A copy, so callers can iterate while other threads add or remove devices.
                return new List<Device>(Devices);
            }
        }
    }
}
