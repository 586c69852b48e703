/*
 * Finds, connects, polls, stops and resets a validator device reached through the shared
 * CValidator over a COM port, returning ValidatorResult values instead of throwing. Search must
 * first record a port in ValidatorPort, because Connect, Disconnect and Reset refuse to run while
 * it is empty. Connect starts a background loop that calls DoPoll while IsRunning is true.
 * Disconnect clears that flag and closes the port while holding PollLock. Every method works on
 * the one static Validator, which Init replaces.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Manager.ValidatorHandlers
{
    public static class ValidatorHandler
    {
        /// <summary>
        /// Replaces the shared Validator, dropping any settings or port state held by the previous
        /// instance.
        /// </summary>
        [LogHandlers.LogAspect]
        public static void Init()
        {
            Validator = new CValidator();
        }

        /// <summary>
        /// Tries COM1 to COM20 in order and records the first port where the port opens and key
        /// negotiation succeeds. With no device, that is 40 attempts, each followed by a 100 ms
        /// sleep.
        /// </summary>
        [LogHandlers.LogAspect]
        public static ValidatorResult Search()
        {
            try
            {
                List<string> comPorts = new List<string>();

                for (int i = 1; i <= 20; i++)
                    comPorts.Add(string.Format("COM{0}", i));

                foreach (string comPort in comPorts)
                {
                    try
                    {
                        SetupValidator(comPort);

                        // Two attempts per port before moving to the next one.
                        for (int i = 1; i <= 2; i++)
                        {
                            if (TryOpenValidator())
                            {
                                // Search only probes, so the port is closed again and Connect
                                // reopens it.
                                Validator.SSPComms.CloseComPort();
                                ValidatorPort = comPort;

                                return new ValidatorResult() { Success = true, Message = "", Port = comPort };
                            }

                            System.Threading.Thread.Sleep(100);
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception on any single port ends the whole scan here instead of
                        // moving to the next port.
                        return new ValidatorResult() { Success = false, Message = $"Validator Hata: {ex.Message}", Port = "None" };
                    }
                }

                return new ValidatorResult() { Success = false, Message = "Validator bağlanamadı", Port = "None" };

            }
            catch (Exception ex)
            {
                return new ValidatorResult() { Success = false, Message = $"Validator Hata: {ex.Message}", Port = "None" };
            }
        }

        [LogHandlers.LogAspect]
        public static ValidatorResult Connect()
        {
            // Needs a port found by Search or set directly through ValidatorPort.
            if (string.IsNullOrEmpty(ValidatorPort))
                return new ValidatorResult() { Success = false, Message = "Para sayma cihazına bağlanılamadı" };

            try
            {
                SetupValidator(ValidatorPort);
                // Raises the timeout SetupValidator just set to 250, for the longer start sequence
                // and polling.
                Validator.CommandStructure.Timeout = 3000;

                // Up to five start attempts, one second apart, so a failing device takes about
                // five seconds to report.
                for (var i = 1; i <= 5; i++)
                {
                    if (TryStartValidator())
                    {
                        // IsRunning is set before the loop starts, otherwise the loop would test
                        // false and exit at once.
                        IsRunning = true;
                        // Each poll runs under PollLock, so Disconnect never closes the port in the middle of one.
                        Task.Run(() => { while (IsRunning) { lock (PollLock) { if (IsRunning) Validator.DoPoll(); } System.Threading.Thread.Sleep(100); } });

                        return new ValidatorResult() { Success = true, Message = "" };
                    }

                    System.Threading.Thread.Sleep(1000);
                }

                // Closes the port left open by the last failed attempt.
                Validator.SSPComms.CloseComPort();
                return new ValidatorResult() { Success = false, Message = "Para sayma cihazına bağlanılamadı" };
            }
            catch (Exception ex)
            {
                return new ValidatorResult() { Success = false, Message = $"Para sayma cihazı hatası: {ex.Message}" };
            }
        }

        [LogHandlers.LogAspect]
        public static ValidatorResult Disconnect()
        {
            if (string.IsNullOrEmpty(ValidatorPort))
                return new ValidatorResult() { Success = false, Message = "Para sayma cihazı bağlı değilken disconnect edilemez" };

            try
            {
                // Holding PollLock makes the change of IsRunning and the port close happen between
                // polls, so the loop's inner check sees false before it can call DoPoll again.
                lock (PollLock)
                {
                    IsRunning = false;
                    Validator.DisableValidator();
                    Validator.SSPComms.CloseComPort();
                }

                return new ValidatorResult() { Success = true, Message = "" };
            }
            catch (Exception ex)
            {
                return new ValidatorResult() { Success = false, Message = $"Para sayma cihazı hatası: {ex.Message}" };
            }
        }

        /// <summary>
        /// Disconnects, then runs the same five-attempt start as Connect before sending Reset. It
        /// does not restart the poll loop, so IsRunning stays false afterward.
        /// </summary>
        [LogHandlers.LogAspect]
        public static ValidatorResult Reset()
        {
            if (string.IsNullOrEmpty(ValidatorPort))
                return new ValidatorResult() { Success = false, Message = "Para sayma cihazı bağlı değilken reset edilemez" };

            // The result is ignored. A failed disconnect still lets the reset attempts go ahead.
            Disconnect();

            try
            {
                SetupValidator(ValidatorPort);
                Validator.CommandStructure.Timeout = 3000;

                for (var i = 1; i <= 5; i++)
                {
                    if (TryStartValidator())
                    {
                        Validator.Reset();
                        return new ValidatorResult() { Success = true, Message = "" };
                    }

                    Task.Delay(1000).Wait();
                }

                Validator.SSPComms.CloseComPort();
                return new ValidatorResult() { Success = false, Message = "Para sayma cihazına reset atılamadı" };
            }
            catch (Exception ex)
            {
                return new ValidatorResult() { Success = false, Message = $"Para sayma cihazı hatası: {ex.Message}" };
            }
        }

        /// <summary>
        /// Points both Global and the command structure at the port, with SSP address 0 and the
        /// short probe timeout of 250.
        /// </summary>
        [LogHandlers.LogAspect]
        private static void SetupValidator(string comPort)
        {
            Global.ComPort = comPort;
            Global.SSPAddress = 0x00;

            Validator.CommandStructure.ComPort = Global.ComPort;
            Validator.CommandStructure.SSPAddress = Global.SSPAddress;
            Validator.CommandStructure.Timeout = 250;
        }

        [LogHandlers.LogAspect]
        private static bool TryOpenValidator()
        {
            Validator.SSPComms.CloseComPort();
            // Encryption is turned off because key negotiation runs in plain form. Closing first
            // gives each retry a fresh port.
            Validator.CommandStructure.EncryptionStatus = false;

            if (Validator.OpenComPort())
            {
                if (Validator.NegotiateKeys())
                    return true;
            }

            return false;
        }

        /// <summary>
        /// On success the port stays open, encrypted and enabled. On failure the next attempt's
        /// close at the top clears any half-open state.
        /// </summary>
        [LogHandlers.LogAspect]
        private static bool TryStartValidator()
        {
            Validator.SSPComms.CloseComPort();
            Validator.CommandStructure.EncryptionStatus = false;

            if (Validator.OpenComPort())
            {
                if (Validator.NegotiateKeys())
                {
                    // Commands after key negotiation are sent encrypted.
                    Validator.CommandStructure.EncryptionStatus = true;

                    var protocolVersion = FindMaxProtocolVersion();
                    // The probe's last request was the one the device rejected, so the highest
                    // accepted version is sent again, and only when it is above 6.
                    if (protocolVersion > 0x06)
                        Validator.SetProtocolVersion(protocolVersion);

                    Validator.ValidatorSetupRequest();
                    Validator.GetSerialNumber();
                    // Only unit type 0 goes on to SetInhibits and EnableValidator. Any other type
                    // counts as a failed attempt.
                    if (IsUnitTypeSupported(Validator.UnitType))
                    {
                        Validator.SetInhibits();
                        Validator.EnableValidator();
                        return true;
                    }
                }
            }

            return false;
        }

        [LogHandlers.LogAspect]
        private static bool IsUnitTypeSupported(char type)
        {
            return type == (char)0;
        }

        /// <summary>
        /// Raises the version from 6 until the device answers SSP_RESPONSE_CMD_FAIL and returns the
        /// last accepted one. If 6 to 8 are accepted and 9 fails, it returns 8. If 6 fails, it
        /// returns 5, which the caller ignores.
        /// </summary>
        [LogHandlers.LogAspect]
        private static byte FindMaxProtocolVersion()
        {
            byte value = 6;

            while (true)
            {
                Validator.SetProtocolVersion(value);
                if (Validator.CommandStructure.ResponseData[0] == (byte)SSPResponseEnum.SSP_RESPONSE_CMD_FAIL)
                {
                    return --value;
                }
                else
                {
                    value++;
                    // If every version up to 20 is accepted, it falls back to 6 instead of
                    // returning 20.
                    if (value > 20)
                        return 6;
                }
            }
        }

        /// <summary>
        /// Empty until Search finds a port. Its public setter lets callers skip Search.
        /// </summary>
        public static string ValidatorPort { get; set; } = string.Empty;
        public static CValidator Validator { get; set; } = new CValidator();
        /// <summary>
        /// Read by the background poll loop and cleared only by Disconnect.
        /// </summary>
        private static bool IsRunning { get; set; } = false;
        /// <summary>
        /// Shared by the poll loop and Disconnect so that DoPoll and the port close never overlap.
        /// </summary>
        private static readonly object PollLock = new object();
    }
}
