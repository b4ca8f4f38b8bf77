/*
 * Holds a device's type, IMEI and firmware version as an immutable record. The version is kept
 * both as a parsed Version and as the original text. The string factory takes a leading dotted
 * number of two to four parts and falls back to version 0.0 when it finds none, so a malformed
 * version string does not make creation fail.
 */
using System.Text.RegularExpressions;
using Jalterex.FirmwareUpdater;

namespace Jalterex.FirmwareUpdater
{
    using System;

    public sealed class Device
    {
        /// <summary>
        /// Matches only at the start of the text. For example, "1.2.3-beta" gives "1.2.3", while
        /// "v1.2" and "7" do not match.
        /// </summary>
        private static readonly Regex Regex = new Regex(@"^(?<Version>(\d+)(\.\d+){1,3})", RegexOptions.Compiled | RegexOptions.CultureInvariant);

        /// <summary>
        /// A shared placeholder with Unknown type, empty strings and version 0.0.
        /// </summary>
        public static readonly Device Empty = new Device(DeviceType.Unknown, string.Empty, new Version(), string.Empty);

        public static Device Create(DeviceType type, string imei, Version version, string versionText)
        {
            return new Device(type, imei, version, versionText);
        }

        /// <summary>
        /// version must not be null, because Regex.Match throws on null input.
        /// </summary>
        public static Device Create(DeviceType type, string imei, string version)
        {
            return new Device(type, imei, ParseVersion(version), version);
        }

        private Device(DeviceType type, string imei, Version version, string versionText)
        {
            this.Type = type;
            this.IMEI = imei;
            this.Version = version;
            this.VersionText = versionText;
        }

        public DeviceType Type { get; }

        public string IMEI { get; }

        public Version Version { get; }

        public string VersionText { get; }

        /// <summary>
        /// Returns the same instance when the type is unchanged.
        /// </summary>
        public Device WithType(DeviceType type)
        {
            return this.Type == type
                       ? this
                       : new Device(type, this.IMEI, this.Version, this.VersionText);
        }

        private static Version ParseVersion(string version)
        {
            Match match = Regex.Match(version);

            if (!match.Success)
            {
                return new Version();
            }

            Version v;

            // TryParse can still fail, for example when a part is out of int range as in
            // "1.99999999999", so this case falls back to 0.0 too.
            if (!(Version.TryParse(match.Groups["Version"].Value, out v)))
            {
                return new Version();
            }

            return v;
        }

        /// <summary>
        /// Uses the parsed Version and leaves out VersionText, so "1.2.3-beta" prints as 1.2.3.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0},{1},{2}", this.Type, this.IMEI, this.Version);
        }
    }
}
