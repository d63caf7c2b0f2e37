/*
 * When the page becomes visible, marks in Button_Macro which mouse buttons have a macro assigned,
 * by checking each button's macro_id in Config.Configs.Param.
 */
using System.Windows;
using System.Windows.Controls;

using WelleTia.Common;
using System.Windows.Forms;


namespace WelleTia
{
    /// <summary>
    /// PageButton.xaml 的交互逻辑
    /// </summary>
    public partial class PageButton : Page
    {
        // When the page becomes visible.
        private void Page_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // NewValue holds the new IsVisible state, so hiding the page (false) does nothing.
            if ((bool)e.NewValue)
            {
                // A non-empty macro_id means a macro is bound; an empty one leaves that flag as it
                // was rather than setting it false.
                if (Config.Configs.Param.left.macro_id != "")
                {
                    Button_Macro[0] = true;
                }
                if (Config.Configs.Param.right.macro_id != "")
                {
                    Button_Macro[1] = true;
                }
                if (Config.Configs.Param.wheel_click.macro_id != "")
                {
                    Button_Macro[2] = true;
                }
                // key_5 maps to index 5 and key_4 to 6; indices 3 and 4 have no button.
                if (Config.Configs.Param.key_5.macro_id != "")
                {
                    Button_Macro[5] = true;
                }
                if (Config.Configs.Param.key_4.macro_id != "")
                {
                    Button_Macro[6] = true;
                }
                // The DPI key uses the last index, 7.
                if (Config.Configs.Param.dpi_key.macro_id != "")
                {
                    Button_Macro[7] = true;
                }
            }
        }

    }

}
