/*
 * Swaps the title, code, enable and macro_id values between the left and right entries of
 * Config.Configs.Param, so the two sides trade settings.
 */
using WelleTia.Common;
using System.Windows.Controls;

namespace WelleTia
{
    public partial class PageButton : Page
    {
        private void interchange()
        {
            // Left's four values are saved first because the next block overwrites left. Without
            // this, right would only get its own values back.
            var title = Config.Configs.Param.left.title;
            var code = Config.Configs.Param.left.code;
            var enable = Config.Configs.Param.left.enable;
            var macro_id = Config.Configs.Param.left.macro_id;

            Config.Configs.Param.left.title = Config.Configs.Param.right.title;
            Config.Configs.Param.left.code = Config.Configs.Param.right.code;
            Config.Configs.Param.left.enable = Config.Configs.Param.right.enable;
            Config.Configs.Param.left.macro_id = Config.Configs.Param.right.macro_id;

            // Right receives left's saved values, which completes the swap. Calling this twice
            // restores the original layout.
            Config.Configs.Param.right.title = title;
            Config.Configs.Param.right.code = code;
            Config.Configs.Param.right.enable = enable;
            Config.Configs.Param.right.macro_id = macro_id;
        }
    }
}
