/*
 * Resets one button mapping in the shared configuration to its default. The Tag on key_value picks
 * the entry; that entry's title is restored from default_title and its code is set to "ffffff".
 */
namespace WelleTia
{
    using System.Windows;
    using System.Runtime.CompilerServices;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;
    using HandyControl.Controls;
    /// <summary>
    /// PageButton.xaml 的交互逻辑
    /// </summary>
    public partial class PageButton : Page
    {
       
        /// <summary>
        /// Changes Common.Config.Configs.Param in place. Nothing is saved or redrawn here.
        /// </summary>
        private void KeySet_Default()
        {

            // With no Tag there is no mapping to pick, so the configuration is left unchanged.
            if (key_value.Tag == null)
            {
                return;
            }
            // Tag is compared as text. For example, "6" resets key_5 and "7" resets key_4, while
            // "4", "5" or any unlisted value falls to default and changes nothing.
            switch (key_value.Tag.ToString())
            {
                case "1":
                    Common.Config.Configs.Param.left.title = Common.Config.Configs.Param.left.default_title;
                    // Every handled case writes this same code string.
                    Common.Config.Configs.Param.left.code = "ffffff";
                    break;
                case "2":
                    Common.Config.Configs.Param.right.title = Common.Config.Configs.Param.right.default_title;
                    Common.Config.Configs.Param.right.code = "ffffff";
                    break;
                case "3":
                    Common.Config.Configs.Param.wheel_click.title = Common.Config.Configs.Param.wheel_click.default_title;
                    Common.Config.Configs.Param.wheel_click.code = "ffffff";
                    break;
                case "6":
                    Common.Config.Configs.Param.key_5.title = Common.Config.Configs.Param.key_5.default_title;
                    Common.Config.Configs.Param.key_5.code = "ffffff";
                    break;
                case "7":
                    Common.Config.Configs.Param.key_4.title = Common.Config.Configs.Param.key_4.default_title;
                    Common.Config.Configs.Param.key_4.code = "ffffff";
                    break;
                case "8":
                    Common.Config.Configs.Param.dpi_key.title = Common.Config.Configs.Param.dpi_key.default_title;
                    Common.Config.Configs.Param.dpi_key.code = "ffffff";
                    break;
                default:
                    break;
            }
        }
    }
}
