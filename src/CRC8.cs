using System;

namespace CRC8
{
    /// <summary>
    /// CRC-8 of the frames exchanged with the device: polynomial x^8 + x^2 + x + 1 (0x07),
    /// initial value 0, most significant bit first, no final XOR.
    /// </summary>
    public class CRC8_class
    {
        /// <summary>
        /// Compute the CRC-8 of data[0 .. length-2] and store it in the last byte, data[length-1].
        /// </summary>
        public void crc8_gen(byte[] data, UInt16 length)
        {
            byte crc = 0;
            for (int Data_Index = 0; Data_Index < length - 1; Data_Index++)
            {
                crc ^= data[Data_Index];
                for (int Bit_Index = 0; Bit_Index < 8; Bit_Index++)
                {
                    // Shift out the top bit, and fold the polynomial in when it was set.
                    crc = (byte)((crc & 0x80) != 0 ? (crc << 1) ^ 0x07 : crc << 1);
                }
            }
            data[length - 1] = crc;
        }

        /// <summary>
        /// Check the last byte, data[length-1], against the CRC-8 of data[0 .. length-2].
        /// </summary>
        /// <returns>
        /// "CRC8 VerRight" when they match, "CRC8 VerError" when they do not
        /// </returns>
        public string crc8_ver(byte[] data, UInt16 length)
        {
            // Seal a copy, so the data given is left as it came.
            byte[] Check_Data = (byte[])data.Clone();
            crc8_gen(Check_Data, length);
            if (Check_Data[length - 1] == data[length - 1])
            {
                return @"CRC8 VerRight";
            }
            return @"CRC8 VerError";
        }
    }
}
