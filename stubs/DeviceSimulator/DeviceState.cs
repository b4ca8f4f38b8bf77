// Stand-in for the device (a vehicle tracker): what the device knows about itself; every answer is computed from it.
using System;
using System.Collections.Generic;
using System.Linq;
using Jalterex.FirmwareUpdater;

namespace DeviceSimulator
{
    public sealed class DeviceState
    {
        public string BluetoothAddress { get; set; } = "00:11:22:33:44:55";

        public DeviceType Type { get; set; } = DeviceType.FMB;

        public string Imei { get; set; } = "352093081234567";

        public string FirmwareVersion { get; set; } = "03.27.07";

        public int DeviceId { get; set; } = 3;

        public int SpecId { get; set; } = 1;

        // Status, counters, outputs and sensors (read by the advanced status commands).
        public int GsmLevel { get; set; } = 4;
        public string Operator { get; set; } = "Simnet";
        public int GnssState { get; set; } = 1;
        public int Satellites { get; set; } = 9;
        public int ExternalMillivolts { get; set; } = 12600;
        public int BatteryMillivolts { get; set; } = 4100;
        public long SentBytes { get; set; } = 524288;
        public long ReceivedBytes { get; set; } = 65536;
        public int SentSms { get; set; } = 12;
        public int ReceivedSms { get; set; } = 7;
        public DateTime StartedAt { get; } = DateTime.UtcNow;
        public int DinMask { get; set; } = 0b101;
        public int DoutCount { get; set; } = 2;
        public int DoutMask { get; set; }
        public int Ain1Millivolts { get; set; } = 3300;
        public bool ObdConnected { get; set; } = true;
        public int Speed { get; set; } = 63;
        public int Rpm { get; set; } = 2150;
        public string Vin { get; set; } = "WVWZZZ1JZXW000001";
        public bool LvcanConnected { get; set; } = true;
        public int LvcanProgram { get; set; } = 12;
        public int FuelLevel { get; set; } = 57;
        public long MileageMeters { get; set; } = 123456000;
        public string LvcanFirmware { get; set; } = "1.9.4";
        public Dictionary<int, byte[]> SensorIds { get; } = new() { [0x0111] = new byte[] { 1, 2, 5 }, [0x0112] = new byte[] { 0x28, 0xFF, 0x4B, 0x91, 0x61, 0x16, 0x04, 0xE2 } };
        // LLS sensor id -> its configuration ([enabled 1][filter level 1][tank capacity l 2 BE]).
        public Dictionary<byte, byte[]> SensorConfigurations { get; } = new() { [1] = new byte[] { 1, 5, 0x01, 0x2C }, [2] = new byte[] { 1, 5, 0x00, 0xC8 }, [5] = new byte[] { 0, 0, 0, 0 } };

        // Bluetooth module: what it sees nearby (with each device's PIN), what it paired, a pairing waiting for a PIN; BLE devices and services.
        public bool Discoverable { get; set; }
        public bool Scanning { get; set; }
        public List<(string Address, string Name)> Discovered { get; } = new();
        public List<(string Address, string Name, string Pin)> Nearby { get; } = new() { ("AA:BB:CC:00:11:22", "Headset", "0000"), ("AA:BB:CC:33:44:55", "OBD dongle", "1234") };
        public List<(string Address, string Name)> Paired { get; } = new();
        public string PairingAddress { get; set; }
        public string PairingStatus { get; set; } = "IDLE";
        public List<(byte[] Address, sbyte Rssi, string Name, (ushort Handle, byte Properties, byte[] Uuid)[] Services)> BleDevices { get; } = new()
        {
            (new byte[] { 0xC1, 0x02, 0x03, 0x04, 0x05, 0x06 }, -61, "EYE sensor", new (ushort, byte, byte[])[] { (1, 0, new byte[] { 0x18, 0x0F }), (2, 0x12, new byte[] { 0x2A, 0x19 }), (4, 0, new byte[] { 0x18, 0x1A }), (5, 0x02, new byte[] { 0x2A, 0x6E }) }),
            (new byte[] { 0xD4, 0x36, 0x39, 0x00, 0x10, 0x20 }, -77, "Beacon", new (ushort, byte, byte[])[] { (1, 0, new byte[] { 0xFE, 0xAA }) })
        };

        // Files (path -> bytes; "/sd/" is the SD card), the dump folder, upload acks, a packet the radio loses once, the log it emits, records, accelerometer samples.
        public Dictionary<string, byte[]> Files { get; } = new()
        {
            ["/cert/root.pem"] = System.Text.Encoding.ASCII.GetBytes("-----BEGIN CERTIFICATE-----\nMIIBroot\n-----END CERTIFICATE-----\n"),
            ["/sd/dump/crash_0001.bin"] = Enumerable.Range(0, 1300).Select(i => (byte)(i * 7)).ToArray(),
            ["/sd/dump/modem.log"] = System.Text.Encoding.ASCII.GetBytes("AT+CREG?\r\n+CREG: 0,1\r\nOK\r\n")
        };
        public string DumpFolder { get; set; } = "/sd/dump/";
        public int PacketsBeforeAck { get; set; } = 4;
        public int LosePacket { get; set; }
        public List<string> Log { get; } = new();
        public List<byte[]> Records { get; } = new() { new byte[] { 0x08, 1, 0, 0, 1, 0x8F, 0x3A, 0x11, 0x20, 0x00, 1 }, new byte[] { 0x08, 1, 0, 0, 1, 0x8F, 0x3A, 0x12, 0x0B, 0x00, 1 } };
        public List<(DateTime Time, short X, short Y, short Z)> AccSamples { get; } = new();

        // Configuration (parameter id -> value as text: Parameters holds the stored values over Defaults; Pending what
        // :cfg_setparam sent before :cfg_store), keyword and lock, SIM card (read and changed by the text commands).
        public string HwVersion { get; set; } = "1.0";
        public Dictionary<int, string> Defaults { get; } = new()
        {
            [102] = "0", [1000] = "300", [1001] = "0", [2004] = "localhost", [10000] = "600", [10001] = "10", [10002] = "100", [10003] = "0",
            [10004] = "0", [10005] = "0", [20107] = "", [20108] = "", [50000] = "1", [50001] = "60.5"
        };
        public Dictionary<int, string> Parameters { get; set; } = new();
        public Dictionary<int, string> Pending { get; } = new();
        public string Keyword { get; set; }
        public bool Unlocked { get; set; }
        public bool Locked => Keyword != null && !Unlocked;
        public string SimPin { get; set; } = "1234";
        public string SimPuk { get; set; } = "12345678";
        public bool SimPinEnabled { get; set; } = true;
        public int SimPinRetries { get; set; } = 3;
        public int SimPukRetries { get; set; } = 10;
    }
}
