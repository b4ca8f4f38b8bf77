using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Jalterex.Firmware
{
    // A container file is a header of "key=value" lines (version, device_id, spec_id, devices, firmwares; lists
    // comma-separated), an empty line, then the firmware image to the end of the file.
    public static class ContainerLoader
    {
        public static FrameContainer FromFile(string path)
        {
            var bytes = File.ReadAllBytes(path);
            var fields = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var position = 0;

            while (true)
            {
                var end = Array.IndexOf(bytes, (byte)'\n', position);
                if (end < 0)
                    throw new InvalidDataException($"{path}: the header is not followed by an image.");

                var line = Encoding.ASCII.GetString(bytes, position, end - position).TrimEnd('\r');
                position = end + 1;
                if (line.Length == 0)
                    break;

                var equals = line.IndexOf('=');
                if (equals <= 0)
                    throw new InvalidDataException($"{path}: '{line}' is not a header line.");

                fields[line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
            }

            if (!fields.TryGetValue("version", out var text) || !Version.TryParse(text, out var version))
                throw new InvalidDataException($"{path}: the header has no valid version.");

            if (position == bytes.Length)
                throw new InvalidDataException($"{path}: the image is empty.");

            var image = new byte[bytes.Length - position];
            Array.Copy(bytes, position, image, 0, image.Length);

            return new FrameContainer(List(fields, "devices"), List(fields, "firmwares"), version, Number(fields, "device_id"), Number(fields, "spec_id"), image);
        }

        private static ICollection<string> List(Dictionary<string, string> fields, string key) =>
            new HashSet<string>(fields.TryGetValue(key, out var value) ? value.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries) : new string[0]);

        private static int? Number(Dictionary<string, string> fields, string key)
        {
            if (!fields.TryGetValue(key, out var value))
                return null;

            return int.TryParse(value, out var number) ? number : throw new InvalidDataException($"{key}={value} is not a number.");
        }
    }
}
