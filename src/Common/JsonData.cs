/*
 * Loads application data and opens the device connection through HidDrive, keeping the results in
 * static fields shared with Config. Init runs the loaders only when both the module-name read and
 * the config read succeed, and it runs them in a fixed order. Init_USB checks for the dongle,
 * opens it if present, then opens the mouse, retrying while neither is open. ReadUsbinfo polls
 * device info on a background task and reports the outcome through a callback.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace WelleTia.Common
{
    public static partial class JsonData
    {
        public static ObservableCollection<MenuInfo> menuInfos;
        public static ObservableCollection<RecordFiles> recordFiles;
        public static bool interchange;
        public static ObservableCollection<PredefinedKey> predefinedKeys;
        public static ObservableCollection<MouseSensity> mouseSensities;
        /// <summary>
        /// The changeConfig argument is not read here. If either Config read returns false, no
        /// collection is loaded and nothing signals the failure.
        /// </summary>
        public static void Init(bool changeConfig=false)
        {
            if (Config.ReadModuleName())
            {
                if (Config.ReadConfig())
                {
                    Init_Menu();
                    Init_RecordFile();
                    Init_PredefinedKey();
                    Init_MouseSensity();
                    Init_MouseMacro();
                }
            }
        }


        public static bool Init_USB(bool changeConfig = false)
        { 
            if(changeConfig)
            {
                // With changeConfig true and a device already open, returns true at once without
                // probing again.
                if(Config.isOpenMouse || Config.isOpenDongle)
                {
                    return true;
                }
            }
            var t = Task.Run(async () =>
            {
                int redo = 3;
                var mb_Op_oK = false;
                do
                {
                    redo--;
                    mb_Op_oK = HidDrive.DongleExists(out Config.sDongleVer);
                    Config.isDongleExist = mb_Op_oK;

                    // isOpenDongle is reset before each attempt so that a failed check clears an
                    // earlier open state. The dongle is opened only when its presence check
                    // succeeds.
                    Config.isOpenDongle = false;

                    if (mb_Op_oK)
                    {
                        mb_Op_oK = HidDrive.OpenDongle();
                        Config.isOpenDongle = mb_Op_oK;
                    }
                    // The mouse open is tried on every pass, whether or not a dongle was found.
                    mb_Op_oK = HidDrive.OpenMouse();
                    Config.isOpenMouse = mb_Op_oK;
                    await Task.Delay(1000);
                } while (!Config.isOpenMouse && !Config.isOpenDongle && redo > 0);
                // An open dongle counts as success only while Config.isWirelessConnect is also
                // true.
                return Config.isOpenMouse || (Config.isOpenDongle&&Config.isWirelessConnect);
            });

            // Blocks the caller until the mouse or the dongle opens: up to three attempts with a
            // one-second delay after each, so about three seconds in the worst case.
            return t.Result;
        }
        unsafe private static void GetDeviceRate()
        {
            int[] bRate = new int[7];
            int ret = HidDrive.get_usbreport_rate_mus(bRate);
            Config.Configs.Param.rateIndex = bRate[0];
        }
        unsafe private static void GetDeviceDpi()
        {
            int[] dpiIndex = new int[64];
            int ret = HidDrive.getdpi_mus(dpiIndex);
            // The device reports a one-based index, which is stored zero-based: a reported 1
            // becomes 0.
            int di = dpiIndex[0] - 1;
            Config.Configs.Param.dpiIndex = di;
        }
        public static void CloseUSB()
        {
            int reclose = HidDrive.device_close_mus();
        }
        public static void ReadUsbinfo(Action< bool> action)
        {
            var t = Task.Run(async () =>
            {
                // At most four reads, each followed by a 400 ms wait.
                int redo = 4;
                int re = -999;
                bool fok = false;
                do
                {
                    redo--;
                    HidDrive.Dev_info info = new HidDrive.Dev_info();
                    re = HidDrive.get_device_info_mus(out info);
                    Config.batteryLevel = info.Battery;
                    firmware = string.Join(".", info.Firmware_Version);
                    SerialNumber = "";
                    for (int i = 0; i < info.SN.Length; i++)
                    {
                        // Each SN byte becomes two lowercase hex digits; for example, 10 gives
                        // "0a".
                        SerialNumber += info.SN[i].ToString("x2");//十六进制
                    }
                    await Task.Delay(400);
                    if(!firmware.Equals("0.0.0.0"))
                    {
                        fok = true;
                    }
                } while (!fok && redo > 0);
                // The callback runs on the background task, not on the caller's thread. It
                // receives false after four failed reads.
                action?.Invoke(fok);
            });
        }
    }
}
