/*
 * Helpers for two file jobs: reading one key of one section from the application folder's
 * formats.ini line by line, and appending timestamped lines to a log file.
 */
using System;
using System.IO;
using System.Linq;

namespace Selroro.Common
{
    public static class fileIO
    {
        /// <summary>
        /// The value of key under [section] in formats.ini in the application's folder, else defaultValue.
        /// </summary>
        public static string readFormatsConfigFile(string section, string key, string defaultValue)
        {
            string formatsFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "formats.ini");
            if (!File.Exists(formatsFile))
            {
                return defaultValue;
            }
            string currentSection = null;
            foreach (string line in File.ReadAllLines(formatsFile).Select(l => l.Trim()))
            {
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    currentSection = line.Substring(1, line.Length - 2).Trim();
                }
                else if (currentSection == section && line.IndexOf('=') > 0 && line.Substring(0, line.IndexOf('=')).Trim() == key)
                {
                    return line.Substring(line.IndexOf('=') + 1).Trim();
                }
            }
            return defaultValue;
        }

        public static void writeLogFile(string logFile, string logText)
        {
            // AppendAllText creates a missing file but not a missing folder.
            File.AppendAllText(logFile, DateTime.Now.ToString() + " " + logText + Environment.NewLine);
        }
    }
}
