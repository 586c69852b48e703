// Stand-ins for ArduinoUploader and SolidSoils.Arduino.Client (not served): a simulated Arduino
// board. SimulatedBoard.Port says where the board answers (null: no board); the uploader reads and
// checks an Intel HEX file and writes its image into the board's flash; a Firmata session records
// the pin modes and values it is sent.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Solid.Arduino
{
    using Solid.Arduino.Firmata;

    public static class SimulatedBoard
    {
        public static string Port { get; set; } = "COM3";
        public static byte[] Flash { get; set; }
        public static bool IsOpen { get; set; }
        public static Dictionary<int, PinMode> PinModes { get; } = new Dictionary<int, PinMode>();
        public static Dictionary<int, int> PinValues { get; } = new Dictionary<int, int>();
    }

    public interface ISerialConnection
    {
        string PortName { get; }
        void Open();
        void Close();
    }

    public class EnhancedSerialConnection : ISerialConnection
    {
        private EnhancedSerialConnection(string portName) { PortName = portName; }

        public string PortName { get; }

        /// <summary>Probes the serial ports for a board that answers; null when none does.</summary>
        public static ISerialConnection Find()
        {
            // Returns the simulated board's port without probing any serial port or handshaking
            // with a board.
            return SimulatedBoard.Port == null ? null : new EnhancedSerialConnection(SimulatedBoard.Port);
        }

        public void Open()
        {
            if (SimulatedBoard.Port != PortName) throw new IOException($"The port '{PortName}' does not exist.");
            SimulatedBoard.IsOpen = true;
        }

        public void Close() { SimulatedBoard.IsOpen = false; }
    }

    public class ArduinoSession : IDisposable
    {
        private readonly ISerialConnection connection;

        public ArduinoSession(ISerialConnection connection) { this.connection = connection; }

        private void CheckOpen()
        {
            if (!SimulatedBoard.IsOpen || SimulatedBoard.Port != connection.PortName)
                throw new InvalidOperationException("The serial connection is not open.");
        }

        public void SetDigitalPinMode(int pinNumber, PinMode mode)
        {
            CheckOpen();
            SimulatedBoard.PinModes[pinNumber] = mode;
        }

        public void SetDigitalPin(int pinNumber, int level)
        {
            CheckOpen();
            if (level < 0 || level > 255) throw new ArgumentOutOfRangeException(nameof(level));
            // Only records the value in SimulatedBoard.PinValues; no Firmata message is sent to a
            // board.
            SimulatedBoard.PinValues[pinNumber] = level;
        }

        public void Dispose() { }
    }
}

namespace Solid.Arduino.Firmata
{
    public enum PinMode { DigitalInput = 0, DigitalOutput = 1, AnalogInput = 2, PwmOutput = 3, ServoControl = 4 }
}

namespace ArduinoUploader.Hardware
{
    public enum ArduinoModel { Leonardo, Mega1284, Mega2560, Micro, NanoR3, UnoR3 }
}

namespace ArduinoUploader
{
    using ArduinoUploader.Hardware;
    using Solid.Arduino;

    public class ArduinoSketchUploaderOptions
    {
        public string FileName { get; set; }
        public string PortName { get; set; }
        public ArduinoModel ArduinoModel { get; set; }
    }

    public class ArduinoSketchUploader
    {
        // Flash left for a sketch beside the bootloader of each board this stand-in knows.
        private static readonly Dictionary<ArduinoModel, int> FlashSizes = new Dictionary<ArduinoModel, int>
        {
            { ArduinoModel.UnoR3, 32256 }, { ArduinoModel.NanoR3, 30720 }, { ArduinoModel.Mega2560, 253952 },
            { ArduinoModel.Leonardo, 28672 }, { ArduinoModel.Micro, 28672 }, { ArduinoModel.Mega1284, 130048 }
        };

        private readonly ArduinoSketchUploaderOptions options;

        public ArduinoSketchUploader(ArduinoSketchUploaderOptions options) { this.options = options; }

        public void UploadSketch()
        {
            byte[] image = ReadIntelHex(File.ReadAllLines(options.FileName), FlashSizes[options.ArduinoModel]);
            if (SimulatedBoard.Port == null || SimulatedBoard.Port != options.PortName)
                throw new IOException($"No board answers on {options.PortName}.");
            // Stores the image in SimulatedBoard.Flash instead of resetting a board and writing
            // the sketch through its bootloader over the serial port.
            SimulatedBoard.Flash = image;
        }

        /// <summary>Reads Intel HEX records into a flash image, checking each record's checksum.</summary>
        public static byte[] ReadIntelHex(IEnumerable<string> lines, int flashSize)
        {
            var flash = new byte[flashSize];
            int used = 0, baseAddress = 0, lineNo = 0;
            bool ended = false;
            foreach (string raw in lines)
            {
                lineNo++;
                string line = raw.Trim();
                if (line.Length == 0) continue;
                if (ended) throw new InvalidDataException($"Line {lineNo}: data after the end-of-file record.");
                if (line[0] != ':' || line.Length < 11 || line.Length % 2 == 0)
                    throw new InvalidDataException($"Line {lineNo}: not an Intel HEX record.");
                var bytes = new byte[(line.Length - 1) / 2];
                for (int i = 0; i < bytes.Length; i++)
                    bytes[i] = byte.Parse(line.Substring(1 + i * 2, 2), NumberStyles.HexNumber);
                int count = bytes[0], address = bytes[1] << 8 | bytes[2], type = bytes[3];
                if (bytes.Length != count + 5) throw new InvalidDataException($"Line {lineNo}: wrong record length.");
                int sum = 0;
                foreach (byte b in bytes) sum += b;
                if ((sum & 0xFF) != 0) throw new InvalidDataException($"Line {lineNo}: checksum mismatch.");
                switch (type)
                {
                    case 0:
                        int start = baseAddress + address;
                        if (start + count > flashSize) throw new InvalidDataException($"Line {lineNo}: the sketch does not fit in flash.");
                        Array.Copy(bytes, 4, flash, start, count);
                        used = Math.Max(used, start + count);
                        break;
                    case 1: ended = true; break;
                    case 2: baseAddress = (bytes[4] << 8 | bytes[5]) << 4; break;
                    case 4: baseAddress = (bytes[4] << 8 | bytes[5]) << 16; break;
                }
            }
            if (!ended) throw new InvalidDataException("The file has no end-of-file record.");
            Array.Resize(ref flash, used);
            return flash;
        }
    }
}
