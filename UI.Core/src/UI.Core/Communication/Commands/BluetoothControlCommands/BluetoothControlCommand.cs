using System.Text;
using SerialPortWrapper;

namespace UI.Core.Communication.Commands.BluetoothControlCommands
{
    // Bluetooth control: ASCII ".bt_scan:<n>[,<arg>]\r", ".bt_ctrl:<n>[,<arg>]\r" or ".bt_pair:<n>[,<arg>]\r", <n> = the BtScan/BtCtrl/BtPair value; answer: see BluetoothControlInfo.
    public sealed class BluetoothControlCommand : ICommand
    {
        private BluetoothControlCommand(string group, int code, string argument) =>
            Bytes = Encoding.ASCII.GetBytes($".bt_{group}:{code}{(argument == null ? "" : "," + argument)}\r");

        public byte[] Bytes { get; }

        public static BluetoothControlCommand Create(BtScan command, string argument = null) => new BluetoothControlCommand("scan", (int)command, argument);

        public static BluetoothControlCommand Create(BtCtrl command, string argument = null) => new BluetoothControlCommand("ctrl", (int)command, argument);

        public static BluetoothControlCommand Create(BtPair command, string argument = null) => new BluetoothControlCommand("pair", (int)command, argument);
    }
}
