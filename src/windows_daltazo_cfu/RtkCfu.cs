/*
 * Drives firmware updates over HID for a device with two parts, PARTNUMBER_8762E and
 * PARTNUMBER_8763E_MOUSE, from a zip package. A public entry point clears the shared state,
 * extracts the package into a sibling folder, and reads each part's version and image list from
 * its subfolders. It then updates the 8762E part before the 8763E part. Each part goes through the
 * same sequence: find the HID device, build and apply its report layout, initialise the DfuApi
 * library, add the images, open the endpoint and start the update, then close and de-initialise.
 * Step messages and progress go out through the caller's delegates, and failures return a code
 * that packs the part, the failing stage and a detail number.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;


namespace windows_daltazo_cfu
{
    public class RtkCfu
    {
        #region delegate
        /// <summary>
        /// Receives a STATE_ constant as step, plus a message. It is invoked directly with no null
        /// check, so it must be set before any public method runs.
        /// </summary>
        public delegate void DelegateInfo(int step, string msg);
        /// <summary>
        /// index is updateIndex: 1 while the 8762E part updates, 2 while the 8763E part updates.
        /// percent and status come straight from the library's status callback.
        /// </summary>
        public delegate void DelegateProgress(int index, int percent, uint status);
        public delegate bool DelegateForceUpdate(string filever, string devver);
        DelegateInfo infoCallback;
        /// <summary>
        /// Set by Update762 and Update763 before each part runs, so that Callback can tag progress
        /// reports with the part being updated.
        /// </summary>
        int updateIndex;
        DelegateProgress progressCallback;
        DelegateForceUpdate forceUpdateCallback;

        public DelegateInfo InfoCallback { get => infoCallback; set => infoCallback = value; }
        public DelegateProgress ProgressCallback { get => progressCallback; set => progressCallback = value; }
        public DelegateForceUpdate ForceUpdateCallback { get => forceUpdateCallback; set => forceUpdateCallback = value; }
        #endregion

        /// <summary>
        /// Step codes passed to InfoCallback. 0x1xx codes belong to the first (8762E) part, 0x2xx
        /// codes to the second part, and the STATE_DONE_ codes describe the combined outcome of
        /// both parts.
        /// </summary>
        public const int STATE_1_GET_DEVICE_INFO = 0x101;
        public const int STATE_1_SET_DEVICE_CONFIG = 0x104;
        public const int STATE_1_GET_DEVICE_TYPE = 0x102;
        public const int STATE_1_UNZIP_FILE = 0x103;
        public const int STATE_1_UPDATE = 0x104;
        public const int STATE_1_DONE = 0x105;
        public const int STATE_ADD_IMG = 0x106;

        public const int STATE_2_WAIT_FOR_REST = 0x203;
        public const int STATE_2_GET_DEVICE_INFO = 0x201;
        public const int STATE_2_SET_DEVICE_CONFIG = 0x209;
        public const int STATE_2_GET_DEVICE_TYPE = 0x202;
        public const int STATE_2_UPDATE = 0x204;

        public const int STATE_DONE_S = 0x205;
        public const int STATE_DONE_F = 0x206;
        public const int STATE_DONE_1S_2F = 0x207;
        public const int STATE_DONE_1F_2S = 0x208;


        private const int TYPE_MOUSE = 1;
        private const int TYPE_DONGLE = 2;

        #region hdiapi
        readonly ushort VID = 0x0bda;
        readonly ushort PID = 0xE763;
        readonly ushort DONGLE_PID = 0xE863;
        /// <summary>
        /// Chooses whether the package file name and image names must contain "DONGLE" or "MOUSE".
        /// In dongle mode it also makes GetDeviceInfo try DONGLE_PID before PID. Each check and
        /// update method sets it, except UpdateAllDeviceWithRetry, which keeps whatever value was
        /// last set.
        /// </summary>
        bool IsDongle = false;
        /// <summary>
        /// Starting value for the endpoint handle before RTKCFUOpenEndPoint fills it in.
        /// </summary>
        static IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);
        Hid hid = new Hid();
        #endregion

        /// <summary>
        /// Report layout for the part being updated. UpdateSingleDevice rebuilds it for each part,
        /// passes it to RTKHIDSetDeviceConstraint, and then passes it to SetDeviceConfig.
        /// </summary>
        private DfuApi.HID_DEVICE_CONFIG hidDevConfig;

        /// <summary>
        /// Parallel arrays: InitDeviceConfig763 takes entry i of each to build report i. hidTypeArr
        /// also gives the report types (feature, input, input, output, output) for the 8762E
        /// layout.
        /// </summary>
        byte[] reportUsageArr = new byte[] { 0x62, 0x8A, 0x66, 0x8E, 0x61 };
        byte[] reportIdArr = new byte[] { 0x2A, 0x2D, 0x2C, 0x2D, 0x2A };
        byte[] report2IdArr= new byte[]  { 0x3A, 0x3D, 0x23,0x3D, 0x3A };//get

        DfuApi.HID_P_TYPE[] hidTypeArr = new DfuApi.HID_P_TYPE[] { DfuApi.HID_P_TYPE.Hid_Feature, DfuApi.HID_P_TYPE.Hid_Input,
        DfuApi.HID_P_TYPE.Hid_Input, DfuApi.HID_P_TYPE.Hid_Output, DfuApi.HID_P_TYPE.Hid_Output
        };

        public void UpdateAllDeviceWithRetry(string zipPath)
        {

            // No files are unzipped here, so Update762 sees files762 as null and unzips inside
            // UpdateSingleDevice. That call also fills files763, which Update763 then reuses.
            ClearAllInfo();
           int r = Update762(zipPath);
            if (r != 0)
            {
                infoCallback(STATE_1_DONE, CfuInfo.GetMsgByResult(r));
                Debug.WriteLine("result = " + r);
                Debug.WriteLine("result noneed  = " + 0x20506);
                // Only this exact code stops the run before the second part. Every other failure
                // of the first part still goes on to Update763After762, which folds the first
                // result into the final state.
                if (r == 0x20506)
                {
                    infoCallback(STATE_DONE_F, "No Need Cfu");

                    if (unzipFolder != null)
                    {
                        ClearFolderForCfu(unzipFolder);
                    }
                    return;
                }
            }

            Update763After762(zipPath, r);
            Debug.WriteLine(unzipFolder);
            if (unzipFolder != null)
            {
                ClearFolderForCfu(unzipFolder);
            }
        }

        /// <summary>
        /// Shared state filled by UnzipFile and cleared by ClearAllInfo at the start of each check
        /// or update method. Versions are the text after "_v" in each part's folder name.
        /// </summary>
        string file762Ver;
        string file763Ver;
        string[] files762;
        string[] files763;

        /// <summary>
        /// Set by UnzipFile before extraction starts, so a failure part-way through still leaves a
        /// folder that the caller deletes.
        /// </summary>
        string unzipFolder;
        /// <summary>
        /// 检查是否有升级
        /// </summary>
        /// <param name="zipPath"></param>
        /// <param name="devVer"></param>
        /// <param name="fileVer"></param>
        /// <returns></returns>
        public bool CheckMouseUpdate(string zipPath, string devVer, out string fileVer)
        {
            ClearAllInfo();

            fileVer = "";
            IsDongle = false;
            if (!File.Exists(zipPath)) return false;
            // Passing the fields as out arguments means UnzipFile first resets both lists to null
            // and then fills them. The version fields are written inside UnzipFile directly.
            int r = UnzipFile(zipPath, out files762, out files763);
            if (r != 0)
            {
                infoCallback(STATE_DONE_F, "zip update error");
                return false;
            }

            fileVer = file762Ver;
            // For a mouse package, the version compared is that of the 8762 part.
            // CheckDongleUpdate compares the 8763 part instead.
            bool newer = IsNewer(file762Ver, devVer);

            if (unzipFolder != null)
            {
                ClearFolderForCfu(unzipFolder);
            }
            return newer;
        }


        public bool CheckDongleUpdate(string zipPath, string devVer, out string fileVer)
        {
         

            ClearAllInfo();

            fileVer = "";
            IsDongle = true;
            if (!File.Exists(zipPath)) return false;
            int r = UnzipFile(zipPath, out files762, out files763);
            if (r != 0)
            {
                infoCallback(STATE_DONE_F, "zip update error");
                return false;
            }
            fileVer = file763Ver;
            bool newer = IsNewer(fileVer, devVer);

            if (unzipFolder != null)
            {
                ClearFolderForCfu(unzipFolder);
            }
            return newer;
        }

        /// <summary>
        /// Compares dotted versions part by part as numbers, so 1.0.10 is above 1.0.9. A package
        /// without the part has no version and is never newer.
        /// </summary>
        private static bool IsNewer(string fileVer, string devVer)
        {
            Version f, d;
            // If either string fails Version parsing, for example because it has no dots, the code
            // falls back to culture-sensitive string ordering. A null file version is then never
            // newer.
            if (Version.TryParse(fileVer, out f) && Version.TryParse(devVer, out d)) return f > d;
            return fileVer != null && fileVer.CompareTo(devVer) > 0;
        }

        public void UpdateMouseAllDevice(string zipPath)
        {
            ClearAllInfo();
            
            
            IsDongle = false;
            // Unzipping here fills files762 and files763, so UpdateSingleDevice uses those lists
            // and does not unzip again.
            int r = UnzipFile(zipPath, out files762, out files763);
            if (r != 0)
            {
                infoCallback(STATE_DONE_F, "zip update error");
                return;
            }
            r = Update762(zipPath);
            if (r != 0)
            {
                infoCallback(STATE_1_DONE, "8762 update error");
            }
            else
            {
                // The second part is attempted only if the first part succeeded. A failure in the
                // first part reports STATE_1_DONE and goes straight to cleanup.
                r = Update763(zipPath);
                if (r != 0)
                {
                    infoCallback(STATE_DONE_1S_2F, "8763 update error");
                }
                else
                {
                    infoCallback(STATE_DONE_S,  "Update Done.");
                }
            }

            if (unzipFolder != null)
            {
                ClearFolderForCfu(unzipFolder);
            }
        }

        public void UpdateDongleAllDevice(string zipPath)
        {


            ClearAllInfo();
            IsDongle = true;
            int r = UnzipFile(zipPath, out files762, out files763);
            if (r != 0)
            {
                infoCallback(STATE_DONE_F, "zip update error");
                return;
            }
            r = Update762(zipPath);

            if (r != 0)
            {
                infoCallback(STATE_1_DONE, "8762 update error");
                
            }
            else
            {
                r = Update763(zipPath);

                if (r != 0)
                {
                    infoCallback(STATE_DONE_1S_2F, "8763 update error");
                   
                }
                else
                {
                    infoCallback(STATE_DONE_S, "Update Done.");
                }
            }

            if (unzipFolder != null)
            {
                ClearFolderForCfu(unzipFolder);
            }
        }

        private void Update763After762(string zipPath, int result762)
        {
            int r = Update763(zipPath);
            if (r == 0)
            {
                // Maps both results onto one final state. Both succeed gives STATE_DONE_S. First
                // fails and second succeeds gives STATE_DONE_1F_2S. First succeeds and second
                // fails gives STATE_DONE_1S_2F. Both fail gives STATE_DONE_F.
                infoCallback(result762 == 0 ? STATE_DONE_S : STATE_DONE_1F_2S, "Update Done.");
            }
            else
            {
                infoCallback(result762 == 0 ? STATE_DONE_1S_2F : STATE_DONE_F, CfuInfo.GetMsgByResult(r));
            }
        }

        private int Update762(string zipPath)
        {
            updateIndex = 1;

            string[] files = files762;
            // The part value is ORed into every failure code that UpdateSingleDevice returns, so
            // the caller can tell which chip failed.
            int part = CfuInfo.GetPartByIc(DfuApi.IC_PARTNUMBER.PARTNUMBER_8762E);
           
                return UpdateSingleDevice(zipPath, DfuApi.IC_PARTNUMBER.PARTNUMBER_8762E, files, part);
            
        }

        private int Update763(string zipPath)
        {
            updateIndex = 2;
            string[] files = files763;
            int part = CfuInfo.GetPartByIc(DfuApi.IC_PARTNUMBER.PARTNUMBER_8763E_MOUSE);
           
                return UpdateSingleDevice(zipPath, DfuApi.IC_PARTNUMBER.PARTNUMBER_8763E_MOUSE, files, part);
            
        }

        /// <summary>
        /// Returns 0 on success. Otherwise it returns part | stage | detail: 0x100 for device
        /// lookup, 0x300 for unzip, 0x400 for adding images or a missing image list, and 0x500 for
        /// opening and starting the update. For example, a GetDeviceInfo result of 2 yields part |
        /// 0x102.
        /// </summary>
        private int UpdateSingleDevice(string zipPath, DfuApi.IC_PARTNUMBER ic, string[] files, int part)
        {
            string devicePath;
            int r;
            int state;

            ushort pid;

            // devicePath starts as "" inside GetDeviceInfo, so a null path here can only come from
            // the hid lookup itself.
            r = GetDeviceInfo(ic, out devicePath, out pid);


            if (r != 0 || devicePath == null)
            {
                infoCallback(STATE_DONE_F, GetDeviceInfoErrorMsg(r));
                return part | 0x100 | r;
            }
            infoCallback(STATE_1_GET_DEVICE_INFO, devicePath);

            //设置设备参数 pid
            if (ic == DfuApi.IC_PARTNUMBER.PARTNUMBER_8762E)
            {
                state = STATE_1_GET_DEVICE_INFO;
                // The pid found by GetDeviceInfo, either DONGLE_PID or PID, goes into the layout,
                // so the constraint matches the device that actually answered.
                hidDevConfig = InitDeviceConfig762(pid);
            }
            else if (ic == DfuApi.IC_PARTNUMBER.PARTNUMBER_8763E_MOUSE)
            {
                state = STATE_2_GET_DEVICE_INFO;
                hidDevConfig = InitDeviceConfig763(pid);
            }
            else return 1;
            infoCallback(state, "set device constraint");
            DfuApi.RTKHIDSetDeviceConstraint(hidDevConfig);




            //设置设备私有参数
            SetDeviceConfig(ic, hidDevConfig);

            if (files == null)
            {
                    // Only the standalone update path reaches this, because its lists are still
                    // null. The part's own list is picked afterwards, since UnzipFile fills both
                    // lists.
                    r = UnzipFile(zipPath, out files762, out files763);

                if (r != 0) {
                    infoCallback(STATE_DONE_F, GetUnzipFileErrorMsg(r));
                    DfuApi.RTKCFUDeInit();
                    return part | 0x300 | r;
                }
                
                
                
                files = files762;
                if (ic == DfuApi.IC_PARTNUMBER.PARTNUMBER_8763E_MOUSE)
                {
                    files = files763;
                }



            }
            
            if (files != null)
            {
                int result = AddImgs(files);
                if (result != 0)
                {
                    infoCallback(STATE_DONE_F, GetAddImageErrMsg(result));
                    DfuApi.RTKCFUDeInit();
                    return part | 0x400 | result;
                }


                infoCallback(STATE_1_UPDATE, "cfu first part");
                r = PrepareForUpdate(devicePath, ic);
                if (r != 0)
                {
                 
                    // No DeInit is needed here because PrepareForUpdate has already called Close
                    // on its failure paths after the endpoint was opened.
                    return part | 0x500 | r;
                }
            } else
            {
                infoCallback(STATE_1_DONE, "this part null,skip  cfu");
                DfuApi.RTKCFUDeInit();
                // Reached when the package had no valid image set for this part. The detail 4
                // makes the code part | 0x404.
                return part | 0x400 | 4;
            }
            // Waits five seconds while pumping Windows messages, then reports success. The
            // caller's next step, such as the second part, starts only after that.
            Delay(5000);
            infoCallback(STATE_1_DONE, "Update Success.");
            return 0;
        }

        /// <summary>
        /// Busy-waits on Environment.TickCount and calls DoEvents on each pass, so the calling
        /// thread keeps handling UI messages during the wait. It returns once the elapsed
        /// millisecond count reaches mills.
        /// </summary>
        private void Delay(long mills)
        {
            int start = System.Environment.TickCount;
            while (Math.Abs(Environment.TickCount - start) < mills)
            {

                System.Windows.Forms.Application.DoEvents();
            }
        }

        /// <summary>
        /// Resets the shared package state so that versions, lists and the extraction folder from
        /// an earlier package are not reused.
        /// </summary>
        private void ClearAllInfo()

        {
            file762Ver = null;
            file763Ver = null;
            files762 = null;
            files763 = null;
            unzipFolder = null;
            
    }
    /// <summary>
    /// 连接打开并调用cfu
    /// </summary>
    /// <param name="devicePath"></param>
    /// <param name="ic"></param>
    /// <returns></returns>
    private int PrepareForUpdate(string devicePath, DfuApi.IC_PARTNUMBER ic)
        {
            // Returns 1 for an empty path, 2 if the endpoint cannot be opened, or UpdateDevice's
            // result once it is open. The step code reported depends on which part is updating.
            if (string.IsNullOrEmpty(devicePath)) return 1;
            int state = STATE_1_UPDATE;
            if (ic == DfuApi.IC_PARTNUMBER.PARTNUMBER_8763E_MOUSE)
            {
                state = STATE_2_UPDATE;
            }
            IntPtr hDevice = INVALID_HANDLE_VALUE;
            
            infoCallback(state, "open end point");
            int r = DfuApi.RTKCFUOpenEndPoint(devicePath, ref hDevice);
            if (r != 0)
            {
                infoCallback(state, "Open device endpoint fail, rst =" + r);
                Close(hDevice);
                return 2;
            }
            return UpdateDevice(hDevice, state);
        }

        DfuApi.UpdateStatusCallback statusCallback;//held while the library keeps it, or a collection mid-update takes it
        private int UpdateDevice(IntPtr hDevice, int state)
        {
            // Keeping the delegate in the field holds the reference for as long as the object
            // lives, not only for this call.
            int r = DfuApi.RTKCFURegisterUpdateStatusCallback(hDevice, statusCallback = Callback);
            if (r != 0)
            {
                infoCallback(state, "Register update status callback fail, rst = " + r);
                Close(hDevice);
                return 4;
            }




            infoCallback(state, "*************************start update************************ ");
            // A nonzero result here closes the endpoint and returns 5. On a zero result the
            // endpoint is closed as well, and 0 is returned.
            r = DfuApi.RTKCFUStartUpdate(hDevice);
            if (r != 0)
            {
                infoCallback(state, "Update start fail, rst = " + r);
                Close(hDevice);
                return 5;
            }
            
            Close(hDevice);
            return 0;
        }

        private bool CheckVersion(DfuApi.IC_PARTNUMBER ic, DfuApi.COMPONENT_INFO_REPORT info, int state)
        {
            string fileVer = null;
            if (ic == DfuApi.IC_PARTNUMBER.PARTNUMBER_8762E)
            {
                fileVer = file762Ver;
            }
            if (ic == DfuApi.IC_PARTNUMBER.PARTNUMBER_8763E_MOUSE)
            {
                fileVer = file763Ver;
            }
            if (fileVer == null) return false;
            string deviceVer
                = string.Format("{0}.{1}.{2}.{3}", info.componentVersionsAndProperty[0].ComponentVersion.major,
                info.componentVersionsAndProperty[0].ComponentVersion.minor,
                info.componentVersionsAndProperty[0].ComponentVersion.build,
                info.componentVersionsAndProperty[0].ComponentVersion.revision);
            infoCallback(state, "Device ver = " + deviceVer + ", File ver = " + fileVer + " ");
            bool ret = fileVer.CompareTo(deviceVer) == 0;
            return !ret;
        }

        /// <summary>
        /// Called by the library during the update. It forwards the percentage and status to the
        /// caller, tagged with updateIndex so that the caller knows which part the progress belongs
        /// to.
        /// </summary>
        private void Callback(IntPtr hDevice, DfuApi.UPDATE_CALLBACK_INFO info)
        {

            progressCallback(updateIndex, (int)info.percentage, info.status);
        }

        /// <summary>
        /// Undoes the setup in reverse order: unregister the callback, close the endpoint, then
        /// de-initialise the library. Failures of the first two are only written to debug output,
        /// and the later steps still run.
        /// </summary>
        private void Close(IntPtr hDevice)
        {
            int err = DfuApi.RTKCFUUnRegisterUpdateStatusCallback(hDevice);
            if (err != 0)
            {
                Debug.WriteLine("Un-Register update status callback fail, rst= " + err);
            }
            err = DfuApi.RTKCFUCloseEndPoint(hDevice);
            if (err != 0)
            {
                Debug.WriteLine("Close device endpoint fail, rst =" + err);
            }
            DfuApi.RTKCFUDeInit();
        }

        private int GetDeviceType(string devicePath)
        {
            string str;
            hid.OpenDevice(VID, (ushort)(IsDongle ? DONGLE_PID : PID), devicePath, out str);
            if (str == null) return -1;

            if (str.ToUpper().Contains("MOUSE"))
            {
                return TYPE_MOUSE;
            }
            else if (str.ToUpper().Contains("DONGLE"))
            {
                return TYPE_DONGLE;
            }
            return -1;
        }

        /// <summary>
        /// Maps UnzipFile result codes to user messages. Codes without a case, including 4 for a
        /// missing top-level folder, fall through to the general message at the end.
        /// </summary>
        private string GetUnzipFileErrorMsg(int error)
        {
            switch (error)
            {
                case 1: return "文件格式错误！";

                case 2: return "文件与设备不匹配！";
                case 3:
                    return "不支持的设备类型！";

                case 5:
                    return "无效的文件";
                default:
                    break;
            }
            return "文件不符合升级要求！";
        }

        /// <summary>
        /// 根据目标文件解压
        /// 
        /// </summary>
        /// <param name="zipPath"></param>
        /// <param name="files762"></param>
        /// <param name="files763"></param>
        /// <returns></returns>
        public int UnzipFile(string zipPath, out string[] files762, out string[] files763)
        {

            files762 = null;
            files763 = null;
             
            // EndsWith here is case-sensitive, so a path ending in ".ZIP" returns 1.
            if (!zipPath.EndsWith(".zip")) {
                return 1;
            }
             
            string fileName = Path.GetFileName(zipPath);
            if (IsDongle)
            {
                if (!fileName.ToUpper().Contains("DONGLE"))
                {
                    return 2;
                }
            }
            else
            {
                if (!fileName.ToUpper().Contains("MOUSE"))
                {
                    return 2;
                }
            }
            // Drops the four characters of ".zip" and appends "forCfu". For example,
            // C:\fw\MOUSE_pkg.zip extracts to C:\fw\MOUSE_pkgforCfu.
            string folder = zipPath.Substring(0, zipPath.Length - 4) + "forCfu";

            // Any folder left by an earlier run is removed first, since ExtractToDirectory throws
            // when a file it would write already exists.
            ClearFolderForCfu(folder);
            unzipFolder = folder;

            ZipFile.ExtractToDirectory(zipPath, folder);

            string[] folders = Directory.GetDirectories(folder);
            // The package must hold one top-level folder whose subfolders carry the parts. Only
            // the first top-level directory is examined; without one the package gives 4.
            string[] fileFolders = folders.Length == 0 ? null : Directory.GetDirectories(folders[0]);
             
            if (fileFolders == null) {
                return 4;
            }
             
            // The full path of each subfolder is matched, so a folder path containing "8762" sets
            // the first part's version and images, and a path containing "8763" sets the second
            // part's. A later matching folder overwrites an earlier one.
            foreach (var item in fileFolders)
            {
                if (item.Contains("8762"))
                {
                    file762Ver = ReadVerFromFolder(item);
                    Debug.WriteLine("8762 ver = " + file762Ver);
                    files762 = GetImagesInFolder(item);


                }
                if (item.Contains("8763"))
                {
                    file763Ver = ReadVerFromFolder(item);
                    Debug.WriteLine("8763 ver = " + file763Ver);
                    files763 = GetImagesInFolder(item);
                }
            }
            if (files762 == null && files763 == null)
            {
                return 5;
            }

            return 0;
        }

        private string GetDeviceTypeStr()
        {
            string type = "MOUSE";
            if (IsDongle) type = "DONGLE";
            return type;
        }

        /// <summary>
        /// Returns the bank0 offer and payload, or all four files when bank1 is complete too. Every
        /// file's name must contain the current mode's token, or the result is null.
        /// </summary>
        private string[] GetImagesInFolder(string folder)
        {
            Debug.WriteLine("get images = " + folder);
            string[] strs = new string[4];
            string[] imgs = Directory.GetFiles(folder);
            string type = GetDeviceTypeStr();
            foreach (var item in imgs)
            {
                // 检查文件名是否符合规范   *DONGLE payload.bin
                if (!Path.GetFileName(item).ToUpper().Contains(type)) return null;

                // Slots 0 and 1 take bank0's offer and payload, and slots 2 and 3 take bank1's. A
                // second file matching the same slot replaces the first.
                if (item.Contains("bank0") && item.Contains("offer.bin"))
                {
                    strs[0] = item;
                }
                if (item.Contains("bank0") && item.Contains("payload.bin"))
                {
                    strs[1] = item;
                }
                if (item.Contains("bank1") && item.Contains("offer.bin"))
                {
                    strs[2] = item;
                }
                if (item.Contains("bank1") && item.Contains("payload.bin"))
                {
                    Debug.WriteLine("1payload " + item);
                    strs[3] = item;
                }
            }

            // Two files (bank0 only) or four files (both banks) are accepted. Any other mix, such
            // as bank1 without bank0 or a half bank, returns null. AddImgs and the "part null"
            // branch rely on this.
            if (strs[0] != null && strs[1] != null && strs[2] == null && strs[3] == null) 
            
            {
                string[] ret = new string[] { strs[0], strs[1] };
                return ret;
            }
            else
            if (strs[0] != null && strs[1] != null && strs[2] != null && strs[3] != null)
            {
                return strs;
            }
            return null;
        }

        private string ReadVerFromFolder(string folder)
        {
            int index = folder.ToLower().LastIndexOf("_v");
            if (index < 0) return "0.0.0.0";

            return folder.Substring(index + 2);
        }

        /// <summary>
        /// 检查或获取连接
        /// 下面的操作基于获取到连接
        ///  1获取连接
        ///  2获取设备信息
        ///  3设置连接信息，约束
        ///  4打开连接
        ///  5设置本次cfu参数
        ///  6连接添加文件
        ///  7执行cfu
        /// </summary>
        /// <param name="pid"></param>
        /// <param name="devicePath"></param>
        /// <returns></returns>
        private int GetDeviceInfo(DfuApi.IC_PARTNUMBER ic, out string devicePath, out ushort pid)
        {
            pid = 0;
            devicePath = "";
            int r;

            ushort usagePage;
            ushort  usage;
            // Each part is looked up by its own usage page and usage. These match the values that
            // InitDeviceConfig762 and InitDeviceConfig763 later put into the layout.
            if (ic == DfuApi.IC_PARTNUMBER.PARTNUMBER_8762E)
            {
                usagePage = 0xFF07;
                usage = 0x212;
            }
            else if (ic == DfuApi.IC_PARTNUMBER.PARTNUMBER_8763E_MOUSE)
            {
                usagePage = 0xff0b;
                usage = 0x104;
            }
            else return 1;

            // In dongle mode it tries DONGLE_PID first and falls back to PID. The pid out value
            // reports which one was used for the last attempt. Mouse mode tries only PID.
            if (IsDongle)
            {
                pid = DONGLE_PID;
                r = hid.OpenDevice(VID, pid, usagePage, usage, true, out devicePath);
                if (r != 0)
                {
                    pid = PID;
                    r = hid.OpenDevice(VID, pid, usagePage, usage, true, out devicePath);
                }
            }
            else
            {
                pid = PID;
                r = hid.OpenDevice(VID, pid, usagePage, usage, false, out devicePath);
            }


            return r;
        }

        private void SetDeviceConfig(DfuApi.IC_PARTNUMBER ic, DfuApi.HID_DEVICE_CONFIG hidDevConfig)
        {
           
            // The step code is STATE_2_SET_DEVICE_CONFIG unless the part is the 8762E. is762 tells
            // RTKCFUSetDeviceConfig which part the layout belongs to.
            int state = STATE_2_SET_DEVICE_CONFIG;
            bool is762 = false;
            if (ic == DfuApi.IC_PARTNUMBER.PARTNUMBER_8762E)
            {
                is762 = true;
                state = STATE_1_SET_DEVICE_CONFIG;
            }
            infoCallback(state, "set config and init cfu");
            // The order matters: the device config is set, then the library is initialised, then
            // the update config is applied. Close's DeInit, or UpdateSingleDevice's when it stops
            // before the endpoint opens, pairs with this Init.
            DfuApi.RTKCFUSetDeviceConfig(hidDevConfig, is762);


            DfuApi.RTKCFUInit(ic);




            // Both flags are left at 0 for every update this class runs.
            DfuApi.UPDATE_CONFIG config = new DfuApi.UPDATE_CONFIG
            {
                forceIgnoreVersion = 0,
                forceReset = 0
            };

            infoCallback(state, "update config");
            DfuApi.RTKCFUSetUpdateConfig(config);
        }

        /// <summary>
        /// 文件列表文件
        /// </summary>
        /// <param name="error"></param>
        /// <returns></returns>
        private string GetAddImageErrMsg(int error)
        {
            switch (error)
            {
                case 1:
                    return "Wrong images";
                case 2:
                    return "Start add imag fail";
                case 3:
                    return "Add image1 error";
                case 4:
                    return "Add image2 error";
                case 5:
                    return "Stop add mage fail";
                default:
                    return "Unknown error";

            }
        }

        /// <summary>
        /// Returns 1 for a wrong file count, 2 if the add session cannot start, 3 or 4 for the
        /// first or second image pair, and 5 if the session cannot be stopped. On codes 3 and 4 the
        /// session is left without a stop call, and the caller de-initialises the library.
        /// </summary>
        private int AddImgs(string[] files)
        {
            Debug.WriteLine("文件数量： " + files.Length);
            if (files == null || (files.Length != 4 && files.Length != 2))
            {
                return 1;
            }
            
            int r = DfuApi.RTKCFUAddImageStart();
            if (r != 0)
            {
                infoCallback(STATE_ADD_IMG, "img start err= " + r);
                return 2;
            }
            
            // Images are added in offer/payload pairs: files[0] with files[1] for bank0, then
            // files[2] with files[3] for bank1 when four files are present.
            r = DfuApi.RTKCFUAddImage(files[0], files[1]);
            
            if (r != 0)
            {
                infoCallback(STATE_ADD_IMG, "add img err= " + r);
                return 3;
            }
            if (files.Length == 4)
            {
                r = DfuApi.RTKCFUAddImage(files[2], files[3]);
                if (r != 0)
                {
                    infoCallback(STATE_ADD_IMG, "add img err= " + r);
                    return 4;
                }
            }
            r = DfuApi.RTKCFUAddImageStop();
            if (r != 0)
            {
                infoCallback(STATE_ADD_IMG, "stop add img err= " + r);
                return 5;
            }
            return 0;
        }
        //删除目录文件
        private void ClearFolderForCfu(string path)
        {
            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
        }

        /// <summary>
        /// Maps GetDeviceInfo results to messages. 1 comes from an IC the lookup does not handle.
        /// Other codes come from the hid lookup.
        /// </summary>
        private string GetDeviceInfoErrorMsg(int result)
        {
            switch (result)
            {
                case 1:
                    return "Unsupported IC";
                case 2:
                    return "Find no device";
                default:
                    return "Get device info error";
            }
        }

        /// <summary>
        /// Builds five reports from the parallel usage, ID and type arrays, all 61 bytes long. The
        /// Reports array has 20 slots, of which only the first five are filled here.
        /// </summary>
        private DfuApi.HID_DEVICE_CONFIG InitDeviceConfig763(ushort pid)
        {
            DfuApi.HID_DEVICE_CONFIG hidConfig = new DfuApi.HID_DEVICE_CONFIG();


            hidConfig.Vid = VID;
            hidConfig.Pid = pid;
            hidConfig.UsagePage = 0xff0b;
            hidConfig.UsageTlc = 0x104;

            DfuApi.HID_REPORRID_INFO info = new DfuApi.HID_REPORRID_INFO();
            info.Usage = reportUsageArr[0];
            info.ReportID = reportIdArr[0];
            info.ReportSize = 61;
            info.inOutFeature = (int)hidTypeArr[0];
            hidConfig.Reports = new DfuApi.HID_REPORRID_INFO[20];
            hidConfig.Reports[0] = info;

            info.Usage = reportUsageArr[1];
            info.ReportID = reportIdArr[1];
            info.ReportSize = 61;
            info.inOutFeature = (int)hidTypeArr[1];
            hidConfig.Reports[1] = info;

            info.Usage = reportUsageArr[2];
            info.ReportID = reportIdArr[2];
            info.ReportSize = 61;
            info.inOutFeature = (int)hidTypeArr[2];
            hidConfig.Reports[2] = info;

            info.Usage = reportUsageArr[3];
            info.ReportID = reportIdArr[3];
            info.ReportSize = 61;
            info.inOutFeature = (int)hidTypeArr[3];
            hidConfig.Reports[3] = info;

            info.Usage = reportUsageArr[4];
            info.ReportID = reportIdArr[4];
            info.ReportSize = 61;
            info.inOutFeature = (int)hidTypeArr[4];
            hidConfig.Reports[4] = info;

            return hidConfig;
        }

        private DfuApi.HID_DEVICE_CONFIG InitDeviceConfig762()
        {
            DfuApi.HID_DEVICE_CONFIG hidConfig = new DfuApi.HID_DEVICE_CONFIG();


            hidConfig.Vid = VID;
            hidConfig.Pid = PID;
            hidConfig.UsagePage = 0xff07;
            hidConfig.UsageTlc = 0x212;
            hidConfig.ReportNumber = 5;

            DfuApi.HID_REPORRID_INFO info = new DfuApi.HID_REPORRID_INFO();
            info.Usage = 0xd6;
            info.ReportSize = 61;
            info.inOutFeature = (int)hidTypeArr[0];
            hidConfig.Reports = new DfuApi.HID_REPORRID_INFO[20];
            hidConfig.Reports[0] = info;

            info.Usage = 0xe8;
            info.ReportSize = 61;
            info.inOutFeature = (int)hidTypeArr[1];
            hidConfig.Reports[1] = info;

            info.Usage = 0xE0;
            info.ReportSize = 61;
            info.inOutFeature = (int)hidTypeArr[2];
            hidConfig.Reports[2] = info;

            info.Usage = 0xEC;
            info.ReportSize = 61;
            info.inOutFeature = (int)hidTypeArr[3];
            hidConfig.Reports[3] = info;


            info.Usage = 0xd5;
            info.ReportSize = 61;
            info.inOutFeature = (int)hidTypeArr[4];
            hidConfig.Reports[4] = info;

            return hidConfig;
        }


        /// <summary>
        /// 区分鼠标 dongle
        /// </summary>
        /// <param name="pid"></param>
        /// <returns></returns>
        private DfuApi.HID_DEVICE_CONFIG InitDeviceConfig762(ushort pid)
        {
            DfuApi.HID_DEVICE_CONFIG hidConfig = new DfuApi.HID_DEVICE_CONFIG();


            hidConfig.Vid = VID;
            hidConfig.Pid = pid;
            hidConfig.UsagePage = 0xFF07;
            hidConfig.UsageTlc = 0x212;
            hidConfig.ReportNumber = 5;

            DfuApi.HID_REPORRID_INFO info = new DfuApi.HID_REPORRID_INFO();
            info.Usage = 0xD6;
            info.ReportSize = 61;
            info.inOutFeature = (int)hidTypeArr[0];
            hidConfig.Reports = new DfuApi.HID_REPORRID_INFO[20];
            hidConfig.Reports[0] = info;

            info.Usage = 0xE8;
            info.ReportSize = 61;
            info.inOutFeature = (int)hidTypeArr[1];
            hidConfig.Reports[1] = info;

            info.Usage = 0xE0;
            info.ReportSize = 61;
            info.inOutFeature = (int)hidTypeArr[2];
            hidConfig.Reports[2] = info;

            info.Usage = 0xEC;
            info.ReportSize = 61;
            info.inOutFeature = (int)hidTypeArr[3];
            hidConfig.Reports[3] = info;


            info.Usage = 0xD5;
            info.ReportSize = 61;
            info.inOutFeature = (int)hidTypeArr[4];
            hidConfig.Reports[4] = info;

            return hidConfig;
        }
    }
}
