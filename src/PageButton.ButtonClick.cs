/*
 * Handles a click on one of the page's key buttons by making it the current selection, copying its
 * label and tag into the key editor, and showing the editing tabs. The button's tag is a 1-based
 * key number that indexes Button_Macro and picks the saved config entry. The predefined-key list
 * and the macro combo are then synced. For a custom key, its saved title and code decide whether
 * the macro tab or the custom-key tab opens.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using WelleTia.Common;
using Application = System.Windows.Application;
using Button = System.Windows.Controls.Button;
using UserControl = System.Windows.Controls.UserControl;
using MessageBox = System.Windows.MessageBox;
using RadioButton = System.Windows.Controls.RadioButton;

namespace WelleTia
{
    /// <summary>
    /// Interaction logic for PageButton.xaml
    /// </summary>
    public partial class PageButton : System.Windows.Controls.Page
    {
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The previous selection is kept before button_select is overwritten, so
            // Button_MouseLeave can still be run on the old button.
            Button button = null;

            if (button_select != null)
            {
                button = button_select;
            }

            button_select = (Button)sender;

            if (button != null)
            {
                Button_MouseLeave(button, null);
            }

            string selectkey = ((TextBlock)button_select.Content).Text;

            key_value.Text = selectkey;
            key_value.Tag = button_select.Tag;
            // Tags are 1-based, so tag "3" reads Button_Macro[2].
            if (Button_Macro[int.Parse(button_select.Tag.ToString()) - 1])
            {
                lastMacro = true;
            }
            else
            {
                lastMacro = false;
            }
            curSelectKeyTag = int.Parse(button_select.Tag.ToString());
            this.tabview.Visibility = Visibility.Visible;

            PredefinedKey pre = JsonData.predefinedKeys.FirstOrDefault(p =>
            {
                string text = ((TextBlock)button_select.Content).Text;
                // The DPI key's label, in either language, is replaced by the localized
                // button_default string before comparing names.
                if (text == "DPI键" || text == "DPI")
                {
                    text = Universal.LanguageString("button_default");
                }
                return p.name == text;
            });

            if (pre == null)
            {
                // With no name match, the last predefined key is used instead.
                pre = JsonData.predefinedKeys[JsonData.predefinedKeys.Count - 1];
            }
            this.list_box.SelectedItem = pre;
            this.list_box.ScrollIntoView(pre);

            // The combo is cleared and refilled on every click, so it holds exactly the current
            // JsonData.mouseMacro titles.
            this.combo_Macros.Items.Clear();
            foreach (Macro macro in JsonData.mouseMacro)
            {
                this.combo_Macros.Items.Add(macro.title);
            }

            string l = "";
            string r = "";
            if (pre.name == "自定义" || pre.name == "Custom")
            {
                dynamic configs = Common.Config.Configs;
                // Only tags 1, 2, 3, 6, 7 and 8 have saved entries. Any other tag leaves l and r
                // empty, so r does not start with "10" and the custom-key branch runs.
                switch (button_select.Tag)
                {
                    default:

                        break;
                    case "1":
                        l = configs.Param.left.title;
                        r = configs.Param.left.code;
                        break;
                    case "2":
                        l = configs.Param.right.title;
                        r = configs.Param.right.code;
                        break;
                    case "3":
                        l = configs.Param.wheel_click.title;
                        r = configs.Param.wheel_click.code;
                        break;
                    case "6":
                        l = configs.Param.key_5.title;
                        r = configs.Param.key_5.code;
                        break;
                    case "7":
                        l = configs.Param.key_4.title;
                        r = configs.Param.key_4.code;
                        break;
                    case "8":
                        l = configs.Param.dpi_key.title;
                        r = configs.Param.dpi_key.code;
                        break;
                }
                // A saved code starting with "10" opens tab 2 with the macro titled l selected and
                // the custom text cleared.
                if (r.StartsWith("10"))
                {
                    this.text_custom.Text = "";
                    this.Tab_Default.SelectedIndex = 2;
                    this.combo_Macros.SelectedItem = l;
                }
                else
                {
                    this.Tab_Default.SelectedIndex = 0;
                    MatchCustomKey();
                }
            }
            else
            {
                // Non-custom keys open tab 0 with the custom panel hidden.
                this.Tab_Default.SelectedIndex = 0;
                custom.Visibility = Visibility.Collapsed;

            }
        }
    }
}
