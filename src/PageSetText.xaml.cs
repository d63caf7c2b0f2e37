using System.Linq;
using System.Windows;
using System.Windows.Controls;
using WelleTia.Common;

namespace WelleTia
{
    /// <summary>
    /// The profile page: lists the profiles with the active one selected. Choosing one switches to
    /// it through PageButton.
    /// </summary>
    public partial class PageSetText : Page
    {
        private static PageSetText _instance;
        /// <summary>
        /// Created on first access and reused afterwards.
        /// </summary>
        public static PageSetText instance => _instance ?? (_instance = new PageSetText());
        public PageSetText() => InitializeComponent();

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Detached while the list is filled, so showing the active profile switches nothing.
            list_record.SelectionChanged -= list_record_SelectionChanged;
            list_record.ItemsSource = JsonData.recordFiles;

            // The active profile is found as PageButton finds it: by the last character, with the
            // profile word in the display language.
            string m = Config.Configs.Module.module.ToString();
            m = Config.isEnglish ? m.Replace("配置", "Profile") : m.Replace("Profile", "配置");
            list_record.SelectedItem = JsonData.recordFiles.FirstOrDefault(r => r.title.Substring(r.title.Length - 1).Equals(m.Substring(m.Length - 1)))
                ?? JsonData.recordFiles[0];
            list_record.SelectionChanged += list_record_SelectionChanged;
        }

        private void list_record_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            PageButton.instance.list_record_SelectionChanged(sender, e);
            // JsonData.Init has replaced recordFiles, so the list is bound to the new one.
            Page_Loaded(null, null);
        }
    }
}
