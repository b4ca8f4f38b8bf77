/*
 * Drives the configurator from typed commands. The constructor registers the device, builds a
 * property for each control of the loaded configuration, and routes the executor's records and
 * messenger events to the output. StartDiscovery starts the serial discovering service, and
 * Dispose stops it again. ExecuteAsync handles set, values and load through the property vault;
 * any other first word is matched against the executor's public Task methods, whose parameters are
 * filled from the remaining words by reflection. Results, records and events all go through Print
 * and Format.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Jalterex.Functional;
using Jalterex.WPF.Base;
using SerialPortWrapper;
using UI.Core;
using UI.Core.Communication;
using UI.Core.Config;
using UI.Core.Device;
using UI.Core.DiscoveringServices;
using UI.Core.DiscoveringServices.Events;
using UI.Core.DiscoveringServices.Serial;
using UI.Core.EventMessenger;
using UI.Core.Factory;
using UI.Core.Helpers.Writers;

namespace Configurator
{
    /// <summary>Sets the configurator's classes going, as the windows did, and runs typed commands, one a line.</summary>
    public sealed class Session : IDisposable
    {
        /// <summary>
        /// Also the object Print locks on.
        /// </summary>
        private readonly TextWriter _output;
        /// <summary>
        /// Set by StartDiscovery so that Dispose sends Stop only when Run was sent.
        /// </summary>
        private bool _discovering;

        public Session(TextWriter output)
        {
            _output = output;
            // The property initializer runs before this body, so the registered instance is the
            // same one that SelectAsync and Fill later update.
            ResourceLocator.Add("CurrentDevice", Device);

            var configuration = ConfigurationProvider.Instance.Provide();
            // A failed configuration is printed as ERROR and the session still starts, with no
            // properties generated here.
            if (configuration.IsFailure)
                Print(configuration);
            else
                foreach (var control in configuration.Value.GeneratedViewsList.SelectMany(x => x.UiControls))
                    PropertyVault.Default.GenerateProperty(control);

            Executor = new CommandExecutor();
            Executor.ReadRecords += (sender, e) => Print(e);
            // The subscription is keyed by this type, and Dispose removes it with the same key.
            Messenger.Instance.Subscribe<EventArgs>(GetType(), OnEvent);
        }

        public CurrentDevice Device { get; } = new CurrentDevice();

        public CommandExecutor Executor { get; }

        public void StartDiscovery()
        {
            SerialPortDiscoveringService.Default.Initialize();
            _discovering = true;
            Messenger.Instance.Send(DiscoveringServiceStateEventArgs.Run);
        }

        public void Dispose()
        {
            if (_discovering)
                Messenger.Instance.Send(DiscoveringServiceStateEventArgs.Stop);
            Messenger.Instance.UnSubscribe<EventArgs>(GetType());
        }

        /// <summary>
        /// Returns false only for quit. Empty lines, unknown commands and commands that throw all
        /// return true, so the loop in Main keeps reading. Runs of spaces are dropped, so "set  3
        /// on" gives the words set, 3 and on.
        /// </summary>
        public async Task<bool> ExecuteAsync(string line)
        {
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return true;

            try
            {
                switch (words[0].ToLowerInvariant())
                {
                    case "quit":
                        return false;
                    case "help":
                        Help();
                        break;
                    case "serial":
                    case "bluetooth":
                        // A missing port word passes null as the port.
                        await SelectAsync(words.Length > 1 ? words[1] : null, words[0] == "serial" ? ConnectionType.Serial : ConnectionType.Bluetooth);
                        break;
                    case "set":
                        // words[1] must parse as an int; a missing or non-numeric word throws, and
                        // the catch below reports it. An entry that is not a DynamicPropertyBase
                        // gives the No parameter message.
                        var property = PropertyVault.Default.DynamicProperties[int.Parse(words[1])] as UI.Core.Factory.DynamicProperties.DynamicPropertyBase;
                        // The remaining words are rejoined with single spaces, so "set 5 a  b"
                        // passes "a b".
                        _output.WriteLine(property == null ? $"ERROR No parameter {words[1]}" : property.UpdateValue(string.Join(" ", words.Skip(2))) ? "OK" : "ERROR Invalid value");
                        break;
                    case "values":
                        Print(PropertyVault.Default.GetCurrentValues().Value.OrderBy(x => x.Key).Select(x => $"{x.Key}={x.Value}"));
                        break;
                    case "load":
                        // SetProperties runs only when reading the file succeeds; either outcome
                        // is printed.
                        Print(FileStore.Instance.ReadSemiColonSeparated(words[1]).OnSuccess(x => PropertyVault.Default.SetProperties(x)));
                        break;
                    default:
                        await RunJobAsync(words);
                        break;
                }
            }
            catch (Exception e)
            {
                // Methods called through MethodInfo.Invoke throw TargetInvocationException, so the
                // inner message is shown instead.
                _output.WriteLine($"ERROR {(e is TargetInvocationException ? e.InnerException : e).Message}");
            }

            return true;
        }

        /// <summary>
        /// Port and type are stored even when the query fails. Device fields are refilled only on
        /// success, so a failed query keeps the previous IMEI and versions while Initialized turns
        /// false.
        /// </summary>
        private async Task SelectAsync(string port, ConnectionType connectionType)
        {
            Device.ConnectionType = connectionType;
            Device.Port = port;
            var info = await Executor.OnGetDeviceInfoFromPort(port, connectionType, CancellationToken.None);
            if (info.IsSuccess)
                Fill(info.Value);
            Device.Initialized = info.IsSuccess;
            Print(info);
        }

        private void Fill(DeviceInfo info)
        {
            Device.Imei = info.Imei;
            Device.FmType = info.FmType;
            Device.HwVersion = info.HwVersion;
            Device.FirmwareVersion = info.FirmwareVersion;
        }

        /// <summary>
        /// Among the name matches, which ignore case, the method with the most parameters whose
        /// required arguments fit the words is chosen. With F(string a) and F(string a, string b,
        /// CancellationToken t), "f x" leaves one word, so F(a) is chosen; "f x y" chooses the
        /// three-parameter form.
        /// </summary>
        private async Task RunJobAsync(string[] words)
        {
            var method = Jobs().Where(x => string.Equals(x.Name, words[0], StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(x => x.GetParameters().Length).FirstOrDefault(x => x.GetParameters().Count(IsArgument) <= words.Length - 1);
            if (method == null)
            {
                _output.WriteLine($"ERROR Unknown command {words[0]}; type help");
                return;
            }

            // Set only when the chosen method takes a change dictionary; a non-null value later
            // lets a successful result be committed to the vault.
            Dictionary<int, object> changes = null;
            var arguments = words.Skip(1).ToList();
            var parameters = method.GetParameters();
            // Parameters are filled left to right, and each one consumes words from the front.
            // Token and dictionary parameters take no words. Once no words remain, a parameter
            // gets its DefaultValue.
            var values = parameters.Select((p, i) =>
            {
                if (p.ParameterType == typeof(CancellationToken))
                    return CancellationToken.None;
                if (p.ParameterType == typeof(Dictionary<int, object>))
                    return changes = PropertyVault.Default.ResolveChanges().Value;
                if (arguments.Count == 0)
                    return p.DefaultValue;
                if (p.ParameterType == typeof(FirmwareConfiguration))
                    return new FirmwareConfiguration { FilePath = Take(arguments), IMEI = Take(arguments) };
                if (p.ParameterType != typeof(string) && typeof(IEnumerable<string>).IsAssignableFrom(p.ParameterType))
                {
                    // A string collection takes every word except those needed by the required
                    // parameters after it. With the words a b c d and (string[] files, string
                    // target), files gets a, b, c and target gets d.
                    var list = arguments.Take(arguments.Count - parameters.Skip(i + 1).Count(IsArgument)).ToList();
                    arguments.RemoveRange(0, list.Count);
                    return p.ParameterType.IsArray ? list.ToArray() : list;
                }
                return Convert(Take(arguments), p.ParameterType);
            }).ToArray();

            // Jobs only returns Task-returning methods, so the cast holds. Awaiting lets the job's
            // exceptions reach the catch in ExecuteAsync.
            var task = (Task)method.Invoke(Executor, values);
            await task;
            // The property is read from the task's runtime type, so a Task<T> of any T yields its
            // value; the result is null when there is no Result property.
            object result = task.GetType().GetProperty("Result")?.GetValue(task);
            Print(result);

            // After a successful configuration read, the vault is refreshed from the values read,
            // and that outcome is printed as well.
            if (result is Result<List<ResponseValue>> read && read.IsSuccess && method.Name == nameof(CommandExecutor.OnReadConfigurationAsyncCommand))
                Print(await PropertyVault.Default.UpdatePropertyVaultWithNewValues(read.Value));
            // Changes resolved before the call are committed only on success, so a failed job
            // leaves the vault as it was.
            if (result is Result stored && stored.IsSuccess && changes != null)
                PropertyVault.Default.UpdateVault(changes);
            if (result is Result<DeviceInfo> info && info.IsSuccess)
                Fill(info.Value);
        }

        /// <summary>
        /// Only public instance methods declared on CommandExecutor itself count; they are both the
        /// runnable commands and the list Help prints.
        /// </summary>
        private static IEnumerable<MethodInfo> Jobs() =>
            typeof(CommandExecutor).GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly).Where(x => typeof(Task).IsAssignableFrom(x.ReturnType));

        /// <summary>
        /// A parameter needs a typed word unless it is optional or is filled automatically.
        /// </summary>
        private static bool IsArgument(ParameterInfo parameter) =>
            !parameter.IsOptional && parameter.ParameterType != typeof(CancellationToken) && parameter.ParameterType != typeof(Dictionary<int, object>);

        /// <summary>
        /// Returns null when no words remain. A lone "-" gives an empty string, so an empty value
        /// can be typed.
        /// </summary>
        private static string Take(List<string> arguments)
        {
            var first = arguments.FirstOrDefault();
            if (arguments.Count > 0)
                arguments.RemoveAt(0);
            return first == "-" ? string.Empty : first;
        }

        /// <summary>
        /// Enums match names ignoring case. TimeSpan is read as seconds, so 1.5 gives 1500 ms. Byte
        /// arrays are hex with optional colons, so 0A:FF gives 0x0A and 0xFF. All other types go
        /// through ChangeType with the invariant culture.
        /// </summary>
        private static object Convert(string text, Type type)
        {
            if (type.IsEnum)
                return Enum.Parse(type, text, true);
            if (type == typeof(TimeSpan))
                return TimeSpan.FromSeconds(double.Parse(text));
            if (type == typeof(byte[]))
                return System.Convert.FromHexString(text.Replace(":", string.Empty));
            if (type == typeof(FileInfo))
                return new FileInfo(text);
            return System.Convert.ChangeType(text, type, System.Globalization.CultureInfo.InvariantCulture);
        }

        private void Help()
        {
            _output.WriteLine("serial <port path> | bluetooth <address>   select the device");
            _output.WriteLine("set <parameter id> <value>   change a parameter; values   print the parameters; load <file>   apply a saved configuration");
            // Token and dictionary parameters are hidden because the user never types them;
            // optional parameters are still listed.
            foreach (var method in Jobs())
                _output.WriteLine($"{method.Name} {string.Join(" ", method.GetParameters().Where(p => p.ParameterType != typeof(CancellationToken) && p.ParameterType != typeof(Dictionary<int, object>)).Select(p => $"<{p.Name}>"))}".TrimEnd());
            _output.WriteLine("quit");
        }

        /// <summary>
        /// Every event is printed. An arrived port is also queried without awaiting, so the handler
        /// returns at once.
        /// </summary>
        private void OnEvent(EventArgs e)
        {
            if (e is PortChangedEventArgs port && port.State == PortState.Arrived)
                _ = CheckPortAsync(port);
            Print(e);
        }

        /// <summary>
        /// Publishes OkPortEventArgs when the port answers with device info, and
        /// InvalidPortEventArgs otherwise.
        /// </summary>
        private async Task CheckPortAsync(PortChangedEventArgs port)
        {
            var info = await Executor.OnGetDeviceInfoFromPort(port.PortName, port.ConnectionType, CancellationToken.None);
            if (info.IsSuccess)
                Messenger.Instance.Send(new OkPortEventArgs(port.PortName, port.ConnectionType));
            else
                Messenger.Instance.Send(new InvalidPortEventArgs(port.PortName, port.ConnectionType));
        }

        private void Print(object value)
        {
            lock (_output)
                _output.WriteLine(Format(value));
        }

        /// <summary>
        /// Cases are tried in order. Strings and byte arrays come before IEnumerable, so they are
        /// not split into items. A successful Result formats its Value recursively: a list of "a"
        /// and "b" prints "OK a" and then "b" on the next line, and a Result with no Value prints
        /// just "OK". Types without their own ToString print their type name followed by Name=value
        /// for each public property.
        /// </summary>
        private static string Format(object value) => value switch
        {
            null => string.Empty,
            Result result when result.IsFailure => $"ERROR {result.Error}",
            Result result => ("OK " + Format(result.GetType().GetProperty("Value")?.GetValue(result))).TrimEnd(),
            string text => text,
            byte[] bytes => System.Convert.ToHexString(bytes),
            IEnumerable items => string.Join(Environment.NewLine, items.Cast<object>().Select(Format)),
            _ when value.GetType().GetMethod("ToString", Type.EmptyTypes).DeclaringType != typeof(object) => value.ToString(),
            _ => $"{value.GetType().Name} " + string.Join(", ", value.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Select(p => $"{p.Name}={p.GetValue(value)}")),
        };
    }
}
