// Stand-in for System.Management (Windows Management Instrumentation), which this host lacks.
// It answers only "select * from Win32_PnPEntity", with one entry per serial port: each entry of
// the working directory named COM and digits, the path Mono's SerialPort opens for that PortName.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string queryString;

        public ManagementObjectSearcher(string queryString)
        {
            this.queryString = queryString;
        }

        /// <summary>
        /// The ports in name order, each named as Windows names one: "/dev/pts/3 (COM3)".
        /// Another class than Win32_PnPEntity has no entries here.
        /// </summary>
        public ManagementObjectCollection Get()
        {
            ManagementObjectCollection found = new ManagementObjectCollection();
            if (!queryString.EndsWith("from Win32_PnPEntity", StringComparison.OrdinalIgnoreCase))
            {
                return found;
            }
            foreach (string port in Directory.GetFileSystemEntries(".").Select(Path.GetFileName)
                     .Where(name => Regex.IsMatch(name, "^COM[0-9]+$")).OrderBy(name => name, StringComparer.Ordinal))
            {
                ManagementObject entity = new ManagementObject();
                entity.Properties["Name"] = new PropertyData { Value = LinkTarget(port) + " (" + port + ")" };
                found.Add(entity);
            }
            return found;
        }

        public void Dispose()
        {
        }

        [DllImport("libc")]
        private static extern long readlink(string path, byte[] buffer, long size);

        // The path a link points at, or the entry's own path when it is no link.
        private static string LinkTarget(string path)
        {
            byte[] buffer = new byte[4096];
            long length = readlink(path, buffer, buffer.Length);
            return length < 0 ? Path.GetFullPath(path) : Encoding.UTF8.GetString(buffer, 0, (int)length);
        }
    }

    public class ManagementObjectCollection : List<ManagementObject>
    {
    }

    public class ManagementObject
    {
        // WMI matches property names without regard to case.
        public Dictionary<string, PropertyData> Properties { get; } = new Dictionary<string, PropertyData>(StringComparer.OrdinalIgnoreCase);
    }

    public class PropertyData
    {
        public object Value { get; set; }
    }
}
