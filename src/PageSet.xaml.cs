using System.Windows.Controls;

namespace WelleTia
{
    /// <summary>
    /// The page MainWindow opens for the title 设置; no menu entry carries that title.
    /// </summary>
    public partial class PageSet : Page
    {
        private static PageSet _instance;
        /// <summary>
        /// Created on first access and reused afterwards.
        /// </summary>
        public static PageSet instance => _instance ?? (_instance = new PageSet());
        public PageSet() => InitializeComponent();
    }
}
