using System;
using System.Globalization;
using System.IO;
using System.Xml;

namespace common
{
    public class utils
    {
        private const string c_timesFileName = "times.xml";
        private const string c_timesRoot = "times";

        public static string boolToString(bool val)
        {
            return val ? "1" : "0";
        }

        /// <summary>
        /// Reads the time kept under name; throws when the file or the name is missing.
        /// </summary>
        public static DateTime readTimeFromXML(string name)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(timesFilePath());
            XmlNode node = doc.DocumentElement.SelectSingleNode(name);
            if (node == null)
            {
                throw new InvalidOperationException("no time kept for " + name);
            }
            return DateTime.ParseExact(node.InnerText, "o", CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        }

        /// <summary>
        /// Keeps time under name, beside the times kept under other names.
        /// </summary>
        public static void writeTimeToXML(string name, DateTime time)
        {
            string path = timesFilePath();
            XmlDocument doc = new XmlDocument();
            if (File.Exists(path))
            {
                doc.Load(path);
            }
            else
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                doc.AppendChild(doc.CreateElement(c_timesRoot));
            }
            XmlNode node = doc.DocumentElement.SelectSingleNode(name);
            if (node == null)
            {
                node = doc.DocumentElement.AppendChild(doc.CreateElement(name));
            }
            node.InnerText = time.ToString("o", CultureInfo.InvariantCulture);
            doc.Save(path);
        }

        private static string timesFilePath()
        {
            return Path.Combine(GeneralData.m_synozoUserProfileDirectory, c_timesFileName);
        }
    }
}
