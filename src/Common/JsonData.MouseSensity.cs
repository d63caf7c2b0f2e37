/*
 * Builds the in-memory lists of predefined keys and mouse sensitivity levels from the shared
 * configuration parameters, and writes the sensitivity list back to them. Sensitivity levels are
 * stored as a JSON array of property-name-to-value maps. Init_MouseSensity seeds five default
 * levels when none are stored, then reads the array back into MouseSensity objects through
 * GetObject. Set_MouseSensity writes the current collection back into the same parameter in the
 * same shape.
 */
using WelleTia;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;

namespace WelleTia.Common
{
    public static partial class JsonData
    {
        private static void Init_PredefinedKey()
        {
            predefinedKeys = new ObservableCollection<PredefinedKey>();

            // Each configured entry is read dynamically, and its id, name and code are turned into
            // strings, so every entry must carry all three members.
            foreach (dynamic d in Config.Configs.Param.predefined_key)
            {
                PredefinedKey cur = new PredefinedKey()
                {
                    id = d.id.ToString(),
                    name = d.name.ToString(),
                    code = d.code.ToString()
                };
                predefinedKeys.Add(cur);
            }
        }

        public static void Init_MouseSensity()
        {
            // Replaces any earlier list instead of appending, so calling this twice does not
            // duplicate levels.
            mouseSensities = new ObservableCollection<MouseSensity>();
            string param = Config.Configs.Param.mousesensitys;
            if (param == null)
            {
                // Default levels as "value,hexcolor" pairs separated by '|'; the position of a
                // pair sets its level number.
                var setData = "400,FF0000|800,92D050|1600,0070C0|3200,7030A0|5000,FFFF00";
                var arr = setData.Split('|');
                var list = new ObservableCollection<Dictionary<string, object>>();
                for (int i = 0; i < arr.Length; i++)
                {
                    var p = arr[i].Split(',');
                    MouseSensity sensity = new MouseSensity();
                    // For the first pair "400,FF0000" this gives lv "1", title "Level1" (or
                    // "等级1"), value "400" and color "#FF0000".
                    sensity.lv = (i + 1).ToString();
                    if (Config.isEnglish)
                    {
                        sensity.title = "Level" + sensity.lv;
                    }
                    else
                    {
                        sensity.title = "等级" + sensity.lv;
                    }

                    sensity.value = p[0];
                    sensity.color = "#" + p[1];
                    // Each public property becomes a name-to-value entry, the same shape GetObject
                    // later reads back, so renaming a MouseSensity property changes the stored
                    // keys.
                    var dict = sensity.GetType().GetProperties().ToDictionary(q => q.Name, q => q.GetValue(sensity));
                    list.Add(dict);
                }
                // The defaults are written to the parameter before the read below, so freshly
                // seeded data and already stored data go through the same read path.
                Config.Configs.Param.mousesensitys = JsonConvert.SerializeObject(list);
                Config.SaveParam("mousesensitys", "");

            }
            ObservableCollection<Dictionary<string, object>> temp = JsonConvert.DeserializeObject<ObservableCollection<Dictionary<string, object>>>(Config.Configs.Param.mousesensitys.ToString());
            for (int i = 0; i < temp.Count; i++)
            {
                // current is decoded here only so that its value and color can be copied into the
                // object kept for this position.
                var current = temp[i].GetObject<MouseSensity>();
                MouseSensity sensity;
                // Only the last stored level is rebuilt. Its lv and title come from its position
                // and the current language, and only value and color are kept. Every earlier level
                // keeps its stored lv and gets its title in the current language.
                if (i >= temp.Count - 1)
                {
                    sensity = new MouseSensity();
                    sensity.lv = (i + 1).ToString();
                    if (Config.isEnglish)
                    {
                        sensity.title = "Level" + sensity.lv;
                    }
                    else
                    {
                        sensity.title = "等级" + sensity.lv;
                    }

                    sensity.value = current.value;
                    sensity.color = current.color;

                }
                else
                {
                    sensity = temp[i].GetObject<MouseSensity>();
                    sensity.title = (Config.isEnglish ? "Level" : "等级") + sensity.lv;
                    sensity.color = current.color;
                }
                mouseSensities.Add(sensity);
            }

        }

        private static void Set_MouseSensity()
        {
            // Skipped when Init_MouseSensity has not run, which leaves the stored parameter
            // untouched.
            if (mouseSensities != null)
            {
                var temp = new ObservableCollection<Dictionary<string, object>>();
                foreach (var sensity in mouseSensities)
                {
                    var dict = sensity.GetType().GetProperties().ToDictionary(q => q.Name, q => q.GetValue(sensity));
                    temp.Add(dict);
                }
                // Only the in-memory parameter is updated; this method makes no save call.
                Config.Configs.Param.mousesensitys = JsonConvert.SerializeObject(temp);
            }
        }


        /// <summary>
        /// 将 Dictionary 反射成实体类
        /// </summary>
        /// <typeparam name="T">实体类类型</typeparam>
        /// <param name="dict">Dictionary</param>
        /// <returns></returns>
        public static T GetObject<T>(this Dictionary<string, object> dict)
        {
            return (T)GetObject(dict, typeof(T));
        }
        /// <summary>
        /// 将 Dictionary 反射成指定类型实体类
        /// </summary>
        /// <param name="dict">Dictionary</param>
        /// <param name="type">指定类型</param>
        /// <returns></returns>
        public static object GetObject(this Dictionary<string, object> dict, Type type)
        {
            // The target type needs a public parameterless constructor for
            // Activator.CreateInstance.
            object target = Activator.CreateInstance(type);
            foreach (KeyValuePair<string, object> m in dict)
            {
                // Keys are matched to public property names exactly, and keys with no matching
                // property are ignored.
                PropertyInfo pro = type.GetProperty(m.Key);
                if (pro == null) continue;
                object value;
                var valueType = m.Value.GetType();
                // A JSON array is flattened into a string[] of each item's text, so the target
                // property must accept a string array.
                if (valueType == typeof(JArray))
                {
                    List<string> temp = new List<string>();

                    foreach (var item in (JArray)m.Value)
                    {
                        temp.Add(item.ToString());
                    }
                    value = temp.ToArray();
                }
                else
                {
                    value = m.Value;
                }
                // A nested dictionary is turned into an object of the property's own type by this
                // same method, recursively.
                if (value is Dictionary<string, object>)
                    value = ((Dictionary<string, object>)value).GetObject(pro.PropertyType);
                pro.SetValue(target, value, null);
            }
            return target;
        }
    }
}
