/*
 * A single PageButton instance is created on first access and reused. When loaded, it registers
 * notification handlers that untick the checkbox or hide the tab view and set the enabled state.
 * It binds its lists and parameters to shared data, preselects a record entry matching the current
 * module, and restores the checkbox from the stored interchange setting. The selection handler is
 * detached during this set-up, so programmatic selection does not trigger it.
 */
using WelleTia.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;

namespace WelleTia
{
    /// <summary>
    /// PageButton.xaml 的交互逻辑
    /// </summary>
    public partial class PageButton : Page
    {
        private static PageButton _instance = null;

        public static PageButton instance
        {
            get 
            {
                // The page is built on the first read of instance, and later reads return that
                // same object.
                if (_instance == null)
                    _instance = new PageButton();
                return PageButton._instance; 
            }
        }
        public Action<bool> jump_action = null;

        public PageButton()
        {
            InitializeComponent();
        }

        private Button button_select = null;
        /// <summary>
        /// Each entry holds a key name and its display text separated by one space, such as
        /// "OemMinus -".
        /// </summary>
        private string[] escapes = new string[] { "LeftCtrl Ctrl", "RightCtrl Ctrl", "LeftShift Shift", "RightShift Shift", "LeftAlt Alt", "RightAlt Alt", "LWin Win", "RWin Win", "Oem3 `", "OemMinus -", "OemPlus =", "Subtract -", "Add +", "Decimal .", "OemQuestion /", "OemPeriod .", "OemComma ,", "OemQuotes '", "Oem1 ;", "Oem5 \\", "Oem6 ]", "OemOpenBrackets [", "Divide /", "Multiply *"};
        private Dictionary<string, string> dic_escapes;

        bool[] Button_Macro = new bool[8];
        
        bool lastMacro = false;
        private int curSelectKeyTag = 0;

        /// <summary>
        /// 预定义所有系统按键
        /// </summary>
        private Key[] systemKeys = new Key[] {

            Key.LeftAlt,
            Key.RightAlt,
            Key.LeftCtrl,
            Key.RightCtrl,
            Key.LeftShift,
            Key.RightShift,
            Key.LWin,
            Key.RWin,
        };

        private List<Key> listSystemKey;

        private int checkedCount = 0;

        Key[] checkKeys = new Key[]
        {
            Key.LeftCtrl,
            Key.LeftAlt,
            Key.LeftShift,
            Key.LWin
        };

        private Key selKey = Key.None;

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            CZNotification.Add("UNCHECK", (obj) => { checkbox.IsChecked = false; });
            // 开启映射成功
            CZNotification.Add("ENABLE", (obj) => {

                tabview.Visibility = System.Windows.Visibility.Hidden;
                // The notification payload is used directly as the page's enabled state, after the
                // tab view is hidden.
                IsEnabled = obj;
            });

            // 断开list的binding绑定式用
            list_record.SelectionChanged -= list_record_SelectionChanged;

            list_box.DataContext = JsonData.predefinedKeys;
            DataContext = Config.Configs.Param;
            list_record.DataContext = JsonData.recordFiles;

            // Only the last character of the module name and the title is compared, so module
            // "配置2" matches a title like "Profile2" because both end in '2'.
            var target = JsonData.recordFiles.FirstOrDefault(r =>
            {
                string m = Config.Configs.Module.module.ToString();
                if (Config.isEnglish)
                {
                    m = m.Replace("配置", "Profile");
                }
                else
                {
                    m = m.Replace("Profile", "配置");
                }
                return r.title.Substring(r.title.Length - 1).Equals(m.Substring(m.Length - 1));
            });

            // If no title matches, the first record file is selected.
            target = target == null ? JsonData.recordFiles[0] : target;
            list_record.SelectedItem = target;

            // An empty stored interchange value leaves the box unticked; any other value is
            // converted to a bool.
            if (Config.Configs.Param.interchange.ToString() == "")
            {
                checkbox.IsChecked = false;
            }
            else
            {
                checkbox.IsChecked = Config.Configs.Param.interchange.ToObject<bool>();
            }

            // The handler is reattached only after the initial selection is set.
            list_record.SelectionChanged += list_record_SelectionChanged;

        }

        private void Navigation_Navigating(object sender, System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
        }
    }
}
