// Stand-in for ITL's SSP validator library (CValidator, Global, SSPResponseEnum), which talks to a
// bill validator on a serial port: a simulated validator. SimulatedValidator.Port says where it
// answers (null: none); InsertNote queues a note, which the next poll of an enabled validator
// stacks and reports through Stacked with its value.
using System;
using System.Collections.Concurrent;

namespace Manager.ValidatorHandlers
{
    public enum SSPResponseEnum : byte
    {
        SSP_RESPONSE_OK = 0xF0, SSP_RESPONSE_UNKNOWN_COMMAND = 0xF2, SSP_RESPONSE_WRONG_PARAMS = 0xF3,
        SSP_RESPONSE_PARAM_OUT_OF_RANGE = 0xF4, SSP_RESPONSE_CMD_FAIL = 0xF5, SSP_RESPONSE_KEY_NOT_SET = 0xFA
    }

    public static class Global
    {
        public static string ComPort { get; set; } = "";
        public static byte SSPAddress { get; set; } = 0;
    }

    public static class SimulatedValidator
    {
        public static string Port { get; set; } = "COM4";
        public static byte MaxProtocolVersion { get; set; } = 8;
        public static char UnitType { get; set; } = (char)0;
        public static readonly ConcurrentQueue<double> Notes = new ConcurrentQueue<double>();
        public static void InsertNote(double value) { Notes.Enqueue(value); }
    }

    public class SSPCommandStructure
    {
        public string ComPort { get; set; }
        public byte SSPAddress { get; set; }
        public int Timeout { get; set; }
        public bool EncryptionStatus { get; set; }
        public byte[] ResponseData { get; } = new byte[255];
    }

    public class SSPComms
    {
        internal bool Open { get; set; }
        public bool CloseComPort() { Open = false; return true; }
    }

    public class CValidator
    {
        private bool keysNegotiated;

        public SSPCommandStructure CommandStructure { get; } = new SSPCommandStructure();
        public SSPComms SSPComms { get; } = new SSPComms();
        public char UnitType { get; private set; } = (char)0xFF;
        public string SerialNumber { get; private set; }
        public bool Enabled { get; private set; }
        public bool Inhibited { get; private set; } = true;
        public int ProtocolVersion { get; private set; }
        public int ResetCount { get; private set; }

        /// <summary>Raised with the note's value when a note is stacked.</summary>
        public event Action<object, double> Stacked;

        public bool OpenComPort()
        {
            // No serial port is opened; the validator counts as open only when ComPort matches
            // SimulatedValidator.Port exactly, case included, whereas the library opens the named
            // serial port.
            SSPComms.Open = SimulatedValidator.Port != null && CommandStructure.ComPort == SimulatedValidator.Port;
            keysNegotiated = false;
            return SSPComms.Open;
        }

        private bool Respond(bool ok)
        {
            CommandStructure.ResponseData[0] = (byte)(SSPComms.Open && ok ? SSPResponseEnum.SSP_RESPONSE_OK : SSPResponseEnum.SSP_RESPONSE_CMD_FAIL);
            return SSPComms.Open && ok;
        }

        /// <summary>
        /// Succeeds whenever the port counts as open, with no exchange with any device, whereas the
        /// library negotiates the SSP encryption keys with the validator.
        /// </summary>
        public bool NegotiateKeys() { keysNegotiated = Respond(true); return keysNegotiated; }

        public void SetProtocolVersion(byte version)
        {
            if (Respond(version <= SimulatedValidator.MaxProtocolVersion)) ProtocolVersion = version;
        }

        public void ValidatorSetupRequest() { if (Respond(keysNegotiated)) UnitType = SimulatedValidator.UnitType; }

        public void GetSerialNumber() { if (Respond(keysNegotiated)) SerialNumber = "SIM" + SimulatedValidator.Port; }

        public void SetInhibits() { if (Respond(keysNegotiated)) Inhibited = false; }

        public void EnableValidator() { if (Respond(keysNegotiated)) Enabled = true; }

        public void DisableValidator() { Respond(true); Enabled = false; }

        public void Reset() { if (Respond(true)) { ResetCount++; Enabled = false; } }

        /// <summary>One poll: an enabled validator stacks the next note waiting in it.</summary>
        public void DoPoll()
        {
            if (Respond(Enabled) && !Inhibited && SimulatedValidator.Notes.TryDequeue(out double value))
                Stacked?.Invoke(this, value);
        }
    }
}
