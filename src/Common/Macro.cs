using Prism.Mvvm;

namespace WelleTia.Common
{
    /// <summary>
    /// A stored macro. Save_MouseMacro writes every public property as a JSON key and
    /// Init_MouseMacro maps them back, so these four properties are the stored format.
    /// </summary>
    public class Macro : BindableBase
    {
        private string _title;
        public string id { get; set; }
        /// <summary>
        /// Notifies, so a rename shows in PageMacro's list.
        /// </summary>
        public string title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }
        /// <summary>
        /// One line per step: "id interval device flag key key_message", e.g. "1500 120ms  ↓ A 65".
        /// </summary>
        public string[] MacroInfos { get; set; }
        /// <summary>
        /// "0" normal, "1" fixed interval, "2" no delay.
        /// </summary>
        public string status { get; set; }
    }

    /// <summary>
    /// One step of the macro being edited in PageMacro.
    /// </summary>
    public class MacroInfo : BindableBase
    {
        private string _interval;
        /// <summary>
        /// The step's time in ms.
        /// </summary>
        public long id { get; set; }
        /// <summary>
        /// The delay sent, e.g. "120ms". Notifies, so the delay modes' rewrites show in list_info.
        /// </summary>
        public string interval
        {
            get { return _interval; }
            set { SetProperty(ref _interval, value); }
        }
        /// <summary>
        /// The recorded or saved delay, which Normal mode restores.
        /// </summary>
        public string interval_orginal { get; set; }
        public string device { get; set; }
        /// <summary>
        /// "↓" press or "↑" release.
        /// </summary>
        public string flag { get; set; }
        public string key { get; set; }
        /// <summary>
        /// The virtual-key code.
        /// </summary>
        public string key_message { get; set; }
    }
}
