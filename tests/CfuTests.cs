using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using windows_daltazo_cfu;
using Xunit;

namespace M800ProDriver.Tests
{
    /// <summary>
    /// Firmware packages through RtkCfu, the USBHID and CFU stand-ins. A package built here holds
    /// one folder with 8762_v1.0.0.5 and 8763_v2.0.0.3 image sets.
    /// </summary>
    public class CfuTests
    {
        [DllImport("USBHID.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern void stub_set_present(int mouse, int dongle);

        readonly List<(int state, string msg)> steps = new List<(int, string)>();
        readonly List<(int index, int percent)> progress = new List<(int, int)>();
        readonly RtkCfu cfu = new RtkCfu();

        public CfuTests()
        {
            cfu.InfoCallback = (state, msg) => steps.Add((state, msg));
            cfu.ProgressCallback = (index, percent, status) => progress.Add((index, percent));
        }

        /// <summary>
        /// Bank0 and bank1 offer and payload files named after the package's type; without
        /// payload762 the 8762 set has offers only; with only763 there is no 8762 set.
        /// </summary>
        static string Package(string name, bool payload762 = true, bool only763 = false)
        {
            string dir = Path.Combine(Path.GetTempPath(), "cfu-packages", Path.GetFileNameWithoutExtension(name));
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
            string type = name.Contains("DONGLE") ? "DONGLE" : "MOUSE";
            foreach (string set in only763 ? new[] { "8763_v2.0.0.3" } : new[] { "8762_v1.0.0.5", "8763_v2.0.0.3" })
            {
                string folder = Directory.CreateDirectory(Path.Combine(dir, "files", "fw", set)).FullName;
                foreach (string bank in new[] { "bank0", "bank1" })
                {
                    File.WriteAllBytes(Path.Combine(folder, type + "_" + bank + "_offer.bin"), new byte[16]);
                    if (payload762 || set.StartsWith("8763"))
                        File.WriteAllBytes(Path.Combine(folder, type + "_" + bank + "_payload.bin"), new byte[300]);
                }
            }
            string zip = Path.Combine(dir, name);
            ZipFile.CreateFromDirectory(Path.Combine(dir, "files"), zip);
            return zip;
        }

        static string UnzipFolder(string zip) => zip.Substring(0, zip.Length - 4) + "forCfu";

        [Fact]
        public void UpdateMouseAllDeviceFlashesBothParts()
        {
            string zip = Package("fw_MOUSE_3.zip");
            // A collection mid-update must leave the callback the library holds alone.
            cfu.ProgressCallback = (index, percent, status) =>
            {
                progress.Add((index, percent));
                GC.Collect();
            };
            cfu.UpdateMouseAllDevice(zip);

            Assert.Equal((RtkCfu.STATE_DONE_S, "Update Done."), steps.Last());
            Assert.Contains((1, 100), progress);
            Assert.Contains((2, 100), progress);
            Assert.False(Directory.Exists(UnzipFolder(zip)));
        }

        /// <summary>
        /// The mouse check reads the 8762 set's version, the dongle check the 8763 one's.
        /// </summary>
        [Theory]
        [InlineData("fw_MOUSE_3.zip", "1.0.0.4", true, "1.0.0.5")]
        [InlineData("fw_MOUSE_3.zip", "1.0.0.5", false, "1.0.0.5")]
        [InlineData("fw_MOUSE_3.zip", "1.0.0.10", false, "1.0.0.5")]
        [InlineData("fw_DONGLE_3.zip", "2.0.0.2", true, "2.0.0.3")]
        [InlineData("fw_DONGLE_3.zip", "2.0.0.3", false, "2.0.0.3")]
        public void CheckUpdateComparesThePackageWithTheDevice(string name, string devVer, bool newer, string fileVer)
        {
            string zip = Package(name);
            string ver;
            bool b = name.Contains("DONGLE") ? cfu.CheckDongleUpdate(zip, devVer, out ver) : cfu.CheckMouseUpdate(zip, devVer, out ver);

            Assert.Equal(newer, b);
            Assert.Equal(fileVer, ver);
            Assert.False(Directory.Exists(UnzipFolder(zip)));
        }

        [Fact]
        public void MouseCheckOfAPackageWithoutAn8762SetOffersNoUpdate()
        {
            string ver;
            Assert.False(cfu.CheckMouseUpdate(Package("fw_MOUSE_3.zip", only763: true), "1.0.0.4", out ver));
        }

        /// <summary>
        /// The 8762 part flashes, then the 8763 part fails: its payloads are gone after unzipping.
        /// </summary>
        [Theory]
        [InlineData(nameof(RtkCfu.UpdateMouseAllDevice), "fw_MOUSE_3.zip")]
        [InlineData(nameof(RtkCfu.UpdateDongleAllDevice), "fw_DONGLE_3.zip")]
        public void SecondPartFailingAfterTheFirstIsReported(string method, string name)
        {
            string zip = Package(name);
            cfu.InfoCallback = (s, m) =>
            {
                steps.Add((s, m));
                if (s == RtkCfu.STATE_2_GET_DEVICE_INFO && m == "set device constraint")
                    foreach (string file in Directory.GetFiles(UnzipFolder(zip), "*payload.bin", SearchOption.AllDirectories))
                        File.Delete(file);
            };
            typeof(RtkCfu).GetMethod(method).Invoke(cfu, new object[] { zip });

            Assert.Contains((1, 100), progress);
            Assert.Equal((RtkCfu.STATE_DONE_1S_2F, "8763 update error"), steps.Last());
        }

        [Fact]
        public void PackageNotNamedForTheMouseIsRefused()
        {
            cfu.UpdateMouseAllDevice(Package("fw_DONGLE_3.zip"));

            Assert.Equal((RtkCfu.STATE_DONE_F, "zip update error"), Assert.Single(steps));
        }

        /// <summary>
        /// PageAbout.InfoCallback knows the missing device only by the exact words "find no
        /// device"; UpdateAllDeviceWithRetry words its results through CfuInfo. Without the
        /// receiver, the dongle update tries the mouse's PID but takes only a dongle there.
        /// </summary>
        [Theory]
        [InlineData(nameof(RtkCfu.UpdateMouseAllDevice), "fw_MOUSE_3.zip", 0, RtkCfu.STATE_1_DONE, "8762 update error")]
        [InlineData(nameof(RtkCfu.UpdateAllDeviceWithRetry), "fw_MOUSE_3.zip", 0, RtkCfu.STATE_DONE_F, "Find no device")]
        [InlineData(nameof(RtkCfu.UpdateDongleAllDevice), "fw_DONGLE_3.zip", 1, RtkCfu.STATE_1_DONE, "8762 update error")]
        public void NoDeviceIsReported(string method, string name, int mouse, int lastState, string lastMsg)
        {
            stub_set_present(mouse, 0);
            try
            {
                typeof(RtkCfu).GetMethod(method).Invoke(cfu, new object[] { Package(name) });
            }
            finally
            {
                stub_set_present(1, 1);
            }

            Assert.Contains((RtkCfu.STATE_DONE_F, "Find no device"), steps);
            Assert.Equal((lastState, lastMsg), steps.Last());
            Assert.Empty(progress);
        }

        /// <summary>
        /// A set without its payload stops at the image stage: one missing from the package is
        /// skipped by RtkCfu, one gone after unzipping is refused by the CFU library.
        /// </summary>
        [Theory]
        [InlineData(false, RtkCfu.STATE_1_DONE, "this part null,skip  cfu")]
        [InlineData(true, RtkCfu.STATE_DONE_F, "Add image1 error")]
        public void ImageSetWithoutPayloadFailsAtAddingImages(bool goneAfterUnzip, int state, string msg)
        {
            string zip = Package("fw_MOUSE_3.zip", goneAfterUnzip);
            cfu.InfoCallback = (s, m) =>
            {
                steps.Add((s, m));
                if (goneAfterUnzip && m == "set device constraint")
                    foreach (string file in Directory.GetFiles(UnzipFolder(zip), "*payload.bin", SearchOption.AllDirectories))
                        File.Delete(file);
            };
            cfu.UpdateMouseAllDevice(zip);

            Assert.Contains((state, msg), steps);
            Assert.Equal((RtkCfu.STATE_1_DONE, "8762 update error"), steps.Last());
            Assert.Empty(progress);
        }
    }
}
