/*
 * Turns keyboard input and modifier checkboxes into a key-binding label plus a code, and passes
 * them to KeySet. It also handles picking a URL, a recording, a predefined key or a macro.
 * Modifier state lives in listSystemKey, checkedCount and selKey, which the key handler, the
 * checkbox handlers and MatchCustomKey all read and overwrite. dic_escapes is built lazily from
 * escapes by whichever handler runs first, and SendKeyGroup and CheckSelectedSystemKey depend on
 * it already existing. Macro assignment is capped by counting Button_Macro flags.
 */
using WelleTia.Common;
using MessageBoxDemo.Components;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WelleTia
{
    public partial class PageButton : System.Windows.Controls.Page
    {
        #region 按键捕获
        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only entries that split into exactly two space-separated parts are kept, keyed by
            // the first part; a duplicate key would throw from Add.
            if (dic_escapes == null)
            {
                dic_escapes = new Dictionary<string, string>();
                foreach (var item in escapes)
                {
                    String[] content = item.Split(' ');
                    if (content.Length == 2)
                    {
                        dic_escapes.Add(content[0], content[1]);
                    }
                }
            }
            // With Alt held, WPF reports Key.System and puts the real key in SystemKey.
            Key key = e.Key == Key.System ? e.SystemKey : e.Key;

            if (listSystemKey == null)
            {
                listSystemKey = new List<Key>();
            }

            // Modifiers only change listSystemKey; they never become the displayed key.
            if (systemKeys.Contains(key))
            {

                if (e.IsDown)
                {
                    bool existSystemKey = false;
                    foreach (var item in listSystemKey)
                    {
                        // The last three lowercase letters of the name collapse left and right
                        // variants, e.g. LeftCtrl and RightCtrl both give "trl", and LWin and RWin
                        // give "win". A second variant of an already held modifier is therefore
                        // not added.
                        var tmp = key.ToString().ToLower().Substring(key.ToString().Length - 3, 3);
                        if (item.ToString().ToLower().Contains(tmp))
                        {
                            existSystemKey = true;
                            break;
                        }
                    }
                    if (!existSystemKey)
                    {
                        listSystemKey.Add(key);
                    }
                }
                else
                {
                    if (listSystemKey.Contains(key))
                    {
                        listSystemKey.Remove(key);
                    }
                }

                // Win keys send at once with no main key, so the Win chord is pushed even without
                // a following key.
                if (key == Key.LWin || key == Key.RWin)
                {
                    SendKeyGroup(Key.None);
                }
            }
            else
            {
                TextBox text = (TextBox)sender;
                int insertKey = (int)key;
                String _content = "";
                if (dic_escapes.ContainsKey(key.ToString()))
                {
                    _content = dic_escapes[key.ToString()];
                }
                else
                {
                    // WPF's D0–D9 keys fall in 34..43, so subtracting 34 gives the digit, e.g. D7
                    // (41) gives "7".
                    if (insertKey >= 34 && insertKey <= 43)
                    {
                        _content = (insertKey - 34).ToString();
                    }
                    else
                    {
                        _content = key.ToString();
                    }
                    // Strips the prefix from keypad names, e.g. NumPad5 becomes "5"; escaped
                    // labels are left as they are.
                    _content = _content.Replace("NumPad", "");
                }
                // Syncs the checkboxes with the held modifiers and trims them to three before
                // sending.
                if (listSystemKey.Count > 0)
                {
                    CheckSelectedSystemKey();
                }
                text.Text = _content;
                selKey = key;
                SendKeyGroup(key);
            }

            // Marking the event handled keeps the TextBox from inserting the typed character
            // itself.
            e.Handled = true;
        }
        /// <summary>
        /// The checkbox Tag is a 1-based index into checkKeys.
        /// </summary>
        private void Checkbox_Click(object sender, RoutedEventArgs e)
        {
            if (listSystemKey == null)
            {
                listSystemKey = new List<Key>();
            }
            if (dic_escapes == null)
            {
                dic_escapes = new Dictionary<string, string>();
                foreach (var item in escapes)
                {
                    String[] content = item.Split(' ');
                    if (content.Length == 2)
                    {
                        dic_escapes.Add(content[0], content[1]);
                    }
                }
            }
            CheckBox cur = (CheckBox)sender;
            if (cur.IsChecked.Value)
            {
                // A fourth modifier is ignored without sending anything.
                if (listSystemKey.Count >= 3)
                    return;
                listSystemKey.Add(checkKeys[int.Parse(cur.Tag.ToString()) - 1]);
            }
            else
            {

                // Unchecking removes every entry sharing the last three letters, so both left and
                // right variants of that modifier go.
                Key key = checkKeys[int.Parse(cur.Tag.ToString()) - 1];
                List<Key> tem = new List<Key>();
                foreach (var item in listSystemKey)
                {
                    var tmp = key.ToString().ToLower().Substring(key.ToString().Length - 3, 3);
                    if (!item.ToString().ToLower().Contains(tmp))
                    {
                        tem.Add(item);
                    }
                }
                listSystemKey = tem;
            }
            checkedCount = listSystemKey.Count;

            // Resends with the last captured key so the label and code pick up the new modifier
            // set.
            SendKeyGroup(selKey);
        }
        /// <summary>
        /// Guards the checkbox itself: when three modifiers are already counted, the new check is
        /// undone.
        /// </summary>
        private void Checkbox_SystemKey_Checked(object sender, RoutedEventArgs e)
        {
            if (listSystemKey == null)
            {
                checkedCount = 0;
                listSystemKey = new List<Key>();
            }
            if (checkedCount >= 3)
            {
                CheckBox cur = (CheckBox)sender;
                cur.IsChecked = false;
                e.Handled = true;
            }
        }
        /// <summary>
        /// Keeps only the first three held modifiers, clears all four checkboxes, then ticks the
        /// box whose escape label contains ctrl, shift, alt or win, testing them in that order.
        /// Every key in listSystemKey must be in dic_escapes or the lookup throws.
        /// </summary>
        private void CheckSelectedSystemKey()
        {
            String content = "";
            checkedCount = 0;
            List<Key> newSystemkeys = listSystemKey;
            if (newSystemkeys.Count > 3)
            {
                listSystemKey = new List<Key>();
                for (int i = 0; i < 3; i++)
                {
                    Key tmp = newSystemkeys[i];
                    listSystemKey.Add(tmp);
                }
            }
            InitCustomKeyGroup();
            foreach (Key item in listSystemKey)
            {
                content += dic_escapes[item.ToString()] + "+";
                if (dic_escapes[item.ToString()].ToLower().Contains("ctrl"))
                {
                    Check_Ctrl.IsChecked = true;
                    checkedCount++;
                }
                else if (dic_escapes[item.ToString()].ToLower().Contains("shift"))
                {
                    Check_Shift.IsChecked = true;
                    checkedCount++;
                }
                else if (dic_escapes[item.ToString()].ToLower().Contains("alt"))
                {
                    Check_Alt.IsChecked = true;
                    checkedCount++;
                }
                else if (dic_escapes[item.ToString()].ToLower().Contains("win"))
                {
                    Check_Win.IsChecked = true;
                    checkedCount++;
                }
            }
        }

        /// <summary>
        /// Builds the label from each modifier's escape text followed by "+", then the custom text,
        /// and trims trailing '+'. If the labels were "Ctrl" and "Shift" with custom text "A", it
        /// gives "Ctrl+Shift+A"; with empty custom text, "Ctrl+Shift".
        /// </summary>
        private void SendKeyGroup(Key curKey)
        {
            String content = "";
            foreach (Key item in listSystemKey)
            {
                content += dic_escapes[item.ToString()] + "+";
            }
            // Only the exact left or right key sets each HID modifier flag, so a modifier added
            // from a checkbox counts only if checkKeys holds that same variant.
            KeySet((content + text_custom.Text).TrimEnd('+'), Common.HidDrive.GetHidCode(KeyInterop.VirtualKeyFromKey(curKey), false,
                listSystemKey.Contains(Key.LeftCtrl),
                listSystemKey.Contains(Key.LeftShift),
                listSystemKey.Contains(Key.LeftAlt),
                listSystemKey.Contains(Key.LWin),
                listSystemKey.Contains(Key.RightCtrl),
                listSystemKey.Contains(Key.RightShift),
                listSystemKey.Contains(Key.RightAlt),
                listSystemKey.Contains(Key.RWin)), "");
        }

        private void InitCustomKeyGroup()
        {
            checkedCount = 0;
            Check_Ctrl.IsChecked = false;
            Check_Shift.IsChecked = false;
            Check_Win.IsChecked = false;
            Check_Alt.IsChecked = false;
        }

        /// <summary>
        /// Rebuilds modifier state from the current button's text. Tokens split on '+' are matched
        /// case-insensitively against win, ctrl, alt and shift, which map to checkKeys[3], [0], [1]
        /// and [2]. Any other non-Chinese token becomes the custom key, and the last such token
        /// wins.
        /// </summary>
        private void MatchCustomKey()
        {
            listSystemKey = new List<Key>();
            InitCustomKeyGroup();
            text_custom.Text = "";
            String content = ((TextBlock)button_select.Content).Text;
            String[] keys = content.Split('+');
            for (int i = 0; i < keys.Length; i++)
            {
                String key = keys[i];
                switch (key.Trim().ToLower())
                {
                    case "win":
                        Check_Win.IsChecked = true;
                        listSystemKey.Add(checkKeys[3]);
                        break;
                    case "ctrl":
                        Check_Ctrl.IsChecked = true;
                        listSystemKey.Add(checkKeys[0]);
                        break;
                    case "alt":
                        Check_Alt.IsChecked = true;
                        listSystemKey.Add(checkKeys[1]);
                        break;
                    case "shift":
                        Check_Shift.IsChecked = true;
                        listSystemKey.Add(checkKeys[2]);
                        break;
                    default:
                        if (!key.isChinese())
                        {
                            text_custom.Text = key;
                        }
                        break;
                }
            }
            // As Checkbox_Click does, so Checkbox_SystemKey_Checked refuses a fourth modifier.
            checkedCount = listSystemKey.Count;
        }
        #endregion

        #region 网址、录制、列表选项切换
        private void text_url_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The code is built by joining strings around key_value.Tag, and the URL text goes in
            // as the fourth argument.
            KeySet("打开网址", "063" + key_value.Tag + "00", "", text_url.Text);
        }

        internal void list_record_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                // Only the first added item is used; it switches the module, saves it, reloads
                // JSON data and reruns Page_Loaded with null sender and args.
                RecordFiles model = (RecordFiles)e.AddedItems[0];
                Config.Configs.Module.module = model.title;

                Config.SaveModule();
                JsonData.Init(true);
                Page_Loaded(null, null);
            }
        }
        private void list_box_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                // curSelectKeyTag is 1-based, so the current key loses its macro flag before any
                // new assignment.
                Button_Macro[curSelectKeyTag - 1] = false;
                PredefinedKey model = (PredefinedKey)e.AddedItems[0];
                // Both the Chinese and the English item names are matched, so either UI language
                // picks the same branch.
                if (model.name.Equals("自定义") || model.name.Equals("Custom"))
                {
                    custom.Visibility = Visibility.Visible;
                    MatchCustomKey();
                }
                else if (model.name.Equals("默认键") || model.name.Equals("Default"))
                {
                    custom.Visibility = Visibility.Collapsed;
                    KeySet_Default();
                }
                else
                {
                    custom.Visibility = Visibility.Collapsed;
                    text_custom.Focus();
                    KeySet(model.name, model.code, "");
                }
            }
        }
        #endregion

        #region 宏相关
        private void combo_Macros_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                // When four macros are already assigned and lastMacro is false, an info box is
                // shown and its OK callback moves Tab_Default back to the first tab.
                if (CheckMacroUpperLimit() && !lastMacro)
                {
                    MessageBoxHelper.Info(Universal.LanguageString("button_macro_tips3"),
                                                    Universal.LanguageString("tips"), callback => { Tab_Default.SelectedIndex = 0; },
                                                    MessageBoxWindow.ButtonType.OK);
                }
                else
                {
                    Macro model = new Macro();
                    String content = (String)e.AddedItems[0];
                    // The last macro with a matching title wins; with no match, the id comes from
                    // a freshly constructed Macro.
                    foreach (var item in JsonData.mouseMacro)
                    {
                        if (item.title == content)
                        {
                            model = item;
                        }
                    }
                    // The tag is padded to two digits, e.g. Tag 5 gives code "100577".
                    KeySet(content, "10" + key_value.Tag.ToString().PadLeft(2, '0') + "77", model.id);
                }
            }
        }
        /// <summary>
        /// Returns true once four or more Button_Macro flags are set.
        /// </summary>
        private bool CheckMacroUpperLimit()
        {
            bool tips = false;
            int number = 0;
            foreach (bool item in Button_Macro)
            {
                if (item == true)
                    number++;
            }
            if (number >= 4)
            {
                tips = true;
            }
            return tips;
        }
        #endregion
    }
}
