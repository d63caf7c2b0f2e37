/*
 * Main window of a mouse configuration tool: it finds a wired mouse or a wireless receiver through
 * the native HidDrive layer, switches the UI between a connected view and a "unable" page, and
 * writes button or performance settings on request. Window_Loaded registers hotplug, message and
 * wireless-status callbacks, then probes with Init_USB; later hotplug and link changes re-run that
 * probe through MainViewAfterUSB. Device button messages arrive in callback_Msg and launch a
 * configured target, open a URL, or paste preset text. Window state is shared through static
 * Config flags (isOpenMouse, isOpenDongle, isWirelessConnect), which several handlers read. Other
 * pages talk to the window through CZNotification topics such as ENABLE, HOTPLUG and BATTERY.
 */
using WelleTia.Common;
using HandyControl.Controls;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using SideMenuItem = HandyControl.Controls.SideMenuItem;

namespace WelleTia
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : HandyControl.Controls.Window
    {
        /// <summary>
        /// Win32 keyboard-event injection used by PressKey; flag 0x2 marks a key release and 0x0001
        /// marks an extended key.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        static extern void keybd_event(byte bVk, byte bScan, uint dwFlags, UIntPtr dwExtraInfo);

        private SideMenuItem sideMenuItem = null;

        /// <summary>
        /// Set through the HOTPLUG notification; while true both CallBack and WirelessCallBack
        /// return at once without probing.
        /// </summary>
        private bool disHot = false;

        /// <summary>
        /// True when no settings write is pending; SetButtonEnable keeps it in step with the button
        /// state and timer_Manual_Tick reads it to decide whether to keep waiting.
        /// </summary>
        private bool isSetComplete = true;

        #region 单一实例
        /// <summary>
        /// Custom window message handled in WndProc to bring the window back to the front.
        /// </summary>
        public const int WM_PROCESSISRUNNING = 0x0465; //1125
        #endregion

        /// <summary>
        /// The native callback delegates are held in static fields so they stay reachable for as
        /// long as the native side may call them; a collected delegate would leave the native layer
        /// calling freed code.
        /// </summary>
        private static Common.HidDrive.callback_msg callbackMsg;
        
        /// <summary>
        /// Title of the last menu item selected, in either language; used to restore the selection
        /// after reconnects and to pick which settings Button_Click writes or restores.
        /// </summary>
        private string LastSelectTitle;

        /// <summary>
        /// Current UI language code; empty at start, so the first language click switches to
        /// "en-us".
        /// </summary>
        private string sLastLan = "";

        private static Common.HidDrive.callback_t wirelessCallback;

        //热插拔委托
        private static Common.HidDrive.HotplugCallback callback;

        /// <summary>
        /// Created anew on each OK press; startTime is when that write began and is the base for
        /// the timeout check.
        /// </summary>
        private DispatcherTimer timerout;
        private DateTime startTime;

        public MainWindow()
        {
            InitializeComponent();

            // When started for the tray, the window begins minimized; Window_Loaded then hides it
            // and adds the tray icon.
            if (App.toTray)
            {
                this.WindowState = WindowState.Minimized;
            }
            else
            {
                this.WindowState = WindowState.Normal;
            }
            // The HwndSource only exists once the native window is created, so the message hook is
            // attached here rather than in the constructor.
            this.SourceInitialized += win_SourceInitialized;
        }

        #region 单一实例
        private void win_SourceInitialized(object sender, EventArgs e)
        {
            (PresentationSource.FromVisual(this) as HwndSource)?.AddHook(WndProc);
        }
        /// <summary>
        /// Restores the window from the tray when WM_PROCESSISRUNNING arrives, then re-reads the
        /// battery. The handled flag is left false, so every message, including this one, still
        /// reaches default processing.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                case WM_PROCESSISRUNNING:
                    this.Show();
                    this.WindowState = WindowState.Normal;
                    RefreshBattery();
                    break;
            }
            return IntPtr.Zero;
        }
        #endregion

        /// <summary>
        /// Closing never ends the application here: the close is cancelled, the window is hidden
        /// and a tray icon is added instead.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            #region 窗体关闭的方法
            App.AddTrayIcon();
            this.Hide();
            e.Cancel = true;
            #endregion
        }

        /// <summary>
        /// Injects one key event; up selects a release. Both presses and releases carry the
        /// extended-key flag.
        /// </summary>
        public static void PressKey(System.Windows.Forms.Keys key, Boolean up)
        {
            if (up)
            {
                keybd_event((byte)key, 0x45, (0x2 | 0x0001), (UIntPtr)0);
            }
            else
            {
                keybd_event((byte)key, 0x45, 0x0001 | 0, (UIntPtr)0);
            }
        }

        /// <summary>
        /// Handles a button message from the device. The bytes are joined as two-digit lowercase
        /// hex, e.g. {0x06, 0x11, 0x00} gives "061100", and the string picks an action. Strings
        /// matching no case are ignored. This runs on the native callback thread, so UI work inside
        /// must go through the Dispatcher.
        /// </summary>
        private void callback_Msg(byte[] bs)
        {
            string key = "";
            for (int i = 0; i < bs.Length; i++)
            {
                key += string.Format("{0:x2}", bs[i]);
            }
            Console.WriteLine("keycode:" + key);
            switch (key)
            {
                // The 061x group starts the configured message target for that button directly,
                // and does nothing when it is empty.
                case "061100":
                    string str_left = Config.Configs.Param.left.message;
                    if (str_left.Length != 0)
                    {
                        Process.Start(str_left);
                    }
                    break;
                case "061200":
                    string str_right = Config.Configs.Param.right.message;
                    if (str_right.Length != 0)
                    {
                        Process.Start(str_right);
                    }
                    break;
                case "061300":
                    string str_wheel_click = Config.Configs.Param.wheel_click.message;
                    if (str_wheel_click.Length != 0)
                    {
                        Process.Start(str_wheel_click);
                    }
                    break;
                case "061600":
                    string str_key_5 = Config.Configs.Param.key_5.message;
                    if (str_key_5.Length != 0)
                    {
                        Process.Start(str_key_5);
                    }
                    break;
                case "061700":
                    string str_key_4 = Config.Configs.Param.key_4.message;
                    if (str_key_4.Length != 0)
                    {
                        Process.Start(str_key_4);
                    }
                    break;
                case "061800":
                    string dpi_key = Config.Configs.Param.dpi_key.message;
                    if (dpi_key.Length != 0)
                    {
                        Process.Start(dpi_key);
                    }
                    break;
                // The 063x group reads the same message fields as 061x but goes through OpenUrl,
                // which shows a tip when the field is empty.
                case "063100":
                    string txt_button_left = Config.Configs.Param.left.message;
                    OpenUrl(txt_button_left);
                    break;
                case "063200":
                    string txt_button_right = Config.Configs.Param.right.message;
                    OpenUrl(txt_button_right);
                    break;
                case "063300":
                    string txt_button_wheel = Config.Configs.Param.wheel_click.message;
                    OpenUrl(txt_button_wheel);
                    break;
                case "063600":
                    string txt_button_key5 = Config.Configs.Param.key_5.message;
                    OpenUrl(txt_button_key5);
                    break;
                case "063700":
                    string txt_button_key4 = Config.Configs.Param.key_4.message;
                    OpenUrl(txt_button_key4);
                    break;
                case "063800":
                    string txt_button_dpikey = Config.Configs.Param.dpi_key.message;
                    OpenUrl(txt_button_dpikey);
                    break;
                // The 062x group pastes the button's preset_txt into the focused window.
                case "062100":
                    string txt_preset_txt_left = Config.Configs.Param.left.preset_txt;
                    EnterPresetText(txt_preset_txt_left);
                    break;
                case "062200":
                    string txt_preset_txt_right = Config.Configs.Param.right.preset_txt;
                    EnterPresetText(txt_preset_txt_right);
                    break;
                case "062300":
                    string txt_preset_txt_wheel = Config.Configs.Param.wheel_click.preset_txt;
                    EnterPresetText(txt_preset_txt_wheel);
                    break;
                case "062600":
                    string txt_preset_txt_key_5 = Config.Configs.Param.key_5.preset_txt;
                    EnterPresetText(txt_preset_txt_key_5);
                    break;
                case "062700":
                    string txt_preset_txt_key_4 = Config.Configs.Param.key_4.preset_txt;
                    EnterPresetText(txt_preset_txt_key_4);
                    break;
                case "062800":
                    string txt_preset_txt_dpi_key = Config.Configs.Param.dpi_key.preset_txt;
                    EnterPresetText(txt_preset_txt_dpi_key);
                    break;
                // This message re-runs the device probe and refreshes the main view.
                case "06fefe":
                    MainViewAfterUSB();
                    break;
            }

        }

        /// <summary>
        /// Starts the configured target when one is set; an empty string instead shows a localized
        /// tip, marshalled to the UI thread because callers run on the native callback thread.
        /// </summary>
        private void OpenUrl(string url)
        {
            if (url.Length != 0)
            {
                Process.Start(url);
            }
            else
            {
                this.Dispatcher.Invoke(() =>
                {
                    MessageBoxDemo.Components.MessageBoxHelper.Info(Common.Universal.LanguageString("button_open_url_tips2"),
                   Common.Universal.LanguageString("tips"), _ =>
                   {
                   });
                });
            }
        }


        /// <summary>
        /// Pastes str into whatever window has focus by placing it on the clipboard and sending
        /// Ctrl+V. The previous clipboard contents are replaced and not restored.
        /// </summary>
        private void EnterPresetText(string str)
        {
            // The clipboard needs an STA thread, and the native callback thread that calls this
            // may not be one, so the work runs on a new thread set to STA before Start.
            System.Threading.Thread thrRun = new System.Threading.Thread(() =>
            {
                System.Windows.Clipboard.Clear();
                System.Windows.Clipboard.SetText(str);
                // The order matters: Ctrl goes down before V and comes up after it, so the target
                // sees a complete Ctrl+V chord.
                PressKey(System.Windows.Forms.Keys.ControlKey, false);
                PressKey(System.Windows.Forms.Keys.V, false);
                PressKey(System.Windows.Forms.Keys.V, true);
                PressKey(System.Windows.Forms.Keys.ControlKey, true);
            });
            thrRun.TrySetApartmentState(System.Threading.ApartmentState.STA);
            thrRun.Start();
        }

        /// <summary>
        /// Clears both open flags and probes up to 3 times. A wired mouse counts as open only when
        /// it reports workmode 3. Returns true for an open wired mouse, or for an open receiver
        /// with a live wireless link. Each attempt also refreshes Config.isDongleExist and
        /// Config.sDongleVer.
        /// </summary>
        private Boolean Init_USB()
        {
            // Both flags are cleared first so a device that has gone away is not still reported as
            // open if every attempt fails.
            Config.isOpenMouse = false;

            Config.isOpenDongle = false;
            var task = Task<bool>.Run(async () =>
            {
                // At most 3 attempts. The loop ends early as soon as either the mouse or the
                // receiver is open; an open receiver alone ends it even when there is no wireless
                // link.
                var redo = 3;
                do
                {
                    redo -= 1;
                    // Also refreshes the receiver firmware string that Window_Loaded compares and
                    // that PageAbout is told about.
                    Config.isDongleExist = HidDrive.DongleExists(out Config.sDongleVer);
                    var isSuccess = Common.HidDrive.OpenDongle();
                    Config.isOpenDongle = isSuccess;

                    if (isSuccess)
                    {
                        Console.WriteLine("==== Dongle has been opened ====");
                        // isWirelessConnect is set only by WirelessCallBack, so after this wait
                        // the check below reads whatever link status has arrived by then.
                        await Task.Delay(1000);
                    }
                    else{
                        Config.isWirelessConnect = false;
                    }
                    // The wired mouse is tried when there is no live wireless link, including when
                    // the receiver is open but its link is down.
                    if (!Config.isWirelessConnect)
                    {
                        await Task.Delay(200);

                        isSuccess = Common.HidDrive.OpenMouse();
                        if (isSuccess)
                        {
                            // Posts RATE with false whenever the wired device opens, even if its
                            // workmode later rules it out.
                            CZNotification.Post("RATE", false);
                            Console.WriteLine("==== Mouse has been opened ====");

                            await Task.Delay(500);

                            Common.HidDrive.Dev_info info = new Common.HidDrive.Dev_info();
                            Common.HidDrive.get_device_info_mus(out info);
                            Console.WriteLine($"workmode: {info.workmode}");
                            Console.WriteLine("firmware: " + BitConverter.ToString(info.Firmware_Version));
                            // An opened device that reports any workmode other than 3 leaves
                            // isOpenMouse false, so it does not count as a wired mouse and the
                            // loop may try again.
                            if (info.workmode == 3)
                            {
                                Config.isOpenMouse = isSuccess;
                            }
                        }
                        await Task.Delay(300);
                    }
                    
                } while ((!Config.isOpenMouse && !Config.isOpenDongle) && redo > 0);

                // Example: receiver open and linked gives true; receiver open with no link and no
                // wired mouse gives false after one attempt.
                if (Config.isOpenMouse || (Config.isOpenDongle && Config.isWirelessConnect))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            });

            // Blocks the calling thread until the whole probe finishes, which can take more than a
            // second per attempt.
            return task.Result;
        }

        #region 热插拔回调
        /// <summary>
        /// Hotplug notification from the native layer. It is ignored while HOTPLUG has set disHot.
        /// An "Adding" message containing "E863" re-registers the wireless callback after 300 ms
        /// and requests the link status, which arrives through WirelessCallBack.
        /// Every message that is not ignored re-probes the device.
        /// </summary>
        public void CallBack(System.Text.StringBuilder data)
        {
            Console.WriteLine($"CallBack: {data}");
            if (disHot)
            {
                return;
            }
            // Only an "Adding" message that also contains "E863" re-arms the wireless callback;
            // every other message, removals included, goes straight to the re-probe.
            if (data.ToString().Contains("Adding"))
            {
                if (data.ToString().Contains("E863"))
                {
                    // The 300 ms sleep runs on the native callback thread before the callback is
                    // registered again.
                    System.Threading.Thread.Sleep(300);
                    HidDrive.set_wireless_cb(wirelessCallback);
                    HidDrive.get_status();
                    GC.KeepAlive(wirelessCallback);
                }
            }
            // Each message that is not ignored re-probes synchronously, which can block this
            // callback thread for several seconds.
            MainViewAfterUSB();
        }

        /// <summary>
        /// Reacts only to changes in link state: status 1 while already connected, or any non-1
        /// status while already disconnected, does nothing. A new link re-probes with r true, which
        /// also posts RATE true; a lost link re-probes with r false.
        /// </summary>
        public void WirelessCallBack(int status)
        {
            Console.WriteLine($"WirelessCallBack: {status}");

            if (disHot)
            {
                return;
            }
            if (status == 1 && !Config.isWirelessConnect)
            {
                Config.isWirelessConnect = true;
                MainViewAfterUSB(true);
            }
            else if (status != 1 && Config.isWirelessConnect)
            {
                Config.isWirelessConnect = false;
                MainViewAfterUSB(false);
            }
        }
        #endregion

        /// <summary>
        /// Probes with Init_USB and shows the connected or unable view. The connection icon is the
        /// wireless one only when the receiver is open and linked; otherwise the USB icon is shown.
        /// </summary>
        private void MainViewAfterUSB(bool r = false)
        {
            if (Init_USB())
            {
                this.Dispatcher.Invoke(() =>
                {
                    if (Config.isOpenDongle && Config.isWirelessConnect)
                    {
                        this.Img_Connect.Source = new BitmapImage(new Uri("pack://application:,,,/Image/connect_wifi.png"));
                    }
                    else
                    {
                        this.Img_Connect.Source = new BitmapImage(new Uri("pack://application:,,,/Image/connect_usb.png"));
                    }
                });
                ShowMainViewEnable();
                // Only a re-probe after a wireless link appears posts RATE true; Init_USB itself
                // may already have posted RATE false.
                if (r)
                {
                    CZNotification.Post("RATE", r);
                }
            }
            else
            {
                ShowMainViewUnable();
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var handle = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            // The tray handling runs on a worker task and marshals the hide back to the UI thread.
            // toTray is cleared afterwards so later restores do not hide the window again.
            Task.Run(() =>
            {
                #region 启动自动隐藏到右下角托盘
                // 如果是開機啓動，則直接最小化到托盤
                if (App.toTray)
                {
                    // Reuses the closing handler to add the tray icon and hide the window.
                    // The hidden window stays Minimized; WndProc's Show and reset to Normal
                    // restore it.
                    this.Dispatcher.Invoke(() =>
                    {
                        var evt = new System.ComponentModel.CancelEventArgs();
                        Window_Closing(this, evt);
                    });
                    App.toTray = false;
                }
                #endregion
            });

            #region 消息处理
            // Battery refresh requests are dropped unless a wired mouse is open or the receiver is
            // open with a live link; the same rule decides between the unable view and a battery
            // read at the end of startup.
            CZNotification.Add("BATTERY", delegate (object obj)
            {
                if (!Config.isOpenMouse && (!Config.isOpenDongle || !Config.isWirelessConnect))
                {
                    return;
                }
                RefreshBattery();
            });
            // Other pages post ENABLE with a bool to lock or unlock the menu and the two action
            // buttons.
            CZNotification.Add("ENABLE", delegate (dynamic obj)
            {
                this.Dispatcher.Invoke(() =>
                {
                    this.list_box.IsEnabled = obj;
                    this.Btn_OK.IsEnabled = obj;
                    this.Btn_Default.IsEnabled = obj;
                });
            });
            //热插拔回调屏蔽消息处理
            // While disHot is true, hotplug and wireless callbacks return immediately.
            CZNotification.Add("HOTPLUG", delegate (dynamic obj)
            {
                // obj must be a bool; any other type fails on this assignment at runtime.
                disHot = obj;
            });
            #endregion 消息处理
            // Startup order: menu data is loaded and bound first, then the native callbacks are
            // registered, then the device is probed.
            Task.Run(async () =>
            {
                Common.JsonData.Init();
                this.Dispatcher.Invoke(() =>
                {
                    this.list_box.DataContext = Common.JsonData.menuInfos;
                    // Selects the first menu entry, Button in the order menuInfos uses.
                    this.list_box.SelectedItem = Common.JsonData.menuInfos[0];
                });

                #region 热插拔+无线
                // The hotplug and message callbacks are registered before the probe so devices
                // added during startup are still reported.
                callback = new Common.HidDrive.HotplugCallback(CallBack);
                callbackMsg = new Common.HidDrive.callback_msg(callback_Msg);
                HidDrive.set_hotplug_cb(0x0BDA, callback);
                Common.HidDrive.set_msg_cb(callbackMsg);
                GC.KeepAlive(callback);
                GC.KeepAlive(callbackMsg);

                wirelessCallback = new Common.HidDrive.callback_t(WirelessCallBack);
                HidDrive.set_wireless_cb(wirelessCallback);
                GC.KeepAlive(wirelessCallback);
                // Asks for the link status now; the answer arrives through WirelessCallBack and
                // sets isWirelessConnect.
                HidDrive.get_status();
                #endregion

                // The result is not used here; the flags it leaves in Config drive the icon and
                // view choice below.
                Init_USB();

                this.Dispatcher.Invoke(() =>
                {
                    if (Config.isOpenDongle && Config.isWirelessConnect)
                    {
                        this.Img_Connect.Source = new BitmapImage(new Uri("pack://application:,,,/Image/connect_wifi.png"));
                    }
                    else
                    {
                        this.Img_Connect.Source = new BitmapImage(new Uri("pack://application:,,,/Image/connect_usb.png"));
                    }
                    // The version prompt waits for the probe, which sets sDongleVer.
                    if (Config.isOpenDongle)
                    {
                        var ver = "1.1.0.6";
                        var N = ver.CompareTo(Config.sDongleVer);
                        if (N > 0 && Config.sDongleVer.Length != 0)
                        {
                            //升级
                            MessageBoxDemo.Components.MessageBoxHelper.Ask((string)Application.Current.Resources["about_dongle_fw_upgrade_force"],
                            Common.Universal.LanguageString("tips"), callback =>
                            {
                                if (callback == MessageBoxResult.OK)
                                {
                                    // OK moves to index 4, the About page in menuInfos order.
                                    this.list_box.SelectedIndex = 4;
                                }
                            }, MessageBoxDemo.Components.MessageBoxWindow.ButtonType.OKCancel);
                        }
                    }
                });
                if (!Config.isOpenMouse && (!Config.isOpenDongle || !Config.isWirelessConnect))
                {
                    ShowMainViewUnable();
                }
                else
                {
                    RefreshBattery();
                }
              
            });
        }

        /// <summary>
        /// Shows the disconnected state: any open message box is told to close, the status icons
        /// and action buttons are hidden, and the frame shows PageUnable.
        /// </summary>
        private void ShowMainViewUnable()
        {
            this.Dispatcher.Invoke(() =>
            {
                CZNotification.Post("MESSAGEBOXCLOSE", true);
                this.Img_Battery.Visibility = Visibility.Hidden;
                this.Lbl_BatteryValue.Visibility = Visibility.Hidden;
                this.Img_Connect.Visibility = Visibility.Hidden;
                this.Btn_OK.Visibility = Visibility.Hidden;
                this.Btn_Default.Visibility = Visibility.Hidden;
                this.list_box.IsEnabled = false;
                // UnselectAll raises SelectionChanged with no added items, so LastSelectTitle
                // keeps the old title for ShowMainViewEnable to restore.
                this.list_box.UnselectAll();
                this.image_background.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Image/background.png"));
                this.Navigation.Navigate(PageUnable.instance);
            });
        }

        /// <summary>
        /// Shows the connected state and reselects the menu item named by LastSelectTitle. A title
        /// with no case here, or none at all, leaves no item selected.
        /// </summary>
        private void ShowMainViewEnable()
        {
            this.Dispatcher.Invoke(() =>
            {
                Config.isReadFwVer = true;
                this.Img_Battery.Visibility = Visibility.Visible;
                this.Img_Connect.Visibility = Visibility.Visible;
                this.Btn_OK.Visibility = Visibility.Visible;
                this.Btn_Default.Visibility = Visibility.Visible;
                this.list_box.IsEnabled = true;
                this.list_box.DataContext = Common.JsonData.menuInfos;

                // Both the Chinese and English titles are matched because the menu titles follow
                // the current language.
                switch (LastSelectTitle)
                {
                    case "按键":
                    case "Button":
                        this.list_box.SelectedItem = Common.JsonData.menuInfos[0];
                        break;
                    case "性能":
                    case "Performance":
                        this.list_box.SelectedItem = Common.JsonData.menuInfos[1];
                        break;
                    case "宏定义":
                    case "Macro":
                        this.list_box.SelectedItem = Common.JsonData.menuInfos[2];
                        break;
                    case "配置文本":
                    case "Profile":
                        this.list_box.SelectedItem = Common.JsonData.menuInfos[3];
                        break;
                    case "关于":
                    case "About":
                        this.list_box.SelectedItem = Common.JsonData.menuInfos[4];
                        break;
                }

                // Tells PageAbout whether the receiver is there after each successful probe.
                CZNotification.Post("DONGLE", HidDrive.DongleExists(out Config.sDongleVer));
            });
            // Called outside the Dispatcher.Invoke so its 300 ms sleep happens on the calling
            // thread rather than the UI thread.
            RefreshBattery();
        }

        /// <summary>
        /// Back navigation in the frame is cancelled so the shown page stays in step with the
        /// selected menu item.
        /// </summary>
        private void Navigation_Navigating(object sender, System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            if (e.NavigationMode == System.Windows.Navigation.NavigationMode.Back)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Shows the page for the newly selected menu item and sets the matching background image
        /// and canvas_button visibility. Deselection (no added items) changes nothing.
        /// </summary>
        private void list_box_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                Common.MenuInfo item = (Common.MenuInfo)e.AddedItems[0];
                // Stored before the switch so Button_Click and later reconnects act on this page,
                // even for titles that no case matches.
                LastSelectTitle = item.title;

                switch (item.title)
                {
                    case "按键":
                    case "Button":
                        this.image_background.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Image/background.png"));
                        this.Navigation.Navigate(PageButton.instance);
                        this.canvas_button.Visibility = Visibility.Visible;
                        // jump_action is wired only once because PageButton is a single shared
                        // instance.
                        if (PageButton.instance.jump_action == null)
                        {
                            PageButton.instance.jump_action = new Action<bool>(jump);
                        }
                        break;
                    // The Lighting and Settings entries have only Chinese titles and change
                    // neither the background nor canvas_button.
                    case "灯效":
                        this.Navigation.Navigate(PageLighting.instance);
                        break;
                    case "性能":
                    case "Performance":
                        this.image_background.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Image/background_mouse3.png"));
                        this.Navigation.Navigate(PagePerformance.instance);
                        this.canvas_button.Visibility = Visibility.Visible;
                        break;
                    case "配置文本":
                    case "Profile":
                        this.image_background.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Image/background_mouse2.png"));
                        this.Navigation.Navigate(PageSetText.instance);
                        this.canvas_button.Visibility = Visibility.Hidden;
                        break;
                    case "宏定义":
                    case "Macro":
                        this.image_background.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Image/background_mouse4.png"));
                        this.Navigation.Navigate(PageMacro.instance);
                        // tip_action is set only once for the shared PageMacro instance.
                        if (PageMacro.instance.tip_action == null)
                        {
                            PageMacro.instance.tip_action = new Action<bool>(tips);
                        }
                        this.canvas_button.Visibility = Visibility.Hidden;
                        break;
                    case "设置":
                        this.Navigation.Navigate(PageSet.instance);
                        break;
                    case "关于":
                    case "About":
                        this.image_background.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Image/background_mouse2.png"));
                        this.Navigation.Navigate(PageAbout.instance);
                        this.canvas_button.Visibility = Visibility.Hidden;
                        break;
                }
            }
        }

        /// <summary>
        /// Shows the saving tip for about one second, then hides it; the bool argument is not used.
        /// </summary>
        private void tips(bool b)
        {
            Application.Current.Dispatcher.Invoke(() => {
                this.Lbl_Tips_Details.Content = Common.Universal.LanguageString("tips_saving");
                this.Border_Tips.Visibility = Visibility.Visible;
                Task.Run(async () =>
                {
                    await Task.Delay(1000);
                    Application.Current.Dispatcher.Invoke(() => {
                        this.Border_Tips.Visibility = Visibility.Hidden;
                    });
                });
            });
        }

        /// <summary>
        /// Selects index 2 (Macro), matching the order of menuInfos.
        /// </summary>
        private void jump(bool b)
        {
            Application.Current.Dispatcher.Invoke(() => {
                this.list_box.SelectedIndex = 2;
            });
        }

        /// <summary>
        /// Tag "111" writes the current page's settings to the device; any other button restores
        /// that page's defaults first and then writes them.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Button btn = (Button)sender;
            if (btn.Tag.ToString() == "111")
            {
                Console.WriteLine(Config.isOpenDongle);
                // A write is tried only with a wired mouse open or a live wireless link; otherwise
                // a disconnect tip is shown.
                if (Config.isOpenMouse || Config.isWirelessConnect)
                {
                    Task.Run(() =>
                    {
                        string sRet = "";
                        this.Dispatcher.Invoke(() => {
                            SetButtonEnable(false);

                            // Buttons are locked and a 5 s timer started on the UI thread before
                            // the write runs on the worker task.
                            timerout = new DispatcherTimer();
                            timerout.Interval = TimeSpan.FromSeconds(5);
                            timerout.Tick += timer_Manual_Tick;
                            startTime = DateTime.Now;
                            timerout.Start();
                        });
                        // Only the Button and Performance pages write to the device. They return
                        // the items that failed, so an empty result shows the completion message.
                        switch (LastSelectTitle)
                        {
                            case "按键":
                            case "Button":
                                sRet = JsonData.Set_MouseButton();
                                break;
                            case "性能":
                            case "Performance":
                                sRet = JsonData.Set_Performance();
                                break;
                        }
                        this.Dispatcher.Invoke(() => {
                            SetButtonEnable(true);
                            MessageBoxDemo.Components.MessageBoxHelper.Info(Common.Universal.LanguageString(sRet.Length == 0 ? "tips_setting_complete" : "tips_setting_failed"),
                            Common.Universal.LanguageString("tips"), _ =>
                            {
                            });
                        });
                        });
                }
                else
                {
                    // Shown directly, since this branch already runs on the UI thread.
                    MessageBoxDemo.Components.MessageBoxHelper.Info(Common.Universal.LanguageString("tips_disconnect_tips"), Common.Universal.LanguageString("tips"), calback =>
                    {
                    });
                }
            }
            else
            {
                // Only the Button and Performance pages have defaults; on other pages nothing is
                // reset.
                switch (LastSelectTitle)
                {
                    case "按键":
                    case "Button":
                        Common.JsonData.Default_MouseButton();
                        break;
                    case "性能":
                    case "Performance":
                        Common.JsonData.Default_Performance();
                        break;
                }
                // Passes Btn_OK as sender so the reset values go through the tag check above, like
                // an OK press.
                Button_Click(Btn_OK, null);
            }
        }
        /// <summary>
        /// Runs every 5 s while a write is pending. Once isSetComplete is true the timer stops;
        /// otherwise, 60 s or more after startTime it stops, unlocks the buttons and reports
        /// failure.
        /// </summary>
        private void timer_Manual_Tick(object sender, EventArgs e)
        {
            if (!isSetComplete)
            {
                if ((DateTime.Now - startTime).TotalSeconds >= 60)
                {
                    timerout.Stop();
                    this.Dispatcher.Invoke(() =>
                    {
                        SetButtonEnable(true);
                        MessageBoxDemo.Components.MessageBoxHelper.Info(Common.Universal.LanguageString("tips_setting_failed"), Common.Universal.LanguageString("tips"), calback =>
                        {
                        });
                    }); 
                }
            }
            else
            {
                timerout.Stop();
            }
        }

        /// <summary>
        /// Locks or unlocks the menu and action buttons together and records the state in
        /// isSetComplete. ENABLE is also posted so other subscribers see the same state.
        /// </summary>
        private void SetButtonEnable(bool enable = true)
        {
            isSetComplete = enable;
            if (enable)
            {
                this.Border_Tips.Visibility = Visibility.Hidden;
                this.Btn_OK.IsEnabled = true;
                this.Btn_Default.IsEnabled = true;
                this.list_box.IsEnabled = true;
                CZNotification.Post("ENABLE", true);
            }
            else
            {
                // Locking shows the "setting" tip, which the unlocking branch hides again.
                this.Lbl_Tips_Details.Content = Common.Universal.LanguageString("tips_setting");
                this.Border_Tips.Visibility = Visibility.Visible;
                this.Btn_Default.IsEnabled = false;
                this.Btn_OK.IsEnabled = false;
                this.list_box.IsEnabled = false;
                CZNotification.Post("ENABLE", false);
            }
        }

        /// <summary>
        /// Reads the device info after a 300 ms pause, stores the battery level in Config, then
        /// updates the icons on the UI thread. It blocks the calling thread during the pause and
        /// the read.
        /// </summary>
        public void RefreshBattery()
        {
                System.Threading.Thread.Sleep(300);
                var state =Common.HidDrive.get_device_info_mus(out  Common.HidDrive.Dev_info m);
                Console.WriteLine($"refresh battery: {m.Battery}");
                Common.Config.batteryLevel = m.Battery;
            this.Dispatcher.Invoke(() =>
            {
                this.Img_Connect.Visibility = Visibility.Visible;
                this.Img_Battery.Visibility = Visibility.Visible;
                this.Lbl_BatteryValue.Visibility = Visibility.Hidden;
                // A wired mouse always shows battery0 with no percentage label.
                if (Common.Config.isOpenMouse)
                {
                    this.Img_Battery.Source = new BitmapImage(new Uri("pack://application:,,,/Image/battery0.png"));
                }
                else
                {
                    // With a live wireless link the level picks an icon: up to 25 battery1, 26 to
                    // 50 battery2, 51 to 75 battery3, 76 to 100 battery4. Example: 60 shows
                    // battery3 and "60%".
                    if (Common.Config.isOpenDongle && Config.isWirelessConnect)
                    {
                        this.Lbl_BatteryValue.Visibility = Visibility.Visible;
                        this.Lbl_BatteryValue.Content = $"{Config.batteryLevel}%";
                        if (Common.Config.batteryLevel <= 25)
                        {
                            this.Img_Battery.Source = new BitmapImage(new Uri("pack://application:,,,/Image/battery1.png"));
                        }
                        else if (Common.Config.batteryLevel > 25 && Common.Config.batteryLevel <= 50)
                        {
                            this.Img_Battery.Source = new BitmapImage(new Uri("pack://application:,,,/Image/battery2.png"));
                        }
                        else if (Common.Config.batteryLevel > 50 && Common.Config.batteryLevel <= 75)
                        {
                            this.Img_Battery.Source = new BitmapImage(new Uri("pack://application:,,,/Image/battery3.png"));
                        }
                        else if (Common.Config.batteryLevel > 75 && Common.Config.batteryLevel <= 100)
                        {
                            this.Img_Battery.Source = new BitmapImage(new Uri("pack://application:,,,/Image/battery4.png"));
                        }
                        else
                        {
                            // Levels above 100 fall here: the neutral icon is shown and the
                            // percentage label hidden.
                            this.Img_Battery.Source = new BitmapImage(new Uri("pack://application:,,,/Image/battery0.png"));
                            this.Lbl_BatteryValue.Visibility = Visibility.Hidden;
                        }
                    }
                    else
                    {
                        // Neither a wired mouse nor a live link: both status icons are hidden.
                        this.Img_Connect.Visibility = Visibility.Hidden;
                        this.Img_Battery.Visibility = Visibility.Hidden;
                    }
                }
            });
        }

        /// <summary>
        /// Toggles between English and Chinese each click and sets Config.isEnglish to match. The
        /// first click, with sLastLan still empty, picks English.
        /// </summary>
        private void Button_Language_Click(object sender, RoutedEventArgs e)
        {
            #region zh-cn.xaml中的控件名称与en-us.xaml的控件名称相同 但是Source却不同
            //收集所有语言资源字典
            IEnumerable<ResourceDictionary> dictionaryList =
                    from d in Application.Current.Resources.MergedDictionaries
                    where d.Source.ToString().Contains("en-us") || d.Source.ToString().Contains("zh-cn")
                    select d;
            //然后，通过requestedCulture得到了要使用的语言：
            string requestedCulture;
            if (sLastLan == "en-us")
            {
                Config.isEnglish = false;
                sLastLan = "zh-cn";
                requestedCulture = "pack://application:,,,/M800Pro Driver;component/Languages/" + sLastLan + ".xaml";
            }
            else
            {
                Config.isEnglish = true;
                sLastLan = "en-us";
                requestedCulture = "pack://application:,,,/M800Pro Driver;component/Languages/" + sLastLan + ".xaml";
            }

            //找到Source与requestedCulture相等的资源字典，移除后重新加入使其生效
            // The lookup compares OriginalString exactly, so the pack URI must match the assembly
            // name and Languages folder as registered.
            ResourceDictionary resourceDictionary =
            dictionaryList.FirstOrDefault(d => d.Source.OriginalString.Equals(requestedCulture));
            // Removing and re-adding moves the chosen dictionary to the end of MergedDictionaries;
            // WPF looks keys up from the last merged dictionary backwards, so its strings override
            // the other language's same-named keys.
            Application.Current.Resources.MergedDictionaries.Remove(resourceDictionary);
            Application.Current.Resources.MergedDictionaries.Add(resourceDictionary);
            #endregion
        }


    }
}
