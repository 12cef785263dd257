using System;
using System.IO;
using System.Xml;

namespace VirtuControlPanel.common
{
    /// <summary>
    /// The settings that ship beside the program in config.xml; its main element holds them as
    /// attributes.
    /// </summary>
    public class ConfigData
    {
        public static string s_GuiName = "";

        private const string c_configFileName = "config.xml";
        private static XmlDocument s_tree = new XmlDocument();

        /// <summary>
        /// Reads the settings file; a missing file leaves the settings empty.
        /// </summary>
        public static void loadTreeFromFiles()
        {
            s_tree = new XmlDocument();
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, c_configFileName);
            if (File.Exists(path))
            {
                s_tree.Load(path);
            }
        }

        /// <summary>
        /// An attribute of the main element, "" when absent.
        /// </summary>
        public static string getMainAttrib(string name)
        {
            XmlElement main = s_tree.DocumentElement;
            return main == null ? "" : main.GetAttribute(name);
        }
    }
}
