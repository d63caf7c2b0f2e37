/*
 * Keeps the mouse macro list in memory and moves it to and from the stored mousemacro config value
 * as JSON. Loading parses that value as a list of name-to-value dictionaries and turns each one
 * into a Macro through GetObject. Saving reflects each macro's public properties into a
 * dictionary, serializes the list and persists it through Config.SaveParam.
 */
using WelleTia.Common;
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace WelleTia.Common
{
    public static partial class JsonData
    {
        public static ObservableCollection<Macro> mouseMacro;
        private static void Init_MouseMacro()
        {
            JsonData.mouseMacro = new ObservableCollection<Macro>();
            // With no stored mousemacro, mouseMacro stays empty rather than null.
            if ((string)Config.Configs.Param.mousemacro != null)
            {
                // The config value is read dynamically and turned into text, then parsed so that
                // each entry becomes a dictionary keyed by property name.
                ObservableCollection<Dictionary<string, object>> observableCollection = JsonConvert.DeserializeObject<ObservableCollection<Dictionary<string, object>>>(Config.Configs.Param.mousemacro.ToString());
                for (int i = 0; i < observableCollection.Count; i++)
                {
                    // Entries are converted and added in stored order, so the collection keeps the
                    // saved sequence.
                    Macro macro = JsonData.GetObject<Macro>(observableCollection[i]);
                    JsonData.mouseMacro.Add(macro);
                }
            }
        }
        private static void Save_MouseMacro(ObservableCollection<Macro> macroInfos)
        {
            // The check is on the field, not on macroInfos, so saving does nothing until
            // Init_MouseMacro has run.
            if (JsonData.mouseMacro != null)
            {
                ObservableCollection<Dictionary<string, object>> observableCollection = new ObservableCollection<Dictionary<string, object>>();
                foreach (Macro current in macroInfos)
                {
                    // Each public property of the macro is read by reflection and keyed by its
                    // name, so a property X holding 5 becomes the pair X:5.
                    Dictionary<string, object> item = current.GetType().GetProperties().ToDictionary((System.Reflection.PropertyInfo q) => q.Name, (System.Reflection.PropertyInfo q) => q.GetValue(current));
                    observableCollection.Add(item);
                }
                // The JSON text is placed on the config object first, and SaveParam then persists
                // the entry named mousemacro.
                Config.Configs.mousemacro.Param = JsonConvert.SerializeObject(observableCollection);
                Config.SaveParam("mousemacro", "");
            }
        }

        public static string firmware = "";
        public static string SerialNumber = "";
        private static object lockobj = new object();
    }
}
