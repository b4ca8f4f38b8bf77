/*
 * Loads Configuration.xml from the application base directory on the first successful call and
 * returns that same object afterwards.
 */
namespace UI.Core.Config
{
    using System;
    using System.IO;
    using System.Xml.Serialization;
    using Jalterex.Functional;

    public sealed class ConfigurationProvider
    {
        private const string FileName = "Configuration.xml";

        private Configuration _configuration;

        public static ConfigurationProvider Instance { get; } = new ConfigurationProvider();

        public Result<Configuration> Provide()
        {
            // Only a success is cached, so after a failure each call reads the file again.
            if (_configuration != null)
                return Result.Ok(_configuration);

            var path = Path.Combine(AppContext.BaseDirectory, FileName);
            try
            {
                using (var stream = File.OpenRead(path))
                    _configuration = (Configuration)new XmlSerializer(typeof(Configuration)).Deserialize(stream);

                return Result.Ok(_configuration);
            }
            catch (Exception exception)
            {
                // Any error, such as a missing file or bad XML, becomes a failure that names the
                // path and the innermost exception's message.
                return Result.Fail<Configuration>($"Can't load the configuration description {path}: {exception.GetBaseException().Message}");
            }
        }
    }
}
