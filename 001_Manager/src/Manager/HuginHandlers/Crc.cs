using System;

namespace Manager
{
    /// <summary>
    /// Checksum of a Hugin frame: CRC-16/CCITT (polynomial 0x1021, start 0x0000) over the bytes that
    /// the frame's hex text stands for, returned as four hex digits, as the frame carries it before ETX.
    /// </summary>
    public static class Crc
    {
        public static string Hesapla(string hex)
        {
            ushort crc = 0;
            for (int i = 0; i + 1 < hex.Length; i += 2)
            {
                crc ^= (ushort)(Convert.ToByte(hex.Substring(i, 2), 16) << 8);
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
            }
            return crc.ToString("X4");
        }
    }
}
