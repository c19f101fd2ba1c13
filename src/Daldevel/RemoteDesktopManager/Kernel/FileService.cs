using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    /// <summary>
    /// Files of the application: text files and the XML files of the settings folder.
    /// </summary>
    public static class FileService
    {
        public static string GetDirectoryName(string path)
        {
            // Backslashes become slashes so GetDirectoryName can split the path on Linux, then are
            // turned back. "C:\dir\a.txt" gives "C:\dir", and "a/b/c" gives "a\b". Null, a bare
            // file name or a root gives "".
            return Path.GetDirectoryName((path ?? string.Empty).Replace('\\', '/'))?.Replace('/', '\\') ?? string.Empty;
        }

        public static void WriteAllText(string fileName, string text)
        {
            // Encoding.UTF8 makes File.WriteAllText write a byte order mark first.
            File.WriteAllText(fileName, text, Encoding.UTF8);
        }

        /// <summary>
        /// Reads an object from an XML file of the settings folder; null when the file is missing.
        /// </summary>
        public static T LoadSettingsXml<T>(string fileName) where T : class
        {
            // The file name is relative to the settings folder.
            var path = Path.Combine(ApplicationService.SettingsFolder, fileName);
            if (!File.Exists(path))
            {
                return null;
            }

            using (var stream = File.OpenRead(path))
            {
                // Deserialize throws InvalidOperationException on XML it cannot read.
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
        }

        public static void SaveSettingsXml<T>(string fileName, T value)
        {
            // Needed for the first save. It does nothing when the folder already exists.
            Directory.CreateDirectory(ApplicationService.SettingsFolder);
            // File.Create replaces any existing file.
            using (var stream = File.Create(Path.Combine(ApplicationService.SettingsFolder, fileName)))
            {
                new XmlSerializer(typeof(T)).Serialize(stream, value);
            }
        }
    }
}
