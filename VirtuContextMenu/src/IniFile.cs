using System;
using System.Collections.Generic;
using System.IO;

namespace VirtuContextMenu
{
    /// <summary>
    /// A Windows-style ini file: [section] lines followed by key=value lines. Section and key names
    /// match in any case, as in the Windows profile functions.
    /// </summary>
    public class IniFile
    {
        private string m_path;

        public IniFile(string path)
        {
            m_path = path;
        }

        /// <summary>
        /// The key's value, or "" when the file, the section or the key is absent.
        /// </summary>
        public string getValue(string section, string key)
        {
            if (!File.Exists(m_path))
            {
                return "";
            }
            string current = null;
            foreach (string line in File.ReadAllLines(m_path))
            {
                string name = sectionName(line);
                if (name != null)
                {
                    current = name;
                }
                else if (current != null && sameName(current, section) && sameName(keyName(line), key))
                {
                    return line.Substring(line.IndexOf('=') + 1).Trim();
                }
            }
            return "";
        }

        /// <summary>
        /// Sets the key in the section, adding either when missing; the file and its folder are
        /// created when missing, and every other section and key stays as it was.
        /// </summary>
        public void WriteValue(string section, string key, string value)
        {
            List<string> lines = File.Exists(m_path) ? new List<string>(File.ReadAllLines(m_path)) : new List<string>();
            string entry = key + "=" + value;
            string current = null;
            int sectionEnd = -1;
            for (int i = 0; i < lines.Count; i++)
            {
                string name = sectionName(lines[i]);
                if (name != null)
                {
                    current = name;
                    if (sameName(name, section))
                    {
                        sectionEnd = i + 1;
                    }
                }
                else if (current != null && sameName(current, section))
                {
                    if (sameName(keyName(lines[i]), key))
                    {
                        lines[i] = entry;
                        save(lines);
                        return;
                    }
                    if (lines[i].Trim() != "")
                    {
                        sectionEnd = i + 1;
                    }
                }
            }

            if (sectionEnd == -1)
            {
                lines.Add("[" + section + "]");
                lines.Add(entry);
            }
            else
            {
                lines.Insert(sectionEnd, entry);
            }
            save(lines);
        }

        private void save(List<string> lines)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(m_path));
            File.WriteAllLines(m_path, lines.ToArray());
        }

        private static string sectionName(string line)
        {
            string trimmed = line.Trim();
            if (trimmed.StartsWith("[") && trimmed.EndsWith("]"))
            {
                return trimmed.Substring(1, trimmed.Length - 2).Trim();
            }
            return null;
        }

        private static string keyName(string line)
        {
            int equals = line.IndexOf('=');
            return equals > 0 ? line.Substring(0, equals).Trim() : null;
        }

        private static bool sameName(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }
    }
}
