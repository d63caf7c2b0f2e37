/*
 * Sends the stored mouse settings to the device through HidDrive calls, saves mouse macros as
 * JSON, and builds the menu and profile lists shown in the UI. Set_Performance refreshes the
 * sensitivity data, then sends LOD, debounce, report rate and DPI in that order on a background
 * task, pausing Config.intervalSetDevice between calls, and returns the names of the steps that
 * failed. SetMacroToDevice sends a macro hex string in fixed-size chunks. Save_MouseMacro turns
 * each macro into a property dictionary and stores the serialized list. Init_Menu and
 * Init_RecordFile fill observable collections, and GetImageSource loads the frozen menu icons.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

using System.Windows.Media;

namespace WelleTia.Common
{
    public static partial class JsonData
    {
        #region 发送到设备   

        /// <summary>
        /// 性能参数
        /// </summary>
        public static string Set_Performance()
        {
            JsonData.Set_MouseSensity();//解析灵敏度参数
            Config.SaveParam("mousesensitys", "");
            // The lock stops two calls from interleaving their command sequences, and task.Result
            // below blocks the calling thread until every command has been sent.
            lock (lockobj)
            {
                Task<string> task = Task.Run<string>(async () =>
                {
                    // One 64-byte ack buffer is shared by all four device calls, so each call
                    // reuses the same buffer.
                    byte[] ack = new byte[64];

                    List<string> errors = new List<string>();
                    #region LOD

                    // LOD is sent as "01" when lodIndex is zero or negative, and as "02" for any
                    // positive index.
                    string sLod = "01";

                    int lod = Config.Configs.Param.lodIndex;
                    if (lod > 0)
                    {
                        sLod = "02";
                    }

                    int result = HidDrive.setlod_mus(sLod, ack);
                    if (result < 0)
                    {
                        errors.Add("LOD");
                    }

                    Console.WriteLine(string.Format("set_usbreport_rate_mus: {0}", result));
                    await Task.Delay(Config.intervalSetDevice);
                    #endregion

                    #region 防抖


                    int debounce = Config.Configs.Param.debounceIndex;

                    // Any negative debounce index falls back to 3.
                    if (debounce < 0)
                    {
                        debounce = 3;
                    }

                    result = HidDrive.set_debounce_time_mus(debounce, ack);
                    if (result < 0)
                    {
                        errors.Add("防抖");
                    }
                    Console.WriteLine(string.Format("set_debounce_time_mus: {0}", result));
                    await Task.Delay(Config.intervalSetDevice);
                    #endregion

                    #region 上报率


                    int rate = Config.Configs.Param.rateIndex;

                    // Only -1 falls back to 3; other negative values are sent as they are.
                    if (rate == -1)
                    {
                        rate = 3;
                    }

                    result = HidDrive.set_usbreport_rate_mus(rate, ack);
                    if (result < 0)
                    {
                        errors.Add("上报率");
                    }
                    Console.WriteLine(string.Format("set_usbreport_rate_mus: {0}", result));
                    await Task.Delay(Config.intervalSetDevice);
                    #endregion

                    #region DPI
                    // Each color name gets a two-digit code from its position, so the first color
                    // is "01" and the second is "02". A duplicate name in Config.Colors makes
                    // Dictionary.Add throw.
                    Dictionary<string, string> dictColor = new Dictionary<string, string>();
                    for (var i = 0; i < Config.Colors.Length; i++)
                    {
                        dictColor.Add(Config.Colors[i], string.Format("0{0}", i + 1));
                    }
                    // The level number is dpiIndex + 1, padded to two digits, so a dpiIndex of 2
                    // gives "03". A dpiIndex of -1 gives "00", which is replaced by "02".
                    string dpis = (Config.Configs.Param.dpiIndex + 1).ToString().PadLeft(2, '0');
                    string colors = "";
                    if (dpis == "00")
                    {
                        dpis = "02";
                    }
                    // The five DPI levels come from mouseSensities[0..4]. Each value is clamped to
                    // 100..25400, divided by 100 and written as two hex digits followed by "00".
                    // For example, 1600 becomes 16 and then "1000", and 30000 is clamped to 254
                    // and becomes "FE00". A non-numeric value makes Int32.Parse throw.
                    for (var i = 1; i < 6; i++)
                    {
                        MouseSensity sensity = mouseSensities[i - 1];
                        int newValue = Int32.Parse(sensity.value);
                        if (newValue > 25400)
                        {
                            newValue = 25400;
                        }
                        else if (newValue < 100)
                        {
                            newValue = 100;
                        }
                        int v = newValue / 100;
                        dpis += string.Format("{0:X2}00", v);
                        // A color that is not in Config.Colors throws KeyNotFoundException.
                        colors += dictColor[sensity.color];
                    }
                    // The finished string is the level number, then five 4-character DPI groups,
                    // then "00", then five color codes.
                    dpis += "00" + colors;
                    result = HidDrive.setdpi_mus(dpis, ack);
                    if (result < 0)
                    {
                        errors.Add("DPI");
                    }
                    Console.WriteLine(string.Format("setdpi_mus: {0}", result));
                    #endregion

                    // Returns an empty string when no step reported a negative result.
                    return string.Join(",", errors);
                });
                return task.Result;
            }
        }

        /// <summary>
        /// Sends str in chunks of 110 characters, which is 55 bytes if the string is hex. Only the
        /// first 500 characters are used. total is the byte count and offset is the byte position
        /// of each chunk. For example, 300 characters give total 150 and chunks at offsets 0, 55
        /// and 110 of 110, 110 and 80 characters. An empty string still sends one empty chunk.
        /// </summary>
        private static async Task SetMacroToDevice(int index, string str)
        {
            byte[] ack = new byte[64];

            int len = 110;
            string s = "";
            string tmp = "";
            if (str.Length > 500)
            {
                s = str.Substring(0, 500);
            }
            else
            {
                s = str;
            }
            int total = s.Length / 2;
            int offset = 0;

            for (int i = 0; ; i++)
            {
                offset = i * (len / 2);

                if (s.Length > len)
                {

                    tmp = s.Substring(0, len);
                    s = s.Remove(0, len);

                    HidDrive.setmacro_mus(index, offset, total, tmp, ack);
                    Console.WriteLine(string.Format("setmacro_mus({0}:{1}):", tmp, tmp.Length / 2));

                }
                else
                {
                    HidDrive.setmacro_mus(index, offset, total, s, ack);

                    Console.WriteLine(string.Format("setmacro_mus({0}:{1}):", s, s.Length / 2));
                    break;
                }
                await Task.Delay(Config.intervalSetDevice);
            }
        }
        #endregion

        /// <summary>
        /// 保存宏
        /// </summary>
        public static void SaveMacro()
        {
          
            Save_MouseMacro();
        }

     
        /// <summary>
        /// 保存鼠标宏信息
        /// </summary>
        private static void Save_MouseMacro()
        {
            // When mouseMacro is null, the stored mousemacro parameter is left unchanged.
            if (mouseMacro != null)
            {
                ObservableCollection<Dictionary<string, object>> oc = new ObservableCollection<Dictionary<string, object>>();
                foreach (var macro in mouseMacro)
                {
                    // Reflection reads each macro's public properties, so the JSON keys are the
                    // property names and the values come from the objects as they are now.
                    var dic = macro.GetType().GetProperties()
                        .ToDictionary(q => q.Name, q => q.GetValue(macro));
                    oc.Add(dic);
                }

                Config.Configs.Param.mousemacro = Newtonsoft.Json.JsonConvert.SerializeObject(oc);

                Config.SaveParam("mousemacro", "");
            }
        }

     

        /// <summary>
        /// 加载功能菜单
        /// </summary>
        private static void Init_Menu()
        {
            // The title and imgs arrays are parallel by index. They give five entries with ids "1"
            // to "5".
            menuInfos = new ObservableCollection<MenuInfo>();

            string[] title = new string[] { Universal.LanguageString("button"), Universal.LanguageString("performance"),
                Universal.LanguageString("macro_definition"),Universal.LanguageString("set_text"), Universal.LanguageString("about") };
            string[] imgs = { "button", "performance", "macro", "settext", "about" };

            for (var i = 0; i < title.Length; i++)
            {
                MenuInfo menu = new MenuInfo();
                menu.id = (i + 1).ToString();
                menu.title = title[i];
                // Image paths are built from the process's current working directory. icon2 loads
                // the "_s" variant of the same image.
                menu.icon = JsonData.GetImageSource(new Uri(Environment.CurrentDirectory + "/Image/" + imgs[i] + ".png", UriKind.Absolute));
                menu.icon2 = JsonData.GetImageSource(new Uri(Environment.CurrentDirectory + "/Image/" + imgs[i] + "_s.png", UriKind.Absolute));

                menuInfos.Add(menu);
            }
        }

        /// <summary>
        /// 获取图片对象
        /// </summary>
        /// <param name="uri"></param>
        /// <returns></returns>
        private static ImageSource GetImageSource(Uri uri)
        {
            System.Windows.Media.Imaging.BitmapImage mainIcon = new System.Windows.Media.Imaging.BitmapImage();
            mainIcon.BeginInit();
            // With OnLoad the image is read during EndInit rather than on first display. Freezing
            // it makes it read-only, so it can be used from threads other than the one that
            // created it.
            mainIcon.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;//立刻加载
            mainIcon.UriSource = uri;
            mainIcon.EndInit();
            mainIcon.Freeze();//可以提高响应速度
            return mainIcon;
        }

        /// <summary>
        /// 加载配置列表
        /// </summary>
        private static void Init_RecordFile()
        {
            recordFiles = new ObservableCollection<RecordFiles>();
            for (var i = 0; i < Config.records.Count; i++)
            {
                RecordFiles record = new RecordFiles();
                record.id = (i + 1).ToString();
                record.title = Config.records[i];
                // Swaps the word in each profile name to match the UI language, so "配置1" is shown
                // as "Profile1" in English, and "Profile1" becomes "配置1" otherwise.
                if (Config.isEnglish)
                {
                    record.title = record.title.Replace("配置", "Profile");
                }
                else
                {
                    record.title = record.title.Replace("Profile", "配置");
                }
                recordFiles.Add(record);
            }
        }

        /// <summary>
        /// 加载互换功能
        /// </summary>
        private static void KeySetInfo()
        {
            // Converts the stored interchange value to a bool with Newtonsoft's ToObject.
            interchange = Config.Configs.Param.interchange.ToObject<bool>();
        }
    }
}
