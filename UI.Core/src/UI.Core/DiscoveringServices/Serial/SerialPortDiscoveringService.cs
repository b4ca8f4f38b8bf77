/*
 * Discovers serial port names for the Serial connection type through one lazily created instance.
 * Each discovery runs on a background task and queries WMI for Plug and Play entities whose device
 * ID starts with one of the search patterns loaded at construction. The port name is the text
 * inside the last parentheses of each caption. If the WMI pass throws, names from the system port
 * list are merged into what was already gathered.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Threading;
using System.Threading.Tasks;
using SerialPortWrapper;
using UI.Core.DiscoveringServices.Events;
using UI.Core.EventMessenger;

namespace UI.Core.DiscoveringServices.Serial
{
    public sealed class SerialPortDiscoveringService : DiscoveringServiceBase
    {
        private const string DefaultClassGuid = "{4d36e978-e325-11ce-bfc1-08002be10318}";

        private static SerialPortDiscoveringService _default;

        private SerialPortDiscoveringService()
            : base(ConnectionType.Serial)
        {
            _searchPatterns = SearchPatterns.Create();
        }

        public static SerialPortDiscoveringService Default
        {
            get { return _default ?? (_default = new SerialPortDiscoveringService()); }
        }

        private readonly List<string> _searchPatterns;

        protected override Task<HashSet<string>> DiscoverDeviceListCore(CancellationToken cancellationToken)
        {
            // The token reaches only the task start; DiscoverSerialPorts never checks it, so a
            // running query finishes before cancellation is seen.
            return TaskEx.Run(() => DiscoverSerialPorts(), cancellationToken);
        }

        private HashSet<string> DiscoverSerialPorts()
        {
            // Case-insensitive, so COM3 and com3 count as one port.
            var result = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            // get devices
            try
            {
                foreach (var pattern in _searchPatterns)
                {
                    // Single quotes in a pattern are escaped for the WQL string, and the trailing
                    // % makes this a prefix match on DeviceID.
                    var query = string.Format("SELECT * FROM Win32_PnPEntity WHERE ClassGuid='{0}' AND DeviceID LIKE '{1}%'",
                        DefaultClassGuid, pattern.Replace("'", "\\'"));

                    using (var searcher = new ManagementObjectSearcher("root\\CIMV2", query))
                    using (var objects = searcher.Get())
                    {
                        foreach (var o in objects.Cast<ManagementObject>())
                        using (o)
                        {
                            // Get Win32_PnPEntity.Caption property
                            // Example: "USB Serial Port (COM3)"
                            var caption = o["Caption"].ToString();
                            // Example: the caption USB Serial Port (COM3) gives index1 16 and
                            // index2 21, so Substring(17, 4) yields COM3.
                            var index1 = caption.LastIndexOf('(');
                            var index2 = caption.LastIndexOf(')');
                            if (index1 >= 0 && index2 >= 0 && index2 >= index1)
                            {
                                var device = caption.Substring(index1 + 1, index2 - index1 - 1);
                                result.Add(device);
                            }
                        }
                    }

                }

                // A WMI pass that succeeds returns here, so the system port list is read only
                // after an exception; names found before the exception stay in the result.
                return result;
            }
            catch (Exception exception)
            {
                // Get PnP device not available on Windows Server
                Log.Error("Failed to get OS ports", exception);
            }

            try
            {
                result.UnionWith(SerialPort.GetPortNames());
            }
            catch (Exception exception)
            {
                Log.Error("Failed to get Serial ports", exception);
            }

            return result;
        }
    }
}
