/*
 * Drives the hover highlight of the page's numbered key buttons and the choice of action bound to
 * a key. Mouse enter and leave call ChangeButtonSelect, which recolours the button text and swaps
 * a key's plain image for its selected image according to the button's Tag. The field
 * button_select marks the one button whose highlight survives mouse leave; a mouse-up on the page
 * clears it, hides tabview and resets selKey. The radio buttons switch between program-path and
 * URL input, and the file dialog stores the chosen program for the key.
 */
namespace WelleTia {
    public partial class PageButton : System.Windows.Controls.Page {
        void Button_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e) {
            // Drops the old highlight before the new one is drawn, so at most one highlight comes
            // from the stored selection; button_select itself is left unchanged here.
            if (button_select != null)
                ChangeButtonSelect(button_select, false);

            System.Windows.Controls.Button b = (System.Windows.Controls.Button)sender;
            // Buttons without a Tag are never highlighted, and the check must come first because
            // ChangeButtonSelect calls Tag.ToString().
            if (b.Tag == null)
                return;

            ChangeButtonSelect(b);
        }

        void Button_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e) {
            System.Windows.Controls.Button b = (System.Windows.Controls.Button)sender;
            // The selected button keeps its highlight when the pointer leaves; only hover-only
            // highlights are removed.
            if (b == button_select)
                return;
            if (b.Tag == null)
                return;
            ChangeButtonSelect(b, false);
        }

        void Button_FocusableChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e) {
            // Acts only when the button stops being focusable. A null button_select is accepted:
            // the null sender is cast and equals button_select, so MouseLeave returns before Tag
            // is read.
            if (!(bool)e.NewValue) {
                Button_MouseLeave(button_select, null);
                button_select = null;
            }
        }

        void Button_LostKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e) {

        }

        /// <summary>
        /// A mouse-up anywhere on the page ends the selection: the highlight, the tab view and the
        /// pending key are all reset.
        /// </summary>
        void Page_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            if (button_select != null)
                ChangeButtonSelect(button_select, false);
            button_select = null;
            tabview.Visibility = System.Windows.Visibility.Collapsed;
            selKey = System.Windows.Input.Key.None;
        }

        void TabControl_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            // Marking the bubbling MouseUp as handled keeps it from reaching handlers further up,
            // such as Page_MouseUp if the tab control sits inside the page, so clicks in the tabs
            // do not close them.
            e.Handled = true;
        }

        /// <summary>
        /// The Tag must not be null. Tags 1, 2, 3, 6, 7 and 8 also swap images; any other tag
        /// changes only the text colour. Selecting tag "2" hides Key2Image and shows key2_s, and
        /// deselecting reverses both.
        /// </summary>
        void ChangeButtonSelect(System.Windows.Controls.Button button, bool isSelect = true) {
            if (isSelect) {
                // A new blue brush (30, 156, 254) is built on every call rather than shared.
                System.Windows.Media.Color OnSelcolor = System.Windows.Media.Color.FromRgb(30, 156, 254);
                System.Windows.Media.SolidColorBrush onSelectBrush = new System.Windows.Media.SolidColorBrush(OnSelcolor);
                button.Foreground = onSelectBrush;
                switch (button.Tag.ToString()) {
                    case "1":
                        Key1Image.Visibility = System.Windows.Visibility.Collapsed;
                        key1_s.Visibility = System.Windows.Visibility.Visible;
                        break;
                    case "2":
                        Key2Image.Visibility = System.Windows.Visibility.Collapsed;
                        key2_s.Visibility = System.Windows.Visibility.Visible;
                        break;
                    case "3":
                        Key3Image.Visibility = System.Windows.Visibility.Collapsed;
                        key3_s.Visibility = System.Windows.Visibility.Visible;
                        break;
                    case "6":
                        Key6Image.Visibility = System.Windows.Visibility.Collapsed;
                        key6_s.Visibility = System.Windows.Visibility.Visible;
                        break;
                    case "7":
                        Key7Image.Visibility = System.Windows.Visibility.Collapsed;
                        key7_s.Visibility = System.Windows.Visibility.Visible;
                        break;
                    case "8":
                        Key8Image.Visibility = System.Windows.Visibility.Collapsed;
                        key8_s.Visibility = System.Windows.Visibility.Visible;
                        break;
                }
            }
            else {
                // Deselected text returns to light grey (230, 230, 230).
                System.Windows.Media.Color DefaultColor = System.Windows.Media.Color.FromRgb(230, 230, 230);
                System.Windows.Media.SolidColorBrush defaultBrush = new System.Windows.Media.SolidColorBrush(DefaultColor);
                button.Foreground = defaultBrush;
                switch (button.Tag.ToString()) {
                    case "1":
                        Key1Image.Visibility = System.Windows.Visibility.Visible;
                        key1_s.Visibility = System.Windows.Visibility.Collapsed;
                        break;
                    case "2":
                        Key2Image.Visibility = System.Windows.Visibility.Visible;
                        key2_s.Visibility = System.Windows.Visibility.Collapsed;
                        break;
                    case "3":
                        Key3Image.Visibility = System.Windows.Visibility.Visible;
                        key3_s.Visibility = System.Windows.Visibility.Collapsed;
                        break;
                    case "6":
                        Key6Image.Visibility = System.Windows.Visibility.Visible;
                        key6_s.Visibility = System.Windows.Visibility.Collapsed;
                        break;
                    case "7":
                        Key7Image.Visibility = System.Windows.Visibility.Visible;
                        key7_s.Visibility = System.Windows.Visibility.Collapsed;
                        break;
                    case "8":
                        Key8Image.Visibility = System.Windows.Visibility.Visible;
                        key8_s.Visibility = System.Windows.Visibility.Collapsed;
                        break;
                }
            }
        }

        void RadioButton_Checked(object sender, System.Windows.RoutedEventArgs e) {
            System.Windows.Controls.RadioButton b = (System.Windows.Controls.RadioButton)sender;
            // The choice is made by comparing the radio button's text with this literal, so a
            // changed label sends every click to the URL branch.
            if (b.Content.ToString().Equals("运行程序")) {
                text_exe.IsEnabled = true;
                button_exe.IsEnabled = true;
                text_url.IsEnabled = false;
            }
            else {
                text_exe.IsEnabled = false;
                button_exe.IsEnabled = false;

                text_url.IsEnabled = true;
                // Focus goes to the URL box so it can be typed into right away; the program branch
                // moves no focus.
                text_url.Focus();
            }
        }

        private void Button_Click_1(object sender, System.Windows.RoutedEventArgs e) {
            Microsoft.Win32.OpenFileDialog openfile = new Microsoft.Win32.OpenFileDialog();
            openfile.Multiselect = true;
            // The title comes from the language table through the "macro_select_file" key.
            openfile.Title = Common.Universal.LanguageString("macro_select_file");
            openfile.Filter = "可执行程序(*.exe)|*.exe";
            // ShowDialog returns a nullable bool, so a cancelled or closed dialog is skipped. With
            // Multiselect on, FileName still holds only the first chosen file.
            if (openfile.ShowDialog() == true) {
                text_exe.Text = openfile.FileName;
                // The choice is stored as soon as a file is picked: code 061N00 (N the button's tag)
                // makes the mouse report the button, and MainWindow runs the path kept as message.
                KeySet("运行程序", "061" + key_value.Tag + "00", "", openfile.FileName);
            }
        }
    }
}
