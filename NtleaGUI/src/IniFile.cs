namespace NtleaGUI
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// An .ini file held in memory: the constructor reads it when it exists, the Write methods
    /// change the copy in memory, and UpdateFile writes every section back, in the order read.
    /// </summary>
    public class IniFile
    {
        private string _Path;
        private List<KeyValuePair<string, List<string>>> _Sections = new List<KeyValuePair<string, List<string>>>();

        public IniFile(string Path)
        {
            this._Path = Path;
            // Lines before the first section header are kept under a section with no name.
            List<string> lines = this.GetSection(string.Empty);
            if (File.Exists(Path))
            {
                foreach (string line in File.ReadAllLines(Path))
                {
                    string trimmed = line.Trim();
                    if (trimmed.StartsWith("[") && trimmed.EndsWith("]"))
                    {
                        lines = this.GetSection(trimmed.Substring(1, trimmed.Length - 2).Trim());
                    }
                    else if (trimmed != string.Empty)
                    {
                        lines.Add(line);
                    }
                }
            }
        }

        public void WriteInteger(string Section, string Key, int Value)
        {
            List<string> lines = this.GetSection(Section);
            string entry = Key + "=" + Value.ToString();
            for (int i = 0; i < lines.Count; i++)
            {
                int equals = lines[i].IndexOf('=');
                if (equals > -1 && string.Compare(lines[i].Substring(0, equals).Trim(), Key, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    lines[i] = entry;
                    return;
                }
            }
            lines.Add(entry);
        }

        public void UpdateFile()
        {
            using (StreamWriter writer = new StreamWriter(this._Path, false))
            {
                foreach (KeyValuePair<string, List<string>> section in this._Sections)
                {
                    if (section.Key != string.Empty)
                    {
                        writer.WriteLine("[" + section.Key + "]");
                    }
                    foreach (string line in section.Value)
                    {
                        writer.WriteLine(line);
                    }
                }
            }
        }

        /// <summary>
        /// Section names compare without regard to case, as Windows does; a missing section is
        /// added at the end.
        /// </summary>
        private List<string> GetSection(string Section)
        {
            foreach (KeyValuePair<string, List<string>> section in this._Sections)
            {
                if (string.Compare(section.Key, Section, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return section.Value;
                }
            }
            List<string> lines = new List<string>();
            this._Sections.Add(new KeyValuePair<string, List<string>>(Section, lines));
            return lines;
        }
    }
}
