/*
 * Resets the shared performance settings in Config.Configs.Param to fixed default indices and
 * calls Init_MouseSensity after clearing mousesensitys.
 */
namespace WelleTia.Common
{
	public static partial class JsonData
	{
		public static void Default_Performance()
		{
			Config.Configs.Param.dpiIndex = 1;
			Config.Configs.Param.mousesensitys = null;
			Init_MouseSensity();
			Config.Configs.Param.rateIndex = 3;
			Config.Configs.Param.lodIndex = 0;
			Config.Configs.Param.debounceIndex = 3;
		}
	}
      
}
