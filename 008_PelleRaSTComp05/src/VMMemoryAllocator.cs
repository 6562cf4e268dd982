/*
 * Models VM memory in two ways. VMMemoryAllocator marks each address as taken or free in a bool
 * array, and VMMemoryBlock holds the byte image that is filled and written out. AllocAtAdress
 * keeps three cursors in step: the end of the gap-free area from address zero, the first free cell
 * after it, and the highest used cell. The free-run searches treat everything past the highest
 * used cell as free. The block writes bytes, words and double words in a chosen byte order, parses
 * hex text into bytes, and dumps itself as a hex listing or a binary file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PelleRa.STComp05
{
    /// <summary>
    /// Plain mutable pair of ints; the parameterless constructor leaves both at zero.
    /// </summary>
    public class IntIntPair
    {
        public int IntKey;
        public int IntVal;

        public IntIntPair()
        { }
        public IntIntPair(int Key, int Val)
            : this()
        {
            IntKey = Key;
            IntVal = Val;
        }
    }

    public class VMMemoryAllocator
    {
        /// <summary>
        /// One flag per address, true when taken.
        /// </summary>
        public bool[] MemAlloc;
        /// <summary>
        /// First free address at or after LastSolidArea, as found by the last CalcFirstFreeAlloc.
        /// </summary>
        private	int FirstFreeChunk;
        /// <summary>
        /// Highest address marked by AllocAtAdress; zero until something is allocated.
        /// </summary>
        private int LastUsedChunk;
        /// <summary>
        /// End of the area filled without gaps from address zero. It grows only when an allocation
        /// begins exactly there.
        /// </summary>
        private int LastSolidArea;

        public VMMemoryAllocator() : this(0x10000u) { }

        public VMMemoryAllocator(uint address_size)
        {
            MemAlloc = new bool[address_size];
            CleanInstance();
        }

        public void CleanInstance()
        {
            Array.Clear(MemAlloc, 0, MemAlloc.Length);
            FirstFreeChunk = 0;
            LastUsedChunk = 0;
            LastSolidArea = 0;
        }

        /// <summary>
        /// Marks Size cells from AddresStart. Start plus size must be less than the array length,
        /// or PelleRa_OutOfMemoryException is thrown before anything is marked. Cells already taken
        /// are marked again; with CheckOverwrite the result is false, but the allocation still
        /// happens. Example: with LastSolidArea 0, allocating 0..3 moves it to 4, and allocating
        /// 8..9 next leaves it at 4.
        /// </summary>
        public bool AllocAtAdress(int AddresStart, int Size, bool CheckOverwrite)
        {
            bool Stat = true;
            int Addr = AddresStart + Size;
            if (Addr >= MemAlloc.Length)
            {
                throw new PelleRa_OutOfMemoryException("PelleRa structure for holding data has not enought capacity.");
            }
            if (LastSolidArea == AddresStart)
            {
                LastSolidArea = Addr;
            }
            for (int i = 0; i < Size; i++)
            {
                Addr = AddresStart + i;
                if (CheckOverwrite && MemAlloc[Addr])
                {
                    Stat = false;
                }
                MemAlloc[Addr] = true;
            }
            
            CalcFirstFreeAlloc();
            
            // To make LastUsedChunk calculation correct not needed when Size == 0
            if (Size > 0)
            {
                // After the loop, Addr holds the last marked cell, AddresStart + Size - 1.
                CalcLastUsedChunk(Addr);
            }
            
            return Stat;
        }

        /// <summary>
        /// Scans from LastSolidArea past taken cells, treating cells before it as taken. It ends at
        /// the array length when everything from there on is taken.
        /// </summary>
        public void CalcFirstFreeAlloc()
        {
            FirstFreeChunk = LastSolidArea;
            while ((FirstFreeChunk < MemAlloc.Length) && MemAlloc[FirstFreeChunk])
            {
                FirstFreeChunk++;
            }
        }

        public void CalcLastUsedChunk(int HelpAddr)
        {
            if (LastUsedChunk < HelpAddr)
            {
                LastUsedChunk = HelpAddr;
            }
        }

        /// <summary>
        /// Same scan from any address; the position is returned, not stored.
        /// </summary>
        public int CalcFirstFreeAlloc(int FromAddr)
        {
            int rf = FromAddr;
            while ((rf < MemAlloc.Length) && (MemAlloc[rf]))
            {
                rf++;
            }
            return rf;
        }

        /// <summary>
        /// Length of the free run starting at FirstFreeChunk. Once the scan passes LastUsedChunk,
        /// the rest of the array is counted as free in one step. Example: length 16, LastUsedChunk
        /// 5 and start 6 give 10. A taken start cell gives 0.
        /// </summary>
        public int GetMaxSizeAtAddr()
        {
            int retur = 0;
            int fuf = FirstFreeChunk;
            while ((fuf < MemAlloc.Length) && (!MemAlloc[fuf]))
            {
                if (fuf > LastUsedChunk)
                {
                    retur += MemAlloc.Length - fuf;
                    break;
                }
                else
                {
                    fuf++;
                    retur++;
                }
            }
            return retur;
        }

        /// <summary>
        /// Same count as GetMaxSizeAtAddr(), starting at StartAt.
        /// </summary>
        public int GetMaxSizeAtAddr(int StartAt)
        {
            int retur = 0;
            int fuf = StartAt;
            while ((fuf < MemAlloc.Length) && (!MemAlloc[fuf]))
            {
                if (fuf > LastUsedChunk)
                {
                    retur += MemAlloc.Length - fuf;
                    break;
                }
                else
                {
                    fuf++;
                    retur++;
                }
            }
            return retur;
        }

        /// <summary>
        /// AddrAt + ReqSize must not exceed the array length, or the array access throws.
        /// </summary>
        public bool IsNotAllocatedArea(int AddrAt, int ReqSize)
        {
            for (int i = 0; i < ReqSize; i++)
            {
                if (MemAlloc[AddrAt + i]) //zajête
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Searches from address 0 in steps of ReqMult, so the result is a multiple of ReqMult, and
        /// ReqMult must be positive for the search to advance. A taken offset moves on by ReqMult;
        /// a free run that is too short is skipped to the next multiple past it. Example: ReqMult
        /// 4, need 8, and a run of 6 at 0 moves the search to 8.
        /// </summary>
        public bool GetMinAddrWithReqSize(int ReqSize, out int Addr, int ReqMult)
        {
            Addr = 0;
            CalcFirstFreeAlloc();
            int NextFreeOffs = 0;
            int ActualOffset = 0;
            do
            {
                NextFreeOffs = GetMaxSizeAtAddr(ActualOffset);
                if (NextFreeOffs == 0)
                {
                    ActualOffset += ReqMult;
                    continue;
                }
                if (NextFreeOffs >= ReqSize)
                {
                    Addr = ActualOffset;
                    return true;
                }
                else
                {
                    ActualOffset += Math.Max(ReqMult, ReqMult * (NextFreeOffs / ReqMult + 1));
                }

            } while (ActualOffset < MemAlloc.Length);
            return false;
        }

        /// <summary>
        /// Unaligned search starting at FirstFreeChunk. When the run there is too short, it skips
        /// that run and the taken cells after it, then tries again. It gives up when the free run
        /// has length zero, which happens only at the array end.
        /// </summary>
        public bool GetMinAddrWithReqSize(int ReqSize, out int Addr)
        {
            Addr = 0;
            int ActualSize = 0;
            CalcFirstFreeAlloc();
            int AddrPoint = FirstFreeChunk;
            do
            {
                ActualSize = GetMaxSizeAtAddr(AddrPoint);
                if (ActualSize == 0)
                {
                    return false;
                }
                if (ActualSize >= ReqSize)
                {
                    Addr = AddrPoint;
                    return true;
                }
                //Jump to firstfree chunk
                AddrPoint += ActualSize;
                while ((AddrPoint < MemAlloc.Length) && MemAlloc[AddrPoint])
                {
                    AddrPoint++;
                }
            } while (AddrPoint < MemAlloc.Length);
            return false;
        }

        /// <summary>
        /// Lowest taken address, or 0 when nothing is taken.
        /// </summary>
        public int GetMinAllocAdress()
        {
            int i = 0;
            while ((i < MemAlloc.Length) && !MemAlloc[i])
            {
                i++;
            }
            if (i >= MemAlloc.Length)
            {
                i = 0;
            }
            return i;
        }

        /// <summary>
        /// Highest taken address, or -1 when nothing is taken.
        /// </summary>
        public int GetMaxAllocAdress()
        {
            int i = MemAlloc.Length - 1;
            while ((i >= 0) && !MemAlloc[i])
            {
                i--;
            }
            return i;
        }
    }

    /// <summary>
    /// Byte image of a memory area; addresses passed to the setters index MemMap directly.
    /// </summary>
    public class VMMemoryBlock
    {
        public byte[] MemMap;
        public int FillPtrPos;

        public VMMemoryBlock() : this(0x10000u) { }

        public VMMemoryBlock(uint address_size)
        {
            MemMap = new byte[address_size];
        }

        /// <summary>
        /// Zeroes every byte from the top down and leaves FillPtrPos at 0.
        /// </summary>
        public void ClearBlock()
        {
            FillPtrPos = MemMap.Length - 1;
            while (FillPtrPos >= 0)
            {
                MemMap[FillPtrPos] = 0x00;
                FillPtrPos--;
            }
            FillPtrPos = 0;
        }

        /// <summary>
        /// Takes the start by value, so the caller does not see how far parsing advanced.
        /// </summary>
        public bool SetBlockA(int StartAdress, string val, out string ErrorInfo)
        {
            return SetBlock(ref StartAdress, val, out ErrorInfo);
        }

        /// <summary>
        /// Text placed after each byte according to its position in a 16-byte row: single or double
        /// spaces, a bar after the eighth byte, and nothing after the sixteenth, where a line break
        /// follows.
        /// </summary>
        private static string [] loc_separ = new string[] { " ", "  ", " ", "  ", " ", "  ", " ", "  |  ", " ", "  ", " ", "  ", " ", "  ", " ", "" };

        /// <summary>
        /// Parses hex text into bytes from StartAdress, advancing it by ref. '#' counts as a 0
        /// digit, a-f are upper-cased, control characters, spaces and '|' act as separators, and
        /// other characters are skipped. A byte is written as soon as two digits are collected, so
        /// ABCD gives AB then CD, and a single digit before a separator joins the next digit. A
        /// leftover digit at the end returns false with Generator_E042.
        /// </summary>
        public bool SetBlock(ref int StartAdress, string val, out string ErrorInfo)
        {
            ErrorInfo = string.Empty;
            string ErrMsg = Messages.Generator_E041;
            int i = 0;
            StringBuilder B = new StringBuilder(2);
            for (; i < val.Length; i++)
            {
                char cnr = val[i];
                if (cnr == '#') //CPUNoInit
                {
                    B.Append('0');
                }
                else if ((cnr >= '0') && (cnr <= '9'))
                {
                    B.Append(cnr);
                }
                else if ((cnr >= 'a') && (cnr <= 'f'))
                {
                    B.Append(Convert.ToString(cnr).ToUpper());
                }
                else if ((cnr >= 'A') && (cnr <= 'F'))
                {
                    B.Append(cnr);
                }
                else if ((cnr >= (char)0x00) && (cnr <= (char)0x20) || cnr == '|')
                {
                    if (B.Length == 2)
                    {
                        MemMap[StartAdress] = Convert.ToByte(B.ToString(), 16);
                        StartAdress = StartAdress + 1;
                        B.Remove(0, B.Length);
                    }
                    else if (B.Length > 2)
                    {
                        ErrorInfo = ErrMsg;
                        return false;
                    }

                }

                if (B.Length == 2)
                {
                    MemMap[StartAdress] = Convert.ToByte(B.ToString(), 16);
                    StartAdress = StartAdress + 1;
                    B.Remove(0, 2);
                }
                else if (B.Length > 2)
                {
                    ErrorInfo = ErrMsg;
                    return false;
                }
            }
            if (B.Length == 2)
            {
                MemMap[StartAdress] = Convert.ToByte(B.ToString(), 16);
                StartAdress = StartAdress + 1;
                B.Remove(0, 2);
            }
            else if (B.Length > 0)
            {
                ErrorInfo = Messages.Generator_E042;
                return false;
            }
            return true;
        }

        public void SetWORDA(int Adres, UInt16 Value, bool LEorder)
        {
            SetWORD(ref Adres, Value, LEorder);
        }

        /// <summary>
        /// With LEorder the low byte comes first, so 0x1234 becomes 34 12; otherwise it becomes 12
        /// 34. Adres ends two past where it began.
        /// </summary>
        public void SetWORD(ref int Adres, UInt16 Value, bool LEorder) //rejestry i stos (zawsze LittleEndian?)
        {
            // We assume that initialization is always LittleEndian
            // Other options insert data simple byte by byte
            if (LEorder)
            {
                MemMap[Adres] = (byte)Value; //LSB
                Adres = Adres + 1;
                Value = (UInt16)(Value >> 8);
                MemMap[Adres] = (byte)Value; //MSB
                Adres = Adres + 1;
            }
            else
            {
                MemMap[Adres] = (byte)((byte)(Value >> 8) & (0xFF));
                Adres = Adres + 1;
                MemMap[Adres] = (byte)((byte)(Value) & (0xFF));
                Adres = Adres + 1;
            }
        }

        public void SetBYTEA(int Adres, byte Value)
        {
            SetBYTE(ref Adres, Value);
        }
        
        public void SetBYTE(ref int Adres, byte Value) //static data that can have shorter size
        {
            MemMap[Adres] = Value;
            Adres = Adres + 1;
        }

        public void SetDWORDA(int Adres, UInt32 Value, bool LEorder)
        {
            SetDWORD(ref Adres, Value, LEorder);
        }

        /// <summary>
        /// Writes four bytes from Adres, low byte first when LEorder is set: 0x11223344 gives 44 33
        /// 22 11, and otherwise 11 22 33 44. Adres ends four further on.
        /// </summary>
        public void SetDWORD(ref int Adres, UInt32 Value, bool LEorder) //rejestry i stos (zawsze LittleEndian?)
        {
            // We assume that initialization is always LittleEndian
            // Other options insert data simple byte by byte
            if (LEorder)
            {
                for (int i = 0; i < 4; i++)
                {
                    MemMap[Adres] = (byte)Value; //LSB
                    Adres = Adres + 1;
                    Value = Value >> 8;
                }
            }
            else
            {
                MemMap[Adres] = (byte)((byte)(Value >> 24) & (0xFF));
                Adres = Adres + 1;
                MemMap[Adres] = (byte)((byte)(Value >> 16) & (0xFF));
                Adres = Adres + 1;
                MemMap[Adres] = (byte)((byte)(Value >> 8) & (0xFF));
                Adres = Adres + 1;
                MemMap[Adres] = (byte)((byte)(Value) & (0xFF));
                Adres = Adres + 1;
            }
        }

        // Dump memory block to Hex/Binary file
        public void MemBlockToBinFile(string OutFileName)
        {
            // FileMode.Create replaces an existing file, and the whole MemMap is written however
            // much of it was filled.
            System.IO.FileStream fs = new System.IO.FileStream(OutFileName, System.IO.FileMode.Create);
            fs.Write(MemMap, 0, MemMap.Length);
            fs.Flush();
            fs.Close();
        }

        public string MemBlockToHexString()
        {
            return MemBlockToHexString(0,MemMap.Length);
        }
        public string MemBlockToHexString(int Length)
        {
            return MemBlockToHexString(0, Length);
        }

        /// <summary>
        /// FromByte is inclusive and ToByte exclusive, and ToByte is cut to the block size.
        /// Separators and line breaks depend on the absolute index, so a dump not starting at a
        /// multiple of 16 gets a short first row.
        /// </summary>
        public string MemBlockToHexString(int FromByte, int ToByte)
        {
            StringBuilder Str = new StringBuilder(65536);
            if (ToByte > MemMap.Length)
            {
                ToByte = MemMap.Length;
            }
            for (int i = FromByte; i < ToByte; i++)
            {
                Str.AppendFormat("{0:X02}{1}", MemMap[i], loc_separ[i & 0x0F]);
                if ((i & 0x0F) == 0x0F)
                {
                    Str.Append("\r\n");
                }
            }

            return Str.ToString();
        }

        // Dump memory block to Hex/Binary file
        public void MemBlockToBinFile(string OutFileName, int lBound, int uBound)
        {
            // uBound is inclusive, so uBound - lBound + 1 bytes are written.
            System.IO.FileStream fs = new System.IO.FileStream(OutFileName, System.IO.FileMode.Create);
            fs.Write(MemMap, lBound, uBound - lBound + 1);
            fs.Flush();
            fs.Close();
        }
    }
}
