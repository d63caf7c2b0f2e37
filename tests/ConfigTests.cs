/*
 * Exercises Config's profile files and CZNotification through the static state the program shares.
 * Each test starts from Settings.Load, whose returned directory holds Config/module.json. A
 * profile switch is SaveModule followed by ReadModuleName and then ReadConfig, in that order. The
 * handler test records every call in one shared list so that count and order can be compared.
 */
using System.Collections.Generic;
using System.IO;
using WelleTia;
using WelleTia.Common;
using Xunit;

namespace M800ProDriver.Tests
{
    public class ConfigTests
    {
        [Theory]
        [InlineData("Profile2")]
        [InlineData("配置2")]
        public void SwitchingProfileLoadsItsSettingsAndStaysActive(string title)
        {
            // The loaded profile starts at rateIndex 3, so reading 2 afterwards proves that the
            // switched profile's file was read.
            Settings.Load();
            Assert.Equal(3, (int)Config.Configs.Param.rateIndex);

            // As PageButton.list_record_SelectionChanged switches, then JsonData.Init reads.
            Config.Configs.Module.module = title;
            Config.SaveModule();
            Assert.True(Config.ReadModuleName());
            Assert.True(Config.ReadConfig());
            Assert.Equal(2, (int)Config.Configs.Param.rateIndex);

            // A second read must keep the saved module and not fall back to the first profile.
            Assert.True(Config.ReadModuleName());
            Assert.True(Config.ReadConfig());
            Assert.Equal(title, (string)Config.Configs.Module.module);
            Assert.Equal(2, (int)Config.Configs.Param.rateIndex);
            // records lists both profiles whichever title was saved.
            Assert.Equal(new List<string> { "配置1", "配置2" }, Config.records);
        }

        [Fact]
        public void SavedParamIsReadBack()
        {
            Settings.Load();
            Config.Configs.Param.left.title = "Ctrl+A";
            Config.Configs.Param.left.code = "050104";
            Config.SaveParam("", "");

            Assert.True(Config.ReadConfig());
            Assert.Equal("Ctrl+A", (string)Config.Configs.Param.left.title);
            Assert.Equal("050104", (string)Config.Configs.Param.left.code);
        }

        [Fact]
        public void MissingOrUnreadableModuleFileFails()
        {
            string dir = Settings.Load();
            // A malformed module.json and a missing one both make ReadModuleName return false
            // instead of throwing.
            File.WriteAllText(Path.Combine(dir, "Config", "module.json"), "{ not json");
            Assert.False(Config.ReadModuleName());

            File.Delete(Path.Combine(dir, "Config", "module.json"));
            Assert.False(Config.ReadModuleName());
        }

        [Fact]
        public void NotificationReachesEveryObserverOnceInOrder()
        {
            var calls = new List<string>();
            var first = new Observer("first", calls);
            var second = new Observer("second", calls);
            CZNotification.Add("TEST", first.Handle);
            CZNotification.Add("TEST", second.Handle);
            // A page adds its handler again on every Loaded.
            CZNotification.Add("TEST", first.Handle);

            // Three Adds, one of them a duplicate, must still give one call per handler, in the
            // order they were first added.
            CZNotification.Post("TEST", true);
            // Posting a name nobody added calls nothing and does not throw.
            CZNotification.Post("NOBODY", true);

            Assert.Equal(new[] { "first True", "second True" }, calls);
        }

        private class Observer
        {
            private readonly string name;
            private readonly List<string> calls;

            public Observer(string name, List<string> calls)
            {
                this.name = name;
                this.calls = calls;
            }

            public void Handle(dynamic value)
            {
                // The value is joined as text, so a Post of true records "first True".
                calls.Add(name + " " + value);
            }
        }
    }
}
