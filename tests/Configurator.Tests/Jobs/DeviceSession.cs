/*
 * Base class for the job tests. It runs an in-process Simulator, and a Session that writes its
 * messages to Output. xUnit calls InitializeAsync before each test and DisposeAsync after it.
 * Connecting is left to each test through ConnectAsync, so a test can change Sim.State before the
 * device is reached.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Configurator.Tests.Support;
using DeviceSimulator;
using Xunit;

namespace Configurator.Tests.Jobs
{
    /// <summary>The device stand-in in-process and the program's start (Session) selected and connected to it.</summary>
    public abstract class DeviceSession : IAsyncLifetime
    {
        protected static readonly CancellationToken None = CancellationToken.None;
        protected readonly Simulator Sim = new Simulator(0) { RestartMilliseconds = 300 };
        protected readonly StringWriter Output = new StringWriter();
        protected Session Session;
        private PtyBridge _pty;

        public Task InitializeAsync()
        {
            Sim.Start();
            // Only the part of Sim.Setting after the first '=' goes into BLUETOOTH_STANDIN. That
            // process-wide variable tells Bluetooth links where to connect.
            Environment.SetEnvironmentVariable("BLUETOOTH_STANDIN", Sim.Setting.Split('=', 2)[1]);
            Session = new Session(Output);
            return Task.CompletedTask;
        }

        protected async Task ConnectAsync(string kind = "bluetooth")
        {
            // A serial connection goes through a PtyBridge to the simulator's port. Bluetooth uses
            // the simulator's address directly.
            _pty = kind == "serial" ? new PtyBridge(Sim.Port) : null;
            await Session.ExecuteAsync($"{kind} {_pty?.Path ?? Sim.State.BluetoothAddress}");
            // Output is the assertion message, so a failed connect shows what the session printed.
            Assert.True(Session.Device.Initialized, Output.ToString());
            Assert.True((await Session.Executor.OnConnectAsyncCommand(None)).IsSuccess);
        }

        public async Task DisposeAsync()
        {
            // Disconnects only a device that got initialized, then disposes the session, bridge
            // and simulator in turn.
            if (Session.Device.Initialized)
                await Session.Executor.OnDisconnectAsyncCommand(None);
            Session.Dispose();
            _pty?.Dispose();
            Sim.Dispose();
        }
    }
}
