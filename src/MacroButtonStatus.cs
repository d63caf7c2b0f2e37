using Prism.Mvvm;
using System.Collections.ObjectModel;
using WelleTia.Common;

namespace WelleTia {
    /// <summary>
    /// PageMacro's DataContext: enableN is whether the button with Tag N can be used (3 insert,
    /// 4 remove last, 6 save, 7 apply delay, 21 cancel), enablelist whether the macro list can.
    /// </summary>
    public class MacroButtonStatus : BindableBase {
        private bool _enable3, _enable4, _enable6, _enable7, _enable21, _enablelist;
        /// <summary>
        /// The steps on screen differ from the stored macro, so Save acts once recording ends.
        /// </summary>
        public bool IsEdit { get; set; }
        /// <summary>
        /// The selected step, which Apply sets.
        /// </summary>
        public MacroInfo selInfo { get; set; }
        public bool enable3 { get { return _enable3; } set { SetProperty(ref _enable3, value); } }
        public bool enable4 { get { return _enable4; } set { SetProperty(ref _enable4, value); } }
        public bool enable6 { get { return _enable6; } set { SetProperty(ref _enable6, value); } }
        public bool enable7 { get { return _enable7; } set { SetProperty(ref _enable7, value); } }
        public bool enable21 { get { return _enable21; } set { SetProperty(ref _enable21, value); } }
        public bool enablelist { get { return _enablelist; } set { SetProperty(ref _enablelist, value); } }

        /// <summary>
        /// No macro selected: of the bound controls only the list and Cancel act.
        /// </summary>
        public void nomacro_style() {
            enable3 = enable4 = enable6 = enable7 = false;
            enable21 = enablelist = true;
        }
        /// <summary>
        /// Mode 1 records; any other mode has stopped.
        /// </summary>
        public void record_style(int mode, ObservableCollection<MacroInfo> infos) {
            style(mode, infos);
        }
        /// <summary>
        /// Mode 2 inserts; any other mode has stopped.
        /// </summary>
        public void insert_style(int mode, ObservableCollection<MacroInfo> infos) {
            style(mode, infos);
        }
        /// <summary>
        /// The list waits while the name overlay is open.
        /// </summary>
        public void create_style(bool open, ObservableCollection<MacroInfo> infos) {
            enablelist = !open;
        }
        /// <summary>
        /// The states for a freshly loaded macro, or none selected.
        /// </summary>
        public void check_selmacro(ObservableCollection<MacroInfo> infos, bool selected) {
            if (selected) {
                style(-1, infos);
            } else {
                nomacro_style();
            }
        }
        private void style(int mode, ObservableCollection<MacroInfo> infos) {
            // While recording or inserting, only Insert (to stop inserting) acts among these.
            bool busy = mode == 1 || mode == 2;
            bool steps = infos != null && infos.Count > 0;
            // A Save pending from a delay-mode change stays pending after the session.
            if (busy && enable6) {
                IsEdit = true;
            }
            enable3 = mode == 2 || (!busy && steps);
            enable4 = !busy && steps;
            enable6 = !busy && IsEdit;
            enable7 = !busy && selInfo != null;
            enablelist = !busy;
        }
    }
}
