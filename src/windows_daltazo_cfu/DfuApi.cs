using System;
using System.Runtime.InteropServices;
using WelleTia.Common;

namespace windows_daltazo_cfu
{
    /// <summary>
    /// The vendor's CFU library, which flashes a part's images into the device. DfuApi derives
    /// from HidDrive only so that HID_DEVICE_CONFIG, HID_REPORRID_INFO and HID_P_TYPE are its
    /// nested types too, with the packed native layout declared once. Every call returns 0 on
    /// success.
    /// </summary>
    public class DfuApi : HidDrive
    {
        public enum IC_PARTNUMBER
        {
            PARTNUMBER_8762E,
            PARTNUMBER_8763E_MOUSE,
        }

        public struct UPDATE_CONFIG
        {
            public byte forceIgnoreVersion;
            public byte forceReset;
        }

        /// <summary>
        /// The component versions a device reports, the first being its firmware.
        /// </summary>
        public struct COMPONENT_INFO_REPORT
        {
            public COMPONENT_VERSION_AND_PROPERTY[] componentVersionsAndProperty;
        }

        public struct COMPONENT_VERSION_AND_PROPERTY
        {
            public COMPONENT_VERSION ComponentVersion;
        }

        public struct COMPONENT_VERSION
        {
            public byte major;
            public byte minor;
            public byte build;
            public byte revision;
        }

        /// <summary>
        /// Percentage runs up to 100 during RTKCFUStartUpdate; a status other than 0 is an error.
        /// </summary>
        public struct UPDATE_CALLBACK_INFO
        {
            public uint percentage;
            public uint status;
        }

        /// <summary>
        /// Called from native code during RTKCFUStartUpdate, on the caller's thread.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void UpdateStatusCallback(IntPtr device, UPDATE_CALLBACK_INFO info);

        [DllImport("CFU.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int RTKHIDSetDeviceConstraint(HID_DEVICE_CONFIG config);

        [DllImport("CFU.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int RTKCFUSetDeviceConfig(HID_DEVICE_CONFIG config, bool is762);

        [DllImport("CFU.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int RTKCFUInit(IC_PARTNUMBER ic);

        [DllImport("CFU.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int RTKCFUSetUpdateConfig(UPDATE_CONFIG config);

        [DllImport("CFU.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int RTKCFUAddImageStart();

        [DllImport("CFU.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int RTKCFUAddImage(string offerPath, string payloadPath);

        [DllImport("CFU.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int RTKCFUAddImageStop();

        [DllImport("CFU.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int RTKCFUOpenEndPoint(string devicePath, ref IntPtr handle);

        [DllImport("CFU.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int RTKCFURegisterUpdateStatusCallback(IntPtr handle, UpdateStatusCallback callback);

        [DllImport("CFU.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int RTKCFUStartUpdate(IntPtr handle);

        [DllImport("CFU.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int RTKCFUUnRegisterUpdateStatusCallback(IntPtr handle);

        [DllImport("CFU.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int RTKCFUCloseEndPoint(IntPtr handle);

        [DllImport("CFU.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int RTKCFUDeInit();
    }
}
