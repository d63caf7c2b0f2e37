using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;

namespace WelleTia.Common
{
    /// <summary>
    /// The program's state and settings. The settings live in the Config folder of the working
    /// folder: module.json names the active profile ("module") and lists the profiles
    /// ("records"); each profile's settings are in Config/ProfileN.json.
    /// </summary>
    public static class Config
    {
        public static bool isOpenMouse = false;
        public static bool isOpenDongle = false;
        public static bool isWirelessConnect = false;
        public static bool isDongleExist = false;
        /// <summary>
        /// Chinese shows first, so the first language click switches to English.
        /// </summary>
        public static bool isEnglish = false;
        public static bool isReadFwVer = false;
        public static string sDongleVer = "";
        public static int batteryLevel = 0;
        /// <summary>
        /// Milliseconds between two writes to the device.
        /// </summary>
        public static int intervalSetDevice = 50;

        /// <summary>
        /// The DPI stage colours; Set_Performance numbers them "01".."05" in this order.
        /// </summary>
        public static string[] Colors = new string[] { "#FF0000", "#92D050", "#0070C0", "#7030A0", "#FFFF00" };

        /// <summary>
        /// The profile names, "配置1", "配置2", ...
        /// </summary>
        public static List<string> records = new List<string>();

        /// <summary>
        /// Module: the module file ({"module": active profile}); Param: the active profile's settings.
        /// </summary>
        public static dynamic Configs = new JObject();

        private const string ModuleFile = "Config/module.json";

        /// <summary>
        /// The active profile's file; "Profile2" and "配置2" name the same one.
        /// </summary>
        private static string ProfileFile()
        {
            string name = Configs.Module.module.ToString();
            return "Config/" + name.Replace("配置", "Profile") + ".json";
        }

        public static bool ReadModuleName()
        {
            try
            {
                JObject module = JObject.Parse(File.ReadAllText(ModuleFile));
                Configs.Module = module;
                records = module["records"].ToObject<List<string>>();
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("ReadModuleName: " + ex.Message);
                return false;
            }
        }

        public static bool ReadConfig()
        {
            try
            {
                Configs.Param = JObject.Parse(File.ReadAllText(ProfileFile()));
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("ReadConfig: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Writes the active profile's settings back to its file.
        /// </summary>
        public static void SaveParam(string name, string value)
        {
            File.WriteAllText(ProfileFile(), Configs.Param.ToString());
        }

        public static void SaveModule()
        {
            File.WriteAllText(ModuleFile, Configs.Module.ToString());
        }
    }
}
