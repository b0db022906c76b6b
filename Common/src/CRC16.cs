/*
 * Computes a 16-bit CRC-CCITT with polynomial 0x1021, processing each byte most significant bit
 * first. The flag picks the initial value: 1 gives 0x0000, 2 gives 0xFFFF, 3 gives 0x1D0F, and any
 * other value also starts at zero.
 */
namespace Common
{
    public class CRC16
    {
        /// <summary>  
        /// CRC CheckSum  
        /// </summary>  
        public static short CRC_CCITT(int flag, byte[] bytes)
        {
            int value = 0; // 初始值  
            int poly = 0x1021; // 生成多项式  
            switch (flag)
            {
                case 1:
                    value = 0x0000;
                    break;
                case 2:
                    value = 0xFFFF;
                    break;
                case 3:
                    value = 0x1D0F;
                    break;
            }

            foreach (byte aByte in bytes)
            {
                for (int i = 0; i < 8; i++)
                {
                    var bit = ((aByte >> (7 - i) & 1) == 1);
                    var c15 = ((value >> 15 & 1) == 1);
                    value <<= 1;
                    if (c15 ^ bit)
                        value ^= poly;
                }
            }
            // The value grows past 16 bits while shifting, but only bit 15 is tested. The mask
            // keeps the low 16 bits, and the cast makes results of 0x8000 and above negative.
            value &= 0xffff;
            return (short)value;
        }//end CRC_CCITT  
    }
}//end namespace  
