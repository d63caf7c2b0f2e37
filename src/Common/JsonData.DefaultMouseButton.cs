/*
 * Resets the six mouse button entries held in the shared Config.Configs.Param object to their
 * default titles and codes, clears their macro bindings and sets interchange to false.
 */
namespace WelleTia.Common
{
    public static partial class JsonData
    {
        public static void Default_MouseButton()
        {
            // The "UNCHECK" notification is posted with true before any field is changed.
            CZNotification.Post("UNCHECK", true);
            Config.Configs.Param.interchange = false;
            Config.Configs.Param.left.title = Config.Configs.Param.left.default_title;
            Config.Configs.Param.left.code = Config.Configs.Param.left.default_code;
            // An empty macro_id leaves the button with no macro assigned.
            Config.Configs.Param.left.macro_id = "";
            // Left gets enable false and right gets enable true, while the other four buttons keep
            // whatever enable value they already had.
            Config.Configs.Param.left.enable = false;
            Config.Configs.Param.right.title = Config.Configs.Param.right.default_title;
            Config.Configs.Param.right.code = Config.Configs.Param.right.default_code;
            Config.Configs.Param.right.macro_id = "";
            Config.Configs.Param.right.enable = true;
            Config.Configs.Param.wheel_click.title = Config.Configs.Param.wheel_click.default_title;
            Config.Configs.Param.wheel_click.code = Config.Configs.Param.wheel_click.default_code;
            Config.Configs.Param.wheel_click.macro_id = "";
            // key_5, key_4 and dpi_key get the same title, code and macro_id reset as wheel_click.
            Config.Configs.Param.key_5.title = Config.Configs.Param.key_5.default_title;
            Config.Configs.Param.key_5.code = Config.Configs.Param.key_5.default_code;
            Config.Configs.Param.key_5.macro_id = "";
            Config.Configs.Param.key_4.title = Config.Configs.Param.key_4.default_title;
            Config.Configs.Param.key_4.code = Config.Configs.Param.key_4.default_code;
            Config.Configs.Param.key_4.macro_id = "";
            Config.Configs.Param.dpi_key.title = Config.Configs.Param.dpi_key.default_title;
            Config.Configs.Param.dpi_key.code = Config.Configs.Param.dpi_key.default_code;
            Config.Configs.Param.dpi_key.macro_id = "";
        }
    }
}
