/*
 * Handles a two-argument command made of a switch and a full game path. "/add" registers the game
 * in lucidloader.ini in the user profile directory, "/always" registers it and then starts it, and
 * "/once" writes the path to a registry key and then starts it. Registration finds the game's INI
 * section by suffix match, marks it active and merges the current GPU vendor bit into its VA mask.
 */
using Microsoft.Win32;
using System;
using System.Windows.Forms;
using System.Diagnostics;
using VirtuControlPanel;
using VirtuControlPanel.Custom_enums;
using VirtuControlPanel.common;
using common;

namespace VirtuContextMenu
{
    class Program
    {
        static void Main(string[] args)
        {
            // Any argument count other than two traces every argument and exits with -1.
            if (2 != args.Length)
            {
                Trace.WriteLine("Not the right number of arguments!");
                foreach (string s in args)
                {
                    Trace.WriteLine(s);
                }
                Environment.Exit(-1);
            }

            switch (args[0])
            {
                case "/add":
                    addGameToLucidLoader(args[1]);
                    break;
                case "/always":
                    addGameToLucidLoader(args[1]);
                    runGame(args[1]);
                    break;
                case "/once":
                    addGameToRegistry(args[1]);
                    runGame(args[1]);
                    break;
                default:
                    Trace.WriteLine("Unknown parameter!");
                    Environment.Exit(-1);
                    break;
            }
        }

        static void runGame(string gameFullPath)
        {
            Process.Start(gameFullPath);
        }

        static void addGameToRegistry(string gameFullPath)
        {
            RegistryKey registry = null;

            try
            {
                // CreateSubKey opens the key if it already exists, and the empty value name writes
                // the key's default value, replacing any earlier path.
                registry = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\SynoZo\RunThis");
                if (null != registry)
                {
                    registry.SetValue("", gameFullPath);
                }
            }
            catch (Exception ex)
            {
                // Failures are only traced, so the game is still started afterwards.
                Trace.WriteLine(ex.ToString());
            }
            finally
            {
                if (null != registry) registry.Close();
            }
        }

        static void addGameToLucidLoader(string gameFullPath)
        {
            try
            {
                string path = GeneralData.m_synozoUserProfileDirectory + @"\lucidloader.ini";
                IniFile ini = new IniFile(path);
                string section = findGameInLucidLoader(ini, gameFullPath);

                ini.WriteValue(section, "ACTIVE", "1");

                ESystemGpuConfiguration vendor = (ESystemGpuConfiguration)NativeMethods.GUI_getVendorMask();
                // The vendor value is a bit index, so vendor 2 gives mask 4.
                int vendorMask = 1 << (int)vendor;

                string currentVendorMask = ini.getValue(section, "VA");
                if (null != currentVendorMask && "" != currentVendorMask)
                {
                    int mask = 0;
                    // A value that fails to parse leaves mask at 0, so only the current bit
                    // survives; a stored "3" with vendor 2 becomes 7.
                    int.TryParse(currentVendorMask, out mask);
                    vendorMask |= mask;
                }
                ini.WriteValue(section, "VA", vendorMask.ToString());
            }
            catch (Exception ex)
            {
                // In "/always" the game is still started after this message.
                MessageBox.Show(ex.ToString());
            }
        }

        static string findGameInLucidLoader(IniFile iniFile, string gameFullPath)
        {
            char[] splitters = { '\\', '/', ':' };

            string[] parts = gameFullPath.Split(splitters, StringSplitOptions.RemoveEmptyEntries);            
            string section = parts[parts.Length - 1];

            // For C:\Games\X\x.exe this checks "x.exe", then "X\x.exe", then "Games\X\x.exe", and
            // returns the first section with a non-empty ACTIVE value.
            for (int i = parts.Length - 2; i >= 0; --i)
            {
                string active = iniFile.getValue(section, "ACTIVE");
                if ("" != active)
                {
                    return section;
                }
                section = parts[i] + "\\" + section;
            }

            // When nothing matches, the first three characters are dropped, so "C:\Games\X\x.exe"
            // becomes the section "Games\X\x.exe".
            return gameFullPath.Substring(3); 
        }
    }
}
