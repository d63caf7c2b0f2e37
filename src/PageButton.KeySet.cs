/*
 * Writes a chosen button function into the shared Common.Config.Configs.Param settings and marks
 * the button in Button_Macro when the function is a macro. The button is picked by the tag on
 * key_value, so callers must set key_value.Tag to the button's number before calling. With no tag,
 * nothing changes.
 */
using WelleTia.Common;
using Newtonsoft.Json.Linq;
using System;
using System.Windows;
using System.Windows.Controls;

namespace WelleTia
{
    /// <summary>
    /// PageButton.xaml 的交互逻辑
    /// </summary>
    public partial class PageButton : Page
    {
        /// <summary>
        /// Stores the chosen function on the button selected by key_value's tag. message is the
        /// program or web address MainWindow.callback_Msg opens for codes 061N00 and 063N00.
        /// </summary>
        private void KeySet(string name, string code, string macroId = "", string message = "")
        {
            if (key_value.Tag == null)
                return;
            // The tag is turned into text so it can match the string cases below and later be
            // parsed as a number.
            var key = key_value.Tag.ToString();
            Console.WriteLine("KeySet: " + key + " == " + code);

            // Only tags 1, 2, 3, 6, 7 and 8 update Param, and any other tag leaves the settings as
            // they were. Every case overwrites all four fields, so a call with the default empty
            // macroId and message clears any earlier macro id or message on that button.
            switch (key)
            {
                case "1": 
                    Common.Config.Configs.Param.left.title = name;
                    Common.Config.Configs.Param.left.code = code;
                    Common.Config.Configs.Param.left.macro_id = macroId;
                    Common.Config.Configs.Param.left.message = message;
                    break;
                case "2": 
                    Common.Config.Configs.Param.right.title = name;
                    Common.Config.Configs.Param.right.code = code;
                    Common.Config.Configs.Param.right.macro_id = macroId;
                    Common.Config.Configs.Param.right.message = message;
                    break;
                case "3": 
                    Common.Config.Configs.Param.wheel_click.title = name;
                    Common.Config.Configs.Param.wheel_click.code = code;
                    Common.Config.Configs.Param.wheel_click.macro_id = macroId;
                    Common.Config.Configs.Param.wheel_click.message = message;
                    break;
                case "6": 
                    Common.Config.Configs.Param.key_5.title = name;
                    Common.Config.Configs.Param.key_5.code = code;
                    Common.Config.Configs.Param.key_5.macro_id = macroId;
                    Common.Config.Configs.Param.key_5.message = message;
                    break;
                case "7": 
                    Common.Config.Configs.Param.key_4.title = name;
                    Common.Config.Configs.Param.key_4.code = code;
                    Common.Config.Configs.Param.key_4.macro_id = macroId;
                    Common.Config.Configs.Param.key_4.message = message;
                    break;
                case "8": 
                    Common.Config.Configs.Param.dpi_key.title = name;
                    Common.Config.Configs.Param.dpi_key.code = code;
                    Common.Config.Configs.Param.dpi_key.macro_id = macroId;
                    Common.Config.Configs.Param.dpi_key.message = message;
                    break;
                default:
                    break;
            }

            // 记录已经设置的宏
            if (macroId.Length != 0)
            {
                // The array is zero-based, so tag "7" sets index 6. The tag must parse as an
                // integer here. This method never clears a flag it set earlier, even when the
                // button later gets a non-macro function.
                Button_Macro[int.Parse(key) - 1] = true;
            }
        }
    }
}
