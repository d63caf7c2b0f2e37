using System.Windows.Controls;

namespace WelleTia
{
    /// <summary>
    /// Shown while no mouse is connected.
    /// </summary>
    public partial class PageUnable : Page
    {
        private static PageUnable _instance;
        /// <summary>
        /// Created on first access and reused afterwards.
        /// </summary>
        public static PageUnable instance => _instance ?? (_instance = new PageUnable());
        public PageUnable() => InitializeComponent();
    }
}
