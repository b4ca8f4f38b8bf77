/*
 * Writes byte files, creating any missing folders, and saves or reloads a configuration as
 * semicolon-separated text. Saving writes six header lines and then one "id;value" line per item.
 * Loading keeps only lines whose first field parses as an integer, so the header lines drop out.
 * An existing file without overwrite, or an I/O or access error while saving, gives a failed
 * Result.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using FMB.Portation;
using Jalterex.Functional;

namespace UI.Core.Helpers.Writers
{
    public sealed class FileStore
    {
        /// <summary>
        /// A single shared instance; RecordsFileWriter saves through it.
        /// </summary>
        public static FileStore Instance { get; } = new FileStore();

        public void Save(string path, byte[] bytes)
        {
            // Resolving the full path first gives a bare file name the current folder, so
            // CreateDirectory gets a real folder; existing folders are left as they are.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllBytes(path, bytes);
        }

        // Header fields as "Name;value", then one "parameter id;value" line per parameter.
        public Result SemiColonSeparated(ConfigurationPortation configuration, string filePath, bool overwrite)
        {
            if (!overwrite && File.Exists(filePath))
                return Result.Fail($"File {filePath} already exists");

            var text = new StringBuilder()
                .AppendLine($"Title;{configuration.Title}")
                .AppendLine($"Version;{configuration.Version}")
                .AppendLine($"HwVersion;{configuration.HwVersion}")
                .AppendLine($"MinConfiguratorVersion;{configuration.MinConfiguratorVersion}")
                .AppendLine($"FmType;{configuration.FmType}")
                .AppendLine(FormattableString.Invariant($"SpecId;{configuration.SpecId}"));

            foreach (var item in configuration.ConfigurationPortationItems)
                text.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0};{1}", item.Id, item.Value));

            try
            {
                Save(filePath, Encoding.UTF8.GetBytes(text.ToString()));
                return Result.Ok();
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException)
            {
                return Result.Fail($"Can't save configuration to {filePath}: {exception.Message}");
            }
        }

        // Reads the parameters that SemiColonSeparated wrote (the header fields are not parameters).
        public Result<ConfigurationPortation> ReadSemiColonSeparated(string filePath)
        {
            if (!File.Exists(filePath))
                return Result.Fail<ConfigurationPortation>($"File {filePath} not found");

            var configuration = new ConfigurationPortation();
            // The split happens only at the first semicolon, so "2004;a;b" gives id 2004 and value
            // "a;b". Lines with no semicolon are skipped.
            foreach (var fields in File.ReadAllLines(filePath).Select(x => x.Split(new[] { ';' }, 2)).Where(x => x.Length == 2))
            {
                if (int.TryParse(fields[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out int id))
                    configuration.ConfigurationPortationItems.Add(new ConfigurationPortationItem { Id = id, Value = fields[1] });
            }

            return Result.Ok(configuration);
        }
    }
}
