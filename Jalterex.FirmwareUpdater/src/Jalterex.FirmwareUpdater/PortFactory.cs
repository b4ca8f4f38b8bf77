/*
 * Builds port objects and lists the machine's serial port names in a natural order. Create(name)
 * chooses the port kind from the name's prefix and then calls the typed overload, which constructs
 * a ComPort or a BtPort. PortNames sorts the names with a private comparer that strips a leading
 * "COM" and orders numeric remainders by value. The shared instance and the comparer are each
 * created on first use.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;

namespace Jalterex.FirmwareUpdater
{
	public sealed class PortFactory
	{
		private static PortNameComparer _comparer;

		private static PortFactory _default;

		public static PortFactory Default =>
			_default ?? (_default = new PortFactory());

		private static PortNameComparer Comparer =>
			_comparer ?? (_comparer = new PortNameComparer());

		public ISet<String> PortNames() =>
			new SortedSet<String>(SerialPort.GetPortNames(), Comparer);

		public IPort Create(String name, DeviceType deviceType = DeviceType.Unknown) =>
			(name ?? throw new ArgumentNullException(nameof(name))).StartsWith("COM")
				? Create(PortType.COM, name, deviceType)
				: Create(PortType.BlueTooth, name, deviceType);

		public IPort Create(PortType type, String name, DeviceType deviceType = DeviceType.Unknown)
		{
			switch (type)
			{
				case PortType.COM:
					return new ComPort(name, deviceType);

				case PortType.BlueTooth:
					return new BtPort(name, deviceType);

				default:
					throw new NotSupportedException($"{type} is not supported port type.");
			}
		}

		private sealed class PortNameComparer : IComparer<String>
		{
			public int Compare(String x, String y)
			{
				if (x == y) return 0;
				if (x == null) return 1;
				if (y == null) return -1;

				x = Normalize(x);
				y = Normalize(y);

				// For "COM2" and "COM10" this compares 2 with 10, so COM2 comes first. "COM2" and
				// "com2" both become "2" and compare equal, so the sorted set keeps only one of
				// them.
				return int.TryParse(x, out var a) && int.TryParse(y, out var b) && a != b
					? a.CompareTo(b)
					: StringComparer.OrdinalIgnoreCase.Compare(x, y);
			}

			private static String Normalize(String name)
			{
				if (name.StartsWith("COM", StringComparison.OrdinalIgnoreCase))
					name = name.Length > 3
						? name.Substring(3)
						: String.Empty;

				return name;
			}
		}
	}
}
