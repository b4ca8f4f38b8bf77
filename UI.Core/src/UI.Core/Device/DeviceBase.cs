namespace UI.Core.Device
{
    using System;

    using UI.Core.Conventions;
    using UI.Core.Helpers;
    using UI.Core.Services.ExtensionsService;

    /// <summary>
    /// Base device holding properties common to every device.
    /// </summary>
    /// <remarks>
    /// Abstract to avoid creation of a device, which doesn't support anything.
    /// </remarks>
    public abstract class DeviceBase : Jalterex.WPF.Base.Model
    {
        /// <summary>
        /// The identifier used in order to identify devices of the same type.
        /// </summary>
        private Guid _identity;

        /// <summary>
        /// The identifier for configuration compatibility.
        /// </summary>
        private Guid _configurationIdentity;

        /// <summary>
        /// The name of the device.
        /// </summary>
        private string _deviceName;

        /// <summary>
        /// The port, device is connected to.
        /// </summary>
        private string _port;

        /// <summary>
        /// The device's hardware version.
        /// </summary>
        private string _hwVersion;

        /// <summary>
        /// The device model or type.
        /// </summary>
        private string _fmType;

        /// <summary>
        /// The IMEI of device's GSM modem.
        /// </summary>
        private string _imei;

        /// <summary>
        /// The device's configuration version.
        /// </summary>
        /// <remarks>
        /// Can be seen when reading configurtion.
        /// While not null and not in configuration mode it cannot be recovered back to the loader.
        /// </remarks>
        private string _configurationVersion;

        /// <summary>
        /// The device's firmware version.
        /// </summary>
        /// <remarks>
        /// Shown in the loader. But no data about it can be actually extracted.
        /// </remarks>
        private string _firmwareVersion;

        /// <summary>
        /// The device's firmware revision.
        /// </summary>
        /// <remarks>
        /// Shown in the loader. But no data about it can be actually extracted.
        /// </remarks>
        private string _firmwareRevision;

        /// <summary>
        /// The device's active SIM card number.
        /// </summary>
        /// <remarks>
        /// It may have several values (it should be represented as an array of booleans with two elements),
        /// if device either supports both cards at the same time, or if has a fixed card.
        /// </remarks>
        private int _activeSim;

        /// <summary>
        /// The status of the first sim card.
        /// </summary>
        /// <remarks>
        /// Shared across GH3000 and NAV.
        /// </remarks>
        private SimStatus _sim1Status;

        /// <summary>
        /// The status of the second sim card.
        /// </summary>
        /// <remarks>
        /// Shared across GH3000 and NAV.
        /// </remarks>
        private SimStatus _sim2Status;

        /// <summary>
        /// The retry count left for currectly active SIM card.
        /// </summary>
        /// <remarks>
        /// Shared across GH3000 and NAV.
        /// </remarks>
        private int _activeSimRetryLeft;

        /// <summary>
        /// The support status
        /// </summary>
        private bool _supported;

        /// <summary>
        /// Indicates if the device is currently connected.
        /// </summary>
        private bool _connected;

        /// <summary>
        /// Indicates if the device provides SIM-Status related information
        /// </summary>
        /// <remarks>
        /// <para>This is just a helper variable to indicate the device's possibilities. Should be declared in a subclass.</para>
        /// <para>But may be replaced with different approach.</para>
        /// </remarks>
        private bool _supportStatuses;

        /// <summary>
        /// Inidicates, whether the device's current configuration is protected.
        /// </summary>
        private bool _configurationSecured;

        /// <summary>
        /// Indicates, whether SMS keyword configuration is present.
        /// </summary>
        private bool _keywordSupported;

        /// <summary>
        /// The SMS keyword used for configuration authentiation.
        /// </summary>
        private string _keyword;

        /// <summary>
        /// Indicates, if single active SIM lock mode is enabled.
        /// </summary>
        /// <remarks>
        /// Applies to GH3000, NAV and NAV_L.
        /// </remarks>
        private bool _activeSimLockEnabled;

        /// <summary>
        /// Determines if record read feature (1406) is enabled.
        /// </summary>
        private bool _readRecordsEnabled;

        /// <summary>
        /// The list of supported configuration versions.
        /// </summary>
        private string _supportedVersion;

        /// <summary>
        /// The available features.
        /// </summary>
        private ConfigurationType _configurationType;

        private SerialPortWrapper.ConnectionType _connectionType;

        /// <summary>
        /// Determines whether is authorized.
        /// </summary>
        private bool _authorized;
        private Key _key;
        private bool _areParametersLoaded;
        private bool _infoAvaliable;

        /// <summary>
        /// Replaced only as a whole through AvailableFeatures. The ConfigurationType setter changes
        /// whichever instance is current at the time.
        /// </summary>
        private FeatureCollection _features;
        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceBase"/> class with all features enabled.
        /// </summary>
        protected DeviceBase()
        {
            // A new device starts with all 64 feature bits set, so HasFeature is true for every id
            // until Clear or Set narrows it. Every other field keeps its default: flags are false,
            // counters are zero, strings are null, and identities are Guid.Empty.
            _features = new FeatureCollection();
            _features.EnableAll();
        }

        /// <summary>
        /// Gets or sets the device identity.
        /// </summary>
        /// <remarks>
        /// Should be considered as a constant value after first initialization.
        /// </remarks>
        public Guid Identity
        {
            get
            {
                return _identity;
            }

            set
            {
                // Nothing here blocks a later assignment, so keeping Identity fixed after the
                // first one is left to callers.
                SetProperty(ref _identity, value);
            }
        }

        /// <summary>
        /// Identifies configuration compatibility. It is separate from Identity, which groups
        /// devices of the same type.
        /// </summary>
        public Guid ConfigurationIdentity
        {
            get
            {
                return _configurationIdentity;
            }

            set
            {
                SetProperty(ref _configurationIdentity, value);
            }
        }

        public string DeviceName
        {
            get
            {
                return _deviceName;
            }

            set
            {
                SetProperty(ref _deviceName, value);
            }
        }

        /// <summary>
        /// Gets or sets the port, device is connected to.
        /// </summary>
        public string Port
        {
            get
            {
                return _port;
            }

            set
            {
                SetProperty(ref _port, value);
            }
        }


        /// <summary>
        /// Gets or sets the hardware version.
        /// </summary>
        public string HwVersion
        {
            get
            {
                return _hwVersion;
            }

            set
            {
                SetProperty(ref _hwVersion, value);
            }
        }

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        public string FmType
        {
            get
            {
                return _fmType;
            }

            set
            {
                SetProperty(ref _fmType, value);
            }
        }

        /// <summary>
        /// Gets or sets the device's GSM modem IMEI.
        /// </summary>
        public string Imei
        {
            get
            {
                return _imei;
            }

            set
            {
                SetProperty(ref _imei, value);
            }
        }

        /// <summary>
        /// Gets or sets the configuration version.
        /// </summary>
        public string ConfigurationVersion
        {
            get
            {
                return _configurationVersion;
            }

            set
            {
                SetProperty(ref _configurationVersion, value);
            }
        }

        /// <summary>
        /// Gets or sets the firmware version.
        /// </summary>
        public string FirmwareVersion
        {
            get
            {
                return _firmwareVersion;
            }

            set
            {
                SetProperty(ref _firmwareVersion, value);
            }
        }

        /// <summary>
        /// Gets or sets the firmware revision.
        /// </summary>
        public string FirmwareRevision
        {
            get
            {
                return _firmwareRevision;
            }

            set
            {
                SetProperty(ref _firmwareRevision, value);
            }
        }

        /// <summary>
        /// Gets the firmware version as <see cref="Version"/>.
        /// </summary>
        public Version FwVersion
        {
            get
            {
                // Parsed again on every read, so it always follows the current FirmwareVersion.
                Version result;
                // TryParse needs two to four numeric parts. "1.2.3" gives 1.2.3, while "5",
                // "v1.0", null or empty text fall through to 0.0.
                if (Version.TryParse(FirmwareVersion, out result))
                {
                    return result;
                }

                // 0.0 compares lower than or equal to any parsed version, so an unreadable
                // firmware version sorts as the oldest.
                return new Version(0, 0);
            }
        }

        /// <summary>
        /// Gets or sets the active SIM for GPRS communication.
        /// </summary>
        public int ActiveSim
        {
            get
            {
                return _activeSim;
            }

            set
            {
                SetProperty(ref _activeSim, value);
            }
        }

        /// <summary>
        /// Gets or sets the status of the first SIM Card.
        /// </summary>
        public SimStatus Sim1Status
        {
            get
            {
                return _sim1Status;
            }

            set
            {
                SetProperty(ref _sim1Status, value);
            }
        }

        /// <summary>
        /// Gets or sets the status of the second SIM Card.
        /// </summary>
        public SimStatus Sim2Status
        {
            get
            {
                return _sim2Status;
            }

            set
            {
                SetProperty(ref _sim2Status, value);
            }
        }

        /// <summary>
        /// Gets or sets the retry count left for currectly active SIM card.
        /// </summary>
        public int ActiveSimRetryLeft
        {
            get
            {
                return _activeSimRetryLeft;
            }

            set
            {
                SetProperty(ref _activeSimRetryLeft, value);
            }
        }

        /// <summary>
        /// Gets or sets the support status.
        /// </summary>
        /// <remarks>
        /// Should be determined after device configuration read attempt.
        /// </remarks>
        public bool Supported
        {
            get
            {
                return _supported;
            }

            set
            {
                SetProperty(ref _supported, value);
            }
        }

        public bool InfoAvaliable
        {
            get
            {
                return _infoAvaliable;
            }

            set
            {
                SetProperty(ref _infoAvaliable, value);
            }
        }

        /// <summary>
        /// The list of supported configuration versions, kept as a single string. No separator or
        /// format is enforced in this class.
        /// </summary>
        public string SupportedVersion
        {
            get
            {
                return _supportedVersion;
            }

            set
            {
                SetProperty(ref _supportedVersion, value);
            }
        }

        /// <summary>
        /// Transport of the connection, using the type declared by SerialPortWrapper.
        /// </summary>
        public SerialPortWrapper.ConnectionType ConnectionType
        {
            get
            {
                return _connectionType;
            }

            set
            {
                SetProperty(ref _connectionType, value);
            }
        }

        /// <summary>
        /// Gets or sets the configuration type.
        /// </summary>
        public ConfigurationType ConfigurationType
        {
            get
            {
                return _configurationType;
            }

            set
            {
                // The field is updated first, so the check below sees the new value.
                SetProperty(ref _configurationType, value);
                // Runs on every assignment of ConfiguratorIob, even when the value has not
                // changed, because the result of SetProperty is not checked. Any other value
                // leaves the feature set as it is, so features disabled earlier stay disabled.
                // AvailableFeatures must be non-null at this point.
                if (_configurationType == ConfigurationType.ConfiguratorIob)
                {
                    // Changes the current collection in place, so the AvailableFeatures reference
                    // stays the same.
                    AvailableFeatures.EnableAll();
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the device is connected.
        /// </summary>
        /// <remarks>
        /// It may not work for all devices, due to implementation of the protocol.
        /// </remarks>
        public bool Connected
        {
            get
            {
                return _connected;
            }

            set
            {
                SetProperty(ref _connected, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether SIM information are available.
        /// </summary>
        public bool SupportStatuses
        {
            get
            {
                return _supportStatuses;
            }

            set
            {
                SetProperty(ref _supportStatuses, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the configuration is secured.
        /// </summary>
        public bool ConfigurationSecured
        {
            get
            {
                return _configurationSecured;
            }

            set
            {
                SetProperty(ref _configurationSecured, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether keyword is supported and should be written to device before configuration.
        /// </summary>
        public bool KeywordSupported
        {
            get
            {
                return _keywordSupported;
            }

            set
            {
                SetProperty(ref _keywordSupported, value);
            }
        }

        /// <summary>
        /// Gets or sets the SMS keyword
        /// </summary>
        public string Keyword
        {
            get
            {
                return _keyword;
            }

            set
            {
                SetProperty(ref _keyword, value);
            }
        }

        /// <summary>
        /// Gets or sets the value indicating whether single active sim lock is enabled.
        /// </summary>
        /// <remarks>
        /// <see cref="ActiveSim"/>
        /// </remarks>
        public bool ActiveSimLockEnabled
        {
            get
            {
                return _activeSimLockEnabled;
            }

            set
            {
                SetProperty(ref _activeSimLockEnabled, value);
            }
        }

        /// <summary>
        /// Gets or sets the value indicating whether reading old records is enabled.
        /// </summary>
        /// <remarks>
        /// Applies to NAV_L and newer.
        /// </remarks>
        public bool ReadRecordsEnabled
        {
            get
            {
                return _readRecordsEnabled;
            }

            set
            {
                SetProperty(ref _readRecordsEnabled, value);
            }
        }

        /// <summary>
        /// Starts fully enabled by the constructor. Callers narrow it with Clear, Disable or Set.
        /// </summary>
        public FeatureCollection AvailableFeatures
        {
            get
            {
                return _features;
            }

            set
            {
                // Replaces the whole collection, so bits enabled on the previous instance,
                // including those set by ConfiguratorIob, do not carry over.
                SetProperty(ref _features, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the device is authorized.
        /// </summary>
        public bool Authorized
        {
            get
            {
                return _authorized;
            }

            set
            {
                SetProperty(ref _authorized, value);
            }
        }

        public Key Key
        {
            get
            {
                return _key;
            }

            set
            {
                SetProperty(ref _key, value);
            }
        }

        /// <summary>
        /// Backed by _areParametersLoaded, and false on a new device until a caller sets it.
        /// </summary>
        public bool AreParametesLoaded
        {
            get
            {
                return _areParametersLoaded;
            }

            set
            {
                SetProperty(ref _areParametersLoaded, value);
            }
        }
    }
}
