using System;
using System.Collections.Generic;
using System.Linq;
using Jalterex.Functional;
using log4net;
using SerialPortWrapper;
using UI.Core.Communication.Commands.StoreConfiguration;
using UI.Core.Communication.Interfaces;

namespace UI.Core.Communication.ConnectionManagers
{
    // The text answers: each is decoded by the class named in its comment.
    public sealed partial class ConnectionManager : IConnectionManager
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ConnectionManager));

        internal int ProtocolVersion { get; private set; }

        internal int StatusProtocolFeatures { get; private set; }

        public void UpdateProtocolVersion(int protocolVersion) => ProtocolVersion = protocolVersion;

        public void UpdateStatusProtocolFeatures(int statusProtocolFeatures) => StatusProtocolFeatures = statusProtocolFeatures;

        private void Dump(Response response) => Log.DebugFormat("Received {0}", BitConverter.ToString(response.Data));

        /// <summary>
        /// Parsing takes the link's current address, so call it only while the link is open on the
        /// device that answered.
        /// </summary>
        private Maybe<DeviceInfo> ParseDeviceInfo(Response response) => DeviceInfo.Parse(response, Link.Address);

        private Result<KeywordInfo> GetKeywordInfo(Response response) => KeywordInfo.Parse(response);

        private Result<int> GetStoreConfigurationValue(Response response) => GetResponseValue(response);

        private Result<int> GetParameterCount(Response response) => GetResponseValue(response);

        /// <summary>
        /// An empty answer becomes a failure instead of an empty Maybe.
        /// </summary>
        private Result<SimOperationInfo> GetSimOperationInfo(Response response) => GetSimOperationValues(response).ToResult("Invalid SIM operation answer");

        private Maybe<List<ResponseValue>> ParseConfigurationResponse(Response response) => GetResponseValues(response);

        /// <summary>
        /// Each dictionary entry becomes one SetParameter, with the key as its id and the value as
        /// its payload.
        /// </summary>
        private IEnumerable<SetParametersCommand> GetSubCommands(Dictionary<int, object> propertyEntries) =>
            SetParametersCommand.Create(propertyEntries.Select(x => new SetParameter(x.Key, x.Value)));

        private Result ParseSetPropertiesResponse(SetParametersCommand command, Response response) =>
            GetParameterCount(response).Ensure(count => count == command.ParameterCount, "SETPARAM_RESULT does not match");
    }
}
