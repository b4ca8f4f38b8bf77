namespace UI.Core.Config
{
    using System;

    using UI.Core.Services.ExtensionsService;

    /// <summary>
    /// Describes one configuration version by software version, hardware version and FM type, plus
    /// the lowest configurator version that may open it. Each instance gets a fresh Identity, so
    /// two instances share one only if it is assigned.
    /// </summary>
    public sealed class ExistingConfigurationVersion
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ExistingConfigurationVersion"/> class.
        /// </summary>
        public ExistingConfigurationVersion()
        {
            // Generating here for the sake of tests. Eventually this object is being deserialized from an XML and should have
            // and identity generated in its constructor.
            Identity = Guid.NewGuid();
        }

        /// <summary>
        /// Gets or sets the identity.
        /// </summary>
        public Guid Identity { get; set; }

        /// <summary>
        /// Gets or sets the minimum configurator version.
        ///     ex. T200230312
        /// </summary>
        public string MinimumConfiguratorVersion { get; set; }

        /// <summary>
        /// Gets or sets the software version.
        ///     ex. 01.00.01
        /// </summary>
        public string SoftwareVersion { get; set; }

        /// <summary>
        /// Gets or sets the hardware version.
        ///     ex. 01.04
        /// </summary>
        public string HardwareVersion { get; set; }

        /// <summary>
        /// Gets or sets the fm type.
        ///     ex. FM100
        /// </summary>
        public string FmType { get; set; }

        /// <summary>
        /// Has no XML attributes, unlike the Config node classes, so no element mapping is declared
        /// for it here.
        /// </summary>
        public Key Key { get; set; }
        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>
        /// The title.
        /// </value>
        public string Title { get; set; }
    }
}
