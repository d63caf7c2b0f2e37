/*
 * Manages a page for recording, editing, importing and exporting keyboard macros stored in
 * JsonData.mouseMacro. Picking a macro in list_box parses its stored lines into macroInfos, the
 * MacroInfo collection shown in list_info. While record_mode is 1 or 2, the page's preview key
 * handlers turn each key press and release into a new step. The radio buttons and interval boxes
 * rewrite step delays. Saving checks that key presses and releases pair up, writes the steps back
 * as text lines and persists them through JsonData.SaveMacro, while buttonStatus carries the
 * enable flags the XAML binds to.
 */
using WelleTia.Common;
using MessageBoxDemo.Components;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;

namespace WelleTia {
    /// <summary>
    /// PageMacro.xaml 的交互逻辑
    /// </summary>
    public partial class PageMacro : Page {
        /// <summary>
        /// Backing field for the lazily created shared page returned by instance; the public
        /// constructor can still create other pages.
        /// </summary>
        private static PageMacro _instance;
        /// <summary>
        /// Steps of the selected macro, rebuilt from selMacro.MacroInfos on every selection and
        /// written back by SaveCurMacro.
        /// </summary>
        ObservableCollection<MacroInfo> macroInfos;
        Macro selMacro;
        public MacroButtonStatus buttonStatus { get; set; }
        /// <summary>
        /// Position in macroInfos where insert-mode recording places the next step;
        /// list_info_SelectionChanged sets it and each inserted step advances it.
        /// </summary>
        int insert_index;
        public Action<bool> tip_action;
        /// <summary>
        /// Keys pressed but not yet released, rebuilt during each SaveCurMacro check.
        /// </summary>
        List<string> key_checks;
        /// <summary>
        /// Delay mode chosen by the radio buttons: "0" real timing, "1" fixed interval, "2" no
        /// delay; saved into selMacro.status.
        /// </summary>
        string curStatus = "";
        public static PageMacro instance {
            get {
                if (_instance == null) {
                    _instance = new PageMacro();
                }
                return _instance;
            }
        }
        public PageMacro() {
            InitializeComponent();
        }
        private void Page_Loaded(object sender, RoutedEventArgs e) {
            // The "ENABLE" notification carries a bool that switches the whole page on or off.
            CZNotification.Add("ENABLE", (obj) => { this.IsEnabled = (bool)obj; });
            InitUI();
            // buttonStatus is created only when no macro is selected; when the page loads again
            // with a selection, the earlier instance and its state are kept.
            if (selMacro == null) {
                buttonStatus = new MacroButtonStatus();
                buttonStatus.nomacro_style();
            }
            list_box.DataContext = JsonData.mouseMacro;
            this.DataContext = buttonStatus;
        }
        /// <summary>
        /// Dispatches every toolbar button by its Tag string; Focus moves keyboard focus to the
        /// page so its preview key handlers receive the keys that follow.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e) {
            Button b = (Button)sender;
            this.Focus();
            switch (b.Tag.ToString()) {
                #region normal
                case "1"://开始录制

                    // Toggles between 1 (recording) and 3; 3 is neither 1 nor 2, so the key
                    // handlers stop recording.
                    record_mode = record_mode == 1 ? 3 : 1;

                    Txt_StartRecord.Text = record_mode == 1 ? Universal.LanguageString("macro_record_stop") : Universal.LanguageString("macro_record_start");
                    if (record_mode == 1) {
                        buttonStatus.enable21 = false;
                        Img_StartRecord.Visibility = Visibility.Hidden;
                        Img_StartRecord_s.Visibility = Visibility.Visible;
                    } else {
                        buttonStatus.enable21 = true;
                        Img_StartRecord.Visibility = Visibility.Visible;
                        Img_StartRecord_s.Visibility = Visibility.Hidden;
                    }
                    buttonStatus.record_style(record_mode, macroInfos);
                    list_box.IsEnabled = buttonStatus.enablelist;
                    // Resetting previous makes the first recorded step get a 0ms interval.
                    previous = 0;
                    break;
                case "3"://插入按键
                    // Toggles between 2 (insert recording) and 3, as button 1 does with 1.
                    record_mode = record_mode == 2 ? 3 : 2;
                    Txt_Insert.Text = record_mode == 2 ? Universal.LanguageString("macro_insert_stop") : Universal.LanguageString("macro_insert_key");
                    buttonStatus.insert_style(record_mode, macroInfos);
                    list_box.IsEnabled = buttonStatus.enablelist;
                    if (record_mode == 2) {
                        Img_Insert.Visibility = Visibility.Hidden;
                        Img_Insert_s.Visibility = Visibility.Visible;
                    } else {
                        Img_Insert.Visibility = Visibility.Visible;
                        Img_Insert_s.Visibility = Visibility.Hidden;
                    }
                    if (record_mode == 2) {
                        // Selecting the first row sets insert_index through
                        // list_info_SelectionChanged, so inserted steps go in at the top unless
                        // another row is picked.
                        list_info.SelectedIndex = 0;
                    }
                    break;
                case "4"://删除最后一行按键
                    // Finds the step with the largest id, which is its recording time in
                    // milliseconds; because the test is <=, a tie picks the later row in the list.
                    MacroInfo last = null;
                    foreach (MacroInfo minfo in macroInfos) {
                        if (last == null) {
                            last = minfo;
                        } else {
                            if (last.id <= minfo.id) {
                                last = minfo;
                            }
                        }
                    }
                    buttonStatus.IsEdit = true;
                    buttonStatus.insert_style(record_mode, macroInfos);
                    macroInfos.Remove(last);
                    break;
                case "5"://清空列表
                    // -1 leaves every recording mode before the steps are cleared.
                    record_mode = -1;
                    macroInfos.Clear();
                    buttonStatus.IsEdit = true;
                    buttonStatus.insert_style(record_mode, macroInfos);
                    break;
                case "6"://保存
                    record_mode = -1;
                    SaveCurMacro();
                    break;
                case "7"://应用按键延迟
                    if (buttonStatus.selInfo != null) {
                        // An empty box is written back as "0", so the step gets "0ms" and not the
                        // bare "ms".
                        if (text_interval.Text.Equals("")) {
                            text_interval.Text = "0";
                        }
                        buttonStatus.selInfo.interval = text_interval.Text + "ms";
                        buttonStatus.enable6 = true;
                        buttonStatus.IsEdit = true;
                    }
                    break;
                #endregion
                #region create

                case "10"://创建宏
                    Grid_Rename.Visibility = Visibility.Visible;
                    // Grid_Rename.Tag tells SaveMacroName what to do on confirm: "0" creates a
                    // macro, "1" renames selMacro.
                    Grid_Rename.Tag = "0";
                    CreateMacro();
                    Txt_NewName.Focus();
                    buttonStatus.create_style(true, macroInfos);
                    break;
                case "11"://重命名宏
                    Grid_Rename.Visibility = Visibility.Visible;
                    Grid_Rename.Tag = "1";
                    RenameMacro();
                    buttonStatus.create_style(true, macroInfos);
                    break;
                case "12"://删除宏
                    DeleteSelectMacro();
                    JsonData.SaveMacro();
                    break;
                case "13"://导入宏
                    ReadOtherConfig();
                    JsonData.SaveMacro();
                    break;
                case "14"://导出宏
                    SaveMacorFile();
                    break;
                case "20"://确定
                    SaveMacroName();
                    buttonStatus.create_style(false, macroInfos);
                    list_box.IsEnabled = true;
                    break;

                case "21"://取消
                    InitUI();
                    list_box.IsEnabled = true;
                    Grid_Rename.Visibility = Visibility.Hidden;
                    buttonStatus.create_style(false, macroInfos);
                    break;
                    #endregion
            }
        }
        void SaveMacroName() {
            // Removing spaces rejects names made only of spaces; the method returns before InitUI,
            // so the rename panel stays open.
            if (Txt_NewName.Text.Replace(" ", "").Equals("")) {
                MessageBoxHelper.Warning(Universal.LanguageString("macro_enter_name_tips"), Universal.LanguageString("tips_warning"), null, MessageBoxDemo.Components.MessageBoxWindow.ButtonType.OKCancel);
                return;
            }

            // The duplicate check compares the name exactly as typed, while a rename stores the
            // trimmed name.
            Macro ms = JsonData.mouseMacro.FirstOrDefault(ma => ma.title.Equals(Txt_NewName.Text));
            if (ms != null) {
                MessageBoxHelper.Warning(string.Format((string)Application.Current.Resources["macro_enter_name_tips2"], Txt_NewName.Text), Universal.LanguageString("tips_warning"), null, MessageBoxDemo.Components.MessageBoxWindow.ButtonType.OKCancel);
            } else {
                string tag = Grid_Rename.Tag.ToString();
                switch (tag) {
                    case "0":
                        Macro macro = new Macro();
                        // The current tick count serves as the new macro's id.
                        macro.id = DateTime.Now.Ticks.ToString();
                        macro.title = Txt_NewName.Text;
                        macro.MacroInfos = new string[] { };
                        JsonData.mouseMacro.Add(macro);
                        // Selecting the new last row runs list_box_SelectionChanged, which makes
                        // the new macro selMacro before the title updates below.
                        list_box.SelectedIndex = JsonData.mouseMacro.Count - 1;
                        break;
                    case "1":
                        selMacro.title = Txt_NewName.Text.Trim();
                        break;
                }
                JsonData.SaveMacro();
                // Every mouse button bound to this macro by macro_id gets the new title, so the
                // assignment shows the changed name.
                if (Config.Configs.Param.left.macro_id == selMacro.id) {
                    Config.Configs.Param.left.title = selMacro.title;
                }
                if (Config.Configs.Param.right.macro_id == selMacro.id) {
                    Config.Configs.Param.right.title = selMacro.title;
                }
                if (Config.Configs.Param.wheel_click.macro_id == selMacro.id) {
                    Config.Configs.Param.wheel_click.title = selMacro.title;
                }
                if (Config.Configs.Param.wheel_down.macro_id == selMacro.id) {
                    Config.Configs.Param.wheel_down.title = selMacro.title;
                }
                if (Config.Configs.Param.wheel_up.macro_id == selMacro.id) {
                    Config.Configs.Param.wheel_up.title = selMacro.title;
                }
                if (Config.Configs.Param.key_4.macro_id == selMacro.id) {
                    Config.Configs.Param.key_4.title = selMacro.title;
                }
                if (Config.Configs.Param.key_5.macro_id == selMacro.id) {
                    Config.Configs.Param.key_5.title = selMacro.title;
                }
                if (Config.Configs.Param.dpi_key.macro_id == selMacro.id) {
                    Config.Configs.Param.dpi_key.title = selMacro.title;
                }
                Grid_Rename.Visibility = Visibility.Hidden;
            }
            InitUI();
        }

        void CreateMacro() {
            // Locks the macro list and step editor while the name panel is open; InitUI unlocks
            // them.
            Stack_MacroList.IsEnabled = false;
            Grid_MacroDetails.IsEnabled = false;
            Grid_Rename.Visibility = Visibility.Visible;
            Txt_NewName.Text = "";
            list_box.IsEnabled = false;
        }
        void RenameMacro() {
            Stack_MacroList.IsEnabled = false;
            Grid_MacroDetails.IsEnabled = false;
            Grid_Rename.Visibility = Visibility.Visible;
            Txt_NewName.Text = selMacro.title;
            list_box.IsEnabled = false;
        }
        void DeleteSelectMacro() {
            // All work happens in the OK callback of the confirmation box.
            MessageBoxHelper.Ask(string.Format((string)Application.Current.Resources["macro_delete_tips"], selMacro.title), Universal.LanguageString("tips"), (callback) => {
                if (callback == MessageBoxResult.OK) {
                    foreach (Macro m in JsonData.mouseMacro) {
                        if (m.id == selMacro.id) {
                            // The loop breaks right after Remove, because continuing to enumerate
                            // a changed collection would throw.
                            JsonData.mouseMacro.Remove(m);
                            list_box.SelectedIndex = -1;
                            // Calling the handler with null takes its else branch; the removed
                            // macro is no longer found in the list, so the page falls back to the
                            // no-macro state.
                            list_box_SelectionChanged(null, null);
                            break;
                        }
                    }
                    JsonData.SaveMacro();
                    InitUI();
                }
            }, MessageBoxDemo.Components.MessageBoxWindow.ButtonType.OKCancel);
        }

        void SaveMacorFile() {
            if (selMacro != null) {
                SaveFileDialog save_config = new SaveFileDialog {
                    Title = Universal.LanguageString("macro_save_other"),
                    DefaultExt = "macro",
                    Filter = "macro files (*.macro)|*.macro",
                };
                if (save_config.ShowDialog() == true) {
                    // The export is a single text: the title followed by each stored line, all
                    // joined by "↖". For example, title "Copy" with lines L1 and L2 gives
                    // "Copy↖L1↖L2".
                    string macroLines = String.Join("↖", selMacro.MacroInfos);
                    macroLines = selMacro.title + "↖" + macroLines;
                    System.IO.File.WriteAllText(save_config.FileName, macroLines);
                }
            }
        }

        /// <summary>
        /// 读取导入的宏
        /// </summary>
        void ReadOtherConfig() {
            OpenFileDialog open_config = new OpenFileDialog();
            open_config.Multiselect = true;
            open_config.Title = Universal.LanguageString("macro_select_file");
            open_config.Filter = "macro files (*.macro)|*.macro";
            // Each selected file becomes its own macro; empty files are skipped.
            if (open_config.ShowDialog() == true) foreach (string fileName in open_config.FileNames) {
                string Lines = System.IO.File.ReadAllText(fileName);
                if (!string.IsNullOrEmpty(Lines)) {
                    string[] stringSeparators = { "↖" };
                    string[] texts = Lines.Split(stringSeparators, StringSplitOptions.None);

                    if (texts.Length > 0) {
                        // The first piece is the title and the rest are step lines in the format
                        // SaveCurMacro writes.
                        string title = texts[0];
                        Macro m = JsonData.mouseMacro.FirstOrDefault(ma => ma.title.Equals(title));
                        if (m != null) {
                            // On a clash, tries "title(1)", "title(2)" and so on and takes the
                            // first free one; if all numbers up to 9999 are taken, the title stays
                            // as read.
                            for (int i = 1; i < 10000; i++) {
                                m = JsonData.mouseMacro.FirstOrDefault(ma => ma.title.Equals(string.Format("{0}({1})", title, i)));
                                if (m == null) {
                                    title = string.Format("{0}({1})", title, i);
                                    break;
                                }
                            }
                        }
                        Macro macro = new Macro();
                        // The count keeps ids apart when several files are read within one tick.
                        macro.id = (DateTime.Now.Ticks + JsonData.mouseMacro.Count).ToString();
                        macro.title = title;
                        // Copies every piece after the title; a file holding only a title gives a
                        // macro with no steps.
                        macro.MacroInfos = new string[texts.Length - 1];
                        Array.Copy(texts, 1, macro.MacroInfos, 0, macro.MacroInfos.Length);
                        JsonData.mouseMacro.Add(macro);
                        // Selecting each imported macro loads it; after several files, the last
                        // one stays selected.
                        list_box.SelectedIndex = JsonData.mouseMacro.Count - 1;
                    }
                }
            }
        }
        /// <summary>
        /// 保存当前宏数据到配置
        /// </summary>
        void SaveCurMacro() {
            try {
                // Saves the current delay mode even if the pairing check below stops the save.
                selMacro.status = curStatus;
                string[] lines = new string[macroInfos.Count];
                key_checks = new List<string>();
                for (int i = 0; i < macroInfos.Count; i++) {
                    MacroInfo key = macroInfos[i];
                    // Each "↓" must be matched later by a release of the same key. For example, A↓
                    // B↓ A↑ B↑ passes, A↑ with no earlier A↓ stops at once, and A↓ A↓ A↑ leaves
                    // one A open, which is reported after the loop.
                    if (key.flag.Equals("↓")) {
                        key_checks.Add(key.key);
                    } else {
                        if (key_checks.Contains(key.key)) {
                            key_checks.Remove(key.key);
                        } else {
                            MessageBoxHelper.Info(string.Format((string)Application.Current.Resources["macro_record_tips2"], key.key), Universal.LanguageString("tips"), callback => { }, MessageBoxDemo.Components.MessageBoxWindow.ButtonType.OK);
                            return;
                        }
                    }
                    // The interval being saved becomes the new original, so choosing real timing
                    // later restores the saved value and not the recorded one.
                    key.interval_orginal = key.interval;
                    // Six space-separated fields in the order the loader reads them; an empty
                    // device gives two spaces in a row, which Split(' ') reads back as an empty
                    // field, so there are still six.
                    lines[i] = string.Format("{0} {1} {2} {3} {4} {5}", key.id, key.interval, key.device, key.flag, key.key, key.key_message);
                }
                if (key_checks.Count > 0) {
                    MessageBoxHelper.Info(string.Format((string)Application.Current.Resources["macro_record_tips1"], string.Join(",", key_checks)), Universal.LanguageString("tips"), callback => { }, MessageBoxDemo.Components.MessageBoxWindow.ButtonType.OK);
                    return;
                }
                selMacro.MacroInfos = lines;
                bool hasMacro = false;
                // Replaces the stored macro with the same id, or appends it when none has that id.
                for (int i = 0; i < JsonData.mouseMacro.Count; i++) {
                    Macro macro = JsonData.mouseMacro[i];
                    if (macro.id == selMacro.id) {
                        JsonData.mouseMacro[i] = selMacro;
                        hasMacro = true;
                        break;
                    }
                }
                if (!hasMacro) {
                    JsonData.mouseMacro.Add(selMacro);
                }
                // Callers can subscribe through tip_action to learn that a save succeeded.
                tip_action?.Invoke(true);
                JsonData.SaveMacro();
                InitUI();
            } catch (Exception ex) {
                // Any exception is shown to the user instead of closing the page.
                Console.WriteLine(ex.Message);
                MessageBoxHelper.Info(ex.Message, Universal.LanguageString("tips"), callback => { }, MessageBoxDemo.Components.MessageBoxWindow.ButtonType.OK);
            }
        }
        void InitUI() {
            Stack_MacroList.IsEnabled = true;
            list_box.IsEnabled = true;
            if (selMacro != null) {
                // Reselecting selMacro keeps the list highlight on the macro being edited.
                list_box.SelectedItem = selMacro;
            }
            Grid_MacroDetails.IsEnabled = true;
        }
        /// <summary>
        /// /键盘事件
        /// </summary>
        /// <param name="keyEvent"></param>
        private void ScanerHook_KeborderEvent(KeyEventArgs keyEvent) {
            // Keys pressed with Alt arrive as Key.System; SystemKey holds the real key.
            Key key = keyEvent.Key == Key.System ? keyEvent.SystemKey : keyEvent.Key;
            //访针对性去除版本特性导致的单次事件触发多次调用触发问题
            string keyOrder = string.Format("{0} {1}", key, keyEvent.IsDown);
            // Marked as edited even for repeated events that are dropped below.
            buttonStatus.IsEdit = true;
            // A key held down repeats the same key and direction; only the first of those
            // identical events in a row is recorded, so holding A records one A↓.
            if (k_event == null) {
                k_event = keyOrder;
            } else {
                if (!k_event.Equals(keyOrder)) {
                    k_event = keyOrder;
                } else {
                    return;
                }
            }

            // No more than 50 steps are recorded.
            if (macroInfos.Count >= 50) { return; }
            MacroInfo newstep = new MacroInfo();
            // Ticks divided by 10000 gives milliseconds, used both as the step id and to measure
            // intervals.
            newstep.id = DateTime.Now.Ticks / 10000;
            newstep.key = key.ToString();
            // Digit keys appear as "D0" to "D9" and keypad keys as "NumPad0" to "NumPad9"; both
            // are shortened to the digit.
            if (newstep.key.Length == 2 && newstep.key.StartsWith("D")) {
                newstep.key = newstep.key.Replace("D", "");
            }
            newstep.key = newstep.key.Replace("NumPad", "");
            // Stores the Win32 virtual-key code as a decimal string.
            newstep.key_message = KeyInterop.VirtualKeyFromKey(key).ToString();
            newstep.flag = keyEvent.IsDown ? "↓" : "↑";
            if (previous == 0) {
                newstep.interval_orginal = "0ms";
            } else {
                // The interval is the time since the previous step, e.g. previous 1000 and id 1250
                // give "250ms".
                newstep.interval_orginal = string.Format("{0}ms", (newstep.id - previous));
            }
            // The step's interval follows the chosen delay mode, while interval_orginal keeps the
            // real timing.
            if (radio_normal.IsChecked.Value) {
                newstep.interval = newstep.interval_orginal;
            } else if (radio_lock.IsChecked.Value) {
                newstep.interval = text_lock.Text + "ms";
            } else {
                newstep.interval = "0ms";
            }
            previous = newstep.id;
            newstep.device = "";
            // In insert mode the step goes at insert_index, which then advances so steps typed in
            // a row stay in order.
            if (record_mode == 2) {
                macroInfos.Insert(insert_index, newstep);
                insert_index++;
            } else {
                macroInfos.Add(newstep);
            }

        }
        private void list_box_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // e is null when DeleteSelectMacro calls this directly, so only a real selection event
            // reaches the loading branch.
            if (e != null && e.AddedItems.Count > 0) {
                string lastTime = "";
                selMacro = new Macro();
                selMacro = (Macro)e.AddedItems[0];
                list_info.DataContext = null;
                buttonStatus.IsEdit = false;
                macroInfos = new ObservableCollection<MacroInfo>();
                // Each stored line is "id interval device flag key key_message", split on single
                // spaces.
                for (int i = 0; i < selMacro.MacroInfos.Length; i++) {
                    string line = selMacro.MacroInfos[i];
                    string[] paras = line.Split(' ');
                    // A line with fewer than six fields, or a non-numeric id, stops loading here.
                    // list_info stays unbound and the radio buttons keep their previous state.
                    long id;
                    if (paras.Length < 6 || !long.TryParse(paras[0], out id)) {
                        return;
                    }
                    MacroInfo info = new MacroInfo();
                    info.id = id;
                    info.interval = paras[1];
                    info.interval_orginal = paras[1];
                    info.device = paras[2];
                    info.flag = paras[3];
                    info.key = paras[4];
                    info.key_message = paras[5];
                    macroInfos.Add(info);
                    // Ends as the last step's interval; in fixed-interval mode every step shares
                    // it, so it restores text_lock.
                    lastTime = info.interval;
                }
                buttonStatus.enable21 = true;
                //页面初始化
                if (selMacro.status == null) {
                    // Macros with no saved status open in real-timing mode.
                    selMacro.status = "0";
                }
                curStatus = selMacro.status;
                switch (curStatus) {
                    case "1":
                        // Checking a radio button fires radio_Checked, which rewrites the
                        // intervals of the steps just loaded.
                        radio_lock.IsChecked = true;
                        text_lock.Text = lastTime.Replace("ms", "");
                        break;
                    case "2":
                        radio_zero.IsChecked = true;
                        break;
                    default:
                        radio_normal.IsChecked = true;
                        break;
                }
                list_info.DataContext = macroInfos;
                buttonStatus.check_selmacro(macroInfos, true);

            } else {
                // On deselection, selMacro is kept if it is still in the list; only a removed
                // macro clears the step view.
                Macro m = null;
                if (selMacro != null) {
                    m = JsonData.mouseMacro.FirstOrDefault(sm => sm.id.Equals(selMacro.id));
                }
                if (m == null) {
                    selMacro = null;
                    list_info.DataContext = null;
                    buttonStatus.selInfo = null;
                    buttonStatus.nomacro_style();
                }
            }
        }
        /// <summary>
        /// Key name and direction of the last keyboard event, used to drop identical repeats.
        /// </summary>
        string k_event = null;

        private void list_info_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (e.AddedItems.Count > 0) {
                buttonStatus.selInfo = (MacroInfo)e.AddedItems[0];
                // Shows the delay without its "ms" suffix so it can be edited as a number.
                text_interval.Text = buttonStatus.selInfo.interval.Replace("ms", "");
                insert_index = macroInfos.IndexOf(buttonStatus.selInfo);
                // The delay editor is turned on only while no recording mode is active.
                if (record_mode != 1 && record_mode != 2) {
                    buttonStatus.enable7 = true;
                }
            } else {
                buttonStatus.selInfo = null;
                buttonStatus.enable7 = false;
            }
        }
        /// <summary>
        /// //宏录制监听
        /// </summary>
        private long previous = 0;
        /// <summary>
        /// 录制模式  -1:即未处于录制状态  1:正常录制   2:插入录制 
        /// </summary>
        private int record_mode = -1;

        /// <summary>
        /// Keeps the newest step in view: the last row while recording, the insert position while
        /// inserting.
        /// </summary>
        private void list_info_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e) {
            if (record_mode == 1) {
                list_info.SelectedIndex = list_info.Items.Count - 1;
                list_info.ScrollIntoView(list_info.SelectedItem);
            } else if (record_mode == 2) {
                list_info.SelectedIndex = insert_index;
                list_info.ScrollIntoView(list_info.SelectedItem);
            } else {
                // With no steps left, the buttons bound to enable3 and enable4 are turned off.
                if (list_info.Items.Count == 0) {
                    if (buttonStatus != null) {
                        buttonStatus.enable3 = false;
                        buttonStatus.enable4 = false;
                    }
                }
            }
        }


        private void Page_PreviewKeyDown(object sender, KeyEventArgs e) {
            // While recording, keys go into the macro and are marked handled so the page's
            // controls do not act on them.
            if (record_mode == 1 || record_mode == 2) {
                ScanerHook_KeborderEvent(e);
                e.Handled = true;
            }
        }

        private void Page_PreviewKeyUp(object sender, KeyEventArgs e) {
            if (record_mode == 1 || record_mode == 2) {
                ScanerHook_KeborderEvent(e);
                e.Handled = true;
            }
        }

        private void text_interval_PreviewTextInput(object sender, TextCompositionEventArgs e) {
            short rslt = 0;
            // Rejects any typed text that is not a number, so the box receives digits only.
            if (!short.TryParse(e.Text, out rslt))
                e.Handled = true;
        }

        private void text_interval_PreviewKeyDown(object sender, KeyEventArgs e) {
            int k = (int)e.Key;

            // Backspace and Delete stay allowed for editing.
            if (e.Key == Key.Back || e.Key == Key.Delete) {
                e.Handled = false;

            } else {
                // WPF Key values 34 to 43 are D0 to D9 and 74 to 83 are NumPad0 to NumPad9; every
                // other key, including the arrow keys, is blocked.
                if ((k >= 34 && k <= 43) || (k >= 74 && k <= 83)) {
                    e.Handled = false;
                } else {
                    e.Handled = true;
                }
            }
        }

        private void radio_Checked(object sender, RoutedEventArgs e) {
            // The radio Tag matches the status codes "0", "1" and "2" stored in selMacro.status.
            RadioButton rbt = (RadioButton)sender;
            switch (rbt.Tag as string) {
                case "0"://正常
                    radio_lock.IsChecked = false;
                    radio_zero.IsChecked = false;
                    foreach (MacroInfo info in macroInfos) {
                        // Restores the timing kept in interval_orginal, the recorded one or the
                        // last saved one.
                        info.interval = info.interval_orginal;
                    }
                    break;
                case "1"://间隔
                    radio_normal.IsChecked = false;
                    radio_zero.IsChecked = false;
                    if (text_lock.Text.Length == 0) {
                        // An empty fixed-interval box defaults to 50, giving "50ms" per step.
                        text_lock.Text = "50";
                    }
                    foreach (MacroInfo info in macroInfos) {
                        info.interval = text_lock.Text + "ms";
                    }
                    break;
                case "2"://无延迟
                    radio_normal.IsChecked = false;
                    radio_lock.IsChecked = false;
                    foreach (MacroInfo info in macroInfos) {
                        info.interval = "0ms";
                    }
                    break;
                default:
                    break;
            }
            // Records the new mode and turns on saving when it differs from the saved one.
            MarkStatus((sender as RadioButton).Tag.ToString());
        }

        private void MarkStatus(string tag) {
            curStatus = tag;
            // The save flag follows whether the mode differs from the saved status, so switching
            // back turns it off again.
            if (curStatus != selMacro.status) {
                buttonStatus.enable6 = true;
            } else {
                buttonStatus.enable6 = false;
            }
        }
        private void text_lock_TextChanged(object sender, TextChangedEventArgs e) {
            TextBox tb = (TextBox)sender;
            // Setting Text raises TextChanged again; the second pass finds no spaces, so it stops
            // there.
            tb.Text = tb.Text.Replace(" ", "");

            if (macroInfos == null) { return; }
            // Typing only changes steps while fixed-interval mode is active.
            if (!radio_lock.IsChecked.Value) { return; }
            foreach (MacroInfo info in macroInfos) {
                info.interval = tb.Text + "ms";
            }
            buttonStatus.enable6 = true;
        }
    }
}
