// Stand-in for DNP's status library (CyStat, PortManager, DnpStatus), which needs the DNP driver
// DLL: a simulated DS-RX1. CyStat.Attached, Port, Status and MediaCounter set its state; every
// cutter mode it is sent is recorded in CutterModes as (port, mode).
using System;
using System.Collections.Generic;

namespace Manager.DnpHandlers
{
    public enum DnpStatus : int
    {
        READY = 0x00010001, PRINTING = 0x00010002, STANDSTILL = 0x00010008, PAPER_END = 0x00010010,
        RIBBON_END = 0x00010020, TEMP_HIGH = 0x00010040, MOTOR_STOP = 0x00010080, COVER_ERROR_F = 0x00020001,
        PAPER_JAM_F = 0x00020002, RIBBON_ERROR_F = 0x00020004, MEDIA_TYPE_ERROR_F = 0x00020008,
        DATA_ERROR_F = 0x00020010, SCRAP_BOX_FULL_F = 0x00020020, VOLTAGE_ERROR_F = 0x00020040,
        HEAD_POSITION_ERROR_F = 0x00020080, FAN_OFF_ERROR_F = 0x00020100, CUTTER_ERROR_F = 0x00020200,
        ROLLER_ERROR_F = 0x00020400, HEAD_TEMP_ERROR_F = 0x00020800, MEDIA_TEMP_ERROR_F = 0x00021000,
        RIBBON_TENSION_ERROR_F = 0x00022000, RFID_ERROR_F = 0x00024000, MOTOR_TEMP_ERROR_F = 0x00028000
    }

    public static class PortManager
    {
        /// <summary>The printer port name for the model, or an empty string when no such printer is installed.</summary>
        public static string GetPortName(ref string model)
        {
            return CyStat.Attached && model == CyStat.Model ? $"USB{CyStat.Port:000}" : string.Empty;
        }
    }

    public static class CyStat
    {
        public static bool Attached { get; set; } = true;
        public static string Model { get; set; } = "DS-RX1";
        public static int Port { get; set; } = 0;
        public static int Status { get; set; } = (int)DnpStatus.READY;
        public static int MediaCounter { get; set; } = 700;
        public static List<Tuple<int, int>> CutterModes { get; } = new List<Tuple<int, int>>();

        /// <summary>Opens the named port; -1 when no printer answers there.</summary>
        public static int PortInitialize(string portName)
        {
            return Attached && portName == $"USB{Port:000}" ? Port : -1;
        }

        private static bool Answers(int port) => Attached && port == Port;

        public static int GetStatus(int port) => Answers(port) ? Status : -1;

        public static int GetMediaCounter(int port) => Answers(port) ? MediaCounter : -1;

        public static int SetCutterMode(int port, int mode)
        {
            if (!Answers(port)) return -1;
            CutterModes.Add(Tuple.Create(port, mode));
            return 0;
        }
    }
}
