namespace windows_daltazo_cfu
{
    /// <summary>
    /// Reads RtkCfu's packed results, part | stage | code (see UpdateSingleDevice).
    /// </summary>
    public static class CfuInfo
    {
        /// <summary>
        /// The part sits above the stage (0x100 to 0x500) and its code: 0x20000 for the 8762, so
        /// 0x20506 is the 8762 at stage 0x500 with code 6, and 0x30000 for the 8763.
        /// </summary>
        public static int GetPartByIc(DfuApi.IC_PARTNUMBER ic)
        {
            return ic == DfuApi.IC_PARTNUMBER.PARTNUMBER_8762E ? 0x20000 : 0x30000;
        }

        /// <summary>
        /// Worded for PageAbout.InfoCallback: no device at the lookup stage is exactly "Find no
        /// device", 0x506 means no update is needed, a failure once the device took the update
        /// (stage 0x500) is an "update fail", and the rest (lookup, package, images) an "update
        /// error".
        /// </summary>
        public static string GetMsgByResult(int result)
        {
            switch (result & 0xFFFF)
            {
                case 0x102:
                    return "Find no device";
                case 0x506:
                    return "No need to update";
            }

            return ((result & 0xF00) == 0x500 ? "Update fail, 0x" : "Update error, 0x") + result.ToString("X");
        }
    }
}
