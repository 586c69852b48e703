/*
 * Finds the serial port of an attached Arduino, flashes a firmware hex file to it and sets PWM pin
 * values over a Firmata session. Search must run first: it fills the shared ArduinoPort that
 * LoadHex uploads to. When the serial probe succeeds, Search also keeps the closed connection in
 * _connection, which Send reopens on each call. Every method reports its outcome through
 * ArduinoResult instead of throwing.
 */
using ArduinoUploader;
using ArduinoUploader.Hardware;
using Manager.LogHandlers;
using Solid.Arduino;
using Solid.Arduino.Firmata;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Reflection;

namespace Manager.ArduinoHandlers
{
    public static class ArduinoHandler
    {
        public static string ArduinoPort { get; set; } = string.Empty;
        /// <summary>
        /// Set only by the serial probe in Search; the WMI fallback leaves it null, and Send then
        /// writes nothing.
        /// </summary>
        private static ISerialConnection _connection = null;

        [LogAspect]
        public static ArduinoResult Search()
        {
            // Three probe attempts are made; a null result and an exception each just use up one
            // attempt.
            for (int i = 0; i < 3; i++)
            {
                try
                {
                    _connection = EnhancedSerialConnection.Find();
                    if (_connection == null)
                    {
                        continue;
                    }
                    string port = _connection.PortName;
                    ArduinoPort = port;
                    // The connection is closed here and kept; Send opens it again for each call.
                    _connection.Close();
                    return new ArduinoResult { Success = true, Message = "", Port = port };
                }
                catch
                {
                    continue;
                }
            }

            try
            {
                using (var searcher = new ManagementObjectSearcher(
                    "SELECT * FROM Win32_PnPEntity WHERE Name LIKE '%(COM%'"))
                {
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        string name = obj["Name"]?.ToString();
                        string deviceID = obj["DeviceID"]?.ToString();

                        if (!string.IsNullOrEmpty(name) && name.Contains("CH340"))
                        {
                            // Takes the text after the last "(COM" and strips the parentheses,
                            // e.g. "USB-SERIAL CH340 (COM4)" gives "COM4)" and then "COM4".
                            var port = name.Substring(name.LastIndexOf("(COM") + 1).Trim('(', ')');
                            ArduinoPort = port;
                            return new ArduinoResult { Success = true, Message = "CH340 cihazı bulundu.", Port = port };
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                return new ArduinoResult { Success = false, Message = "WMI hatası: " + ex.Message, Port = "" };
            }

            return new ArduinoResult { Success = false, Message = "Arduino bulunamadı.", Port = "" };
        }

        [LogAspect]
        public static ArduinoResult LoadHex()
        {
            try
            {
                // Depends on Search having set the port; otherwise it fails before any uploader is
                // created.
                if (string.IsNullOrEmpty(ArduinoPort))
                    return new ArduinoResult { Success = false, Message = "Arduino bulunamadı", Port = "" };

                // The hex file is looked up beside the executing assembly and flashed for an Uno
                // R3 board.
                ArduinoSketchUploaderOptions options = new ArduinoSketchUploaderOptions()
                {
                    FileName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "StandardFirmata.ino.hex"),
                    PortName = ArduinoPort,
                    ArduinoModel = ArduinoModel.UnoR3
                };

                ArduinoSketchUploader uploader = new ArduinoSketchUploader(options);
                uploader.UploadSketch();

                return new ArduinoResult { Success = true, Message = "" };
            }
            catch (Exception ex)
            {
                return new ArduinoResult { Success = false, Message = "Arduino Hex yükleme sırasında bir hata oluştu: " + ex.Message };
            }
        }

        [LogAspect]
        public static ArduinoResult Send(List<Tuple<int, int>> pins)
        {
            try
            {
                // With no probed connection it reports success without setting any pin.
                if (_connection == null) return new ArduinoResult { Success = true, Message = "" };
                _connection.Open();
                using (var session = new ArduinoSession(_connection))
                {
                    // All pins get PWM output mode before any value is written; Item1 is the pin
                    // number, Item2 the value written to it.
                    foreach (var pin in pins) session.SetDigitalPinMode(pin.Item1, PinMode.PwmOutput);
                    foreach (var pin in pins)  session.SetDigitalPin(pin.Item1, pin.Item2);
                }
                _connection.Close();
                return new ArduinoResult { Success = true, Message = "" };
            }
            catch (Exception ex)
            {
                return new ArduinoResult { Success = false, Message = "Arduino Hata: " + ex.Message };
            }
        }
    }

    public class ArduinoResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// Filled only by Search; LoadHex and Send leave it null.
        /// </summary>
        public string Port { get; set; }
    }
}
