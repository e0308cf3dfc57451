/*
 * Checks that crc8_gen seals a frame's last byte and that crc8_ver accepts the sealed frame but
 * rejects one flipped bit.
 */
using System.Linq;
using System.Text;
using Xunit;

namespace PenMicrophone.Tests
{
    public class CRC8Tests
    {
        [Fact]
        public void SealedFrameVerifiesAndAnyChangedByteDoesNot()
        {
            CRC8.CRC8_class crc = new CRC8.CRC8_class();
            // The last byte is only a placeholder that crc8_gen overwrites, and 0xF4 is this
            // CRC-8's well-known check value for "123456789".
            byte[] check = Encoding.ASCII.GetBytes("123456789?");
            crc.crc8_gen(check, 10);
            Assert.Equal(0xF4, check[9]);

            byte[] frame = Enumerable.Range(0, 64).Select(index => (byte)(index * 37)).ToArray();
            crc.crc8_gen(frame, 64);
            Assert.Equal("CRC8 VerRight", crc.crc8_ver(frame, 64));
            // Index 20 lies in the body and index 63 is the CRC byte, so both sides of the
            // comparison are exercised.
            foreach (int index in new[] { 20, 63 })
            {
                byte[] changed = (byte[])frame.Clone();
                changed[index] ^= 0x10;
                Assert.Equal("CRC8 VerError", crc.crc8_ver(changed, 64));
            }
        }
    }
}
