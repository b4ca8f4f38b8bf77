using System;
using System.Collections.Generic;

namespace Jalterex.Firmware
{
    public sealed class FrameContainer
    {
        public FrameContainer(ICollection<string> devices, ICollection<string> firmwares, Version version, int? deviceId, int? specId, byte[] image)
        {
            Devices = devices;
            Firmwares = firmwares;
            Version = version;
            DeviceId = deviceId;
            SpecId = specId;
            Image = image;
        }

        // IMEIs the container may be flashed into; empty: any.
        public ICollection<string> Devices { get; }

        // Firmware versions the device may run before the update; empty: any.
        public ICollection<string> Firmwares { get; }

        // Version of the container format.
        public Version Version { get; }

        public int? DeviceId { get; }

        public int? SpecId { get; }

        public byte[] Image { get; }
    }
}
