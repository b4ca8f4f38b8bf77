/*
 * Holds the connected device's initialization flag, protocol version and status protocol feature
 * value. Each property raises change notifications through the inherited SetProperty when it is
 * assigned.
 */
namespace UI.Core.Device
{
    public sealed class CurrentDevice : DeviceBase
    {
        private bool _initialized;
        private int _protocolVersion;
        private int _statusProtocolFeatures;

        public bool Initialized
        {
            get => _initialized;
            set => SetProperty(ref _initialized, value);
        }

        public int ProtocolVersion
        {
            get => _protocolVersion;
            set => SetProperty(ref _protocolVersion, value);
        }

        public int StatusProtocolFeatures
        {
            get => _statusProtocolFeatures;
            set => SetProperty(ref _statusProtocolFeatures, value);
        }
    }
}
