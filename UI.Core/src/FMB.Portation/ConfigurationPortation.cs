using System.Collections.Generic;

namespace FMB.Portation
{
    public sealed class ConfigurationPortation
    {
        public string Version { get; set; }

        public string HwVersion { get; set; }

        public string Title { get; set; }

        public string MinConfiguratorVersion { get; set; }

        public string FmType { get; set; }

        public int SpecId { get; set; }

        public List<ConfigurationPortationItem> ConfigurationPortationItems { get; set; } = new List<ConfigurationPortationItem>();
    }
}
