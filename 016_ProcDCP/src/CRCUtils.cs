/*
 * Computes a reflected 16-bit CRC over a file or a byte range, starting from 0xFFFF with no final
 * inversion. CalculateCRC reads the file into a buffer, padding it to even length in one
 * configuration, and passes it to CalculateMemoryCRC, which feeds each byte through crc16_update.
 * A missing file returns 0 without being opened.
 */
using System;
using System.IO;
using PelleRa.SADlg;

namespace ProcDCP
{
    public class CRCUtils
    {
        /*
         *  /file/ contents compute from file
         */
        public static UInt16 CalculateCRC(String fileName)
        {
            if (!File.Exists(fileName))
                return 0;
            BinaryReader br = new BinaryReader(File.Open(fileName, FileMode.Open));

            /* need padding? */
            bool padding = false;
            // Padding applies only when INSTALL.Behaviour is 2 and the root constant starts with
            // "PAL"; a 5-byte file is then hashed as 6 bytes, the last one zero.
            if (ConfigManager.ROM.ReadConfigInt("INSTALL.Behaviour", 0) == 2 && ConfigManager.ROM.gPelleRaRootConst.StartsWith("PAL")) padding = true;

            bool doPadding = false;
            long len = br.BaseStream.Length;
            if (padding && (len % 2) != 0)
            {
                len++;
                doPadding = true;
            }
            byte[] contents = new byte[len];
            int size = br.Read(contents, 0, contents.Length);
            br.Close();
            if (doPadding)
            {
                contents[len - 1] = 0;
                size++;
            }
           
            return CalculateMemoryCRC(contents, 0, size);
        }


        /*
         *  /contents/ is read from file,and  /from in range ([from~count])is computed
         */
        public static UInt16 CalculateMemoryCRC(Byte[] contents, int from, int count)
        {
            UInt16 crc = 0xFFFF;
            // The loop stops before index count, so count acts as an exclusive end index rather
            // than a length.
            for (int i = from; i < count; i++)
            {
                crc = crc16_update(crc, contents[i]);
            }
            return crc;
        }

        /*
         *  get a value from /crc/  and modify the CRC according to /a/ 
         */
        private static UInt16 crc16_update(UInt16 crc, Byte a)
        {
            int i;  
            crc ^= a;   
            for (i = 0; i < 8; ++i)
            {
                if ((crc & 1) != 0)
                {
                    // XORs 0xA001, the bit-reversed form of polynomial 0x8005, whenever the bit
                    // shifted out was 1.
                    crc = (UInt16)((crc >> 1) ^ (0XA001));
                }
                else
                    crc = (UInt16)(crc >> 1);
            }  
            return crc;
        }
    }
}
