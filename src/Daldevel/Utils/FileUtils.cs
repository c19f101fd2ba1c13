using System.IO;
using System.Text;

namespace Daldevel.Utils
{
    public static class FileUtils
    {
        /// <summary>
        /// The encoding of a text file, from its byte order mark (UTF-8 when it has none).
        /// </summary>
        public static Encoding GetFileEncoding(string fileName)
        {
            using (var reader = new StreamReader(fileName, new UTF8Encoding(false), true))
            {
                // Peek forces the first read; CurrentEncoding reflects the byte order mark only
                // after that read.
                reader.Peek();
                return reader.CurrentEncoding;
            }
        }
    }
}
