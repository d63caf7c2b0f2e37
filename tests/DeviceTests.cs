/*
 * Checks what JsonData's writers and HidDrive's code builders send to the mouse library by reading
 * it back. Each test loads settings, edits the static Config.Configs.Param or JsonData
 * collections, and calls Set_MouseButton or Set_Performance, expecting "" for success. It then
 * compares the library's state through helpers that turn getter buffers into hex strings or int
 * arrays. The stub_ entry points set which devices are present and make one key write fail, and
 * tests that change them restore them in finally because the library keeps that state across
 * tests. GetHidCode and GetMacroCode are checked from their inputs alone.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using WelleTia.Common;
using Xunit;

namespace M800ProDriver.Tests
{
    /// <summary>
    /// The writes to the mouse, through the USBHID.dll stand-in (stubs/USBHID), which keeps what
    /// is written and answers HidDrive's getters from it.
    /// </summary>
    public class DeviceTests
    {
        /// <summary>
        /// Sets whether the mouse and the receiver are present, 1 or 0 each; 1, 1 is the state
        /// other tests expect.
        /// </summary>
        [DllImport("USBHID.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void stub_set_present(int mouse, int dongle);

        /// <summary>
        /// Makes the write for one device key index fail; indexes count from 1 in the order Keymap
        /// returns, and 0 refuses none.
        /// </summary>
        [DllImport("USBHID.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void stub_refuse_key(int keyindex);

        /// <summary>
        /// Registered with the stand-in as the main window registers its own, and kept alive here.
        /// </summary>
        private static readonly HidDrive.callback_t wireless = status => Config.isWirelessConnect = status == 1;

        /// <summary>
        /// Param is indexed by the button's name: left, right, wheel_click, key_4, key_5 or
        /// dpi_key.
        /// </summary>
        private static void SetButton(string key, string title, string code)
        {
            Config.Configs.Param[key].title = title;
            Config.Configs.Param[key].code = code;
        }

        /// <summary>
        /// The six codes come back in the order left, right, wheel_click, key_4, key_5, dpi_key, as
        /// the first button test shows.
        /// </summary>
        private static int[] Keymap()
        {
            int[] codes = new int[6];
            HidDrive.getkeymap_mus(codes);
            return codes;
        }

        /// <summary>
        /// Each int is written as two lowercase hex digits, and only the first count are used,
        /// count being what the getter reports as filled.
        /// </summary>
        private static string Hex(int[] bytes, int count)
        {
            return string.Concat(bytes.Take(count).Select(b => b.ToString("x2")));
        }

        private static string Dpi()
        {
            int[] bytes = new int[64];
            return Hex(bytes, HidDrive.getdpi_mus(bytes));
        }

        /// <summary>
        /// Reads up to 250 bytes of a macro slot from offset 0, enough to hold both chunks of a
        /// 60-byte macro.
        /// </summary>
        private static string MacroSlot(int slot)
        {
            int[] bytes = new int[250];
            return Hex(bytes, HidDrive.getmacrobuffer_mus(slot, 0, 250, bytes));
        }

        /// <summary>
        /// Returned in the order rate, lod, debounce, which the expected arrays follow.
        /// </summary>
        private static int[] Performance()
        {
            int[] rate = new int[1], lod = new int[1], debounce = new int[1];
            HidDrive.get_usbreport_rate_mus(rate);
            HidDrive.getlod_mus(lod);
            HidDrive.get_debounce_time_mus(debounce);
            return new[] { rate[0], lod[0], debounce[0] };
        }

        [Fact]
        public void ButtonCodesLandAtTheirDeviceIndexes()
        {
            Settings.Load();
            SetButton("left", "Ctrl+A", "050104");
            SetButton("right", "鼠标中键", "030400");
            SetButton("key_4", "音量+", "01E900");
            SetButton("key_5", "音量-", "01EA00");
            SetButton("dpi_key", "鼠标左键", "030100");

            // An empty string means every button write was accepted.
            Assert.Equal("", JsonData.Set_MouseButton());
            // wheel_click keeps its default code, which goes as ffffff.
            Assert.Equal(new[] { 0x050104, 0x030400, 0xffffff, 0x01E900, 0x01EA00, 0x030100 }, Keymap());
        }

        [Theory]
        [InlineData(true, "鼠标右键", "鼠标左键", 1)]
        [InlineData(false, "Left", "Right", 0)]
        public void DefaultMainButtonsGoAsFfffffWithTheirHand(bool interchange, string left, string right, int hands)
        {
            Settings.Load();
            // The hand and the first two codes are first set to other values, so the asserts fail
            // if Set_MouseButton skips these writes.
            HidDrive.set_switching_hands_mus(1 - hands, new byte[64]);
            HidDrive.setkeymap_mus(1, 0x030200, new byte[64]);
            HidDrive.setkeymap_mus(2, 0x030100, new byte[64]);
            Config.Configs.Param.interchange = interchange;
            SetButton("left", left, "030200");
            SetButton("right", right, "030100");

            Assert.Equal("", JsonData.Set_MouseButton());
            // Main buttons whose titles are swapped by interchange still count as defaults: the
            // hand goes as 1 and both codes as ffffff.
            Assert.Equal(hands, HidDrive.get_switching_hands_mus());
            Assert.Equal(new[] { 0xffffff, 0xffffff }, Keymap().Take(2));
        }

        [Theory]
        [InlineData(1, "鼠标左键")]
        [InlineData(4, "前进键")]
        public void ARefusedWriteNamesItsButton(int keyindex, string title)
        {
            Settings.Load();
            // The refused write makes Set_MouseButton return that button's title instead of "".
            stub_refuse_key(keyindex);
            try
            {
                Assert.Equal(title, JsonData.Set_MouseButton());
            }
            finally
            {
                // Cleared in finally so that a failed assert does not leave writes refused for
                // later tests.
                stub_refuse_key(0);
            }
        }

        [Theory]
        [InlineData(2, 1, -1, -1, "03", 2, 3, 3)]
        [InlineData(-1, 0, 2, 1, "02", 1, 2, 1)]
        public void PerformanceSendsWhatSetPerformanceBuilds(int dpiIndex, int lodIndex, int debounceIndex, int rateIndex,
            string stage, int lod, int debounce, int rate)
        {
            Settings.Load();
            // An index of -1 sends the same values as the restored defaults: stage byte 02, rate 3
            // and debounce 3.
            Config.Configs.Param.dpiIndex = dpiIndex;
            Config.Configs.Param.lodIndex = lodIndex;
            Config.Configs.Param.debounceIndex = debounceIndex;
            Config.Configs.Param.rateIndex = rateIndex;
            // Stage values go as hundreds in two bytes, low byte first, so 1650 goes as 1000,
            // which is 16.
            JsonData.mouseSensities[0].value = "50";
            JsonData.mouseSensities[1].value = "1650";
            JsonData.mouseSensities[2].value = "30000";
            JsonData.mouseSensities[3].color = "#FF0000";

            // The first byte is the selected stage, so dpiIndex 2 gives 03.
            Assert.Equal("", JsonData.Set_Performance());
            // Stages 100 (clamped up), 16, 254 (clamped down), 32, 50; colours 01 02 03 01 05.
            Assert.Equal(stage + "0100" + "1000" + "fe00" + "2000" + "3200" + "00" + "0102030105", Dpi());
            // lodIndex 0 and 1 send lod 1 and 2.
            Assert.Equal(new[] { rate, lod, debounce }, Performance());
        }

        [Fact]
        public void RestoredDefaultsAreWhatIsWritten()
        {
            Settings.Load();
            Config.Configs.Param.interchange = true;
            SetButton("left", "鼠标右键", "030200");
            SetButton("right", "鼠标左键", "030100");
            SetButton("wheel_click", "音量+", "01E900");
            SetButton("key_4", "音量-", "01EA00");
            SetButton("key_5", "静音", "01E200");
            SetButton("dpi_key", "鼠标中键", "030400");
            Config.Configs.Param.rateIndex = 0;
            Config.Configs.Param.lodIndex = 1;
            Config.Configs.Param.debounceIndex = 0;
            Config.Configs.Param.dpiIndex = 4;
            JsonData.mouseSensities[0].value = "12000";
            // Non-default values are written first, so the second pair of writes must overwrite
            // each of them.
            Assert.Equal("", JsonData.Set_MouseButton());
            Assert.Equal("", JsonData.Set_Performance());

            // The Set calls that follow send the restored settings to the device.
            JsonData.Default_MouseButton();
            JsonData.Default_Performance();
            Assert.Equal("", JsonData.Set_MouseButton());
            Assert.Equal("", JsonData.Set_Performance());

            // Restored buttons all go as ffffff, and the hand goes as 0.
            Assert.Equal(Enumerable.Repeat(0xffffff, 6), Keymap());
            Assert.Equal(0, HidDrive.get_switching_hands_mus());
            Assert.Equal("02" + "0400" + "0800" + "1000" + "2000" + "3200" + "00" + "0102030405", Dpi());
            Assert.Equal(new[] { 3, 1, 3 }, Performance());
        }

        [Theory]
        [InlineData(1, 1, true)]
        [InlineData(0, 1, true)]
        [InlineData(0, 0, false)]
        public void InitUsbConnectsThroughTheMouseOrALinkedReceiver(int mouse, int dongle, bool connected)
        {
            Settings.Load();
            // Presence is set before the wireless callback and get_status, so the link state the
            // callback reports matches it.
            stub_set_present(mouse, dongle);
            try
            {
                // As the main window does at start: the link state comes through the callback.
                HidDrive.set_wireless_cb(wireless);
                HidDrive.get_status();

                // A receiver alone still connects, through the link state the callback wrote to
                // Config.isWirelessConnect; with neither device present, Init_USB returns false.
                Assert.Equal(connected, JsonData.Init_USB());
                Assert.Equal(dongle == 1, Config.isDongleExist);
                // The receiver version is filled only when the receiver is present and stays ""
                // otherwise.
                Assert.Equal(dongle == 1 ? "1.1.0.8" : "", Config.sDongleVer);
            }
            finally
            {
                // Restores both devices as present and clears the flag the callback set, since
                // later tests assume both.
                stub_set_present(1, 1);
                Config.isWirelessConnect = false;
            }
        }

        [Theory]
        [InlineData(1, true, "1.0.2.5", "0a1b2c3d4e5f60")]
        [InlineData(0, false, "0.0.0.0", "00000000000000")]
        public async Task ReadUsbinfoHandsTheDeviceInfoToItsCallback(int present, bool ok, string firmware, string serial)
        {
            Settings.Load();
            stub_set_present(present, present);
            try
            {
                // ReadUsbinfo reports through a callback, so its result is awaited from a
                // TaskCompletionSource.
                var done = new TaskCompletionSource<bool>();
                JsonData.ReadUsbinfo(fok => done.SetResult(fok));

                Assert.Equal(ok, await done.Task);
                // firmware and SerialNumber are set even when the read fails, to zeros here.
                Assert.Equal(firmware, JsonData.firmware);
                Assert.Equal(serial, JsonData.SerialNumber);
            }
            finally
            {
                stub_set_present(1, 1);
            }
        }

        [Theory]
        [InlineData(Keys.A, false, true, true, false, "050304")]
        [InlineData(Keys.A, false, false, false, true, "058004")]
        [InlineData(Keys.A, true, false, false, false, "008400")]
        [InlineData(Keys.A, true, true, false, false, "050184")]
        [InlineData(Keys.LButton, false, false, false, false, "")]
        [InlineData(Keys.Oemtilde, false, false, false, false, "003500")]
        public void GetHidCodeCombinesModifiersAndPress(Keys key, bool press, bool lControl, bool lShift, bool rWin, string code)
        {
            // Only lControl, lShift and rWin are varied. The rows show a code of 05, then the
            // modifier bits (left Control 01, left Shift 02, right Windows 80), then the key's HID
            // usage (A is 04, tilde 35). Without modifiers the code is 00, usage, 00, and a press
            // sets the usage's top bit, so A pressed alone is 008400; a mouse button gives "".
            Assert.Equal(code, HidDrive.GetHidCode((int)key, press, lControl, lShift, false, false, false, false, false, rWin));
        }

        [Theory]
        [InlineData(Keys.A, true, 120, "0084007800")]
        [InlineData(Keys.A, false, 300, "0004002c01")]
        [InlineData(Keys.LShiftKey, true, 300, "0102802c01")]
        [InlineData(Keys.RWin, false, 5, "0180000500")]
        [InlineData(Keys.LButton, true, 120, "")]
        public void GetMacroCodeCodesAStep(Keys key, bool press, int ms, string code)
        {
            // Each step is five bytes ending in the delay in milliseconds, low byte first, so 120
            // is 7800 and 300 is 2c01. A modifier key such as LShiftKey starts 01 with its bit and
            // then 80 when pressed; a mouse button gives "".
            Assert.Equal(code, HidDrive.GetMacroCode((int)key, press, ms));
        }

        [Fact]
        public void MacroButtonsUploadTheirStepsAndSendTheirSlot()
        {
            Settings.Load();
            // Twelve steps of five bytes: 60 bytes, sent as 55 at offset 0 and 5 at offset 55.
            var steps = new List<string>();
            var copy = new StringBuilder();
            for (int i = 0; i < 6; i++)
            {
                // Each line holds a time, a delay, ↓ or ↑ for press or release, the key name and
                // its Keys value (A is 65), and is sent as the matching GetMacroCode step.
                steps.Add(string.Format("{0} 120ms  ↓ A 65", 1000 + i * 240));
                steps.Add(string.Format("{0} 120ms  ↑ A 65", 1120 + i * 240));
                copy.Append("0084007800" + "0004007800");
            }
            JsonData.mouseMacro.Add(new Macro { id = "1", title = "Copy", MacroInfos = steps.ToArray(), status = "0" });
            JsonData.mouseMacro.Add(new Macro { id = "2", title = "Shift", status = "0",
                MacroInfos = new[] { "1000 300ms  ↓ LShiftKey 160", "1300 5ms  ↑ LShiftKey 160" } });
            // Buttons carry a macro's title. In the keymap, the middle byte of their code becomes
            // the macro's slot: 0 for Copy and 1 for Shift.
            SetButton("key_4", "Copy", "100777");
            SetButton("dpi_key", "Shift", "100877");

            Assert.Equal("", JsonData.Set_MouseButton());
            Assert.Equal(copy.ToString(), MacroSlot(0));
            // Both Shift steps: pressed with 300 ms, then released with 5 ms.
            Assert.Equal("0102802c01" + "0102000500", MacroSlot(1));
            Assert.Equal(0x100077, Keymap()[3]);
            Assert.Equal(0x100177, Keymap()[5]);
        }

        [Fact]
        public void ProgramActionIsWrittenAndKeepsItsPath()
        {
            Settings.Load();
            // The program path is kept in the button's message, while the device gets only the
            // code.
            SetButton("key_5", "运行程序", "061600");
            Config.Configs.Param.key_5.message = @"C:\Tools\app.exe";

            Assert.Equal("", JsonData.Set_MouseButton());
            Assert.Equal(0x061600, Keymap()[4]);

            // Saving the settings and reading them back must keep both the message and the code.
            Config.SaveParam("", "");
            Assert.True(Config.ReadConfig());
            Assert.Equal(@"C:\Tools\app.exe", (string)Config.Configs.Param.key_5.message);
            Assert.Equal("061600", (string)Config.Configs.Param.key_5.code);
        }
    }
}
