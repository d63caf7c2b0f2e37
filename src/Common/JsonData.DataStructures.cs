/*
 * Holds small bindable records for menu entries, record files, predefined keys and mouse
 * sensitivity levels, each of which notifies WPF bindings of changes through Prism's SetProperty.
 * It also holds a plain DPI record and a static helper class. The helpers look up resource
 * strings, convert between hex text and bytes, round integers, and test strings for digits, ASCII
 * letters or non-ASCII characters.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prism.Mvvm;
using System.Windows;
using System.Windows.Media;

namespace WelleTia.Common
{
    #region 数据结构

    public static partial class JsonData
    {
    }
    #endregion


    #region 菜单

    /// <summary>
    /// Each property setter goes through SetProperty, which raises PropertyChanged only when the
    /// new value differs from the stored one.
    /// </summary>
    public class MenuInfo : BindableBase
    {
        private string _id;
        private string _title;
        private ImageSource _icon;
        private ImageSource _icon2;
        public string id
        {
            get { return _id; }
            set { SetProperty(ref _id, value); }
        }
        public string title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }
        public ImageSource icon
        {
            get { return _icon; }
            set { SetProperty(ref _icon, value); }
        }
        public ImageSource icon2
        {
            get { return _icon2; }
            set { SetProperty(ref _icon2, value); }
        }
    }
    #endregion

    #region 更新档案

    /// <summary>
    /// Uses the same change-notifying pattern as MenuInfo, with only an id and a title.
    /// </summary>
    public class RecordFiles : BindableBase
    {
        private string _id;
        private string _title;
        public string id
        {
            get { return _id; }
            set { SetProperty(ref _id, value); }
        }
        public string title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }
    }
    #endregion

    #region 预设键

    /// <summary>
    /// All three values are kept as strings and are not parsed or checked here.
    /// </summary>
    public class PredefinedKey : BindableBase
    {
        private string _id;
        private string _name;
        private string _code;

        public string id
        {
            get { return _id; }
            set { SetProperty(ref _id, value); }
        }
        public string name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }
        public string code
        {
            get { return _code; }
            set { SetProperty(ref _code, value); }
        }
    }
    #endregion

    #region 鼠标灵敏度
    /// <summary>
    /// The level, value and color are all stored as raw strings, so any parsing is left to the
    /// caller.
    /// </summary>
    public class MouseSensity : BindableBase
    {
        private string _lv;
        private string _title;
        private string _value;
        private string _color;
        public string lv
        {
            get { return _lv; }
            set { SetProperty(ref _lv, value); }
        }
        public string title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }
        public string value
        {
            get { return _value; }
            set { SetProperty(ref _value, value); }
        }
        public string color
        {
            get { return _color; }
            set { SetProperty(ref _color, value); }
        }
    }
    #endregion

    #region  鼠标 -- 新协议
    /// <summary>
    /// Uses plain auto-properties with no change notification, so bindings will not see later
    /// edits.
    /// </summary>
    public class MouseInfo
    {
        public int dpi_lv { get; set; }
        public int dpi_min { get; set; }
        public int dpi_max { get; set; }
    }
    #endregion
    /// <summary>
    /// Holds stateless helpers; isChinese is an extension method on string.
    /// </summary>
    public static class Universal
    {
        //获取语言文本
        public static string LanguageString(string key)
        {
            // Looks the key up in the application-wide resources. The cast throws if the resource
            // found is not a string.
            string text = (string)Application.Current.Resources[key];
            return text;
        }


        /// <summary>
        /// 将指定的十六进制字符串转换为byte[]
        /// </summary>
        /// <param name="hexString">十六进制字符串</param>
        /// <returns>字节数组</returns>
        public static byte[] HexStringToBytes(string hexString)
        {
            // Spaces are stripped so that input such as "0A 1B" parses the same as "0A1B".
            hexString = hexString.Replace(" ", "");
            // An odd count gets a leading zero, so "A1B" becomes "0A1B" and parses to 0x0A, 0x1B.
            if ((hexString.Length % 2) != 0)
            {
                hexString = "0" + hexString;
            }
            byte[] returnBytes = new byte[hexString.Length / 2];
            for (int i = 0; i < hexString.Length; i++)
            {
                // Two digits are read at i, then i is bumped to the odd index, so i / 2 gives the
                // byte slot; the loop's i++ then moves to the next pair. Characters that are not
                // hex make Convert.ToInt32 throw.
                string hexStr = hexString.Substring(i, 2);
                byte hexBytes = (byte)Convert.ToInt32(hexStr, 16);
                i++;
                returnBytes[i / 2] = hexBytes;
            }
            return returnBytes;
        }

        /// <summary>
        /// 将指定的byte[]转换为十六进制字符串
        /// </summary>
        /// <param name="datas">字节数组</param>
        /// <param name="split">分隔符</param>
        /// <returns>十六进制字符串</returns>
        public static string BytesToHexString(byte[] datas, string split = " ")
        {
            string hexString = "";
            if (datas != null)
            {
                for (int i = 0; i < datas.Length; i++)
                {
                    // The separator follows every byte, including the last, so {0x0A, 0xFF} gives
                    // "0A FF ". An empty array gives "".
                    hexString += datas[i].ToString("X2") + split;
                }
            }
            else
            {
                // A null array yields the literal text "null" rather than an exception.
                hexString = "null";
            }
            return hexString;
        }

        /// <summary>
        /// 指定 round 到 10，100，1000 的倍数
        /// </summary>
        public static int Round(int i, int nearest)
        {
            // The check keeps nearest a positive multiple of 10, so 5 * nearest / 10 is exactly
            // half of nearest.
            if (nearest <= 0 || nearest % 10 != 0) throw new ArgumentOutOfRangeException(nameof(nearest), "Must round to a positive multiple of 10");
            // Adding half and then truncating rounds halves upward: 1234 with 100 gives 1284 / 100
            // = 12, so 1200, while 1250 gives 1300.
            return (i + 5 * nearest / 10) / nearest * nearest;
        }


        /// <summary>
        /// 判断字符串中是否包含数字
        /// </summary>
        public static bool IsNumber(string str)
        {
            // Returns at the first character that char.IsNumber accepts, which includes Unicode
            // numerals as well as 0-9. An empty string returns false.
            for (var i = 0; i < str.Length; i++)
            {
                if (char.IsNumber(str, i))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// 判断字符串中是否包含字母
        /// </summary>
        public static bool isLetter(string str)
        {
            //含有英文字母的判断
            return System.Text.RegularExpressions.Regex.Matches(str, @"[a-zA-Z]").Count > 0;
        }
        /// <summary>
        /// 判断字符串中是否有中文
        /// </summary>
        public static bool isChinese(this string str)
        {
            // Scans the whole string with no early exit.
            bool bo = false;

            for (var i = 0; i < str.Length; i++)
            {
                // Any character above code 127 counts, so accented Latin letters also return true,
                // not just Chinese.
                if (str[i] > 127)
                {
                    bo = true;
                }
            }
            return bo;
        }
    }
}
