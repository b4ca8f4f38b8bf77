using System.Collections.Generic;
using System.IO;

namespace UI.Core.DiscoveringServices.Serial
{
    internal static class SearchPatterns
    {
        /// <summary>
        /// Held with backslashes already doubled, matching the form file lines get after
        /// replacement.
        /// </summary>
        private const string DefaultVidPid = "USB\\\\VID_0E8D&PID_0023&MI_00";
        private const string FilterFile = "UsbCom.ini";

        /// <summary>
        /// The default is used only when UsbCom.ini is absent, so an empty file yields an empty
        /// list.
        /// </summary>
        public static List<string> Create()
        {
            var list = new List<string>();

            var filePath = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, FilterFile);
            if (File.Exists(filePath))
            {
                // If file exists, load file content with 
                // * - which will be replaced with  %
                // \ - which will be replaced with  \\
                foreach (var line in File.ReadLines(filePath))
                {
                    // Example: a line USB\VID_1234* becomes USB\\VID_1234%; blank lines are kept
                    // too.
                    list.Add(line.Replace("*", "%").Replace("\\", "\\\\"));
                }
            }
            else
            {
                // Use default VID & PID            
                list.Add(DefaultVidPid);
            }

            return list;
        }
    }
}
