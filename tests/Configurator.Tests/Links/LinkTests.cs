/*
 * Tests the link layer directly. Link.SerialPort and Link.BlueTooth talk to a TcpPeer whose
 * replies come from Device. The Bluetooth link finds the peer through BLUETOOTH_STANDIN, given as
 * address@host:port, and the serial link reaches it through a PtyBridge to the peer's port. The
 * tests cover text and framed reads, failures on absent peers and bad addresses, how the read
 * helpers stop on timeout, cancellation or a lost link, and the EndianBitConverter and
 * Helpers.IndexOf utilities.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Configurator.Tests.Support;
using SerialPortWrapper;
using Xunit;

namespace Configurator.Tests.Links
{
    public class LinkTests
    {
        private const string Address = "00:11:22:33:44:55";
        /// <summary>
        /// Framed reads take these two 4-byte ids to match an answer.
        /// </summary>
        private static readonly byte[] ProtocolId = { 0, 0, 0, 0x12 };
        private static readonly byte[] RequestId = { 0, 0, 0, 7 };

        private sealed class TextCommand : ICommand
        {
            public TextCommand(string text) => Bytes = Encoding.ASCII.GetBytes(text);

            public byte[] Bytes { get; }
        }

        /// <summary>
        /// "frame\r" gets a 17-byte framed answer (4 + 4 + 4 + 3 + 2). "wrong\r" gets one with
        /// another protocol id. Other text longer than one character comes back prefixed with
        /// "echo:", and a single character comes back as it is.
        /// </summary>
        private static byte[] Device(byte[] request)
        {
            string text = Encoding.ASCII.GetString(request);
            if (text == "frame\r")
                return ProtocolId.Concat(RequestId).Concat(new byte[] { 0, 1, 0, 3 }).Concat(Encoding.ASCII.GetBytes("abc")).Concat(new byte[] { 0xAA, 0xBB }).ToArray();
            if (text == "wrong\r")
                return new byte[] { 0, 0, 0, 0x13 }.Concat(RequestId).Concat(new byte[] { 0, 1, 0, 0, 0, 0 }).ToArray();
            return Encoding.ASCII.GetBytes(text.Length > 1 ? "echo:" + text : text);
        }

        private static async Task<ILink> Open(string kind, TcpPeer peer, PtyBridge pty)
        {
            ILink link = kind == "serial" ? Link.SerialPort() : Link.BlueTooth();
            // Set on every call, even for serial, because the variable is process-wide and other
            // tests change it.
            Environment.SetEnvironmentVariable("BLUETOOTH_STANDIN", $"{Address}@127.0.0.1:{peer.Port}");
            var opened = await link.OpenAsync(kind == "serial" ? pty.Path : Address, CancellationToken.None);
            Assert.True(opened.IsSuccess, opened.Error);
            return link;
        }

        /// <summary>
        /// A token that cancels itself after the given milliseconds.
        /// </summary>
        private static CancellationToken Within(int ms) => new CancellationTokenSource(ms).Token;

        [Theory]
        [InlineData("serial")]
        [InlineData("bluetooth")]
        public async Task Link_writes_a_command_and_reads_text_and_framed_answers(string kind)
        {
            using var peer = new TcpPeer(Device);
            using var pty = kind == "serial" ? new PtyBridge(peer.Port) : null;
            ILink link = await Open(kind, peer, pty);

            Assert.True(link.Connected);
            Assert.True((await link.WriteAsync(new TextCommand("ping\r"))).IsSuccess);
            var text = await link.ReadAsync(Within(3000), new byte[] { (byte)'\r' });
            Assert.Equal("echo:ping\r", text.Value.Text);

            await link.WriteAsync(new TextCommand("frame\r"));
            var frame = await link.ReadAsync(ProtocolId, RequestId, Within(3000));
            Assert.Equal(17, frame.Value.Data.Length);
            Assert.Equal(1, frame.Value.RealId);

            await link.WriteAsync(new TextCommand("wrong\r"));
            // A frame whose protocol id does not match yields no value.
            Assert.False((await link.ReadAsync(ProtocolId, RequestId, Within(3000))).HasValue);

            link.Close();
            Assert.False(link.Connected);
            Assert.False(link.LinkCreated);
        }

        [Fact]
        public async Task Links_fail_cleanly_on_absent_peers_and_invalid_addresses()
        {
            // Points the address at port 1 on loopback, so opening must fail when nothing answers
            // there.
            Environment.SetEnvironmentVariable("BLUETOOTH_STANDIN", $"{Address}@127.0.0.1:1");
            Assert.True((await Link.BlueTooth().OpenAsync(Address, CancellationToken.None)).IsFailure);
            // A malformed address gets this exact message. A well-formed address other than the
            // configured one also fails.
            Assert.Equal("Invalid bluetooth address", (await Link.BlueTooth().OpenAsync("00:11", CancellationToken.None)).Error);
            Assert.True((await Link.BlueTooth().OpenAsync("66:11:22:33:44:55", CancellationToken.None)).IsFailure);
            Assert.True((await Link.SerialPort().OpenAsync("/dev/no-such-port", CancellationToken.None)).IsFailure);
            Assert.True((await Link.SerialPort().OpenAsync("", CancellationToken.None)).IsFailure);
        }

        [Fact]
        public async Task Link_read_helpers_stop_on_timeout_and_cancellation()
        {
            using var peer = new TcpPeer(Device);
            ILink link = await Open("bluetooth", peer, null);

            await link.WriteAsync(new TextCommand("abc\n"), CancellationToken.None);
            // Without a timeout the read waits for the delimiter and returns it with the data.
            Assert.Equal("echo:abc\n", Encoding.ASCII.GetString(await link.ReadUntilAsync((byte)'\n', CancellationToken.None)));

            await link.WriteAsync(new TextCommand("x"), CancellationToken.None);
            // "x" comes back without a newline, so a 300 ms read ends with null.
            Assert.Null(await link.ReadUntilAsync((byte)'\n', TimeSpan.FromMilliseconds(300), Within(500)));
            await Task.Delay(300);
            Assert.Null(await link.ReadUntilAsync((byte)'\n', Within(300)));

            await link.WriteAsync(new TextCommand("ok\r"), CancellationToken.None);
            // The echo "echo:ok\r" contains "ok", so the wait succeeds. "never" never arrives, so
            // that wait ends false.
            Assert.True(await link.WaitForAsync(Encoding.ASCII.GetBytes("ok"), TimeSpan.FromSeconds(3), CancellationToken.None));
            Assert.False(await link.WaitForAsync(Encoding.ASCII.GetBytes("never"), TimeSpan.FromMilliseconds(300), Within(500)));
            await Task.Delay(300);

            await link.WriteAsync(new TextCommand("y"), CancellationToken.None);
            // The one-byte echo of "y" fills a one-byte buffer. Ten bytes never arrive within 300
            // ms.
            Assert.True(await link.FillAsync(new byte[1], Within(3000)));
            Assert.False(await link.FillAsync(new byte[10], Within(300)));

            // A read or wait that timed out leaves what comes later to the next read.
            Assert.Null(await link.ReadUntilAsync((byte)'\n', TimeSpan.FromMilliseconds(200), CancellationToken.None));
            Assert.False(await link.WaitForAsync(Encoding.ASCII.GetBytes("never"), TimeSpan.FromMilliseconds(200), CancellationToken.None));
            await link.WriteAsync(new TextCommand("z\n"), CancellationToken.None);
            // The fallback to an empty array turns a null into a failed comparison.
            Assert.Equal("echo:z\n", Encoding.ASCII.GetString(await link.ReadUntilAsync((byte)'\n', Within(3000)) ?? new byte[0]));
            link.Close();
        }

        [Fact]
        public async Task Link_helpers_end_on_a_link_that_is_gone_and_a_write_keeps_its_timeout()
        {
            // A link that was never opened must not hang. The helpers run concurrently and must
            // all end within 3 seconds, giving false, null and false.
            ILink closed = Link.BlueTooth();
            var fill = Task.Run(() => closed.FillAsync(new byte[4], CancellationToken.None));
            var until = Task.Run(() => closed.ReadUntilAsync((byte)'\n', CancellationToken.None));
            var wait = Task.Run(() => closed.WaitForAsync(new byte[] { 1 }, CancellationToken.None));
            var all = Task.WhenAll(fill, until, wait);
            Assert.Same(all, await Task.WhenAny(all, Task.Delay(3000)));
            Assert.Equal((false, null, false), (await fill, await until, await wait));

            // A listener that is started but never accepts or reads, so a large write can stall.
            var silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            Environment.SetEnvironmentVariable("BLUETOOTH_STANDIN", $"{Address}@127.0.0.1:{((IPEndPoint)silent.LocalEndpoint).Port}");
            ILink link = Link.BlueTooth();
            Assert.True((await link.OpenAsync(Address, CancellationToken.None)).IsSuccess);
            // 64 << 20 is 67,108,864 bytes. The write must give up after its 300 ms timeout and
            // return false well within 5 seconds.
            var write = link.WriteAsync(new byte[64 << 20], TimeSpan.FromMilliseconds(300), CancellationToken.None);
            Assert.Same(write, await Task.WhenAny(write, Task.Delay(5000)));
            Assert.False(await write);
            link.Close();
            silent.Stop();

            using var peer = new TcpPeer(Device);
            // Disposed by hand mid-read. The pending serial read, allowed 10 seconds, must end
            // within 5 with no value once the bridge is gone.
            var pty = new PtyBridge(peer.Port);
            ILink serial = await Open("serial", peer, pty);
            var read = serial.ReadAsync(Within(10000), new byte[] { (byte)'\r' });
            await Task.Delay(300);
            pty.Dispose();
            Assert.Same(read, await Task.WhenAny(read, Task.Delay(5000)));
            Assert.False((await read).HasValue);
            serial.Close();
        }

        [Fact]
        public void EndianBitConverter_is_big_endian_and_round_trips()
        {
            // 0x0102 becomes { 1, 2 }, most significant byte first.
            Assert.Equal(new byte[] { 1, 2 }, EndianBitConverter.GetBytes((ushort)0x0102));
            Assert.Equal(-123456, EndianBitConverter.ToInt32(EndianBitConverter.GetBytes(-123456)));
            Assert.Equal(0xFEDCBA9876543210UL, EndianBitConverter.ToUInt64(EndianBitConverter.GetBytes(0xFEDCBA9876543210UL)));
            // Reading from offset 1 takes 0xFF, 0xFE, which is 0xFFFE, or -2 as a short.
            Assert.Equal((short)-2, EndianBitConverter.ToInt16(new byte[] { 9, 0xFF, 0xFE }, 1));
            byte[] single = EndianBitConverter.GetBytes(1.5f);
            // Converting the same array twice gives the same value, so the conversion leaves its
            // input unchanged.
            Assert.Equal((1.5f, 1.5f), (EndianBitConverter.ToSingle(single), EndianBitConverter.ToSingle(single)));
            // A trailing extra byte is ignored, and only the first four bytes are read.
            Assert.Equal(-2f, EndianBitConverter.ToSingle(EndianBitConverter.GetBytes(-2f).Append((byte)9).ToArray()));
        }

        [Fact]
        public void Helpers_IndexOf_finds_patterns_within_bounds()
        {
            byte[] buffer = { 1, 2, 3, 1, 2 };
            // The third argument is a count. Four bytes from index 1 cover indices 1 to 4, so { 1,
            // 2 } at 3 fits. Two bytes from 0 never reach index 2, so { 2, 3 } is not found.
            Assert.Equal(3, Helpers.IndexOf(buffer, 1, 4, new byte[] { 1, 2 }));
            Assert.Equal(-1, Helpers.IndexOf(buffer, 0, 2, new byte[] { 2, 3 }));
            Assert.Equal(-1, Helpers.IndexOf(buffer, new byte[] { 1, 2, 3, 1, 2, 3 }));
            // The segment covers indices 2 to 4. The byte 2 is reported at index 4 of the whole
            // array, not of the segment.
            Assert.Equal(4, Helpers.IndexOf(new ArraySegment<byte>(buffer, 2, 3), 2));
            // A start index equal to the length throws, even with a count of 0.
            Assert.Throws<ArgumentOutOfRangeException>(() => Helpers.IndexOf(buffer, 5, 0, (byte)1));
            // At offset 4 the pattern would run past the end, and the call returns false rather
            // than throwing.
            Assert.False(Helpers.CompareSequence(buffer, new byte[] { 1, 2 }, 4));
        }
    }
}
