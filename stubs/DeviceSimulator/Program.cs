// Stand-in for the device (a vehicle tracker): the console start. Listens on 127.0.0.1:<port> (argument, default 7001)
// and prints the setting that points the program's Bluetooth stand-in at it.
using System;
using System.Threading;
using System.Threading.Tasks;
using DeviceSimulator;

using var simulator = new Simulator(args.Length > 0 ? int.Parse(args[0]) : 7001);
simulator.Start();
Console.WriteLine(simulator.Setting);
await Task.Delay(Timeout.Infinite);
