/*
 * A WPF page that also keeps one lazily created shared instance.
 */
namespace WelleTia
{
    using System.Windows;
    using System.Windows.Controls;

    public partial class PageLighting : Page
    {
        private static PageLighting _instance;
        /// <summary>
        /// The first read builds the page, and later reads return that same object.
        /// </summary>
        public static PageLighting instance => _instance ?? (_instance = new PageLighting());
        public PageLighting() => InitializeComponent();
    }
}
