/*
 * Exposes typed reads and writes of VM memory to remote clients, and deriving from
 * MarshalByRefObject lets callers in another AppDomain use an instance by reference. Each getter
 * either reads the shared shadow buffer under hSyncRoot or, in direct mode, asks the subscribed
 * handler for a boxed value of the requested type, returning zero or false when the handler
 * declines. Each setter encodes its value as little-endian bytes and passes them to the write
 * event, and no code here writes to the shadow buffer. Install and InstallEx load remoting
 * settings and store any failure message in LastExceptionMessage.
 */
using System;
using System.Runtime.Remoting;
using System.IO;

namespace loOPCServerStub
{
    public class loOPCBridgeLink : MarshalByRefObject
    {
        public bool Install()
        {
            try
            {
                // Reads the remoting settings from the current AppDomain's config file. Any
                // exception is caught, its message is kept for the caller, and false is returned.
                System.Runtime.Remoting.RemotingConfiguration.Configure(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, false);
                return true;
            }
            catch (Exception ex)
            {
                ServiceInteropClass.LastExceptionMessage = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Init, Exit, Start and Stop do no work and always report success.
        /// </summary>
        public bool Init()
        {
            return true;
        }

        public bool Exit()
        {
            return true;
        }

        public bool Start()
        {
            return true; 
        }

        public bool Stop()
        {
            return true;
        }

        public bool IsRunning()
        {
            return ServiceInteropClass.CheckIsRunning();
            
        }

        public bool GetBool(UInt16 address)
        {
            object oo;
            // Mode is read on every call, so a change to it takes effect on the next read.
            if (ServiceInteropClass.Mode == ServiceInteropClassMode.sicmShadowBuffer)
            {
                lock (ServiceInteropClass.hSyncRoot)
                {
                    if (ServiceInteropClass.VMachMemory != null)
                        return (ServiceInteropClass.VMachMemory[(int)address] != 0);
                    else
                        return false;
                }
            }
            else
            {
                // A declined lookup also returns false, so the caller can't tell it apart from a
                // stored false.
                if (ServiceInteropClass.DoCallbackGetVMMemory(address, typeof(bool), out oo))
                    return (bool)oo;
                else
                    return false;
            }
        }

        public void SetBool(UInt16 address, bool val)
        {
            byte[] b = new byte[1];
            // Stores the flag as a single byte, 1 or 0, which matches the nonzero test in GetBool.
            if (val) b[0] = 1; else b[0] = 0;
            ServiceInteropClass.DoCallbackSetNewVal(address, b);
        }

        public Single GetSingle(UInt16 address)
        {
            Single r = 0;
            if (ServiceInteropClass.Mode == ServiceInteropClassMode.sicmShadowBuffer)
            {
                lock (ServiceInteropClass.hSyncRoot)
                {
                    // The seek and the read have to run as one step under the lock, because every
                    // caller shares the position of VMms. The value takes four little-endian bytes
                    // starting at address, so address must be no more than 65532 to stay inside
                    // the buffer.
                    ServiceInteropClass.VMms.Seek(address, System.IO.SeekOrigin.Begin);
                    r= ServiceInteropClass.VMBrdr.ReadSingle();
                }
            }
            else
            {
                object o;
                if (ServiceInteropClass.DoCallbackGetVMMemory(address, typeof(Single), out o))
                    r = (float)o;
            }
            return r;
        }
        
        public void SetSingle(UInt16 address, Single val)
        {
            byte[] vals;
            int i, i2;
            // hWriteRoot serialises use of the shared Helper stream and the VMHelper array.
            // Without it, two setters could overwrite each other's bytes before those bytes are
            // copied out.
            lock (ServiceInteropClass.hWriteRoot)
            {
                // Offset 16 gives Single its own slot at bytes 16 to 19, apart from Int64 at 0 to
                // 7 and double at 24 to 31.
                ServiceInteropClass.Helper.Seek(16, System.IO.SeekOrigin.Begin);
                ServiceInteropClass.HeBrwr.Write(val);
            vals = new byte[4];
            i2 = 0;
            // Copies the four encoded bytes into a new array, so later writes to VMHelper can't
            // change the data the handler receives.
            for (i = 16; i < (16 + 4); i++)
            {
                vals[i2] = ServiceInteropClass.VMHelper[i];
                i2 += 1;
            }
            }
            // The event is raised outside the lock, so a slow handler doesn't hold up other
            // setters while they encode.
            ServiceInteropClass.DoCallbackSetNewVal(address, vals);
        }
        
        public double GetDouble(UInt16 address)
        {
            double result = 0;
            if (ServiceInteropClass.Mode == ServiceInteropClassMode.sicmShadowBuffer)
            {
                lock (ServiceInteropClass.hSyncRoot)
                {
                    // Reads eight bytes from address, so address must be no more than 65528.
                    ServiceInteropClass.VMms.Seek(address, System.IO.SeekOrigin.Begin);
                    result = ServiceInteropClass.VMBrdr.ReadDouble();
                }
            }
            else
            {
                object o;
                if (ServiceInteropClass.DoCallbackGetVMMemory(address, typeof(double), out o))
                    result = (double)o;
            }
            return result;
        }
        
        public void SetDouble(UInt16 address, double val)
        {
            byte[] vals;
            int i, i2;
            lock (ServiceInteropClass.hWriteRoot)
            {
                // BinaryWriter writes the IEEE 754 double little-endian. For 1.0, bytes 24 to 31
                // become 00 00 00 00 00 00 F0 3F.
                ServiceInteropClass.Helper.Seek(24, System.IO.SeekOrigin.Begin);
                ServiceInteropClass.HeBrwr.Write(val);
            vals = new byte[8];
            i2 = 0;
            for (i = 24; i < (24 + 8); i++)
            {
                vals[i2] = ServiceInteropClass.VMHelper[i];
                i2 += 1;
            }
            }
            ServiceInteropClass.DoCallbackSetNewVal(address, vals);
        }
        
        public sbyte GetInt8(UInt16 address)
        {
            SByte result = 0;
            if (ServiceInteropClass.Mode == ServiceInteropClassMode.sicmShadowBuffer)
            {
                lock (ServiceInteropClass.hSyncRoot)
                {
                    ServiceInteropClass.VMms.Seek(address, System.IO.SeekOrigin.Begin);
                    // A single byte is read, so every UInt16 address is valid here.
                    result = ServiceInteropClass.VMBrdr.ReadSByte();
                }
            }
            else
            {
                object o;
                if (ServiceInteropClass.DoCallbackGetVMMemory(address, typeof(sbyte), out o))
                    result = (sbyte)o;
            }
            return result;
        }
        
        public void SetInt8(UInt16 address, sbyte val)
        {
            byte[] vals = new byte[1];
            // The cast keeps the two's-complement bit pattern, so -1 is sent as 255.
            vals[0] = (byte)val;
            ServiceInteropClass.DoCallbackSetNewVal(address, vals);
        }
        
        public Int16 GetInt16(UInt16 address)
        {
            Int16 result = 0;
            if (ServiceInteropClass.Mode == ServiceInteropClassMode.sicmShadowBuffer)
            {
                lock (ServiceInteropClass.hSyncRoot)
                {
                    ServiceInteropClass.VMms.Seek(address, System.IO.SeekOrigin.Begin);
                    result = ServiceInteropClass.VMBrdr.ReadInt16();
                }
            }
            else
            {
                object o;
                if (ServiceInteropClass.DoCallbackGetVMMemory(address, typeof(Int16), out o))
                    result = (Int16)o;
            }
            return result;
        }
        
        public void SetInt16(UInt16 address, Int16 val)
        {
            byte[] vals = new byte[2];
            // Writes the low byte first, which matches BinaryReader.ReadInt16 in GetInt16. For -2,
            // (byte)val is FE, and val >> 8 is an arithmetic shift that gives -1, so the bytes are
            // FE FF.
            vals[0] = (byte)(val);
            vals[1] = (byte)(val >> 8);
            ServiceInteropClass.DoCallbackSetNewVal(address, vals);
        }
        
        public Int32 GetInt32(UInt16 address)
        {
            Int32 result = 0;
            if (ServiceInteropClass.Mode == ServiceInteropClassMode.sicmShadowBuffer)
            {
                lock (ServiceInteropClass.hSyncRoot)
                {
                    ServiceInteropClass.VMms.Seek(address, System.IO.SeekOrigin.Begin);
                    result = ServiceInteropClass.VMBrdr.ReadInt32();
                }
            }
            else
            {
                object o;
                if (ServiceInteropClass.DoCallbackGetVMMemory(address, typeof(Int32), out o))
                    result = (Int32)o;
            }
            return result;
        }
        
        public void SetInt32(UInt16 address, Int32 val)
        {
            byte[] vals = new byte[4];
            // Shifting out each byte from low to high turns 258 into 02 01 00 00.
            vals[0] = (byte)(val);
            vals[1] = (byte)(val >> 8);
            vals[2] = (byte)(val >> 16);
            vals[3] = (byte)(val >> 24);
            ServiceInteropClass.DoCallbackSetNewVal(address, vals);
        }
        
        public Int64 GetInt64(UInt16 address)
        {
            Int64 result = 0;
            if (ServiceInteropClass.Mode == ServiceInteropClassMode.sicmShadowBuffer)
            {
                lock (ServiceInteropClass.hSyncRoot)
                {
                    ServiceInteropClass.VMms.Seek(address, System.IO.SeekOrigin.Begin);
                    result = ServiceInteropClass.VMBrdr.ReadInt64();
                }
            }
            else
            {
                object o;
                if (ServiceInteropClass.DoCallbackGetVMMemory(address, typeof(Int64), out o))
                    result = (Int64)o;
            }
            return result;
        }
        
        public void SetInt64(UInt16 address, Int64 val)
        {
            byte[] vals = new byte[8];
            lock (ServiceInteropClass.hWriteRoot)
            {
            // Int64 uses the scratch slot at offset 0, and the copy below reads the same eight
            // bytes.
            ServiceInteropClass.Helper.Seek(0, System.IO.SeekOrigin.Begin);
            ServiceInteropClass.HeBrwr.Write(val);
            for (int i = 0; i < 8; i++)
            {
                vals[i] = ServiceInteropClass.VMHelper[i];
            }
            }
            ServiceInteropClass.DoCallbackSetNewVal(address, vals);
        }
        
        public bool Remove()
        {
            // Does no work and always returns true.
            return true;
        }

        public bool InstallEx(bool UseDefaultFile, string NewConfFile)
        {
            if (UseDefaultFile)
            {
                // With UseDefaultFile set, the AppDomain's own config file is loaded through
                // Install. Otherwise NewConfFile is loaded, and a failure is stored and returns
                // false in the same way.
                return this.Install();
            }
            else
            {
                try
                {
                    RemotingConfiguration.Configure(NewConfFile, false);
                    return true;
                }
                catch (Exception ex)
                {
                    ServiceInteropClass.LastExceptionMessage = ex.Message;
                    return false;
                }
            }
        }

        
    }
}
