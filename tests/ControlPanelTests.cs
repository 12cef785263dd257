using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using VirtuContextMenu;
using VirtuControlPanel.common;
using VirtuControlPanel.Custom_contols;
using Xunit;

namespace Tests
{
    public class ControlPanelTests
    {
        private const string c_title = "Virtu Control Panel";

        [Fact]
        public void TheControlPanelOpensItsWindow()
        {
            Process program = Programs.Start("VirtuControlPanel.exe", "");
            try
            {
                Programs.WaitFor(() => Programs.WindowShown(c_title), "the window");
            }
            finally
            {
                Programs.Stop(program);
            }
        }

        [Fact]
        public void WithHideTheControlPanelStaysInTheTray()
        {
            Process program = Programs.Start("VirtuControlPanel.exe", "/Hide");
            try
            {
                Thread.Sleep(4000);
                Assert.False(program.HasExited);
                Assert.False(Programs.WindowShown(c_title));
            }
            finally
            {
                Programs.Stop(program);
            }
        }

        [Fact]
        public void WithHideAndNoMinimizeToTrayTheControlPanelExitsWithMinusOne()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VirtuControlPanel.exe"), Path.Combine(folder, "VirtuControlPanel.exe"));
            File.WriteAllText(Path.Combine(folder, "config.xml"), "<main minimize_gui_to_tray=\"0\" />");
            Assert.Equal(255, Programs.Run(Path.Combine(folder, "VirtuControlPanel.exe"), "/hide"));
        }

        [Fact]
        public void AnAbsentSettingIsEmpty()
        {
            ConfigData.loadTreeFromFiles();
            Assert.Equal("1", ConfigData.getMainAttrib("minimize_gui_to_tray"));
            Assert.Equal("", ConfigData.getMainAttrib("no_such_setting"));
        }

        [Fact]
        public void TheCheckBoxImageFollowsChecked()
        {
            using (CheckBox_LucidStyle box = new CheckBox_LucidStyle())
            {
                Color unchecked_ = ((Bitmap)box.Image).GetPixel(0, 0);
                box.Checked = true;
                Color checked_ = ((Bitmap)box.Image).GetPixel(0, 0);
                Assert.NotEqual(unchecked_, checked_);
                box.Checked = false;
                Assert.Equal(unchecked_, ((Bitmap)box.Image).GetPixel(0, 0));
            }
        }

        [Fact]
        public void DisposingTheCheckBoxReleasesBothImages()
        {
            CheckBox_LucidStyle box = new CheckBox_LucidStyle();
            Image unchecked_ = box.Image;
            box.Checked = true;
            Image checked_ = box.Image;
            box.Dispose();
            Assert.Throws<ArgumentException>(() => unchecked_.Width);
            Assert.Throws<ArgumentException>(() => checked_.Width);
        }
    }

    public class ContextMenuTests
    {
        private static readonly string s_ini = Path.Combine(Programs.Home, ".config", "SynoZo", "lucidloader.ini");
        private static readonly string s_game = Path.Combine(Programs.Home, "games", "run.sh");
        private static readonly string s_ran = Path.Combine(Programs.Home, "games", "ran.txt");

        public ContextMenuTests()
        {
            File.Delete(s_ini);
            Directory.CreateDirectory(Path.GetDirectoryName(s_game));
            File.WriteAllText(s_game, "#!/bin/sh\ntouch \"" + s_ran + "\"\n");
            Process.Start("chmod", "+x \"" + s_game + "\"").WaitForExit();
            File.Delete(s_ran);
        }

        private static string section()
        {
            return s_game.Substring(3);
        }

        [Fact]
        public void AddMarksTheGameActiveWithItsVendorBit()
        {
            Assert.Equal(0, Programs.Run("VirtuContextMenu.exe", "/add \"" + s_game + "\"", "LUCID_GPU_VENDOR=2"));
            IniFile ini = new IniFile(s_ini);
            Assert.Equal("1", ini.getValue(section(), "ACTIVE"));
            Assert.Equal("4", ini.getValue(section(), "VA"));
            Assert.False(File.Exists(s_ran));
        }

        [Fact]
        public void AlwaysAddsTheGameAndStartsIt()
        {
            Assert.Equal(0, Programs.Run("VirtuContextMenu.exe", "/always \"" + s_game + "\""));
            Assert.Equal("1", new IniFile(s_ini).getValue(section(), "VA"));
            Programs.WaitFor(() => File.Exists(s_ran), "the game");
        }

        [Fact]
        public void OnceRegistersTheGameToRunAndStartsIt()
        {
            Assert.Equal(0, Programs.Run("VirtuContextMenu.exe", "/once \"" + s_game + "\""));
            Programs.WaitFor(() => File.Exists(s_ran), "the game");
            Assert.False(File.Exists(s_ini));
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\SynoZo\RunThis"))
            {
                Assert.Equal(s_game, key.GetValue(""));
            }
        }

        [Theory]
        [InlineData("/add")]
        [InlineData("/run \"x\"")]
        public void ABadCommandLineExitsWithMinusOne(string args)
        {
            Assert.Equal(255, Programs.Run("VirtuContextMenu.exe", args));
        }

        [Fact]
        public void TheVendorBitIsOredIntoTheGamesEarlierBits()
        {
            new IniFile(s_ini).WriteValue(section(), "VA", "1");
            Programs.Run("VirtuContextMenu.exe", "/add \"" + s_game + "\"", "LUCID_GPU_VENDOR=1");
            Assert.Equal("3", new IniFile(s_ini).getValue(section(), "VA"));
        }

        [Fact]
        public void AGameAlreadyInTheFileIsFoundByItsPathsTail()
        {
            IniFile ini = new IniFile(s_ini);
            ini.WriteValue(@"games\run.sh", "ACTIVE", "0");
            ini.WriteValue(@"games\run.sh", "VA", "4");
            Programs.Run("VirtuContextMenu.exe", "/add \"" + s_game + "\"");
            ini = new IniFile(s_ini);
            Assert.Equal("1", ini.getValue(@"games\run.sh", "ACTIVE"));
            Assert.Equal("5", ini.getValue(@"games\run.sh", "VA"));
            Assert.Equal("", ini.getValue(section(), "ACTIVE"));
        }

        [Fact]
        public void WritingAValueKeepsEveryOtherSectionAndKey()
        {
            File.WriteAllText(s_ini, "[one]\nA=1\nB=2\n\n[two]\nA=3\n");
            IniFile ini = new IniFile(s_ini);
            ini.WriteValue("ONE", "b", "20");
            ini.WriteValue("one", "C", "30");
            ini.WriteValue("three", "A", "4");
            Assert.Equal(new[] { "[one]", "A=1", "b=20", "C=30", "", "[two]", "A=3", "[three]", "A=4" }, File.ReadAllLines(s_ini));
            Assert.Equal("20", ini.getValue("one", "B"));
            Assert.Equal("", ini.getValue("two", "B"));
        }
    }
}
