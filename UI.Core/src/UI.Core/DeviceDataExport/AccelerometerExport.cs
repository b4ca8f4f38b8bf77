/*
 * Builds the CSV log path from the device type, the IMEI and the local time at construction.
 */
using System;
using System.IO;

namespace UI.Core.DeviceDataExport
{
    public sealed class AccelerometerExport
    {
        public AccelerometerExport(string fmType, string imei, string logDir)
        {
            // The timestamp has second precision, so two exports for the same device within one
            // second share a path.
            LogPath = Path.Combine(logDir, $"{fmType}_{imei}_{DateTime.Now:yyyyMMdd_HHmmss}_accelerometer.csv");
        }

        public string LogPath { get; }
    }
}
