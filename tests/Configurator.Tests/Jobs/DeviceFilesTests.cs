/*
 * Tests the executor's file jobs against the simulated device: certificate upload, listing,
 * download and delete, log capture, dump download, accelerometer export and record reading. Each
 * test connects through the inherited DeviceSession, drives Session.Executor, and checks the
 * outcome against Sim.State, which holds the simulator's files, log, samples and records.
 * Everything the tests write or download goes into a temporary folder owned by the test instance.
 * Ok and Fails from Results check each returned Result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using UI.Core.Communication.Events;
using Xunit;
using static Configurator.Tests.Jobs.Results;

namespace Configurator.Tests.Jobs
{
    public class DeviceFilesTests : DeviceSession
    {
        /// <summary>
        /// xUnit builds a new instance of the class for every test, so each test gets its own empty
        /// temporary folder.
        /// </summary>
        private readonly string _folder = Directory.CreateTempSubdirectory().FullName;

        [Fact]
        public async Task Certificates_upload_list_download_and_delete_with_a_lost_packet_resent()
        {
            await ConnectAsync();
            var certificate = Path.Combine(_folder, "device.pem");
            var key = Path.Combine(_folder, "client.key");
            // 3000 bytes of a repeating pattern, so a dropped packet would show up as a content
            // mismatch in the comparison below.
            File.WriteAllBytes(certificate, Enumerable.Range(0, 3000).Select(x => (byte)(x * 31)).ToArray());
            File.WriteAllText(key, "private key");
            // Arms the simulator to lose a packet. The test then expects the counter back at 0 and
            // the file intact, so the upload must survive the loss.
            Sim.State.LosePacket = 2;

            Ok(await Session.Executor.UploadCertificateFilesToDevice(new[] { certificate, key }, None));
            Assert.Equal(0, Sim.State.LosePacket);
            Assert.Equal(File.ReadAllBytes(certificate), Sim.State.Files["/cert/device.pem"]);
            // root.pem appears in the listing although only two files were uploaded, so the
            // simulator already holds it. Entries are compared through ToString, in the order the
            // listing returns them.
            Assert.Equal(new[] { "RootCertificate: /cert/root.pem", "DeviceCertificate: /cert/device.pem", "DevicePrivateKey: /cert/client.key" },
                (await Session.Executor.ListExistingCertificateFiles(None)).Value.Select(x => x.ToString()));

            var back = Path.Combine(_folder, "back");
            // The target folder "back" does not exist yet. Each device path is saved under its
            // base name.
            Ok(await Session.Executor.DownloadCertificateFilesFromDevice(new List<string> { "/cert/device.pem", "/cert/client.key" }, back, None));
            Assert.Equal(File.ReadAllBytes(certificate), File.ReadAllBytes(Path.Combine(back, "device.pem")));
            Assert.Equal("private key", File.ReadAllText(Path.Combine(back, "client.key")));

            Ok(await Session.Executor.DeleteFilesFromDevice(new[] { "/cert/device.pem" }, None));
            Assert.False(Sim.State.Files.ContainsKey("/cert/device.pem"));
            // Deleting the same path a second time must fail with "no such file".
            Fails(await Session.Executor.DeleteFilesFromDevice(new[] { "/cert/device.pem" }, None), "no such file");
        }

        [Fact]
        public async Task Capture_log_returns_what_the_device_logged_meanwhile()
        {
            await ConnectAsync();

            // Captures for one second, then splits on CR and LF and drops empty entries.
            var lines = (await Session.Executor.CaptureLog(TimeSpan.FromSeconds(1), None)).Value.ToString().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

            // The range allows for timing. The lines must equal the start of Sim.State.Log in
            // order, so the capture begins at the first logged line.
            Assert.InRange(lines.Length, 2, 6);
            Assert.Equal(lines, Sim.State.Log.Take(lines.Length));
        }

        [Fact]
        public async Task Capture_dump_downloads_each_dump_file_and_refuses_names_leaving_the_folder()
        {
            await ConnectAsync();

            Ok(await Session.Executor.CaptureDump(_folder, None));
            foreach (var name in new[] { "crash_0001.bin", "modem.log" })
                Assert.Equal(Sim.State.Files["/sd/dump/" + name], File.ReadAllBytes(Path.Combine(_folder, name)));

            // Adds a dump entry whose name leads out of the target folder. The whole capture must
            // then fail with "Invalid file name", and a fresh subfolder keeps the first download
            // apart.
            Sim.State.Files["/sd/dump/../../escaped"] = new byte[] { 1 };
            Fails(await Session.Executor.CaptureDump(Path.Combine(_folder, "again"), None), "Invalid file name");
        }

        [Fact]
        public async Task Accelerometer_capture_is_exported_sample_by_sample()
        {
            await ConnectAsync();

            Ok(await Session.Executor.StartCaptureAcc(2, None));
            await Task.Delay(300);
            Ok(await Session.Executor.StopCaptureAcc(None));
            Ok(await Session.Executor.UploadAccData(_folder, None));

            var samples = Sim.State.AccSamples;
            // The export must produce exactly one file whose name carries the IMEI and ends in
            // _accelerometer.csv.
            var lines = File.ReadAllLines(Directory.GetFiles(_folder, $"FMB_{Sim.State.Imei}_*_accelerometer.csv").Single());
            Assert.InRange(samples.Count, 5, 25);
            // One line per sample: the time to the second, then a four-digit offset of index times
            // 40, then X;Y;Z. For example, the third sample (i = 2) gets ":0080".
            Assert.Equal(samples.Select((x, i) => $"{x.Time:yyyy-MM-dd HH:mm:ss}:{i * 40:0000};{x.X};{x.Y};{x.Z}"), lines);
        }

        [Fact]
        public async Task Records_download_to_the_file_with_progress_until_none_are_left()
        {
            await ConnectAsync();
            // The expected file is the bytes 0 and 15, then the IMEI in ASCII, then every record's
            // bytes one after another.
            var expected = new byte[] { 0, 15 }.Concat(Encoding.ASCII.GetBytes(Sim.State.Imei)).Concat(Sim.State.Records.SelectMany(x => x)).ToArray();
            var file = new FileInfo(Path.Combine(_folder, "records.bin"));
            var events = new List<string>();
            Session.Executor.ReadRecords += (sender, e) => events.Add($"{e.State} {e.Progress}");

            Ok(await Session.Executor.OnReadRecordsAsyncCommand(file, None));

            Assert.Equal(expected, File.ReadAllBytes(file.FullName));
            // One ValidRecordsCount event follows per record, counting 1 and then 2 for the
            // simulator's two records.
            Assert.Equal(new[] { "Initializing 0", "TotalRecordsCount 2", "ValidRecordsCount 1", "ValidRecordsCount 2", "TransmittionEnd 0" }, events);
            // A second read finds nothing, so records read once are no longer offered.
            Fails(await Session.Executor.OnReadRecordsAsyncCommand(file, None), "There are no records");
        }
    }
}
