/*
 * Tests macro persistence through JsonData.SaveMacro and Settings.LoadJsonData, and
 * MacroButtonStatus, which holds which of PageMacro's editing buttons are usable. Loaded brings a
 * status to a state with a macro loaded and a step selected. The tests then drive it through
 * record_style or insert_style, and Usable turns its enable flags into a short string such as "3 4
 * 7 list" for comparison.
 */
using System.Collections.ObjectModel;
using System.Linq;
using WelleTia;
using WelleTia.Common;
using Xunit;

namespace M800ProDriver.Tests
{
    public class MacroTests
    {
        [Fact]
        public void SavedMacrosLoadAgainWithTheirSteps()
        {
            Settings.Load();
            // Settings.Load starts with no macros, so the two saved here are the only ones read
            // back.
            Assert.Empty(JsonData.mouseMacro);
            // As PageMacro's SaveMacroName and SaveCurMacro store them.
            JsonData.mouseMacro.Add(new Macro { id = "638400000000000000", title = "Copy", status = "1",
                MacroInfos = new[] { "1500 50ms  ↓ A 65", "1620 50ms  ↑ A 65" } });
            JsonData.mouseMacro.Add(new Macro { id = "638400000000000001", title = "New", status = "0", MacroInfos = new string[] { } });
            JsonData.SaveMacro();

            // SaveMacro stores the macros in Param.mousemacro; ReadConfig reads that from the
            // saved settings, and LoadJsonData rebuilds mouseMacro from it.
            Config.ReadConfig();
            Assert.Contains("Copy", (string)Config.Configs.Param.mousemacro);
            Settings.LoadJsonData();
            // Assert.Collection also checks the count and the order.
            Assert.Collection(JsonData.mouseMacro,
                m =>
                {
                    Assert.Equal(new[] { "638400000000000000", "Copy", "1" }, new[] { m.id, m.title, m.status });
                    Assert.Equal(new[] { "1500 50ms  ↓ A 65", "1620 50ms  ↑ A 65" }, m.MacroInfos);
                },
                m =>
                {
                    Assert.Equal(new[] { "638400000000000001", "New", "0" }, new[] { m.id, m.title, m.status });
                    // Assert.Empty throws on null, so an empty step array must come back as an
                    // array.
                    Assert.Empty(m.MacroInfos);
                });
        }

        /// <summary>
        /// The buttons PageMacro's insert_style/record_style leave usable for a loaded, edited
        /// macro with a selected step: mode 1 records, 2 inserts, 3 and -1 have stopped.
        /// </summary>
        [Theory]
        [InlineData(1, 1, "")]
        [InlineData(2, 1, "3")]
        [InlineData(3, 1, "3 4 6 7 list")]
        [InlineData(-1, 0, "6 7 list")]
        public void EditingButtonsFollowTheRecordMode(int mode, int steps, string usable)
        {
            // With no steps, as in the -1 row, buttons 3 and 4 stay off.
            var infos = new ObservableCollection<MacroInfo>(Enumerable.Range(0, steps).Select(i => new MacroInfo()));
            var status = Loaded(infos);
            status.IsEdit = true;
            // Mode 1 goes through record_style, while the insert and stopped modes go through
            // insert_style.
            if (mode == 1)
                status.record_style(mode, infos);
            else
                status.insert_style(mode, infos);
            Assert.Equal(usable, Usable(status));
        }

        [Fact]
        public void SaveAfterADelayModeChangeOutlastsARecording()
        {
            var infos = new ObservableCollection<MacroInfo> { new MacroInfo() };
            var status = Loaded(infos);
            Assert.Equal("3 4 7 list", Usable(status));
            status.enable6 = true; // MarkStatus
            status.record_style(1, infos);
            // Recording turns save off, and stopping with mode 3 turns it back on because it was
            // marked before recording, even without IsEdit.
            Assert.False(status.enable6);
            status.record_style(3, infos);
            Assert.True(status.enable6);
        }

        /// <summary>
        /// As PageMacro's Page_Loaded, list_box_SelectionChanged and list_info_SelectionChanged
        /// leave it with a step selected.
        /// </summary>
        private static MacroButtonStatus Loaded(ObservableCollection<MacroInfo> infos)
        {
            var status = new MacroButtonStatus();
            status.nomacro_style();
            // With no macro selected, only the list is usable.
            Assert.Equal("list", Usable(status));
            status.IsEdit = false;
            status.enable6 = true; // text_lock_TextChanged while a fixed-interval macro loads
            // With a step present, the checks that follow expect 3, 4, 7 and the list to be usable
            // and save to be off.
            status.check_selmacro(infos, true);
            status.selInfo = new MacroInfo();
            status.enable7 = true;
            return status;
        }

        private static string Usable(MacroButtonStatus s)
        {
            // Flags are listed in the fixed order 3 4 6 7 list, and none set gives "".
            return string.Join(" ", new[] { s.enable3 ? "3" : null, s.enable4 ? "4" : null, s.enable6 ? "6" : null, s.enable7 ? "7" : null, s.enablelist ? "list" : null }.Where(x => x != null));
        }
    }
}
