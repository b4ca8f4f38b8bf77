using System.Threading;
using System.Threading.Tasks;
using Jalterex.Functional;
using SerialPortWrapper;
using UI.Core.Helpers.Enums.AdvancedCommand;

namespace UI.Core.Communication.Commands.AdvancedCommands
{
    public sealed class CommandFactory
    {
        public Maybe<AdvancedCommand> CreateCommand(CommandId commandId) => CreateCommand(commandId, null, 0);

        public Maybe<AdvancedCommand> CreateCommand(CommandId commandId, int timeout) => CreateCommand(commandId, null, timeout);

        public Maybe<AdvancedCommand> CreateCommand(CommandId commandId, byte[] payload) => CreateCommand(commandId, payload, 0);

        public Maybe<AdvancedCommand> CreateCommand(CommandId commandId, byte[] payload, int timeout) =>
            payload != null && payload.Length > ushort.MaxValue ? default(Maybe<AdvancedCommand>) : new AdvancedCommand(commandId, payload, timeout);

        public Task<Result<AdvancedCommand>> ExecuteDefaultCommand(CommandId commandId, byte[] payloadBytes, CancellationToken cancellationToken) =>
            Task.FromResult(cancellationToken.IsCancellationRequested
                ? Result.Fail<AdvancedCommand>("Cancelled")
                : CreateCommand(commandId, payloadBytes).ToResult($"Invalid command {commandId}"));

        // An AMD properties request is an advanced command whose payload is the AMD bytes (their format is UI.Core.Conventions.AdvancedCommand's).
        public ICommand NewAdvancedCommand(byte[] amdProperties) => new AdvancedCommand(CommandId.ReadAmdProperties, amdProperties);
    }
}
