using System;
using System.IO;
using System.Reflection;
using WelleTia.Common;
using Xunit;

namespace M800ProDriver.Tests
{
    /// <summary>
    /// Loads a fresh copy of the shipped settings (Config/ beside the test assembly) into a new
    /// working folder and reads it as JsonData.Init does, but for Init_Menu, whose WPF images do
    /// not load under Mono.
    /// </summary>
    internal static class Settings
    {
        public static string Load()
        {
            string dir = Path.Combine(Path.GetTempPath(), "m800pro-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "Config"));
            foreach (string file in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config")))
            {
                File.Copy(file, Path.Combine(dir, "Config", Path.GetFileName(file)));
            }
            Environment.CurrentDirectory = dir;
            Config.intervalSetDevice = 0;
            Assert.True(Config.ReadModuleName());
            Assert.True(Config.ReadConfig());
            LoadJsonData();
            return dir;
        }

        /// <summary>
        /// The lists JsonData.Init builds from the settings already read.
        /// </summary>
        public static void LoadJsonData()
        {
            foreach (string name in new[] { "Init_RecordFile", "Init_PredefinedKey", "Init_MouseSensity", "Init_MouseMacro" })
            {
                typeof(JsonData).GetMethod(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)
                    .Invoke(null, null);
            }
        }
    }
}
