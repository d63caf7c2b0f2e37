using WelleTia.Common;
using HandyControl.Controls;
using HandyControl.Data;
using MessageBoxDemo.Components;
using System;
using System.Threading.Tasks;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.ComponentModel;
using System.Threading;
using System.Collections.Generic;
using System.Linq;
using static WelleTia.Common.HidDrive;

namespace WelleTia
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : HandyControl.Controls.Window
    {
        #region 单一实例
        /// <summary>
        /// Custom window message that brings this window back to Normal and refreshes the battery.
        /// Whatever posts it must use the same value.
        /// </summary>
        public const int WM_PROCESSISRUNNING = 0x465; //自定义消息
        #endregion
        /// <summary>
        /// Kept in static fields so the delegates handed to HidDrive stay referenced for as long as
        /// it may call them. Each re-registration overwrites the field with the new delegate.
        /// </summary>
        private static callback_t wirelessCallback;
        private static HotplugCallback callback;
        private string LastSelectTitle; //最后一次选中的标签菜单
        private bool disHot = false;
        public MainWindow()
        {
            InitializeComponent();
            if (App.toTray)
            {
                this.WindowState = WindowState.Minimized;
            }
            else
            {
                this.WindowState = WindowState.Normal;
            }
            
            this.SourceInitialized += new EventHandler(win_SourceInitialized);
        }

        #region 单一实例
        private void win_SourceInitialized(object sender, EventArgs e)
        {
            HwndSource hWndSource = PresentationSource.FromVisual(this) as HwndSource; //得到窗口句柄并挂接回调函数
            if (hWndSource != null)
            {
                hWndSource.AddHook(new HwndSourceHook(WndProc));
            }

        }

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

            // handled is left false and zero is returned, so the message still reaches default
            // processing after this hook.
            return IntPtr.Zero;
        }
        #endregion

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            #region 窗体关闭的方法    
            App.AddTrayIcon();
            this.Hide();
            // Cancelling the close means this handler never exits the application. The window is
            // only hidden behind the tray icon.
            e.Cancel = true;
            #endregion

        }

        #region 热插拔回调
        public void CallBack(StringBuilder data)
        {
            System.Console.WriteLine(string.Format("CallBack: {0}", data));

            // disHot is set through the "HOTPLUG" notification. While it is true, hotplug events
            // are logged and otherwise ignored.
            if (disHot)
            {
            }
            else if (data.ToString().Contains("Adding"))
            {
                Thread.Sleep(200);
                PlugDevice();

                // The receiver opened but the mouse did not, so the wireless callback is
                // registered again and the status is requested. The link state is then reported
                // through WirelessCallBack.
                if (Config.isOpenDongle && !Config.isOpenMouse)
                {
                    Thread.Sleep(200);
                    Console.WriteLine("===set_wireless_cb===");
                    wirelessCallback = new callback_t(WirelessCallBack);
                    var ret = HidDrive.set_wireless_cb(wirelessCallback);

                    Thread.Sleep(200);
                    HidDrive.get_status();
                }
            }
            else
            {
                if (JsonData.Init_USB(false))
                {
                    if (!Config.isDongleExist)
                    {
                        CZNotification.Post("DONGLE", HidDrive.DongleExists(out Config.sDongleVer));
                    }
                }
                else
                {
                    ShowMainViewUnable();
                }
            }
        }

        public void WirelessCallBack(int status)
        {
            System.Console.WriteLine(string.Format("WirelessCallBack: {0}", status));

            if (disHot)
            {
            }
            else if (status == 1 && !Config.isWirelessConnect)
            {
                Config.isWirelessConnect = true;
                ShowMainViewEnable();
            }
            else if (status != 1 && Config.isWirelessConnect)
            {
                Config.isWirelessConnect = false;

                if (JsonData.Init_USB(false) == true)
                {
                    if (!Config.isDongleExist)
                    {
                        CZNotification.Post("DONGLE", HidDrive.DongleExists(out Config.sDongleVer));
                    }
                }
                else
                {
                    ShowMainViewUnable();
                }
            }
        }

        public void PlugDevice()
        {
            this.Dispatcher.Invoke(() =>
            {
                System.Threading.Thread.Sleep(500);

                if (JsonData.Init_USB(false))
                {
                    ShowMainViewEnable();
                }
            });
        }
        #endregion

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var hWnd = new WindowInteropHelper(this).Handle;
            Task.Run(() =>
            {
                #region 启动自动隐藏到右下角托盘
                // At a tray start, Window_Closing is called with fresh args so the same
                // hide-and-add-tray path runs. toTray is then cleared so later starts of the path
                // see a normal window.
                if (App.toTray)
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        CancelEventArgs i = new CancelEventArgs();
                        Window_Closing(this, i);
                    });

                    this.WindowState = WindowState.Normal;
                    App.toTray = false;
                }
                #endregion
            });

            #region 消息处理

            CZNotification.Add("BATTERY", (obj) =>
            {
                RefreshBattery();
            });

            CZNotification.Add("ENABLE", (obj) =>
            {
                // The "ENABLE" notification carries a bool. It is marshalled to the UI thread
                // because posts may come from worker threads.
                this.Dispatcher.Invoke(() =>
                {
                    list_box.IsEnabled = obj;
                    Btn_OK.IsEnabled = obj;
                    Btn_Default.IsEnabled = obj;
                });
            });


            //热插拔回调屏蔽消息处理
            CZNotification.Add("HOTPLUG", (obj) =>
            {
                disHot = obj;
            });

            // Re-registers the same delegate and polls the status, so the connection state is
            // reported again after a receiver reset.
            CZNotification.Add("DONGLE_RESET", (obj) => {
                int nRet = HidDrive.set_wireless_cb(wirelessCallback);
                int status = HidDrive.get_status();
                Console.WriteLine(string.Format("====*** {0}", nRet));
            });
            #endregion 消息处理

            #region 热插拔+无线
            callback = new HotplugCallback(CallBack);
            HidDrive.set_hotplug_cb(0x0BDA, callback);

            wirelessCallback = new callback_t(WirelessCallBack);
            HidDrive.set_wireless_cb(wirelessCallback);
            HidDrive.get_status();
            #endregion


            Task.Run(async () =>
            {
                JsonData.Init(false);

                this.Dispatcher.Invoke(() =>
                {
                    list_box.DataContext = JsonData.menuInfos;
                    // This assumes JsonData.Init filled menuInfos with at least one entry.
                    list_box.SelectedItem = JsonData.menuInfos[0];
                });


                JsonData.Init_USB(false);
                await Task.Delay(100);
                {
                    // The unavailable view is shown only when neither the mouse is open nor the
                    // receiver is open with a live wireless link.
                    if (!Config.isOpenMouse && (!Config.isOpenDongle || !Config.isWirelessConnect))
                    {
                        ShowMainViewUnable();
                    }
                }
            });

            RefreshBattery();

            if (Config.isDongleExist)
            {
                // This is a plain string comparison, not a numeric version comparison. An empty
                // version never triggers the prompt, because of the Length check.
                string minDongleVer = "1.1.0.6";
                if (minDongleVer.CompareTo(Config.sDongleVer) > 0 && Config.sDongleVer.Length != 0)
                {
                    MessageBoxHelper.Ask((string)Application.Current.Resources["about_dongle_fw_upgrade_force"], Common.Universal.LanguageString("tips"), (result) =>
                    {
                        if (result == MessageBoxResult.OK)
                        {
                            // Index 4 is the About entry, the same slot ShowMainViewEnable maps
                            // "About" to.
                            list_box.SelectedIndex = 4;
                        }
                    }, MessageBoxDemo.Components.MessageBoxWindow.ButtonType.OKCancel);
                }
            }
        }

        private void ShowMainViewUnable()
        {
            this.Dispatcher.Invoke(() =>
            {
                Img_Battery.Visibility = Visibility.Hidden;
                Btn_OK.Visibility = Visibility.Hidden;
                Btn_Default.Visibility = Visibility.Hidden;
                list_box.IsEnabled = false;
                // UnselectAll raises SelectionChanged with no added items, so LastSelectTitle
                // survives. ShowMainViewEnable can then return to the same page.
                list_box.UnselectAll();
                image_background.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Image/background.png"));
                Navigation.Navigate(PageUnable.instance);
            });
        }

        private void ShowMainViewEnable()
        {
            this.Dispatcher.Invoke(() =>
            {
                Config.isReadFwVer = true;
                Img_Battery.Visibility = Visibility.Visible;
                Btn_OK.Visibility = Visibility.Visible;
                Btn_Default.Visibility = Visibility.Visible;
                list_box.IsEnabled = true;

                // The list is rebound before restoring the selection, so SelectedItem refers to an
                // item in the bound collection.
                list_box.DataContext = JsonData.menuInfos;

                // Titles are matched in both languages because the list text follows the current
                // language. A null or unknown title leaves the selection unchanged.
                switch (LastSelectTitle)
                {
                    case "按键":
                    case "Button":
                        list_box.SelectedItem = JsonData.menuInfos[0];
                        break;
                    case "性能":
                    case "Performance":
                        list_box.SelectedItem = JsonData.menuInfos[1];
                        break;
                    case "宏定义":
                    case "Macro":
                        list_box.SelectedItem = JsonData.menuInfos[2];
                        break;
                    case "配置文本":
                    case "Profile":
                        list_box.SelectedItem = JsonData.menuInfos[3];
                        break;

                    case "关于":
                    case "About":
                        list_box.SelectedItem = JsonData.menuInfos[4];
                        break;

                }

                if (Config.isDongleExist)
                {
                    CZNotification.Post("DONGLE", HidDrive.DongleExists(out Config.sDongleVer));
                }
            });
        }

        private void SideMenu_SelectionChanged(object sender, FunctionEventArgs<object> e)
        {

        }

        private void Navigation_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            // Back navigation is refused, so the Frame's journal never returns to an earlier page.
            // Only list selections change pages.
            if (e.NavigationMode == NavigationMode.Back)
            {
                e.Cancel = true;
            }
        }

        private void list_box_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // An empty AddedItems comes from an unselect. Nothing changes then and the last title
            // is kept.
            if (e.AddedItems.Count > 0)
            {
                MenuInfo menu = (MenuInfo)e.AddedItems[0];
                LastSelectTitle = menu.title;

                switch (menu.title)
                {
                    case "按键":
                    case "Button":
                        image_background.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Image/background.png"));
                        Navigation.Navigate(PageButton.instance);
                        canvas_button.Visibility = Visibility.Visible;
                        // The callback is only assigned the first time, so later visits keep the
                        // existing one.
                        if (PageButton.instance.jump_action == null)
                        {
                            PageButton.instance.jump_action = jump;
                        }
                        break;
                    // This title has only a Chinese case, and it leaves the background and the
                    // button canvas as they were.
                    case "灯效":
                        Navigation.Navigate(PageLighting.instance);
                        break;
                    case "性能":
                    case "Performance":
                        image_background.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Image/background_mouse3.png"));
                        Navigation.Navigate(PagePerformance.instance);
                        canvas_button.Visibility = Visibility.Visible;
                        break;
                    case "配置文本":
                    case "Profile":
                        image_background.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Image/background_mouse2.png"));
                        Navigation.Navigate(PageSetText.instance);
                        canvas_button.Visibility = Visibility.Collapsed;
                        break;
                    case "宏定义":
                    case "Macro":
                        image_background.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Image/background_mouse4.png"));
                        Navigation.Navigate(PageMacro.instance);
                        if (PageMacro.instance.tip_action == null)
                        {
                            PageMacro.instance.tip_action = tips;
                        }
                        canvas_button.Visibility = Visibility.Collapsed;
                        break;
                    case "设置":
                        Navigation.Navigate(PageSet.instance);
                        break;
                    case "关于":
                    case "About":
                        image_background.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Image/background_mouse2.png"));
                        Navigation.Navigate(PageAbout.instance);
                        canvas_button.Visibility = Visibility.Collapsed;
                        break;

                }

            }
        }

        private void tips(bool b)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                Lbl_Tips_Details.Content = Common.Universal.LanguageString("tips_saving");
                Border_Tips.Visibility = Visibility.Visible;

                Task.Run(async () =>
                {
                    await Task.Delay(1000);
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        Border_Tips.Visibility = Visibility.Hidden;
                    });

                });
            });
        }

        private void jump(bool b)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                // Index 2 is the Macro entry in the menuInfos order.
                list_box.SelectedIndex = 2;
            });
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Button btn = (Button)sender;

            // The Tag "111" marks OK. Any other tag, meaning Default with "222", resets the
            // current page and then runs the OK path.
            if (btn.Tag.ToString() == "111")
            {
                if (Config.isOpenMouse || Config.isOpenDongle)
                {
                    Task.Run(() =>
                    {
                        string sRet = "";
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            SetButtonEnable(false);
                        });
                        // Only the Button and Performance pages write to the device. Other pages
                        // still get the completion message.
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

                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            SetButtonEnable(true);

                            MessageBoxHelper.Info(Common.Universal.LanguageString("tips_setting_complete"), Common.Universal.LanguageString("tips"), (callback) =>
                            {
                            }, MessageBoxDemo.Components.MessageBoxWindow.ButtonType.OK);
                        });
                    });
                }
                else
                {
                    MessageBoxHelper.Info(WelleTia.Common.Universal.LanguageString("tips_disconnect_tips"), Common.Universal.LanguageString("tips"), (callback) =>
                    {
                    }, MessageBoxDemo.Components.MessageBoxWindow.ButtonType.OK);
                }
            }
            else
            {
                switch (LastSelectTitle)
                {
                    case "按键":
                    case "Button":
                        JsonData.Default_MouseSensity();
                        break;
                    case "性能":
                    case "Performance":
                        JsonData.Default_Performance();
                        break;
                }

                // Default reuses the OK path, so the reset values are written at once. If nothing
                // is connected, the disconnect message is shown instead.
                Button_Click(Btn_OK, null);
            }
        }

        //设置按钮是否可用
        private void SetButtonEnable(bool enable = true)
        {
            if (enable)
            {
                Border_Tips.Visibility = Visibility.Hidden;
                Btn_OK.IsEnabled = true;
                Btn_Default.IsEnabled = true;
                list_box.IsEnabled = true;

                CZNotification.Post("ENABLE", true);
            }
            else
            {
                Lbl_Tips_Details.Content = Common.Universal.LanguageString("tips_setting");
                Border_Tips.Visibility = Visibility.Visible;
                Btn_Default.IsEnabled = false;
                Btn_OK.IsEnabled = false;
                list_box.IsEnabled = false;

                CZNotification.Post("ENABLE", false);
            }
        }

        public void RefreshBattery()
        {
            int nRet = HidDrive.get_device_info_mus(out HidDrive.Dev_info info);

            Config.batteryLevel = info.Battery;
            Console.WriteLine(string.Format("current battery level: {0}", Config.batteryLevel));
            this.Dispatcher.Invoke(() =>
            {
                // The thresholds are inclusive upper bounds: 25 shows battery1, 26–50 battery2,
                // 51–75 battery3, and above 75 battery4. Zero or negative values also show
                // battery1.
                if (Config.batteryLevel <= 25)
                {
                    Img_Battery.Source = new BitmapImage(new Uri("pack://application:,,,/Image/battery1.png"));
                }
                else if (Config.batteryLevel > 25 && Config.batteryLevel <= 50)
                {
                    Img_Battery.Source = new BitmapImage(new Uri("pack://application:,,,/Image/battery2.png"));
                }
                else if (Config.batteryLevel > 50 && Config.batteryLevel <= 75)
                {
                    Img_Battery.Source = new BitmapImage(new Uri("pack://application:,,,/Image/battery3.png"));
                }
                else
                {
                    Img_Battery.Source = new BitmapImage(new Uri("pack://application:,,,/Image/battery4.png"));
                }
            });
        }

        //语言切换
        string sLastLan = "";

        /// <summary>
        /// sLastLan starts empty, so the first click always selects English, whatever language is
        /// showing. Later clicks alternate between the two.
        /// </summary>
        private void Button_Language_Click(object sender, RoutedEventArgs e)
        {
            #region zh-cn.xaml中的控件名称与en-us.xaml的控件名称相同 但是Source却不同
            //收集所有语言资源字典
            List<ResourceDictionary> langRdl = new List<ResourceDictionary>();
            foreach (ResourceDictionary item in Application.Current.Resources.MergedDictionaries)
            {
                if (item.Source.ToString().Contains("en-us") || item.Source.ToString().Contains("zh-cn"))
                {
                    langRdl.Add(item);
                }
            }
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
            ResourceDictionary res = langRdl.FirstOrDefault(d => d.Source.OriginalString.Equals(requestedCulture));

            // Remove and Add together move the dictionary to the end of MergedDictionaries. Later
            // dictionaries win key lookups, so its strings override the other language's
            // same-named keys.
            Application.Current.Resources.MergedDictionaries.Remove(res);
            Application.Current.Resources.MergedDictionaries.Add(res);

            #endregion
        }


    }
}
