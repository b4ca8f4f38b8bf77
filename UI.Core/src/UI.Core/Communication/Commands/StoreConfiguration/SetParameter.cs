/*
 * Formats an id and value as "id:value" using the invariant culture, so 2.5 becomes "7:2.5", never
 * "7:2,5".
 */
using System.Globalization;
using SerialPortWrapper;

namespace UI.Core.Communication.Commands.StoreConfiguration
{
    public sealed class SetParameter
    {
        private readonly string _text;

        public SetParameter(int id, object value)
        {
            _text = string.Format(CultureInfo.InvariantCulture, "{0}:{1}", id, value);
        }

        public string CommandText => _text;
    }
}
