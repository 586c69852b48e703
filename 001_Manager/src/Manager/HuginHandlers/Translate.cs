/*
 * Conversions between hex strings, byte arrays, ASCII text, numbers and bit strings, used to build
 * and read the terminal's frames. Hex strings are handled two characters per byte. Several methods
 * rely on Microsoft.VisualBasic conversion functions. Every method except HexToFloat catches its
 * exceptions and returns a fallback value ("", 0, "0" or null) instead of throwing.
 */
using System;
using System.Linq;
using System.Text;

namespace Manager.HuginHandlers
{
    public class Translate
    {
        /// <summary>
        /// 16'lık sisteme çevirirken ondalıklı sayı varsa yuvarlama yapar.
        /// </summary>
        /// <param name="HexStr"></param>
        /// <returns></returns>
        public static decimal HexToDecimal(string HexStr)
        {
            try
            {
                decimal value = 0;
                for (int a = 0; a <= HexStr.Length; a += 2)
                {
                    if (a == HexStr.Length)
                    {
                        break;
                    }
                    // Each hex pair is one base-256 digit, e.g. "01F4" gives 1 * 256 + 244 = 500.
                    // With an odd length the last Substring throws, and the method returns 0.
                    value = value * 256 + (decimal)Microsoft.VisualBasic.Conversion.Val("&h" + HexStr.Substring(a, 2));
                }
                return value;
            }
            catch (Exception)
            {
                return 0;
            }
        }
        public static string DecimalToHex(decimal number)
        {
            try
            {
                string stringValue = "";
                stringValue = Microsoft.VisualBasic.Conversion.Hex(number);
                // Pads to whole bytes, e.g. 500 gives "1F4" and then "01F4", so the result can go
                // straight into a frame.
                if (stringValue.Length % 2 == 1) stringValue = "0" + stringValue;
                return stringValue;
            }
            catch (Exception)
            {
                return "";
            }
        }
        /// <summary>
        /// Hex Kodu Ascii Kodlanmış Alfabetik Değere Çevirir
        /// AA3432 -> 42
        /// </summary>
        /// <param name="HexCode"></param>
        /// <returns></returns>
        public static string HexToAscii(string HexCode)
        {
            try
            {
                // Empty input yields "0" rather than an empty string.
                if (HexCode == "") return "0";

                string tmpString = "";
                for (int a = 0; a <= HexCode.Length; a += 2)
                {
                    //Loop-ul ''tmp'-in substring-i HexStr-in sonu
                    if (a == HexCode.Length)
                    {
                        break;
                    }
                    // Each byte becomes one character, e.g. "4142" gives "AB".
                    tmpString += Microsoft.VisualBasic.Strings.Chr((int)Microsoft.VisualBasic.Conversion.Val("&h" + HexCode.Substring(a, 2))).ToString();
                }

                return tmpString;
            }
            catch (Exception)
            {
                return "";
            }
        }
        /// <summary>
        ///  Ascii Kodlanmış Alfabetik Değeri Hex Koda Çevirir
        ///  24 -> 3234
        /// </summary>
        /// <param name="AsciiCode"></param>
        /// <returns></returns>
        public static string AsciiToHex(string AsciiCode)
        {
            try
            {
                string s = "";
                string stringValue = "";
                for (int a = 0; a <= AsciiCode.Length; a++)
                {
                    //Loop-ul ''tmp'-in substring-i HexStr-in sonu
                    if (a == AsciiCode.Length)
                    {
                        break;
                    }


                    // Reverse of HexToAscii: each character becomes its code in hex, padded to two
                    // digits, e.g. a tab (9) becomes "09" and "AB" becomes "4142".
                    stringValue = Microsoft.VisualBasic.Conversion.Hex(Microsoft.VisualBasic.Strings.Asc(AsciiCode.Substring(a, 1)));
                    if (stringValue.Length % 2 == 1) stringValue = "0" + stringValue;
                    s += stringValue;
                }
                return s;
            }
            catch (Exception)
            {
                return "";
            }
        }
        /// <summary>
        ///  16'lık Sistemde ki Sayıyı Byte Koda Çevirir
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static byte[] HexToByte(string msg)
        {
            try
            {
                msg = msg.Replace(" ", "");
                // An odd digit count returns null, as does a non-hex pair, which makes
                // Convert.ToByte throw into the catch. Callers writing the result to a stream get
                // null in those cases.
                if (msg.Length % 2 == 0)
                {
                    // Two hex characters fill one byte, e.g. "0AFF" gives 0x0A, 0xFF.
                    byte[] comBuffer = new byte[msg.Length / 2];
                    for (int i = 0; i <= msg.Length - 1; i += 2)
                        comBuffer[i / 2] = Convert.ToByte(msg.Substring(i, 2), 16);
                    return comBuffer;
                }
                else
                {
                    msg = "Invalid format";
                    return null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        ///  Byte Değeri 16'ya Çevirir.
        /// </summary>
        /// <param name="comByte"></param>
        /// <returns></returns>
        public static string ByteToHex(byte[] comByte)
        {
            try
            {
                StringBuilder builder = new StringBuilder(comByte.Length * 3);
                foreach (byte data in comByte)
                    builder.Append(Convert.ToString(data, 16).PadLeft(2, '0').PadRight(3, ' ')); // buraya kadar Byte olan değeri String ifadeye çevirdi

                return builder.ToString().ToUpper();
            }
            catch (Exception)
            {
                return "";
            }
        }
        public static string ByteToHex(byte[] comByte, int len)
        {
            try
            {
                StringBuilder builder = new StringBuilder(comByte.Length * 3);
                byte[] comByte2 = new byte[len];
                // Only the first len bytes are converted; a len larger than the array throws and
                // returns "".
                for (int i = 0; i < len; i++) comByte2[i] = comByte[i]; // Pings içinde response içinde ne kadar data varsa onları alır !! 
                foreach (byte data in comByte2)
                    builder.Append(Convert.ToString(data, 16).PadLeft(2, '0').PadRight(3, ' '));// buraya kadar Byte olan değeri String ifadeye çevirdi

                return builder.ToString().ToUpper();
            }
            catch (Exception)
            {
                return "";
            }
        }
        public static string HexToBinary(string hexStr)
        {
            try
            {
                string returnStr = String.Empty;
                string tmp;
                for (int i = 0; i <= hexStr.Length - 1; i++)
                {
                    // Each hex digit becomes four bits plus a space, e.g. "A3" gives "1010 0011 ".
                    tmp = "0000" + Convert.ToString(Convert.ToInt32(hexStr.Substring(i, 1), 16), 2);
                    returnStr += tmp.Substring(tmp.Length - 4, 4) + " ";
                }
                return returnStr;
            }
            catch (Exception)
            {
                return "";
            }
        }

        public static float HexToFloat(string hexStr)
        {
            // The hex is parsed as a 32-bit integer and its bits reinterpreted as a float, e.g.
            // "3F800000" gives 1.0. Invalid input throws, because this method has no catch.
            uint num = UInt32.Parse(hexStr, System.Globalization.NumberStyles.AllowHexSpecifier);
            byte[] floatVals = BitConverter.GetBytes(num);
            return BitConverter.ToSingle(floatVals, 0);
        }
    }
}
