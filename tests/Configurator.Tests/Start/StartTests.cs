using System;
using System.IO;
using System.Threading.Tasks;
using Configurator;
using UI.Core.DiscoveringServices;
using UI.Core.DiscoveringServices.Events;
using UI.Core.EventMessenger;
using Xunit;

namespace Configurator.Tests.Start
{
    public class StartTests
    {
        [Fact]
        public async Task Wrong_selections_and_commands_give_their_own_errors()
        {
            var output = new StringWriter();
            using var session = new Session(output);

            Assert.True(await session.ExecuteAsync("serial"));
            await session.ExecuteAsync("serial /dev/no-such-port");
            await session.ExecuteAsync("bluetooth 00:11");
            await session.ExecuteAsync("OnConnectAsyncCommand");
            await session.ExecuteAsync("NoSuchJob");
            await session.ExecuteAsync("set 10001 x");
            Assert.False(await session.ExecuteAsync("quit"));

            var lines = output.ToString().Split(Environment.NewLine);
            Assert.Equal("ERROR No serial port given", lines[0]);
            Assert.StartsWith("ERROR Access to the port '/dev/no-such-port'", lines[1]);
            Assert.Equal("ERROR Invalid bluetooth address", lines[2]);
            Assert.Equal("ERROR Device not connected", lines[3]);
            Assert.Equal("ERROR Unknown command NoSuchJob; type help", lines[4]);
            Assert.Equal("ERROR Invalid value", lines[5]);
        }

        [Fact]
        public async Task Discovery_reports_the_serial_ports_and_stops_on_stop()
        {
            var stopped = new TaskCompletionSource<bool>();
            Messenger.Instance.Subscribe<DiscoveringEventArgs>(GetType(), e =>
            {
                if (e.DiscoveringState == DiscoveringState.Stopped)
                    stopped.TrySetResult(true);
            });
            var output = new StringWriter();
            using (var session = new Session(output))
            {
                session.StartDiscovery();
                await Task.Delay(1000);
            }

            Assert.True(await stopped.Task.WaitAsync(TimeSpan.FromSeconds(20)));
            Messenger.Instance.UnSubscribe<DiscoveringEventArgs>(GetType());
            Assert.Contains("DiscoveringState=Running", output.ToString());
            foreach (var port in System.IO.Ports.SerialPort.GetPortNames())
                Assert.Contains($"PortName={port}, State=Arrived", output.ToString());
        }
    }
}
