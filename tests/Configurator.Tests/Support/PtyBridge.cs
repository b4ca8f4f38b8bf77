/*
 * Starts socat to link a pseudo-terminal at a fresh temp path to a local TCP port, and kills that
 * process on Dispose.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Configurator.Tests.Support
{
    /// <summary>A pseudo-terminal bridged by socat to a TCP port: the serial port the program opens.</summary>
    public sealed class PtyBridge : IDisposable
    {
        private readonly Process _socat;

        public PtyBridge(int tcpPort)
        {
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), $"pty-{Guid.NewGuid():N}");
            _socat = Process.Start("socat", $"pty,raw,echo=0,link={Path} tcp:127.0.0.1:{tcpPort}");
            // Polls up to 100 times at 50 ms (about five seconds); if the link never appears, the
            // constructor still returns.
            for (int i = 0; i < 100 && !File.Exists(Path); i++)
                Thread.Sleep(50);
        }

        public string Path { get; }

        public void Dispose()
        {
            _socat.Kill();
            _socat.WaitForExit();
        }
    }
}
