/*
 * Code-behind for the About page, which shows the mouse firmware, serial number and dongle
 * firmware versions and runs firmware upgrades for the mouse or the dongle. The constructor picks
 * the newest zip package for each device and connects the shared RtkCfu callbacks. A button click
 * checks the package against the current version, asks for confirmation, locks the UI and starts
 * the update on a worker task. Progress and status reports come back through the callbacks and are
 * marshalled to the UI thread. The final message box either relaunches the application or restores
 * the UI that ShowUpdateUI locked.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using windows_daltazo_cfu;

namespace WelleTia
{
    /// <summary>
    /// PageAbout.xaml 的交互逻辑
    /// </summary>
    public partial class PageAbout : Page
    {
        /// <summary>
        /// Backing field for the lazily created page returned by instance; the public constructor
        /// can still create other pages.
        /// </summary>
        private static PageAbout _instance;

        public static PageAbout instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new PageAbout();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Package paths are resolved once, in the constructor, so packages added later are not
        /// seen by this page.
        /// </summary>
        String fwFilePath = "";
        String dongleFilePath = "";
        /// <summary>
        /// One RtkCfu serves both the version checks and the updates, so its callbacks are wired
        /// once in the constructor.
        /// </summary>
        RtkCfu rtkCfu = new RtkCfu();
        /// <summary>
        /// Selects which half of the progress bar a report fills: 0 for the first pass, 1 after the
        /// first pass reaches 100%.
        /// </summary>
        int updateIndex = 0;

        public PageAbout()
        {
            InitializeComponent();
            Lbl_Version.Content = "v1.0 bulid 0073";
            // FindFilePath reads the fw and dongle folders under the base directory;
            // Directory.GetFiles throws if a folder is missing, so construction fails in that
            // case.
            fwFilePath = FindFilePath();
            dongleFilePath = FindFilePath(false);
            rtkCfu.InfoCallback = InfoCallback;
            rtkCfu.ProgressCallback = ProgressCallback;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // ENABLE sets this page's enabled state directly, while DONGLE refreshes the dongle
            // label through the Dispatcher because that notification may arrive off the UI thread.
            CZNotification.Add("ENABLE", obj =>
            {
                this.IsEnabled = (bool)obj;
            });
            CZNotification.Add("DONGLE", obj =>
            {
                this.Dispatcher.Invoke(() => 
                {
                    GetDongleVer((bool)obj);
                });
            });

            // The progress bar and tip label stay hidden until ShowUpdateUI reveals them.
            Progress_FW.Visibility = Visibility.Hidden;
            Lbl_Tips.Visibility = Visibility.Hidden;
        }

        private void Page_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)//进入当前页面
            {
                // The firmware version is reread when it is unknown or when isReadFwVer asks for
                // it. The flag is cleared afterwards, so it forces at most one read.
                if (Common.Config.isOpenMouse || Common.Config.isOpenDongle)//打开鼠标或者切换到驱动界面
                {
                    //固件版本显示
                    Console.WriteLine(Common.JsonData.firmware ?? "");
                    // Removing every '0' and '.' leaves nothing for an empty or all-zero version:
                    // "0.0.0" becomes "" and triggers a read, while "1.0.2" becomes "12" and does
                    // not.
                    if (Common.JsonData.firmware.Replace("0", "").Replace(".", "").Length == 0 || Common.Config.isReadFwVer)
                    {
                        // This sleep runs on the UI thread, so the page is blocked for
                        // intervalSetDevice before the read starts.
                        Thread.Sleep(Common.Config.intervalSetDevice);//软重启要延迟几百毫秒
                        Common.JsonData.ReadUsbinfo(new Action<bool>((b) =>
                        {
                            // The read result is applied through the Dispatcher. On failure the
                            // labels keep only their prefixes, so stale values are cleared.
                            System.Windows.Application.Current.Dispatcher.Invoke(() =>
                            {
                                if (b)
                                {
                                    label_fw.Content = Common.Universal.LanguageString("about_fw_ver") + Common.JsonData.firmware;
                                    label_sn.Content = "SN: " + Common.JsonData.SerialNumber;
                                }
                                else
                                {
                                    label_fw.Content = Common.Universal.LanguageString("about_fw_ver");
                                    label_sn.Content = "SN: ";
                                }
                            });
                        }));
                    }
                    Common.Config.isReadFwVer = false;
                }

                //dongle版本显示
                if (Common.Config.isDongleExist)
                {
                    Btn_DongleUpgrade.IsEnabled = true;
                    // DongleExists writes the version into Config.sDongleVer before GetDongleVer
                    // reads it to build the label.
                    GetDongleVer(Common.HidDrive.DongleExists(out Common.Config.sDongleVer));
                }
                else
                {
                    Btn_DongleUpgrade.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// The button and the label are enabled together from b. A disabled label shows only the
        /// resource prefix in a fixed RGB colour; an enabled label appends sDongleVer in white.
        /// </summary>
        private void GetDongleVer(bool b)
        {
            Btn_DongleUpgrade.IsEnabled = b;
            label_dongle_fw.IsEnabled = Btn_DongleUpgrade.IsEnabled;

            if (!label_dongle_fw.IsEnabled)
            {
                label_dongle_fw.Content = Application.Current.Resources["about_dongle_fw_ver"] as String;
                System.Windows.Media.Color color = System.Windows.Media.Color.FromRgb(105, 105, 105);
                System.Windows.Media.SolidColorBrush brush = new System.Windows.Media.SolidColorBrush(color);
                label_dongle_fw.Foreground = brush;
            }
            else
            {
                label_dongle_fw.Content = (Application.Current.Resources["about_dongle_fw_ver"] as String) + Common.Config.sDongleVer;
                label_dongle_fw.Foreground = System.Windows.Media.Brushes.White;
            }
        }

        /// <summary>
        /// Returns the zip whose file name ends, after the last underscore, in the largest integer.
        /// For example, "fw_7" and "fw_12" give "fw_12". It returns "" when there are no zips or no
        /// suffix above 0.
        /// </summary>
        private String FindFilePath(bool isMouse = true)
        {
            String st = "";
            String sPath = "";
            if (isMouse)
                sPath = AppDomain.CurrentDomain.BaseDirectory + "\\fw";
            else
                sPath = AppDomain.CurrentDomain.BaseDirectory + "\\dongle";
            String[] files = Directory.GetFiles(sPath, "*.zip", SearchOption.AllDirectories);

            int index = 0;
            foreach (String fileFullName in files)
            {
                String fileName = Path.GetFileNameWithoutExtension(fileFullName);
                String[] arr = fileName.Split('_');
                // int.Parse throws when the last underscore-separated part is not an integer, for
                // example "fw_beta".
                int number = int.Parse(arr[arr.Length - 1]);
                // The comparison is strict, so on a tie the first file found is kept.
                if (number > index)
                {
                    index = number;
                    st = fileFullName;
                }
            }
            return st;
        }

        private void Btn_FwUpgrade_Click(object sender, RoutedEventArgs e)
        {
            // Three guards run in order, each showing a message and returning: the mouse must be
            // open, its firmware version must be known, and CheckMouseUpdate must accept the
            // package.
            if (!Common.Config.isOpenMouse)
            {
                MessageBoxDemo.Components.MessageBoxHelper.Info(string.Format(Application.Current.Resources["about_fw_upgrade_unable1"] as String, "\r\n"), 
                    Application.Current.Resources["tips"] as String, callback =>
                {

                }, MessageBoxDemo.Components.MessageBoxWindow.ButtonType.OK);
                return;
            }

            if (Common.JsonData.firmware.Replace("0", "").Replace(".", "").Length == 0)
            {
                MessageBoxDemo.Components.MessageBoxHelper.Info(Application.Current.Resources["about_fw_upgrade_unable2"] as String,
                    Application.Current.Resources["tips"] as String, callback =>
                    {

                    }, MessageBoxDemo.Components.MessageBoxWindow.ButtonType.OK);
                return;
            }

            String txtString = "";

            // CheckMouseUpdate also returns text that is put into the confirmation message.
            bool b = rtkCfu.CheckMouseUpdate(fwFilePath, Common.JsonData.firmware, out txtString);
            if (!b)
            {
                MessageBoxDemo.Components.MessageBoxHelper.Info(Application.Current.Resources["about_fw_upgrade_unable3"] as String,
                    Application.Current.Resources["tips"] as String, callback =>
                {

                }, MessageBoxDemo.Components.MessageBoxWindow.ButtonType.OK);
                return;
            }


            MessageBoxDemo.Components.MessageBoxHelper.Ask(
                    string.Format(Application.Current.Resources["about_fw_upgrade_confirm"] as String, txtString), 
                    Application.Current.Resources["tips"] as String, callback =>
            {
                // Only OK locks the UI and starts the update; cancelling leaves the page
                // unchanged.
                if (callback == MessageBoxResult.OK)
                {
                    ShowUpdateUI(Common.Universal.LanguageString("about_fw_updating"));
                    StartOTA();
                }
            }, MessageBoxDemo.Components.MessageBoxWindow.ButtonType.OKCancel);
        }

        private void StartOTA(bool isMouse = true)
        {
            // The progress bar is reset here, before the task starts, so no report from the new
            // task can arrive before the reset.
            updateIndex = 0;
            Progress_FW.Value = 0;

            // Callbacks are set in the constructor, before either check or this task can report.
            // The task's reports arrive off the UI thread, which is why each one goes through the
            // Dispatcher.

            if (isMouse)
            {
                Task.Run(() =>
                {
                    rtkCfu.UpdateMouseAllDevice(fwFilePath);
                });
            }
            else
            {
                Task.Run(() =>
                {
                    rtkCfu.UpdateDongleAllDevice(dongleFilePath);
                });
            }
        }

        /// <summary>
        /// The checks run in order: "find no device" must match the whole message, and each later
        /// phrase only needs to appear in it, case-insensitively. Messages that match none are only
        /// written to the console.
        /// </summary>
        private void InfoCallback(int state, String info)
        {
            Console.WriteLine(info);
            this.Dispatcher.Invoke(() =>
            {
                if (info.ToLower() == "find no device")
                {
                    ShowMsgBox(Common.Universal.LanguageString("about_no_device"));
                }
                else if (info.ToLower().Contains("no need"))
                {
                    ShowMsgBox(Common.Universal.LanguageString("about_fw_upgrade_unable3"));
                }
                else if (info.ToLower().Contains("update fail"))
                {
                    ShowMsgBox(Common.Universal.LanguageString("about_upgrade_failed"));
                }
                else if (info.ToLower().Contains("update error"))
                {
                    ShowMsgBox(Common.Universal.LanguageString("about_upgrade_failed"));
                }
                else if (info.ToLower().Contains("update done"))
                {
                    // The success message includes the restart text, and ShowMsgBox looks for that
                    // text to relaunch the application.
                    Lbl_Tips.Content = Common.Universal.LanguageString("about_upgrade_success");
                    ShowMsgBox(Common.Universal.LanguageString("about_upgrade_success") + Common.Universal.LanguageString("about_restart"));
                }
            });
        }

        /// <summary>
        /// Only the percentage is passed on to the progress bar.
        /// </summary>
        private void ProgressCallback(int index, int progress, uint status)
        {
            UpdateProgress(progress);
        }

        delegate void DelegateProgress(int percent);
        /// <summary>
        /// Splits the bar into two halves. Percent 40 gives 20 in the first pass and 70 in the
        /// second; 99 gives 49 because of integer division. Out-of-range values become 0.
        /// </summary>
        private void UpdateProgress(int percent)
        {
            if (percent < 0 || percent > 100) percent = 0;
            this.Dispatcher.Invoke(() =>
            {
                int v = percent / 2;
                if (updateIndex == 0)
                {
                    Progress_FW.Value = v;
                }
                else
                {
                    Progress_FW.Value = 50 + v;
                }
                // The first 100% report moves updateIndex to the second half. Later 100% reports
                // leave it at 1.
                if (percent == 100)
                {
                    if (updateIndex == 0)
                    {
                        updateIndex++;
                    }
                    
                }
            });
        }

        private void Btn_DongleUpgrade_Click(object sender, RoutedEventArgs e)
        {
            String str = "";
            // The check uses sDongleVer as it was last read when the page became visible.
            bool b = rtkCfu.CheckDongleUpdate(dongleFilePath, Common.Config.sDongleVer, out str);
            if (!b)
            {
                MessageBoxDemo.Components.MessageBoxHelper.Info(Common.Universal.LanguageString("about_fw_upgrade_unable3"),
                    Common.Universal.LanguageString("tips"), callback =>
                    {

                    }, MessageBoxDemo.Components.MessageBoxWindow.ButtonType.OK);
                return;
            }

            MessageBoxDemo.Components.MessageBoxHelper.Ask(
                    string.Format(Application.Current.Resources["about_dongle_fw_upgrade_confirm"] as String, str), 
                    Application.Current.Resources["tips"] as String, 
                    callback =>
            {
                if (callback == MessageBoxResult.OK)
                {
                    ShowUpdateUI(Common.Universal.LanguageString("about_dongle_fw_updating"));
                    StartOTA(false);
                }
            }, MessageBoxDemo.Components.MessageBoxWindow.ButtonType.OKCancel);
        }

        /// <summary>
        /// This runs only when OK is pressed. If the message contains the restart wording in
        /// Chinese or English, the application is relaunched; otherwise the UI locked by
        /// ShowUpdateUI is restored.
        /// </summary>
        private void ShowMsgBox(String details)
        {
            MessageBoxDemo.Components.MessageBoxHelper.Ask(details, Common.Universal.LanguageString("tips"), callback =>
            {
                if (callback == MessageBoxResult.OK)
                {
                    // The executable is resolved against the application base directory, as the
                    // packages are, not the current working directory.
                    if (details.Contains("重启") || details.ToLower().Contains("restart"))
                    {
                        var directory = AppDomain.CurrentDomain.BaseDirectory;
                        // The new process is started before Shutdown closes the current one.
                        System.Diagnostics.Process.Start(directory + "\\M800Pro Driver.exe"); // 重启程序
                        System.Windows.Application.Current.Shutdown(); // 关闭当前程序
                    }
                    else
                    {
                        Btn_FwUpgrade.IsEnabled = true;
                        // The dongle button is re-enabled only if a dongle was present, matching
                        // the visibility handler.
                        Btn_DongleUpgrade.IsEnabled = Common.Config.isDongleExist;
                        Progress_FW.Visibility = Visibility.Hidden;
                        Lbl_Tips.Visibility = Visibility.Hidden;

                        // These two posts reverse the HOTPLUG and ENABLE posts that ShowUpdateUI
                        // makes.
                        CZNotification.Post("ENABLE", true);
                        CZNotification.Post("HOTPLUG", false);
                    }
                }
            }, MessageBoxDemo.Components.MessageBoxWindow.ButtonType.OK);
        }

        /// <summary>
        /// Locks the UI for an update. Posting ENABLE false also disables this page through its own
        /// ENABLE subscription, and the buttons stay off until ShowMsgBox restores them.
        /// </summary>
        private void ShowUpdateUI(String details)
        {
            CZNotification.Post("HOTPLUG", true);
            CZNotification.Post("ENABLE", false);
            Btn_FwUpgrade.IsEnabled = false;
            Btn_DongleUpgrade.IsEnabled = false;
            Progress_FW.Visibility = Visibility.Visible;
            Lbl_Tips.Visibility = Visibility.Visible;
            Lbl_Tips.Content = details;
        }

        private void Brarorex_Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // Opens one of two vendor pages in the default handler, chosen by the language flag.
            if (Common.Config.isEnglish)
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("https://vendor.example/en"));
            }
            else
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("https://www.vendor.example/"));
            }
        }
    }
}
