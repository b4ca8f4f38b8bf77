/*
 * Tests a Session that writes its results to a TextWriter. One test feeds typed commands through
 * ExecuteAsync and checks the error lines written. The other starts discovery and checks both the
 * Messenger events and the written output.
 */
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
        public async Task Typed_commands_that_cannot_run_give_errors()
        {
            var output = new StringWriter();
            using var session = new Session(output);

            // ExecuteAsync returns true while the session should keep going, even when the command
            // fails; only "quit" returns false.
            Assert.True(await session.ExecuteAsync("OnConnectAsyncCommand"));
            await session.ExecuteAsync("NoSuchJob");
            await session.ExecuteAsync("ToggleOnDout first");
            await session.ExecuteAsync("set 10001 x");
            Assert.False(await session.ExecuteAsync("quit"));

            // The first four lines answer the four commands in order, so each index matches one
            // call above.
            var lines = output.ToString().Split(Environment.NewLine);
            Assert.Equal("ERROR Device not connected", lines[0]);
            Assert.Equal("ERROR Unknown command NoSuchJob; type help", lines[1]);
            Assert.StartsWith("ERROR", lines[2]);
            Assert.Equal("ERROR Invalid value", lines[3]);
        }

        [Fact]
        public async Task Discovery_reports_the_serial_ports_and_stops_on_stop()
        {
            var stopped = new TaskCompletionSource<bool>();
            // Subscribing before the session starts means the Stopped event cannot be missed;
            // GetType() is the key used again to unsubscribe.
            Messenger.Instance.Subscribe<DiscoveringEventArgs>(GetType(), e =>
            {
                if (e.DiscoveringState == DiscoveringState.Stopped)
                    stopped.TrySetResult(true);
            });
            var output = new StringWriter();
            // Disposing the session after one second is what is expected to end discovery and
            // raise Stopped.
            using (var session = new Session(output))
            {
                session.StartDiscovery();
                await Task.Delay(1000);
            }

            // WaitAsync throws after 20 seconds, so a missing Stopped event fails the test instead
            // of hanging it.
            Assert.True(await stopped.Task.WaitAsync(TimeSpan.FromSeconds(20)));
            Messenger.Instance.UnSubscribe<DiscoveringEventArgs>(GetType());
            Assert.Contains("DiscoveringState=Running", output.ToString());
            // With no serial ports present, this loop checks nothing.
            foreach (var port in System.IO.Ports.SerialPort.GetPortNames())
                Assert.Contains($"PortName={port}, State=Arrived", output.ToString());
        }
    }
}
