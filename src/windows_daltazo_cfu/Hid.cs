using System;
using System.Linq;
using System.Runtime.InteropServices;
using WelleTia.Common;

namespace windows_daltazo_cfu
{
    /// <summary>
    /// Finds the HID interfaces RtkCfu updates through the project's own device list
    /// (HidDrive.get_device_list). A device path is the interface's hardware id. Returns 0 when
    /// found and 2 when not.
    /// </summary>
    public class Hid
    {
        /// <summary>
        /// The first interface of vid/pid with this usage page and usage. With dongle set only a
        /// device whose product string names a dongle counts, as in HidDrive.DongleExists, so a
        /// dongle package never goes to the mouse.
        /// </summary>
        public int OpenDevice(ushort vid, ushort pid, ushort usagePage, ushort usage, bool dongle, out string devicePath)
        {
            devicePath = null;
            foreach (var item in GetDevices(vid, pid, usagePage, usage))
            {
                if (dongle && !Marshal.PtrToStringUni(item.product_string).ToLower().Contains("dongle"))
                {
                    continue;
                }

                devicePath = Marshal.PtrToStringUni(item.hardware_id);
                return 0;
            }

            return 2;
        }

        /// <summary>
        /// The product string of the vid/pid interface at devicePath.
        /// </summary>
        public int OpenDevice(ushort vid, ushort pid, string devicePath, out string productString)
        {
            productString = null;
            foreach (var item in GetDevices(vid, pid, 0, 0))
            {
                if (Marshal.PtrToStringUni(item.hardware_id) == devicePath)
                {
                    productString = Marshal.PtrToStringUni(item.product_string);
                    return 0;
                }
            }

            return 2;
        }

        /// <summary>
        /// At most seven interfaces are read, as HidDrive does; usage page and usage 0 match any.
        /// </summary>
        private static HidDrive.List_Dev[] GetDevices(ushort vid, ushort pid, ushort usagePage, ushort usage)
        {
            var arr = new HidDrive.List_Dev[7];
            HidDrive.get_device_list(vid, pid, usagePage, usage, arr);
            return arr.Where(item => item.hardware_id != IntPtr.Zero).ToArray();
        }
    }
}
