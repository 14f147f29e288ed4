/*
 * Sends raw commands to a CD-ROM or removable drive through Win32 DeviceIoControl, mostly as SCSI
 * command blocks passed with the pass-through direct control code, and also sends volume lock,
 * unlock and dismount requests. Each command method opens its own handle through Open and fills a
 * SCSI_PASS_THROUGH_DIRECT structure. It writes that structure into an unmanaged block with a
 * 24-byte sense area after it, and, when data moves, points the structure at a pinned managed
 * array. After the call it takes the SCSI status from byte 2 of the returned block, and three
 * sense bytes when that status is nonzero; reading commands copy the pinned data into the caller's
 * array only on good status. Most results go back through ref parameters, and a failed
 * DeviceIoControl is only printed to the console, leaving status at 0xFF. Two static handle fields
 * carry state between calls: one set by open_drive and disposed by close_drive, and one kept by
 * LockVolume for UnLockVolume.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.IO;
using Microsoft.Win32.SafeHandles;

namespace zalvoRio
{
    /// <summary>
    /// Static extension class, so its two static handle fields are shared by every caller and every
    /// thread in the process; the command methods themselves keep no state between calls.
    /// </summary>
    internal static class DriveInfoEjectLoadExtensions
    {
        /// <summary>
        /// Holds the control-code building blocks and the DeviceIoControl import; its static
        /// readonly codes are computed by CTL_CODE once, when the nested class is first touched.
        /// </summary>
        private static class IOControl
        {
            /// <summary>
            /// Bytes reserved after the structure for sense data. Every command sizes its unmanaged
            /// block as structure size plus this value, and also assigns it to the byte-sized
            /// SenseInfoLength field as a constant, so it has to stay at or below 255 to compile.
            /// </summary>
            public const uint SenseInfoLength = 24;
            /// <summary>
            /// Required-access values occupy bits 14 and 15 of a control code; FILE_READ_ACCESS |
            /// FILE_WRITE_ACCESS = 3 is what the pass-through code is built with.
            /// </summary>
            public const uint FILE_ANY_ACCESS = 0x0000;
            public const uint FILE_SPECIAL_ACCESS = FILE_ANY_ACCESS;
            public const uint FILE_READ_ACCESS = 0x0001;
            public const uint FILE_WRITE_ACCESS = 0x0002;

            /// <summary>
            /// Values for the DataIn byte: 0 sends the DataBuffer contents to the device, 1 fills
            /// DataBuffer from the device, 2 is used here for commands with no data phase (the
            /// unit-ready and medium-removal commands).
            /// </summary>
            public const byte SCSI_IOCTL_DATA_OUT = 0;
            public const byte SCSI_IOCTL_DATA_IN = 1;
            public const byte SCSI_IOCTL_DATA_UNSPECIFIED = 2;

            /// <summary>
            /// Transfer-method values fill the low two bits of a control code; every code computed
            /// below uses METHOD_BUFFERED, which is 0.
            /// </summary>
            public const uint METHOD_BUFFERED = 0x0;
            public const uint METHOD_IN_DIRECT = 0x1;
            public const uint METHOD_OUT_DIRECT = 0x2;
            public const uint METHOD_NEITHER = 0x3;

            /// <summary>
            /// Device-type values go into bits 16 and up of a control code and act as the base for
            /// each code family below.
            /// </summary>
            public const uint FILE_DEVICE_CONTROLLER = 0x00000004;
            public const uint FILE_DEVICE_FILE_SYSTEM = 0x00000009;
            public const uint FILE_DEVICE_MASS_STORAGE = 0x0000002d;

            /// <summary>
            /// SetLastError = true lets callers read the failure code with
            /// Marshal.GetLastWin32Error after a false return, provided no other SetLastError call
            /// runs in between.
            /// </summary>
            [DllImport("kernel32", SetLastError = true)]
            public static extern bool DeviceIoControl(
                IntPtr hDevice,
                uint dwIoControlCode,
                IntPtr lpInBuffer,
                uint nInBufferSize,
                IntPtr lpOutBuffer,
                uint nOutBufferSize,
                out uint lpBytesReturned,
                IntPtr lpOverlapped);


            /// <summary>
            /// Packs a control code: device type shifted left 16, access left 14, function left 2,
            /// method in bits 0–1. Example: FSCTL_LOCK_VOLUME = (9 &lt;&lt; 16) | (0 &lt;&lt; 14) |
            /// (6 &lt;&lt; 2) | 0 = 0x90000 | 0x18 = 0x90018.
            /// </summary>
            private static uint CTL_CODE(uint t, uint f, uint m, uint a)
            {
                return ((t) << 16) | ((a) << 14) | ((f) << 2) | (m);
            }

            /// <summary>
            /// Sends a control code that takes no input or output buffer and returns
            /// DeviceIoControl's result unchanged; the byte count is discarded and, on false, the
            /// caller must fetch the Win32 error itself.
            /// </summary>
            public static bool IOCtl(IntPtr hDevice, uint dwIoControlCode)
            {
                uint cbBytesReturned;
                return DeviceIoControl(hDevice, dwIoControlCode,
                    IntPtr.Zero, 0, IntPtr.Zero, 0,
                    out cbBytesReturned, IntPtr.Zero);
            }

            /// <summary>
            /// Static readonly fields initialize in textual order, so each base must stay declared
            /// above the codes that use it; moved below them, it would still be 0 when CTL_CODE
            /// runs.
            /// </summary>
            public static readonly uint IOCTL_SCSI_BASE = FILE_DEVICE_CONTROLLER;
            /// <summary>
            /// Evaluates to (4 &lt;&lt; 16) | (3 &lt;&lt; 14) | (0x405 &lt;&lt; 2) | 0 = 0x40000 |
            /// 0xC000 | 0x1014 = 0x4D014, the code each pass-through command in this class sends.
            /// </summary>
            public static readonly uint IOCTL_SCSI_PASS_THROUGH_DIRECT = CTL_CODE(IOCTL_SCSI_BASE, 0x0405, METHOD_BUFFERED,
                    FILE_READ_ACCESS | FILE_WRITE_ACCESS);


            public static readonly uint FSCTL_BASE = FILE_DEVICE_FILE_SYSTEM;
            /// <summary>
            /// Lock, unlock and dismount differ only in function number 6, 7 and 8, giving 0x90018,
            /// 0x9001C and 0x90020 with file-system type 9, buffered method and any-access.
            /// </summary>
            public static readonly uint FSCTL_LOCK_VOLUME = CTL_CODE(FSCTL_BASE, 6, METHOD_BUFFERED, FILE_ANY_ACCESS);
            public static readonly uint FSCTL_UNLOCK_VOLUME = CTL_CODE(FSCTL_BASE, 7, METHOD_BUFFERED, FILE_ANY_ACCESS);
            public static readonly uint FSCTL_DISMOUNT_VOLUME = CTL_CODE(FSCTL_BASE, 8, METHOD_BUFFERED, FILE_ANY_ACCESS);


            public static readonly uint IOCTL_STORAGE_BASE = FILE_DEVICE_MASS_STORAGE;
            /// <summary>
            /// With mass-storage type 0x2D and read access, the base is 0x2D0000 | 0x4000 =
            /// 0x2D4000; functions 0x200–0x203 shifted left 2 add 0x800, 0x804, 0x808 and 0x80C for
            /// check-verify, media-removal, eject and load.
            /// </summary>
            public static readonly uint IOCTL_STORAGE_CHECK_VERIFY = CTL_CODE(IOCTL_STORAGE_BASE, 0x0200, METHOD_BUFFERED, FILE_READ_ACCESS);
            public static readonly uint IOCTL_STORAGE_MEDIA_REMOVAL = CTL_CODE(IOCTL_STORAGE_BASE, 0x0201, METHOD_BUFFERED, FILE_READ_ACCESS);
            public static readonly uint IOCTL_STORAGE_EJECT_MEDIA = CTL_CODE(IOCTL_STORAGE_BASE, 0x0202, METHOD_BUFFERED, FILE_READ_ACCESS);
            public static readonly uint IOCTL_STORAGE_LOAD_MEDIA = CTL_CODE(IOCTL_STORAGE_BASE, 0x0203, METHOD_BUFFERED, FILE_READ_ACCESS);
        }

        /// <summary>
        /// To activate SCSI Pass Through, DIRECT for SDDevice
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct SCSI_PASS_THROUGH_DIRECT
        {
            /// <summary>
            /// Set to Marshal.SizeOf of this structure: under Pack = 8 that is 56 bytes with 8-byte
            /// pointers (DataBuffer aligned to offset 24, Cdb at 36, padded to 56) and 44 with
            /// 4-byte pointers. Reordering or resizing fields changes what the driver reads.
            /// </summary>
            public Int16 Length;
            /// <summary>
            /// Sits at byte offset 2 of the marshaled block, which is why the command methods read
            /// outputByte[2] after the call to get the device's status.
            /// </summary>
            public Byte ScsiStatus;
            public Byte PathId;
            public Byte TargetId;
            public Byte Lun;
            /// <summary>
            /// Tells the driver how many of the 16 Cdb bytes form the command; the methods here use
            /// 6, 10 or 12.
            /// </summary>
            public Byte CdbLength;
            public Byte SenseInfoLength;
            /// <summary>
            /// Holds one of the SCSI_IOCTL_DATA_* values from IOControl and decides whether
            /// DataBuffer is read from or written to.
            /// </summary>
            public Byte DataIn;
            /// <summary>
            /// Size in bytes of the buffer at DataBuffer; the reading methods reuse it as the
            /// length of the copy back into the caller's array, so it must not exceed that array's
            /// length.
            /// </summary>
            public Int32 DataTransferLength;
            /// <summary>
            /// Timeout in seconds handed to the driver; reads here use 30 and the larger writes
            /// 600.
            /// </summary>
            public Int32 TimeOutValue;
            /// <summary>
            /// Address of the data buffer, taken from a pinned GCHandle so the garbage collector
            /// cannot move the array while the driver transfers into or out of it.
            /// </summary>
            public IntPtr DataBuffer;
            /// <summary>
            /// Offset from the start of the structure to the sense area; the methods set it to the
            /// structure size so the 24 sense bytes sit right after the structure in the same
            /// unmanaged block.
            /// </summary>
            public UInt32 SenseInfoOffset;
            /// <summary>
            /// Marshaled inline as exactly 16 bytes; each method creates a new 16-byte array before
            /// filling it, and unused trailing bytes stay zero.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public Byte[] Cdb;
        };


        /// <summary>
        /// CreateFile's failure return is -1 as a pointer, not zero, so Open compares against this
        /// value.
        /// </summary>
        private static readonly IntPtr INVALID_HANDLE_VALUE = new System.IntPtr(-1);
        /// <summary>
        /// Win32 access bits; GENERIC_READ | GENERIC_WRITE = 0xC0000000 is what Open ends up
        /// requesting.
        /// </summary>
        private const uint GENERIC_READ = 0x80000000;
        private const uint GENERIC_WRITE = 0x40000000;
        /// <summary>
        /// Both share flags together let other open handles on the volume stay usable while these
        /// commands hold their own.
        /// </summary>
        private const uint FILE_SHARE_READ = 0x00000001;
        private const uint FILE_SHARE_WRITE = 0x00000002;
        /// <summary>
        /// Creation disposition 3 opens the device only if it already exists and never creates
        /// anything.
        /// </summary>
        private const uint OPEN_EXISTING = 3;

        private const int EXIT_SUCCESS = 0;

        /// <summary>
        /// Handle to map an arbitrary LUN.
        /// </summary>
        public static SafeFileHandle volume;

        /// <summary>
        /// Handle that holds the lock taken by LockVolume; UnLockVolume unlocks and closes it.
        /// </summary>
        private static SafeFileHandle lockedVolume;


        /// <summary>
        /// Close handle and release used resources.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CloseHandle(SafeFileHandle hObject);

        /// <summary>
        /// Opening device with file path name
        /// </summary>
        [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern IntPtr CreateFile
        (
            string lpFIleName,
            uint dwDesiredAccess,
            uint dwShareMode,
            IntPtr lpSecurityAttributes,
            uint dwCreationDisposition,
            uint dwFlagsAndAttributes,
            IntPtr hTemplateFile
        );


        /// <summary>
        /// Opens the drive read/write through Open and keeps the handle in the static volume field
        /// until close_drive disposes it; exceptions from Open propagate and leave the field
        /// unchanged.
        /// </summary>
        public static void open_drive(this DriveInfo drive)
        {
            volume = Open(drive, true);
        }

        /// <summary>
        /// Disposes the handle that open_drive stored; if open_drive never ran, volume is null and
        /// this throws NullReferenceException. The field still references the disposed handle
        /// afterwards.
        /// </summary>
        public static void close_drive(this DriveInfo drive)
        {
            volume.Dispose();
        }

        /// <summary>
        /// Check and open device. 
        /// </summary>
        private static SafeFileHandle Open(System.IO.DriveInfo drive, bool accessWrite)
        {
            // accessFlags is assigned only in the two accepted branches; any other drive type
            // throws before CreateFile is reached.
            uint accessFlags;

            // An optical drive starts with read access only.
            if (drive.DriveType == System.IO.DriveType.CDRom)
            {
                accessFlags = DriveInfoEjectLoadExtensions.GENERIC_READ;
            }
            else if (drive.DriveType == System.IO.DriveType.Removable)
            {
                // A removable drive starts with read and write access.
                accessFlags = DriveInfoEjectLoadExtensions.GENERIC_READ | DriveInfoEjectLoadExtensions.GENERIC_WRITE;
            }
            else
            {
                // Fixed, network, RAM and unknown drive types all land here, so none of the
                // command methods can be used on them.
                throw new System.NotSupportedException("Invalid Device Type");
            }


            // Every caller in this class passes true, so a CD-ROM also ends up requesting
            // GENERIC_READ | GENERIC_WRITE = 0xC0000000.
            if (accessWrite)
            {
                accessFlags |= DriveInfoEjectLoadExtensions.GENERIC_WRITE;
            }

            /// <summary>
            /// CreateFile to get handle for accessing Drive data
            /// </summary>
            IntPtr fHandle = (CreateFile(string.Format(@"\\.\{0}:", drive.Name[0]), accessFlags, DriveInfoEjectLoadExtensions.FILE_SHARE_READ | DriveInfoEjectLoadExtensions.FILE_SHARE_WRITE, 
                                            IntPtr.Zero, DriveInfoEjectLoadExtensions.OPEN_EXISTING, 0, IntPtr.Zero));

            // Failure is detected by the -1 value; the last Win32 error is read straight away and
            // wrapped in a Win32Exception, so callers never receive an invalid handle.
            if (fHandle == DriveInfoEjectLoadExtensions.INVALID_HANDLE_VALUE)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            // ownsHandle = true makes disposing the SafeFileHandle close the native handle, which
            // the using blocks and finally clauses below rely on to release the drive.
            return new SafeFileHandle(fHandle, true);
        }



        /// <summary>
        /// Writes the first CdbLength bytes of the command in lowercase hex, right-aligned in two
        /// columns: 0x12 prints as "12" and 0x0A as " a". A CdbLength above 16 indexes past the
        /// 16-byte Cdb array and throws IndexOutOfRangeException.
        /// </summary>
        public static void PrintYourCommand(SCSI_PASS_THROUGH_DIRECT sptd)
        {
            Console.WriteLine("\nYour command");
            for (int j = 0; j < sptd.CdbLength; j++)
            {
                Console.Write(String.Format("{0,2:x} ", sptd.Cdb[j]));
            }
        }


        /// <summary>
        ///  Print SPTD struct as hex
        /// </summary>
        public static void PrintSPTDStruct(byte[] SPTDStruct, int size)
        {
            Console.WriteLine("\nSCSI Pass Through Direct struct");
            // For each of the size indexes it writes a line break, plus a "- " marker when i + 1
            // is a multiple of 8 but not of 16, that is after indexes 7, 23, 39 and so on.
            for (int i = 0; i < size; i++)
            {
                Console.Write(Environment.NewLine);
                if (((i + 1) % 8 == 0) && ((i + 1) % 16 != 0))
                {
                    Console.Write("- ");
                }
            }
        }

        /// <summary>
        /// Copies DataTransferLength bytes from the unmanaged address in DataBuffer, echoes them as
        /// hex and returns them in a new array. DataBuffer must still point at live memory of that
        /// length, so with a pinned array it has to run before the GCHandle is freed.
        /// </summary>
        public static byte[] PrintDataBuffer(SCSI_PASS_THROUGH_DIRECT sptd)
        {
            Console.WriteLine("\nDataBuffer");
            byte[] returnByte = new byte[sptd.DataTransferLength];
            byte[] DataBufferByte = new byte[sptd.DataTransferLength];
            // A DataTransferLength of zero gives an empty array and prints only the heading.
            Marshal.Copy(sptd.DataBuffer, DataBufferByte, 0, sptd.DataTransferLength);
            for (int i = 0; i < sptd.DataTransferLength; i++)
            {
                Console.Write(String.Format("{0,2:x} ", DataBufferByte[i]));
                returnByte[i] = DataBufferByte[i];
                // Sixteen bytes per line: index 15, 31 and so on end a line.
                if ((i + 1) % 16 == 0)
                {
                    Console.Write(Environment.NewLine);
                }
                // The "- " separator splits each line into two groups of eight: after index 7, (7
                // + 1) % 8 == 0 and (7 + 1) % 16 != 0.
                if (((i + 1) % 8 == 0) && ((i + 1) % 16 != 0))
                {
                    Console.Write("- ");
                }
            }
            return returnByte;
        }

        /// <summary>
        /// Zeroes the indexes from size up to inputSize − 1, the sense tail that follows the
        /// structure in the byte image; if size is not below inputSize the loop does nothing.
        /// </summary>
        public static void ClearSenseInfo(byte[] SPTDStruct, int size, int inputSize)
        {
            for (int i = size; i < inputSize; i++)
            {
                // Clear the SenseInfo from the device
                SPTDStruct[i] = 0x00;
            }
        }

        /// <summary>
        /// Prints the sense tail with breaks keyed to i + 5, so the layout depends on size: with
        /// size 56, line breaks follow indexes 59, 67 and 75 and a double space follows 63, 71 and
        /// 79, leaving four bytes on the first line.
        /// </summary>
        public static void PrintSenseInfo(byte[] SPTDStruct, int size, int inputSize)
        {
            Console.WriteLine("\nSenseInfo");
            for (int i = size; i < inputSize; i++)
            {
                Console.Write(String.Format("{0,2:x} ", SPTDStruct[i]));
                if ((i + 5) % 8 == 0)
                {
                    Console.Write(Environment.NewLine);
                }
                if (((i + 5) % 4 == 0) && ((i + 5) % 8 != 0))
                {
                    Console.Write("  ");
                }
            }
        }

        /// <summary>
        /// Sends a six-byte command with opcode 0x00 and no data phase, then reports the SCSI
        /// status and three sense bytes. status starts at 0xFF and sensekey[0..2] at zero, so a
        /// failed DeviceIoControl leaves those values; sensekey needs at least three elements.
        /// </summary>
        public static void TEST_UNIT_READY(this DriveInfo drive, ref byte status, ref byte[] sensekey)
        {
            /// <summary>
            /// Open drive
            /// </summary>
            using (SafeFileHandle fileHandle = Open(drive, true))
            {
                /// <summary>
                /// Initializing Inquiry buffer
                /// </summary>
                status = 0xFF;
                // Unlike the other commands, this one clears the three sense bytes up front, so a
                // good status returns zeros rather than whatever the caller passed in.
                sensekey[0] = sensekey[1] = sensekey[2] = 0x00;

                /// <summary>
                /// Initializing SCSI Pass Through structure
                /// </summary>
                uint length = 0;
                SCSI_PASS_THROUGH_DIRECT sptd = new SCSI_PASS_THROUGH_DIRECT();
                // The array must exist before StructureToPtr, because the marshaler writes it
                // inline as the 16 Cdb bytes.
                sptd.Cdb = new byte[16]; // new variable

                // Gives the marshaled structure size, 56 with 8-byte pointers or 44 with 4-byte
                // pointers; it is both the Length field and the offset of the sense area.
                int size = Marshal.SizeOf(typeof(SCSI_PASS_THROUGH_DIRECT));
                // Unmanaged block size: structure plus 24 sense bytes, for example 56 + 24 = 80.
                int inputSize = size + (int)DriveInfoEjectLoadExtensions.IOControl.SenseInfoLength;

                sptd.Length = (short)size;
                sptd.PathId = 0;
                sptd.TargetId = 0;
                sptd.Lun = 0;
                // Six-byte command; only byte 0 is set below and bytes 1–5 stay zero from the new
                // array.
                sptd.CdbLength = 6;
 
                // No data phase: DataTransferLength and DataBuffer keep their default zero values
                // from new SCSI_PASS_THROUGH_DIRECT().
                sptd.DataIn = DriveInfoEjectLoadExtensions.IOControl.SCSI_IOCTL_DATA_UNSPECIFIED;
                sptd.TimeOutValue = 30;
                // Sense data is placed right after the structure in the same block, at offset
                // size.
                sptd.SenseInfoOffset = (uint)size;
                sptd.SenseInfoLength = (int)DriveInfoEjectLoadExtensions.IOControl.SenseInfoLength;

                // Opcode 0x00 with all other bytes zero forms the whole TEST UNIT READY command.
                sptd.Cdb[0] = 0x00;

                /// <summary>
                /// Initializing output buffer for device
                /// </summary>
                IntPtr p = Marshal.AllocHGlobal(inputSize);
                // Writes only the first size bytes; fDeleteOld is false because the block is
                // freshly allocated and holds no earlier structure to release. The 24 bytes after
                // it are left as AllocHGlobal returned them.
                Marshal.StructureToPtr(sptd, p, false);

                /// <summary>
                ///  Copying In/Out buffer for device input/output
                /// </summary>
                byte[] inputByte = new byte[inputSize];
                // AllocHGlobal does not clear memory, so the block is copied into a managed array
                // where the sense tail can be zeroed.
                Marshal.Copy(p, inputByte, 0, inputSize);

                /// <summary>
                /// Clear SenseInfo
                /// </summary>
                ClearSenseInfo(inputByte, size, inputSize);
                // Writes the whole image back, so the driver starts from a zeroed sense area and
                // the sense bytes read later cannot be left over from earlier memory contents.
                Marshal.Copy(inputByte, 0, p, inputSize);

                /// <summary>
                /// Send out SCSI command
                /// </summary>
                bool status1 = DriveInfoEjectLoadExtensions.IOControl.DeviceIoControl(
                   fileHandle.DangerousGetHandle(),
                   DriveInfoEjectLoadExtensions.IOControl.IOCTL_SCSI_PASS_THROUGH_DIRECT,
                   p, (uint)inputSize, p, (uint)inputSize,
                   out length, IntPtr.Zero);


                /// <summary>
                ///  Copying output buffer from device
                /// </summary>
                byte[] outputByte = new byte[inputSize];
                // The same block p serves as input and output: the driver writes ScsiStatus and
                // any sense data back into it, and this snapshot is taken before p is freed.
                Marshal.Copy(p, outputByte, 0, inputSize);

                /// <summary>
                /// Print result buffer
                /// </summary>
                if (!status1)
                {
                    // The Win32 error is read right after the failed call; it is only printed,
                    // status stays 0xFF and sensekey stays zero.
                    int errno = Marshal.GetLastWin32Error();
                    Console.Write("{0} ", errno);
                }
                else
                {
                    // Byte 2 of the returned block is the ScsiStatus field; 0 means good status,
                    // any other value leads to the sense bytes being read.
                    status = outputByte[2];
                    if (status > 0)
                    {
                        // Fixed-format sense data keeps the sense key in the low four bits of byte
                        // 2 and the additional sense code and qualifier in bytes 12 and 13; the
                        // whole of byte 2 is copied, upper bits included.
                        sensekey[0] = outputByte[size + 2];
                        sensekey[1] = outputByte[size + 12];
                        sensekey[2] = outputByte[size + 13];
                    }
                }

                /// <summary>
                /// Releasing used variables
                /// </summary>
                Marshal.FreeHGlobal(p);
            }

        }


        /// <summary>
        /// Sends a 12-byte vendor command (opcode 0xEF) that reads outdata.Length bytes into a
        /// pinned scratch array, then copies them to outdata on good status. Only the low 32 bits
        /// of addr are sent, so 0x1_0000_0005 targets the same address as 5.
        /// </summary>
        public static void readSector(this DriveInfo drive, ref byte status, ref byte[] outdata, ref byte[] sensekey, long addr)
        {

            /// <summary>
            /// Open drive
            /// </summary>
            using (SafeFileHandle fileHandle = Open(drive, true))
            {
                /// <summary>
                /// Initializing Inquiry buffer
                /// </summary>
                int size1 = outdata.Length;
                // The device reads into this scratch array, not into outdata; outdata is touched
                // only by the final copy, so it keeps its old contents on any failure.
                byte[] outputByte1 = new byte[size1];
                // Pinned so the address stored in DataBuffer stays valid while the driver writes
                // to it; the handle has to be freed at the end or the array stays pinned.
                GCHandle gchOp1 = GCHandle.Alloc(outputByte1, GCHandleType.Pinned);

                /// <summary>
                /// Initializing SCSI Pass Through structure
                /// </summary>
                uint length = 0;
                SCSI_PASS_THROUGH_DIRECT sptd = new SCSI_PASS_THROUGH_DIRECT();
                sptd.Cdb = new byte[16]; // new variable

                int size = Marshal.SizeOf(typeof(SCSI_PASS_THROUGH_DIRECT));
                int inputSize = size + (int)DriveInfoEjectLoadExtensions.IOControl.SenseInfoLength;

                sptd.Length = (short)size;
                sptd.PathId = 0;
                sptd.TargetId = 0;
                sptd.Lun = 0;
                // Twelve command bytes are sent; bytes 12–15 of the Cdb array are ignored by the
                // driver.
                sptd.CdbLength = 12;
                sptd.DataIn = DriveInfoEjectLoadExtensions.IOControl.SCSI_IOCTL_DATA_IN;
                // The byte count comes from outdata.Length and is not derived from the count bytes
                // written into the command below.
                sptd.DataTransferLength = size1;
                sptd.SenseInfoOffset = (uint)size;
                sptd.SenseInfoLength = (int)DriveInfoEjectLoadExtensions.IOControl.SenseInfoLength;
                sptd.TimeOutValue = 30;
                sptd.DataBuffer = gchOp1.AddrOfPinnedObject();
                // Bytes 0–2 and 7–11 are fixed values; only bytes 3–6 vary, carrying addr.
                sptd.Cdb[0] = 0xEF;
                sptd.Cdb[1] = 0x00;     //XXX(7-5),XXX(4-1),HM_DATA(0)
                sptd.Cdb[2] = 0x11;     //Feature(9)
                // addr is written big-endian over bytes 3–6: for addr = 0x00012345 they become 00
                // 01 23 45.
                sptd.Cdb[3] = (byte)((addr >> 24) & 0xff);
                sptd.Cdb[4] = (byte)((addr >> 16) & 0xff);
                sptd.Cdb[5] = (byte)((addr >> 8) & 0xff);
                sptd.Cdb[6] = (byte)(addr & 0xff);
                sptd.Cdb[7] = 0x00;     //Count(10)
                sptd.Cdb[8] = 0x02;     //Count(9)
                sptd.Cdb[9] = 0x00;     //Device
                sptd.Cdb[10] = 0x48;    //Command
                sptd.Cdb[11] = 0x00;    //Control

                /// <summary>
                /// Initializing output buffer for device
                /// </summary>
                IntPtr p = Marshal.AllocHGlobal(inputSize);
                // Only the structure is written; the sense tail of this block is not cleared, so
                // its contents are only meaningful when the device reports a nonzero status.
                Marshal.StructureToPtr(sptd, p, false);

                /// <summary>
                /// Send out SCSI command
                /// </summary>
                bool status1 = DriveInfoEjectLoadExtensions.IOControl.DeviceIoControl(
                   fileHandle.DangerousGetHandle(),
                   DriveInfoEjectLoadExtensions.IOControl.IOCTL_SCSI_PASS_THROUGH_DIRECT,
                   p, (uint)inputSize, p, (uint)inputSize,
                   out length, IntPtr.Zero);

                /// <summary>
                ///  Copying output buffer from device
                /// </summary>
                byte[] outputByte = new byte[inputSize];
                // Snapshot of the structure and sense area as the driver left them; the data
                // itself went straight into the pinned array, not through p.
                Marshal.Copy(p, outputByte, 0, inputSize);

                /// <summary>
                /// Print result buffer
                /// </summary>
                status = 0xFF;
                // On failure the error is printed and status stays 0xFF; neither sensekey nor
                // outdata is changed.
                if (!status1)
                {
                    int errno = Marshal.GetLastWin32Error();
                    Console.Write("{0} ", errno);
                }
                else
                {
                    status = outputByte[2];
                    // sensekey is written only on a nonzero status; on good status it keeps
                    // whatever the caller passed in.
                    if (status > 0)
                    {
                        sensekey[0] = outputByte[size + 2];
                        sensekey[1] = outputByte[size + 12];
                        sensekey[2] = outputByte[size + 13];
                    }
                    else
                    {
                        // Copies from the pinned scratch array while gchOp1 is still allocated;
                        // after Free the address in DataBuffer would no longer be guaranteed to
                        // point at that array.
                        Marshal.Copy(sptd.DataBuffer, outdata, 0, sptd.DataTransferLength);
                    }
                }

                /// <summary>
                /// Releasing used variables
                /// </summary>
                Marshal.FreeHGlobal(p);
                // Freed last, after both the device call and the copy have used the pinned
                // address.
                gchOp1.Free();
            }

        }


        /// <summary>
        /// Sends the caller's buffer with the same 0xEF command layout as readSector, but byte 2 is
        /// 0x18 and byte 10 is 0x40 where readSector uses 0x11 and 0x48, the data direction is
        /// outbound and the timeout is 600 instead of 30.
        /// </summary>
        public static void writeSector(this DriveInfo drive, ref byte status, ref byte[] buffer, ref byte[] sensekey, long addr)
        {
            /// <summary>
            /// Open drive
            /// </summary>
            using (SafeFileHandle fileHandle = Open(drive, true))
            {
                /// <summary>
                /// Initializing Inquiry buffer
                /// </summary>
                int size1 = buffer.Length;
                // The caller's own array is pinned, with no copy, so its length alone sets the
                // transfer size and it must not be changed while the call runs.
                GCHandle gchOp1 = GCHandle.Alloc(buffer, GCHandleType.Pinned);

                /// <summary>
                /// Initializing SCSI Pass Through structure
                /// </summary>
                uint length = 0;
                SCSI_PASS_THROUGH_DIRECT sptd = new SCSI_PASS_THROUGH_DIRECT();
                sptd.Cdb = new byte[16]; // new variable

                int size = Marshal.SizeOf(typeof(SCSI_PASS_THROUGH_DIRECT));
                int inputSize = size + (int)DriveInfoEjectLoadExtensions.IOControl.SenseInfoLength;

                sptd.Length = (short)size;
                sptd.PathId = 0;
                sptd.TargetId = 0;
                sptd.Lun = 0;
                sptd.CdbLength = 12;
                // Outbound transfer: the driver reads from DataBuffer and sends those bytes to the
                // device.
                sptd.DataIn = DriveInfoEjectLoadExtensions.IOControl.SCSI_IOCTL_DATA_OUT;
                sptd.DataTransferLength = size1;
                sptd.SenseInfoOffset = (uint)size;
                sptd.SenseInfoLength = (int)DriveInfoEjectLoadExtensions.IOControl.SenseInfoLength;
                // Twenty times the 30 used by the reading commands, giving the write more time
                // before the driver gives up.
                sptd.TimeOutValue = 600;
                sptd.DataBuffer = gchOp1.AddrOfPinnedObject();
                sptd.Cdb[0] = 0xEF;
                sptd.Cdb[1] = 0x00;     //XXX(7-5),XXX(4-1),HM_DATA(0)
                sptd.Cdb[2] = 0x18;     //Feature(9)
                // Same big-endian split as readSector, bytes 3–6 from the low 32 bits of addr.
                sptd.Cdb[3] = (byte)((addr >> 24) & 0xff);
                sptd.Cdb[4] = (byte)((addr >> 16) & 0xff);
                sptd.Cdb[5] = (byte)((addr >> 8) & 0xff);
                sptd.Cdb[6] = (byte)(addr & 0xff);
                sptd.Cdb[7] = 0x00;     //Count(10)
                sptd.Cdb[8] = 0x02;     //Count(9)
                sptd.Cdb[9] = 0x00;     //Device
                sptd.Cdb[10] = 0x40;    //Command
                sptd.Cdb[11] = 0x00;    //Control

                /// <summary>
                /// Initializing output buffer for device
                /// </summary>
                IntPtr p = Marshal.AllocHGlobal(inputSize);
                Marshal.StructureToPtr(sptd, p, false);

                /// <summary>
                /// Send out SCSI command
                /// </summary>
                bool status1 = DriveInfoEjectLoadExtensions.IOControl.DeviceIoControl(
                   fileHandle.DangerousGetHandle(),
                   DriveInfoEjectLoadExtensions.IOControl.IOCTL_SCSI_PASS_THROUGH_DIRECT,
                   p, (uint)inputSize, p, (uint)inputSize,
                   out length, IntPtr.Zero);

                /// <summary>
                ///  Copying output buffer from device
                /// </summary>
                byte[] outputByte = new byte[inputSize];
                // Only the status and sense bytes matter here; a write brings no data back.
                Marshal.Copy(p, outputByte, 0, inputSize);

                /// <summary>
                /// Print result buffer
                /// </summary>
                status = 0xFF;
                // On failure status stays 0xFF and sensekey is untouched, so callers must check
                // status before trusting sensekey.
                if (!status1)
                {
                    int errno = Marshal.GetLastWin32Error();
                    Console.Write("{0} ", errno);
                }
                else
                {
                    // A nonzero ScsiStatus fills sensekey from the sense area; zero leaves
                    // sensekey as the caller passed it.
                    status = outputByte[2];
                    if (status > 0)
                    {
                        sensekey[0] = outputByte[size + 2];
                        sensekey[1] = outputByte[size + 12];
                        sensekey[2] = outputByte[size + 13];
                    }
                }

                /// <summary>
                /// Releasing used variables
                /// </summary>
                Marshal.FreeHGlobal(p);
                // Unpins the caller's array after the transfer; the array itself is not changed by
                // this method.
                gchOp1.Free();
            }
        }

        /// <summary>
        /// Sends ten-byte vendor command 0xEA with byte 1 = 0x21 and byte 8 = 0x02, reading
        /// outdata.Length bytes into a pinned scratch array that is copied to outdata only on good
        /// status; the overload with is4K differs only in byte 8.
        /// </summary>
        public static void readHidden(this DriveInfo drive, ref byte status, ref byte[] outdata, ref byte[] sensekey)
        {

            /// <summary>
            /// Open drive
            /// </summary>
            using (SafeFileHandle fileHandle = Open(drive, true))
            {
                /// <summary>
                /// Initializing Inquiry buffer
                /// </summary>
                int size1 = outdata.Length;
                // Scratch array sized to outdata; the reply lands here first, so outdata is
                // untouched when the command fails.
                byte[] outputByte1 = new byte[size1];
                GCHandle gchOp1 = GCHandle.Alloc(outputByte1, GCHandleType.Pinned);

                /// <summary>
                /// Initializing SCSI Pass Through structure
                /// </summary>
                uint length = 0;
                SCSI_PASS_THROUGH_DIRECT sptd = new SCSI_PASS_THROUGH_DIRECT();
                sptd.Cdb = new byte[16]; // new variable

                int size = Marshal.SizeOf(typeof(SCSI_PASS_THROUGH_DIRECT));
                int inputSize = size + (int)DriveInfoEjectLoadExtensions.IOControl.SenseInfoLength;

                sptd.Length = (short)size;
                sptd.PathId = 0;
                sptd.TargetId = 0;
                sptd.Lun = 0;
                // Ten command bytes are sent; bytes 3–7 and 9 stay zero from the new array.
                sptd.CdbLength = 10;
                sptd.DataIn = DriveInfoEjectLoadExtensions.IOControl.SCSI_IOCTL_DATA_IN;
                sptd.DataTransferLength = size1;
                sptd.SenseInfoOffset = (uint)size;
                sptd.SenseInfoLength = (int)DriveInfoEjectLoadExtensions.IOControl.SenseInfoLength;
                // Reads get 30; the matching writeHidden uses 600.
                sptd.TimeOutValue = 30;
                sptd.DataBuffer = gchOp1.AddrOfPinnedObject();
                sptd.Cdb[0] = 0xEA;
                sptd.Cdb[1] = 0x21; //00100001b
                sptd.Cdb[2] = 0x00;
                // Byte 8 is fixed at 0x02 here; the is4K overload can set 0x08 instead.
                sptd.Cdb[8] = 0x02;

                /// <summary>
                /// Initializing output buffer for device
                /// </summary>
                IntPtr p = Marshal.AllocHGlobal(inputSize);
                // Writes the structure into p; the sense tail after it is not cleared.
                Marshal.StructureToPtr(sptd, p, false);

                /// <summary>
                /// Send out SCSI command
                /// </summary>
                bool status1 = DriveInfoEjectLoadExtensions.IOControl.DeviceIoControl(
                   fileHandle.DangerousGetHandle(),
                   DriveInfoEjectLoadExtensions.IOControl.IOCTL_SCSI_PASS_THROUGH_DIRECT,
                   p, (uint)inputSize, p, (uint)inputSize,
                   out length, IntPtr.Zero);

                /// <summary>
                ///  Copying output buffer from device
                /// </summary>
                byte[] outputByte = new byte[inputSize];
                // The driver has updated ScsiStatus and possibly the sense bytes in p; this copy
                // is what the checks below read.
                Marshal.Copy(p, outputByte, 0, inputSize);

                /// <summary>
                /// Print result buffer
                /// </summary>
                status = 0xFF;
                // A failed call prints the Win32 error and leaves status at 0xFF, outdata and
                // sensekey unchanged.
                if (!status1)
                {
                    int errno = Marshal.GetLastWin32Error();
                    Console.Write("{0} ", errno);
                }
                else
                {
                    status = outputByte[2];
                    if (status > 0)
                    {
                        sensekey[0] = outputByte[size + 2];
                        sensekey[1] = outputByte[size + 12];
                        sensekey[2] = outputByte[size + 13];
                    }
                    else
                    {
                        // The copy length is DataTransferLength, equal to outdata.Length, so it
                        // always fits the caller's array.
                        Marshal.Copy(sptd.DataBuffer, outdata, 0, sptd.DataTransferLength);
                    }
                }

                /// <summary>
                /// Releasing used variables
                /// </summary>
                Marshal.FreeHGlobal(p);
                // Unpinned only after the copy, since that copy reads through the pinned address.
                gchOp1.Free();
            }

        }


        /// <summary>
        /// Sends the caller's pinned buffer with opcode 0xEB, the write counterpart of readHidden's
        /// 0xEA, using the same byte 1 and byte 8 values and a 600 timeout.
        /// </summary>
        public static void writeHidden(this DriveInfo drive, ref byte status, ref byte[] buffer, ref byte[] sensekey)
        {
            /// <summary>
            /// Open drive
            /// </summary>
            using (SafeFileHandle fileHandle = Open(drive, true))
            {
                /// <summary>
                /// Initializing Inquiry buffer
                /// </summary>
                int size1 = buffer.Length;
                // Pins the caller's array directly, so buffer.Length decides how many bytes go to
                // the device.
                GCHandle gchOp1 = GCHandle.Alloc(buffer, GCHandleType.Pinned);

                /// <summary>
                /// Initializing SCSI Pass Through structure
                /// </summary>
                uint length = 0;
                SCSI_PASS_THROUGH_DIRECT sptd = new SCSI_PASS_THROUGH_DIRECT();
                sptd.Cdb = new byte[16]; // new variable

                int size = Marshal.SizeOf(typeof(SCSI_PASS_THROUGH_DIRECT));
                int inputSize = size + (int)DriveInfoEjectLoadExtensions.IOControl.SenseInfoLength;

                sptd.Length = (short)size;
                sptd.PathId = 0;
                sptd.TargetId = 0;
                sptd.Lun = 0;
                sptd.CdbLength = 10;
                // Outbound transfer, the opposite direction to readHidden.
                sptd.DataIn = DriveInfoEjectLoadExtensions.IOControl.SCSI_IOCTL_DATA_OUT;
                sptd.DataTransferLength = size1;
                sptd.SenseInfoOffset = (uint)size;
                sptd.SenseInfoLength = (int)DriveInfoEjectLoadExtensions.IOControl.SenseInfoLength;
                sptd.TimeOutValue = 600;
                sptd.DataBuffer = gchOp1.AddrOfPinnedObject();
                sptd.Cdb[0] = 0xEB;
                sptd.Cdb[1] = 0x21; //00100001b
                sptd.Cdb[2] = 0x00;
                // Same fixed byte 8 value as readHidden; the is4K overload of writeHidden can
                // raise it to 0x08.
                sptd.Cdb[8] = 0x02;

                /// <summary>
                /// Initializing output buffer for device
                /// </summary>
                IntPtr p = Marshal.AllocHGlobal(inputSize);
                Marshal.StructureToPtr(sptd, p, false);

                /// <summary>
                /// Send out SCSI command
                /// </summary>
                bool status1 = DriveInfoEjectLoadExtensions.IOControl.DeviceIoControl(
                   fileHandle.DangerousGetHandle(),
                   DriveInfoEjectLoadExtensions.IOControl.IOCTL_SCSI_PASS_THROUGH_DIRECT,
                   p, (uint)inputSize, p, (uint)inputSize,
                   out length, IntPtr.Zero);

                /// <summary>
                ///  Copying output buffer from device
                /// </summary>
                byte[] outputByte = new byte[inputSize];
                // Only ScsiStatus and the sense area are examined; no data is copied back.
                Marshal.Copy(p, outputByte, 0, inputSize);

                /// <summary>
                /// Print result buffer
                /// </summary>
                status = 0xFF;
                if (!status1)
                {
                    int errno = Marshal.GetLastWin32Error();
                    Console.Write("{0} ", errno);
                }
                else
                {
                    // Nonzero status fills sensekey from sense bytes 2, 12 and 13 of the block;
                    // zero status leaves sensekey untouched.
                    status = outputByte[2];
                    if (status > 0)
                    {
                        sensekey[0] = outputByte[size + 2];
                        sensekey[1] = outputByte[size + 12];
                        sensekey[2] = outputByte[size + 13];
                    }
                }

                /// <summary>
                /// Releasing used variables
                /// </summary>
                Marshal.FreeHGlobal(p);
                // Releases the pin on the caller's array once the device call has finished with
                // it.
                gchOp1.Free();
            }
        }

        /// <summary>
        /// Sends vendor opcode 0xF8 with the rest of the ten-byte command zero and reads
        /// outdata.Length bytes; the reply reaches outdata only on good status.
        /// </summary>
        public static void getAccessFW(this DriveInfo drive, ref byte status, ref byte[] outdata, ref byte[] sensekey)
        {

            /// <summary>
            /// Open drive
            /// </summary>
            using (SafeFileHandle fileHandle = Open(drive, true))
            {
                /// <summary>
                /// Initializing Inquiry buffer
                /// </summary>
                int size1 = outdata.Length;
                // Scratch buffer the device fills; it is sized to outdata so the final copy fits
                // exactly.
                byte[] outputByte1 = new byte[size1];
                GCHandle gchOp1 = GCHandle.Alloc(outputByte1, GCHandleType.Pinned);

                /// <summary>
                /// Initializing SCSI Pass Through structure
                /// </summary>
                uint length = 0;
                SCSI_PASS_THROUGH_DIRECT sptd = new SCSI_PASS_THROUGH_DIRECT();
                sptd.Cdb = new byte[16]; // new variable

                int size = Marshal.SizeOf(typeof(SCSI_PASS_THROUGH_DIRECT));
                int inputSize = size + (int)DriveInfoEjectLoadExtensions.IOControl.SenseInfoLength;

                sptd.Length = (short)size;
                sptd.PathId = 0;
                sptd.TargetId = 0;
                sptd.Lun = 0;
                // Ten-byte command; bytes 1–9 are all zero.
                sptd.CdbLength = 10;
                sptd.DataIn = DriveInfoEjectLoadExtensions.IOControl.SCSI_IOCTL_DATA_IN;
                sptd.DataTransferLength = size1;
                sptd.SenseInfoOffset = (uint)size;
                sptd.SenseInfoLength = (int)DriveInfoEjectLoadExtensions.IOControl.SenseInfoLength;
                sptd.TimeOutValue = 30;
                sptd.DataBuffer = gchOp1.AddrOfPinnedObject();
                sptd.Cdb[0] = 0xF8; //accessfw
                sptd.Cdb[1] = 0x00;
                sptd.Cdb[2] = 0x00;
                // Writing zero to byte 9 leaves it as the new array already had it.
                sptd.Cdb[9] = 0x00;

                /// <summary>
                /// Initializing output buffer for device
                /// </summary>
                IntPtr p = Marshal.AllocHGlobal(inputSize);
                // Only the structure is copied into p; the 24-byte sense tail stays as allocated.
                Marshal.StructureToPtr(sptd, p, false);

                /// <summary>
                /// Send out SCSI command
                /// </summary>
                bool status1 = DriveInfoEjectLoadExtensions.IOControl.DeviceIoControl(
                   fileHandle.DangerousGetHandle(),
                   DriveInfoEjectLoadExtensions.IOControl.IOCTL_SCSI_PASS_THROUGH_DIRECT,
                   p, (uint)inputSize, p, (uint)inputSize,
                   out length, IntPtr.Zero);

                /// <summary>
                ///  Copying output buffer from device
                /// </summary>
                byte[] outputByte = new byte[inputSize];
                // Snapshot of p after the call, read for ScsiStatus at index 2 and sense bytes at
                // offset size.
                Marshal.Copy(p, outputByte, 0, inputSize);

                /// <summary>
                /// Print result buffer
                /// </summary>
                status = 0xFF;
                // Failure leaves status at 0xFF; the Win32 code is only printed.
                if (!status1)
                {
                    int errno = Marshal.GetLastWin32Error();
                    Console.Write("{0} ", errno);
                }
                else
                {
                    status = outputByte[2];
                    if (status > 0)
                    {
                        sensekey[0] = outputByte[size + 2];
                        sensekey[1] = outputByte[size + 12];
                        sensekey[2] = outputByte[size + 13];
                    }
                    else
                    {
                        // The pinned scratch array is still allocated here, so reading through
                        // DataBuffer is valid.
                        Marshal.Copy(sptd.DataBuffer, outdata, 0, sptd.DataTransferLength);
                    }
                }

                /// <summary>
                /// Releasing used variables
                /// </summary>
                Marshal.FreeHGlobal(p);
                // Unpinning last keeps DataBuffer valid for the copy above.
                gchOp1.Free();
            }

        }


        /// <summary>
        /// Sends vendor opcode 0xF7 with the rest of the ten-byte command zero; it follows
        /// getAccessFW step for step apart from the opcode.
        /// </summary>
        public static void getAccessSN(this DriveInfo drive, ref byte status, ref byte[] outdata, ref byte[] sensekey)
        {

            /// <summary>
            /// Open drive
            /// </summary>
            using (SafeFileHandle fileHandle = Open(drive, true))
            {
                /// <summary>
                /// Initializing Inquiry buffer
                /// </summary>
                int size1 = outdata.Length;
                // Reply buffer the device fills, sized to outdata.
                byte[] outputByte1 = new byte[size1];
                // Pinned for the duration of the device call and the copy; freed at the end.
                GCHandle gchOp1 = GCHandle.Alloc(outputByte1, GCHandleType.Pinned);

                /// <summary>
                /// Initializing SCSI Pass Through structure
                /// </summary>
                uint length = 0;
                SCSI_PASS_THROUGH_DIRECT sptd = new SCSI_PASS_THROUGH_DIRECT();
                sptd.Cdb = new byte[16]; // new variable

                int size = Marshal.SizeOf(typeof(SCSI_PASS_THROUGH_DIRECT));
                int inputSize = size + (int)DriveInfoEjectLoadExtensions.IOControl.SenseInfoLength;

                sptd.Length = (short)size;
                sptd.PathId = 0;
                sptd.TargetId = 0;
                sptd.Lun = 0;
                sptd.CdbLength = 10;
                sptd.DataIn = DriveInfoEjectLoadExtensions.IOControl.SCSI_IOCTL_DATA_IN;
                sptd.DataTransferLength = size1;
                sptd.SenseInfoOffset = (uint)size;
                sptd.SenseInfoLength = (int)DriveInfoEjectLoadExtensions.IOControl.SenseInfoLength;
                sptd.TimeOutValue = 30;
                sptd.DataBuffer = gchOp1.AddrOfPinnedObject();
                sptd.Cdb[0] = 0xF7; //accesssn
                // Bytes 1, 2 and 9 are explicitly zero, as are the bytes between them.
                sptd.Cdb[1] = 0x00;
                sptd.Cdb[2] = 0x00;
                sptd.Cdb[9] = 0x00;

                /// <summary>
                /// Initializing output buffer for device
                /// </summary>
                IntPtr p = Marshal.AllocHGlobal(inputSize);
                Marshal.StructureToPtr(sptd, p, false);

                /// <summary>
                /// Send out SCSI command
                /// </summary>
                bool status1 = DriveInfoEjectLoadExtensions.IOControl.DeviceIoControl(
                   fileHandle.DangerousGetHandle(),
                   DriveInfoEjectLoadExtensions.IOControl.IOCTL_SCSI_PASS_THROUGH_DIRECT,
                   p, (uint)inputSize, p, (uint)inputSize,
                   out length, IntPtr.Zero);

                /// <summary>
                ///  Copying output buffer from device
                /// </summary>
                byte[] outputByte = new byte[inputSize];
                // Copy of the returned block; only index 2 and the sense bytes are used.
                Marshal.Copy(p, outputByte, 0, inputSize);

                /// <summary>
                /// Print result buffer
                /// </summary>
                status = 0xFF;
                if (!status1)
                {
                    int errno = Marshal.GetLastWin32Error();
                    Console.Write("{0} ", errno);
                }
                else
                {
                    // ScsiStatus 0 means the reply in the scratch buffer is copied out; anything
                    // else fills sensekey instead.
                    status = outputByte[2];
                    if (status > 0)
                    {
                        sensekey[0] = outputByte[size + 2];
                        sensekey[1] = outputByte[size + 12];
                        sensekey[2] = outputByte[size + 13];
                    }
                    else
                    {
                        // outdata receives exactly outdata.Length bytes from the scratch array.
                        Marshal.Copy(sptd.DataBuffer, outdata, 0, sptd.DataTransferLength);
                    }
                }

                /// <summary>
                /// Releasing used variables
                /// </summary>
                Marshal.FreeHGlobal(p);
                // Frees the pin after the copy that depends on it.
                gchOp1.Free();
            }

        }

        /// <summary>
        /// Sends opcode 0xD1 with byte 1 = 0x01, byte 2 = 0x02 and a fixed 0x0F in byte 9 whatever
        /// outdata's size; getUID uses the same opcode with byte 1 = 0x00 and byte 9 from the
        /// buffer length.
        /// </summary>
        public static void getCID(this DriveInfo drive, ref byte status, ref byte[] outdata, ref byte[] sensekey)
        {

            /// <summary>
            /// Open drive
            /// </summary>
            using (SafeFileHandle fileHandle = Open(drive, true))
            {
                /// <summary>
                /// Initializing Inquiry buffer
                /// </summary>
                int size1 = outdata.Length;
                // Scratch buffer sized to outdata; the transfer length follows outdata.Length even
                // though byte 9 is fixed.
                byte[] outputByte1 = new byte[size1];
                GCHandle gchOp1 = GCHandle.Alloc(outputByte1, GCHandleType.Pinned);

                /// <summary>
                /// Initializing SCSI Pass Through structure
                /// </summary>
                uint length = 0;
                SCSI_PASS_THROUGH_DIRECT sptd = new SCSI_PASS_THROUGH_DIRECT();
                sptd.Cdb = new byte[16]; // new variable

                int size = Marshal.SizeOf(typeof(SCSI_PASS_THROUGH_DIRECT));
                int inputSize = size + (int)DriveInfoEjectLoadExtensions.IOControl.SenseInfoLength;

                sptd.Length = (short)size;
                sptd.PathId = 0;
                sptd.TargetId = 0;
                sptd.Lun = 0;
                sptd.CdbLength = 10;
                sptd.DataIn = DriveInfoEjectLoadExtensions.IOControl.SCSI_IOCTL_DATA_IN;
                sptd.DataTransferLength = size1;
                sptd.SenseInfoOffset = (uint)size;
                sptd.SenseInfoLength = (int)DriveInfoEjectLoadExtensions.IOControl.SenseInfoLength;
                sptd.TimeOutValue = 30;
                sptd.DataBuffer = gchOp1.AddrOfPinnedObject();
                sptd.Cdb[0] = 0xD1;
                sptd.Cdb[1] = 0x01;
                sptd.Cdb[2] = 0x02;
                // Byte 9 stays 0x0F for any outdata length, so it does not track the transfer
                // size.
                sptd.Cdb[9] = 0x0f;

                /// <summary>
                /// Initializing output buffer for device
                /// </summary>
                IntPtr p = Marshal.AllocHGlobal(inputSize);
                Marshal.StructureToPtr(sptd, p, false);

                /// <summary>
                /// Send out SCSI command
                /// </summary>
                bool status1 = DriveInfoEjectLoadExtensions.IOControl.DeviceIoControl(
                   fileHandle.DangerousGetHandle(),
                   DriveInfoEjectLoadExtensions.IOControl.IOCTL_SCSI_PASS_THROUGH_DIRECT,
                   p, (uint)inputSize, p, (uint)inputSize,
                   out length, IntPtr.Zero);

                /// <summary>
                ///  Copying output buffer from device
                /// </summary>
                byte[] outputByte = new byte[inputSize];
                // Reads back the status and sense bytes the driver placed in p.
                Marshal.Copy(p, outputByte, 0, inputSize);

                /// <summary>
                /// Print result buffer
                /// </summary>
                status = 0xFF;
                if (!status1)
                {
                    int errno = Marshal.GetLastWin32Error();
                    Console.Write("{0} ", errno);
                }
                else
                {
                    // Index 2 holds ScsiStatus; a nonzero value skips the data copy.
                    status = outputByte[2];
                    if (status > 0)
                    {
                        sensekey[0] = outputByte[size + 2];
                        sensekey[1] = outputByte[size + 12];
                        sensekey[2] = outputByte[size + 13];
                    }
                    else
                    {
                        // outdata is filled only on good status, with outdata.Length bytes.
                        Marshal.Copy(sptd.DataBuffer, outdata, 0, sptd.DataTransferLength);
                    }
                }

                /// <summary>
                /// Releasing used variables
                /// </summary>
                Marshal.FreeHGlobal(p);
                // The pin is released after the last use of DataBuffer.
                gchOp1.Free();
            }

        }

        /// <summary>
        /// Sends opcode 0xD1 with byte 1 = 0x00 and byte 2 = 0x02, putting the low byte of
        /// outdata.Length in byte 9, and reads outdata.Length bytes back.
        /// </summary>
        public static void getUID(this DriveInfo drive, ref byte status, ref byte[] outdata, ref byte[] sensekey)
        {

            /// <summary>
            /// Open drive
            /// </summary>
            using (SafeFileHandle fileHandle = Open(drive, true))
            {
                /// <summary>
                /// Initializing Inquiry buffer
                /// </summary>
                int size1 = outdata.Length;
                // The reply lands in this scratch array first and reaches outdata only on good
                // status.
                byte[] outputByte1 = new byte[size1];
                GCHandle gchOp1 = GCHandle.Alloc(outputByte1, GCHandleType.Pinned);

                /// <summary>
                /// Initializing SCSI Pass Through structure
                /// </summary>
                uint length = 0;
                SCSI_PASS_THROUGH_DIRECT sptd = new SCSI_PASS_THROUGH_DIRECT();
                sptd.Cdb = new byte[16]; // new variable

                int size = Marshal.SizeOf(typeof(SCSI_PASS_THROUGH_DIRECT));
                int inputSize = size + (int)DriveInfoEjectLoadExtensions.IOControl.SenseInfoLength;

                sptd.Length = (short)size;
                sptd.PathId = 0;
                sptd.TargetId = 0;
                sptd.Lun = 0;
                sptd.CdbLength = 10;
                sptd.DataIn = DriveInfoEjectLoadExtensions.IOControl.SCSI_IOCTL_DATA_IN;
                sptd.DataTransferLength = size1;
                sptd.SenseInfoOffset = (uint)size;
                sptd.SenseInfoLength = (int)DriveInfoEjectLoadExtensions.IOControl.SenseInfoLength;
                sptd.TimeOutValue = 30;
                sptd.DataBuffer = gchOp1.AddrOfPinnedObject();
                sptd.Cdb[0] = 0xD1;
                sptd.Cdb[1] = 0x00;
                sptd.Cdb[2] = 0x02;
                // Only the low byte of the length is sent: a 16-byte outdata puts 0x10 here, while
                // a 256-byte one wraps to 0x00 although 256 bytes are still requested from the
                // driver.
                sptd.Cdb[9] = (byte)size1;

                /// <summary>
                /// Initializing output buffer for device
                /// </summary>
                IntPtr p = Marshal.AllocHGlobal(inputSize);
                Marshal.StructureToPtr(sptd, p, false);

                /// <summary>
                /// Send out SCSI command
                /// </summary>
                bool status1 = DriveInfoEjectLoadExtensions.IOControl.DeviceIoControl(
                   fileHandle.DangerousGetHandle(),
                   DriveInfoEjectLoadExtensions.IOControl.IOCTL_SCSI_PASS_THROUGH_DIRECT,
                   p, (uint)inputSize, p, (uint)inputSize,
                   out length, IntPtr.Zero);

                /// <summary>
                ///  Copying output buffer from device
                /// </summary>
                byte[] outputByte = new byte[inputSize];
                // The driver's updated status and sense bytes are copied out of p here.
                Marshal.Copy(p, outputByte, 0, inputSize);

                /// <summary>
                /// Print result buffer
                /// </summary>
                status = 0xFF;
                if (!status1)
                {
                    int errno = Marshal.GetLastWin32Error();
                    Console.Write("{0} ", errno);
                }
                else
                {
                    // ScsiStatus from offset 2 decides between the sense branch and the data copy.
                    status = outputByte[2];
                    if (status > 0)
                    {
                        sensekey[0] = outputByte[size + 2];
                        sensekey[1] = outputByte[size + 12];
                        sensekey[2] = outputByte[size + 13];
                    }
                    else
                    {
                        // Copies the full outdata.Length bytes from the pinned scratch array.
                        Marshal.Copy(sptd.DataBuffer, outdata, 0, sptd.DataTransferLength);
                    }
                }

                /// <summary>
                /// Releasing used variables
                /// </summary>
                Marshal.FreeHGlobal(p);
                // The pin is freed after the copy.
                gchOp1.Free();
            }

        }

        /// <summary>
        /// Sends opcode 0xD4 with the low byte of outdata.Length in byte 9 and reads that many
        /// bytes; the structure mirrors getUID apart from the opcode and byte 1.
        /// </summary>
        public static void getCSD(this DriveInfo drive, ref byte status, ref byte[] outdata, ref byte[] sensekey)
        {

            /// <summary>
            /// Open drive
            /// </summary>
            using (SafeFileHandle fileHandle = Open(drive, true))
            {
                /// <summary>
                /// Initializing Inquiry buffer
                /// </summary>
                int size1 = outdata.Length;
                // Reply buffer of outdata.Length bytes, pinned for the driver.
                byte[] outputByte1 = new byte[size1];
                GCHandle gchOp1 = GCHandle.Alloc(outputByte1, GCHandleType.Pinned);

                /// <summary>
                /// Initializing SCSI Pass Through structure
                /// </summary>
                uint length = 0;
                SCSI_PASS_THROUGH_DIRECT sptd = new SCSI_PASS_THROUGH_DIRECT();
                sptd.Cdb = new byte[16]; // new variable

                int size = Marshal.SizeOf(typeof(SCSI_PASS_THROUGH_DIRECT));
                int inputSize = size + (int)DriveInfoEjectLoadExtensions.IOControl.SenseInfoLength;

                sptd.Length = (short)size;
                sptd.PathId = 0;
                sptd.TargetId = 0;
                sptd.Lun =0;
                sptd.CdbLength = 10;
                sptd.DataIn = DriveInfoEjectLoadExtensions.IOControl.SCSI_IOCTL_DATA_IN;
                sptd.DataTransferLength = size1;
                sptd.SenseInfoOffset = (uint)size;
                sptd.SenseInfoLength = (int)DriveInfoEjectLoadExtensions.IOControl.SenseInfoLength;
                sptd.TimeOutValue = 30;
                sptd.DataBuffer = gchOp1.AddrOfPinnedObject();
                sptd.Cdb[0] = 0xD4;
                sptd.Cdb[1] = 0x00;
                sptd.Cdb[2] = 0x00;
                // As in getUID, lengths above 255 wrap here: 300 sends 0x2C while 300 bytes are
                // still the transfer size.
                sptd.Cdb[9] = (byte)size1;

                /// <summary>
                /// Initializing output buffer for device
                /// </summary>
                IntPtr p = Marshal.AllocHGlobal(inputSize);
                Marshal.StructureToPtr(sptd, p, false);

                /// <summary>
                /// Send out SCSI command
                /// </summary>
                bool status1 = DriveInfoEjectLoadExtensions.IOControl.DeviceIoControl(
                   fileHandle.DangerousGetHandle(),
                   DriveInfoEjectLoadExtensions.IOControl.IOCTL_SCSI_PASS_THROUGH_DIRECT,
                   p, (uint)inputSize, p, (uint)inputSize,
                   out length, IntPtr.Zero);

                /// <summary>
                ///  Copying output buffer from device
                /// </summary>
                byte[] outputByte = new byte[inputSize];
                // Snapshot of p taken before it is freed.
                Marshal.Copy(p, outputByte, 0, inputSize);

                /// <summary>
                /// Print result buffer
                /// </summary>
                status = 0xFF;
                if (!status1)
                {
                    int errno = Marshal.GetLastWin32Error();
                    Console.Write("{0} ", errno);
                }
                else
                {
                    // A nonzero ScsiStatus routes to the sense bytes; zero routes to the data
                    // copy.
                    status = outputByte[2];
                    if (status > 0)
                    {
                        sensekey[0] = outputByte[size + 2];
                        sensekey[1] = outputByte[size + 12];
                        sensekey[2] = outputByte[size + 13];
                    }
                    else
                    {
                        // The copy length matches outdata.Length, so outdata is overwritten in
                        // full on success.
                        Marshal.Copy(sptd.DataBuffer, outdata, 0, sptd.DataTransferLength);
                    }
                }

                /// <summary>
                /// Releasing used variables
                /// </summary>
                Marshal.FreeHGlobal(p);
                // Unpins the scratch array once the copy is done.
                gchOp1.Free();
            }

        }

        /// <summary>
        /// Sends opcode 0xD5 with byte 9 = 1 when wpOn is true and 0 otherwise. The command still
        /// has an inbound data phase of outdata.Length bytes, copied into outdata on good status.
        /// </summary>
        public static void setWriteProtect(this DriveInfo drive, bool wpOn, ref byte status, ref byte[] outdata, ref byte[] sensekey)
        {

            /// <summary>
            /// Open drive
            /// </summary>
            using (SafeFileHandle fileHandle = Open(drive, true))
            {
                /// <summary>
                /// Initializing Inquiry buffer
                /// </summary>
                int size1 = outdata.Length;
                // Scratch array for the device's reply, sized to outdata.
                byte[] outputByte1 = new byte[size1];
                GCHandle gchOp1 = GCHandle.Alloc(outputByte1, GCHandleType.Pinned);

                /// <summary>
                /// Initializing SCSI Pass Through structure
                /// </summary>
                uint length = 0;
                SCSI_PASS_THROUGH_DIRECT sptd = new SCSI_PASS_THROUGH_DIRECT();
                sptd.Cdb = new byte[16]; // new variable

                int size = Marshal.SizeOf(typeof(SCSI_PASS_THROUGH_DIRECT));
                int inputSize = size + (int)DriveInfoEjectLoadExtensions.IOControl.SenseInfoLength;

                sptd.Length = (short)size;
                sptd.PathId = 0;
                sptd.TargetId = 0;
                sptd.Lun = 0;
                sptd.CdbLength = 10;
                // The data direction is inbound even though the command sets a flag on the device.
                sptd.DataIn = DriveInfoEjectLoadExtensions.IOControl.SCSI_IOCTL_DATA_IN;
                sptd.DataTransferLength = size1;
                sptd.SenseInfoOffset = (uint)size;
                sptd.SenseInfoLength = (int)DriveInfoEjectLoadExtensions.IOControl.SenseInfoLength;
                sptd.TimeOutValue = 30;
                sptd.DataBuffer = gchOp1.AddrOfPinnedObject();
                sptd.Cdb[0] = 0xD5; //setwritepro
                sptd.Cdb[1] = 0x00;
                sptd.Cdb[2] = 0x00;
                // wpOn only chooses byte 9; no other byte of the command depends on it.
                if(wpOn == true)
                    sptd.Cdb[9] = 0x01;
                else
                    sptd.Cdb[9] = 0x00;
                /// <summary>
                /// Initializing output buffer for device
                /// </summary>
                IntPtr p = Marshal.AllocHGlobal(inputSize);
                // The block is written with the structure only; the sense area keeps whatever
                // AllocHGlobal returned until the driver writes it.
                Marshal.StructureToPtr(sptd, p, false);

                /// <summary>
                /// Send out SCSI command
                /// </summary>
                bool status1 = DriveInfoEjectLoadExtensions.IOControl.DeviceIoControl(
                   fileHandle.DangerousGetHandle(),
                   DriveInfoEjectLoadExtensions.IOControl.IOCTL_SCSI_PASS_THROUGH_DIRECT,
                   p, (uint)inputSize, p, (uint)inputSize,
                   out length, IntPtr.Zero);

                /// <summary>
                ///  Copying output buffer from device
                /// </summary>
                byte[] outputByte = new byte[inputSize];
                // Status and sense bytes are taken from this copy of p.
                Marshal.Copy(p, outputByte, 0, inputSize);

                /// <summary>
                /// Print result buffer
                /// </summary>
                status = 0xFF;
                if (!status1)
                {
                    int errno = Marshal.GetLastWin32Error();
                    Console.Write("{0} ", errno);
                }
                else
                {
                    // ScsiStatus 0 sends the reply to outdata; nonzero fills sensekey.
                    status = outputByte[2];
                    if (status > 0)
                    {
                        sensekey[0] = outputByte[size + 2];
                        sensekey[1] = outputByte[size + 12];
                        sensekey[2] = outputByte[size + 13];
                    }
                    else
                    {
                        // outdata gets the full reply on good status only.
                        Marshal.Copy(sptd.DataBuffer, outdata, 0, sptd.DataTransferLength);
                    }
                }

                /// <summary>
                /// Releasing used variables
                /// </summary>
                Marshal.FreeHGlobal(p);
                // Pin released after its last use.
                gchOp1.Free();
            }

        }

        /// <summary>
        /// Sends opcode 0x12, the SCSI INQUIRY command, with its allocation length in byte 4 taken
        /// from outdata.Length, and copies the reply into outdata on good status.
        /// </summary>
        public static void Inquiry(this DriveInfo drive, ref byte status, ref byte[] outdata, ref byte[] sensekey)
        {
            /// <summary>
            /// Open drive
            /// </summary>
            using (SafeFileHandle fileHandle = Open(drive, true))
            {
                /// <summary>
                /// Initializing Inquiry buffer
                /// </summary>
                int size1 = outdata.Length;
                // Reply buffer the length of outdata, pinned below.
                byte[] outputByte1 = new byte[size1];
                GCHandle gchOp1 = GCHandle.Alloc(outputByte1, GCHandleType.Pinned);

                /// <summary>
                /// Initializing SCSI Pass Through structure
                /// </summary>
                uint length = 0;
                SCSI_PASS_THROUGH_DIRECT sptd = new SCSI_PASS_THROUGH_DIRECT();
                sptd.Cdb = new byte[16]; // new variable

                int size = Marshal.SizeOf(typeof(SCSI_PASS_THROUGH_DIRECT));
                int inputSize = size + (int)DriveInfoEjectLoadExtensions.IOControl.SenseInfoLength;

                sptd.Length = (short)size;
                sptd.PathId = 0;
                sptd.TargetId = 0;
                sptd.Lun = 0;
                // CdbLength is 10, so the driver sends bytes 0–9 of the command, with bytes 5–9
                // zero.
                sptd.CdbLength = 10;
                sptd.DataIn = DriveInfoEjectLoadExtensions.IOControl.SCSI_IOCTL_DATA_IN;
                sptd.DataTransferLength = size1;
                sptd.SenseInfoOffset = (uint)size;
                sptd.SenseInfoLength = (int)DriveInfoEjectLoadExtensions.IOControl.SenseInfoLength;
                sptd.TimeOutValue = 30;
                sptd.DataBuffer = gchOp1.AddrOfPinnedObject();
                sptd.Cdb[0] = 0x12;
                // Only the low byte of the length is sent: a 36-byte outdata gives 0x24, while 260
                // bytes would wrap to 0x04 with 260 bytes still set as the transfer size.
                sptd.Cdb[4] = (byte)size1;

                /// <summary>
                /// Initializing output buffer for device
                /// </summary>
                IntPtr p = Marshal.AllocHGlobal(inputSize);
                // Structure into p; the sense tail follows at offset size.
                Marshal.StructureToPtr(sptd, p, false);

                /// <summary>
                /// Send out SCSI command
                /// </summary>
                bool status1 = DriveInfoEjectLoadExtensions.IOControl.DeviceIoControl(
                   fileHandle.DangerousGetHandle(),
                   DriveInfoEjectLoadExtensions.IOControl.IOCTL_SCSI_PASS_THROUGH_DIRECT,
                   p, (uint)inputSize, p, (uint)inputSize,
                   out length, IntPtr.Zero);

                /// <summary>
                ///  Copying output buffer from device
                /// </summary>
                byte[] outputByte = new byte[inputSize];
                // Snapshot after the call; index 2 and the sense area are read below.
                Marshal.Copy(p, outputByte, 0, inputSize);

                /// <summary>
                /// Print result buffer
                /// </summary>
                status = 0xFF;
                if (!status1)
                {
                    int errno = Marshal.GetLastWin32Error();
                    Console.Write("{0} ", errno);
                }
                else
                {
                    // Nonzero ScsiStatus means no data is copied and sensekey is filled instead.
                    status = outputByte[2];
                    if (status > 0)
                    {
                        sensekey[0] = outputByte[size + 2];
                        sensekey[1] = outputByte[size + 12];
                        sensekey[2] = outputByte[size + 13];
                    }
                    else
                    {
                        // Copies outdata.Length bytes of inquiry data into outdata.
                        Marshal.Copy(sptd.DataBuffer, outdata, 0, sptd.DataTransferLength);
                    }
                }

                /// <summary>
                /// Releasing used variables
                /// </summary>
                Marshal.FreeHGlobal(p);
                // Unpins the reply buffer after the copy.
                gchOp1.Free();
            }
        }

        /// <summary>
        /// Inquiry for Drive Capacity
        /// </summary>
        public static void ReadCapcity(this DriveInfo drive, ref byte status, ref byte[] outdata, ref byte[] sensekey)
        {

            /// <summary>
            /// Open drive
            /// </summary>
            using (SafeFileHandle fileHandle = Open(drive, true))
            {
                /// <summary>
                /// Initializing Inquiry buffer
                /// </summary>
                int size1 = outdata.Length;

                // Scratch array the device fills; outdata's length decides how many bytes are
                // requested.
                byte[] outputByte1 = new byte[size1];
                // Pinned so DataBuffer stays valid through the call and the copy.
                GCHandle gchOp1 = GCHandle.Alloc(outputByte1, GCHandleType.Pinned);

                /// <summary>
                /// Initializing SCSI Pass Through structure
                /// </summary>
                uint length = 0;
                SCSI_PASS_THROUGH_DIRECT sptd = new SCSI_PASS_THROUGH_DIRECT();
                sptd.Cdb = new byte[16]; // new variable

                int size = Marshal.SizeOf(typeof(SCSI_PASS_THROUGH_DIRECT));
                int inputSize = size + (int)DriveInfoEjectLoadExtensions.IOControl.SenseInfoLength;

                sptd.Length = (short)size;
                sptd.PathId = 0;
                sptd.TargetId = 0;
                sptd.Lun = 0;
                // Ten-byte command with opcode 0x25; all bytes after the opcode are zero.
                sptd.CdbLength = 10;
                sptd.DataIn = DriveInfoEjectLoadExtensions.IOControl.SCSI_IOCTL_DATA_IN;
                sptd.DataTransferLength = size1;
                sptd.SenseInfoOffset = (uint)size;
                sptd.SenseInfoLength = (int)DriveInfoEjectLoadExtensions.IOControl.SenseInfoLength;
                sptd.TimeOutValue = 30;
                sptd.DataBuffer = gchOp1.AddrOfPinnedObject();
                sptd.Cdb[0] = 0x25;
                // Byte 4 is already zero in the new array; this assignment leaves the command
                // unchanged.
                sptd.Cdb[4] = 0x00;

                /// <summary>
                /// Initializing output buffer for device
                /// </summary>
                IntPtr p = Marshal.AllocHGlobal(inputSize);
                // Writes the structure into the unmanaged block ahead of the call.
                Marshal.StructureToPtr(sptd, p, false);

                /// <summary>
                /// Send out SCSI command
                /// </summary>
                bool status1 = DriveInfoEjectLoadExtensions.IOControl.DeviceIoControl(
                   fileHandle.DangerousGetHandle(),
                   DriveInfoEjectLoadExtensions.IOControl.IOCTL_SCSI_PASS_THROUGH_DIRECT,
                   p, (uint)inputSize, p, (uint)inputSize,
                   out length, IntPtr.Zero);

                /// <summary>
                ///  Copying output buffer from device
                /// </summary>
                byte[] outputByte = new byte[inputSize];
                // The structure and sense area as the driver left them.
                Marshal.Copy(p, outputByte, 0, inputSize);

                /// <summary>
                /// Print result buffer
                /// </summary>
                status = 0xFF;
                if (!status1)
                {
                    int errno = Marshal.GetLastWin32Error();
                    Console.Write("{0} ", errno);
                }
                else
                {
                    // ScsiStatus at offset 2 decides between the sense bytes and the data copy.
                    status = outputByte[2];
                    if (status > 0)
                    {
                        sensekey[0] = outputByte[size + 2];
                        sensekey[1] = outputByte[size + 12];
                        sensekey[2] = outputByte[size + 13];
                    }
                    else
                    {
                        // outdata receives the raw reply bytes; no decoding of the capacity values
                        // takes place here.
                        Marshal.Copy(sptd.DataBuffer, outdata, 0, sptd.DataTransferLength);
                    }
                }

                /// <summary>
                /// Releasing used variables
                /// </summary>
                Marshal.FreeHGlobal(p);
                // The pin is freed once the reply has been copied.
                gchOp1.Free();

            }

        }

        /// <summary>
        /// Sends opcode 0x28 (READ(10)) for one block at addr and reads outdata.Length bytes; with
        /// 512-byte blocks, a 512-byte outdata matches the single block requested.
        /// </summary>
        public static void ReadLBA(this DriveInfo drive, ref byte status, ref byte[] outdata, ref byte[] sensekey, long addr)
        {

            /// <summary>
            /// Open drive
            /// </summary>
            using (SafeFileHandle fileHandle = Open(drive, true))
            {
                /// <summary>
                /// Initializing Inquiry buffer
                /// </summary>
                int size1 = outdata.Length;

                // Scratch buffer for the block, sized to outdata.
                byte[] outputByte1 = new byte[size1];
                GCHandle gchOp1 = GCHandle.Alloc(outputByte1, GCHandleType.Pinned);

                /// <summary>
                /// Initializing SCSI Pass Through structure
                /// </summary>
                uint length = 0;
                SCSI_PASS_THROUGH_DIRECT sptd = new SCSI_PASS_THROUGH_DIRECT();
                sptd.Cdb = new byte[16]; // new variable

                int size = Marshal.SizeOf(typeof(SCSI_PASS_THROUGH_DIRECT));
                int inputSize = size + (int)DriveInfoEjectLoadExtensions.IOControl.SenseInfoLength;

                sptd.Length = (short)size;
                sptd.PathId = 0;
                sptd.TargetId = 0;
                sptd.Lun = 0;
                // CdbLength is set to 12; the ten meaningful bytes are followed by two zeros.
                sptd.CdbLength = 12;
                sptd.DataIn = DriveInfoEjectLoadExtensions.IOControl.SCSI_IOCTL_DATA_IN;
                // Transfer size is outdata.Length, independent of the one-block count in byte 8.
                sptd.DataTransferLength = size1;
                sptd.SenseInfoOffset = (uint)size;
                sptd.SenseInfoLength = (int)DriveInfoEjectLoadExtensions.IOControl.SenseInfoLength;
                sptd.TimeOutValue = 30;
                sptd.DataBuffer = gchOp1.AddrOfPinnedObject();
                sptd.Cdb[0] = 0x28;
                // Logical block address in bytes 2–5, big-endian from the low 32 bits of addr:
                // addr = 1000 (0x3E8) gives 00 00 03 E8.
                sptd.Cdb[2] = (byte)((addr >> 24) & 0xff);
                sptd.Cdb[3] = (byte)((addr >> 16) & 0xff);
                sptd.Cdb[4] = (byte)((addr >> 8) & 0xff);
                sptd.Cdb[5] = (byte)(addr & 0xff);
                // Transfer length of one block in byte 8, with byte 7 left zero.
                sptd.Cdb[8] = 0x01;

                /// <summary>
                /// Initializing output buffer for device
                /// </summary>
                IntPtr p = Marshal.AllocHGlobal(inputSize);
                Marshal.StructureToPtr(sptd, p, false);

                /// <summary>
                /// Send out SCSI command
                /// </summary>
                bool status1 = DriveInfoEjectLoadExtensions.IOControl.DeviceIoControl(
                   fileHandle.DangerousGetHandle(),
                   DriveInfoEjectLoadExtensions.IOControl.IOCTL_SCSI_PASS_THROUGH_DIRECT,
                   p, (uint)inputSize, p, (uint)inputSize,
                   out length, IntPtr.Zero);

                /// <summary>
                ///  Copying output buffer from device
                /// </summary>
                byte[] outputByte = new byte[inputSize];
                Marshal.Copy(p, outputByte, 0, inputSize);

                /// <summary>
                /// Print result buffer
                /// </summary>
                status = 0xFF;
                if (!status1)
                {
                    int errno = Marshal.GetLastWin32Error();
                    Console.Write("{0} ", errno);
                }
                else
                {
                    status = outputByte[2];
                    if (status > 0)
                    {
                        sensekey[0] = outputByte[size + 2];
                        sensekey[1] = outputByte[size + 12];
                        sensekey[2] = outputByte[size + 13];
                    }
                    else
                    {
                        // Copies the block into outdata only after a zero ScsiStatus.
                        Marshal.Copy(sptd.DataBuffer, outdata, 0, sptd.DataTransferLength);
                    }
                }

                /// <summary>
                /// Releasing used variables
                /// </summary>
                Marshal.FreeHGlobal(p);
                // Unpins the scratch buffer after the copy.
                gchOp1.Free();
            }
        }


        /// <summary>
        /// Sends opcode 0x2A (WRITE(10)) for one block at addr, taking the data from outdata, which
        /// here is the input; the caller's array is copied first and then left unchanged.
        /// </summary>
        public static void WriteLBA(this DriveInfo drive, ref byte status, ref byte[] outdata, ref byte[] sensekey, long addr)
        {

            /// <summary>
            /// Open drive
            /// </summary>
            using (SafeFileHandle fileHandle = Open(drive, true))
            {
                /// <summary>
                /// Initializing Inquiry buffer
                /// </summary>
                int size1 = outdata.Length;

                // A private copy of outdata is what gets pinned and sent, so the caller's array is
                // never pinned.
                byte[] buffer = new byte[size1];
                // Copies all size1 bytes; the copy has exactly the same length as outdata.
                Array.Copy(outdata, buffer, size1);

                // Pinned for the duration of the device call; freed at the end.
                GCHandle gchOp1 = GCHandle.Alloc(buffer, GCHandleType.Pinned);

                /// <summary>
                /// Initializing SCSI Pass Through structure
                /// </summary>
                uint length = 0;
                SCSI_PASS_THROUGH_DIRECT sptd = new SCSI_PASS_THROUGH_DIRECT();
                sptd.Cdb = new byte[16]; // new variable

                int size = Marshal.SizeOf(typeof(SCSI_PASS_THROUGH_DIRECT));
                int inputSize = size + (int)DriveInfoEjectLoadExtensions.IOControl.SenseInfoLength;

                sptd.Length = (short)size;
                sptd.PathId = 0;
                sptd.TargetId = 0;
                sptd.Lun = 0;
                sptd.CdbLength = 12;
                // 0x00 is SCSI_IOCTL_DATA_OUT: the driver reads the pinned copy and sends it to
                // the device.
                sptd.DataIn = 0x00;
                sptd.DataTransferLength = size1;
                sptd.SenseInfoOffset = (uint)size;
                sptd.SenseInfoLength = (int)DriveInfoEjectLoadExtensions.IOControl.SenseInfoLength;
                // The timeout stays at 30 here, unlike the 600 used by the vendor write commands.
                sptd.TimeOutValue = 30;
                sptd.DataBuffer = gchOp1.AddrOfPinnedObject();
                sptd.Cdb[0] = 0x2A;
                // Same big-endian address layout as ReadLBA, bytes 2–5 from the low 32 bits of
                // addr.
                sptd.Cdb[2] = (byte)((addr >> 24) & 0xff);
                sptd.Cdb[3] = (byte)((addr >> 16) & 0xff);
                sptd.Cdb[4] = (byte)((addr >> 8) & 0xff);
                sptd.Cdb[5] = (byte)(addr & 0xff);
                // One block requested, while the bytes sent equal outdata.Length.
                sptd.Cdb[8] = 0x01;
                /// <summary>
                /// Initializing output buffer for device
                /// </summary>
                IntPtr p = Marshal.AllocHGlobal(inputSize);
                Marshal.StructureToPtr(sptd, p, false);

                /// <summary>
                /// Send out SCSI command
                /// </summary>
                bool status1 = DriveInfoEjectLoadExtensions.IOControl.DeviceIoControl(
                   fileHandle.DangerousGetHandle(),
                   DriveInfoEjectLoadExtensions.IOControl.IOCTL_SCSI_PASS_THROUGH_DIRECT,
                   p, (uint)inputSize, p, (uint)inputSize,
                   out length, IntPtr.Zero);

                /// <summary>
                ///  Copying output buffer from device
                /// </summary>
                byte[] outputByte = new byte[inputSize];
                // Only the status and sense bytes in this snapshot are used; a write returns no
                // data.
                Marshal.Copy(p, outputByte, 0, inputSize);


                /// <summary>
                /// Print result buffer
                /// </summary>
                status = 0xFF;
                if (!status1)
                {
                    int errno = Marshal.GetLastWin32Error();
                    Console.Write("{0} ", errno);
                }
                else
                {
                    // Nonzero status fills sensekey; zero leaves it unchanged.
                    status = outputByte[2];
                    if (status > 0)
                    {
                        sensekey[0] = outputByte[size + 2];
                        sensekey[1] = outputByte[size + 12];
                        sensekey[2] = outputByte[size + 13];
                    }
                }

                /// <summary>
                /// Releasing used variables
                /// </summary>
                Marshal.FreeHGlobal(p);
                // Unpins the private copy once the device call has finished.
                gchOp1.Free();
            }
        }

        /// <summary>
        /// Sends opcode 0x28 with the address bytes left zero and byte 8 = 0x10, so it asks for 16
        /// blocks starting at block 0 and returns outdata.Length bytes on good status.
        /// </summary>
        public static void Read(this DriveInfo drive, ref byte status, ref byte[] outdata, ref byte[] sensekey)
        {

            /// <summary>
            /// Open drive
            /// </summary>
            using (SafeFileHandle fileHandle = Open(drive, true))
            {
                /// <summary>
                /// Initializing Inquiry buffer
                /// </summary>
                int size1 = outdata.Length;

                // Reply buffer sized to outdata, pinned below.
                byte[] outputByte1 = new byte[size1];
                GCHandle gchOp1 = GCHandle.Alloc(outputByte1, GCHandleType.Pinned);

                /// <summary>
                /// Initializing SCSI Pass Through structure
                /// </summary>
                uint length = 0;
                SCSI_PASS_THROUGH_DIRECT sptd = new SCSI_PASS_THROUGH_DIRECT();
                sptd.Cdb = new byte[16]; // new variable

                int size = Marshal.SizeOf(typeof(SCSI_PASS_THROUGH_DIRECT));
                int inputSize = size + (int)DriveInfoEjectLoadExtensions.IOControl.SenseInfoLength;

                sptd.Length = (short)size;
                sptd.PathId = 0;
                sptd.TargetId = 0;
                sptd.Lun = 0;
                // Ten-byte command; bytes 1–7 and 9 are zero, so the start address is block 0.
                sptd.CdbLength = 10;
                sptd.DataIn = DriveInfoEjectLoadExtensions.IOControl.SCSI_IOCTL_DATA_IN;
                sptd.DataTransferLength = size1;
                sptd.SenseInfoOffset = (uint)size;
                sptd.SenseInfoLength = (int)DriveInfoEjectLoadExtensions.IOControl.SenseInfoLength;
                sptd.TimeOutValue = 30;
                sptd.DataBuffer = gchOp1.AddrOfPinnedObject();
                sptd.Cdb[0] = 0x28;
                // Transfer length of 16 blocks in byte 8; with 512-byte blocks that is 8192 bytes,
                // which outdata.Length should match to receive them all.
                sptd.Cdb[8] = 0x10;

                /// <summary>
                /// Initializing output buffer for device
                /// </summary>
                IntPtr p = Marshal.AllocHGlobal(inputSize);
                Marshal.StructureToPtr(sptd, p, false);

                /// <summary>
                /// Send out SCSI command
                /// </summary>
                bool status1 = DriveInfoEjectLoadExtensions.IOControl.DeviceIoControl(
                   fileHandle.DangerousGetHandle(),
                   DriveInfoEjectLoadExtensions.IOControl.IOCTL_SCSI_PASS_THROUGH_DIRECT,
                   p, (uint)inputSize, p, (uint)inputSize,
                   out length, IntPtr.Zero);

                /// <summary>
                ///  Copying output buffer from device
                /// </summary>
                byte[] outputByte = new byte[inputSize];
                Marshal.Copy(p, outputByte, 0, inputSize);

                /// <summary>
                /// Print result buffer
                /// </summary>
                status = 0xFF;
                if (!status1)
                {
                    int errno = Marshal.GetLastWin32Error();
                    Console.Write("{0} ", errno);
                }
                else
                {
                    status = outputByte[2];
                    if (status > 0)
                    {
                        sensekey[0] = outputByte[size + 2];
                        sensekey[1] = outputByte[size + 12];
                        sensekey[2] = outputByte[size + 13];
                    }
                    else
                    {
                        // Copies exactly outdata.Length bytes into outdata after a zero
                        // ScsiStatus.
                        Marshal.Copy(sptd.DataBuffer, outdata, 0, sptd.DataTransferLength);
                    }
                }

                /// <summary>
                /// Releasing used variables
                /// </summary>
                Marshal.FreeHGlobal(p);
                // Frees the pin after the copy.
                gchOp1.Free();
            }
        }


        /// <summary>
        /// Command for Perform Operation, Set a CDB for the desired command
        /// the information return Sense Info
        /// </summary>

        public static void Get_Configuration(this DriveInfo drive, int featureNumber, byte reqType, ref byte status, ref byte[] sensekey,
                                     ref byte[] config_data, byte len)
        {

            /// <summary>
            /// Open drive
            /// </summary>
            using (SafeFileHandle fileHandle = Open(drive, true))
            {
                /// <summary>
                /// Initializing Inquiry buffer
                /// </summary>
                int size1 = len;

                // The transfer size is len, not config_data.Length; config_data must hold at least
                // len bytes, or the copy on good status throws.
                byte[] outputByte1 = new byte[size1];
                // Pinned reply buffer of len bytes.
                GCHandle gchOp1 = GCHandle.Alloc(outputByte1, GCHandleType.Pinned);

                /// <summary>
                /// Initializing SCSI Pass Through structure
                /// </summary>
                uint length = 0;
                SCSI_PASS_THROUGH_DIRECT sptd = new SCSI_PASS_THROUGH_DIRECT();
                sptd.Cdb = new byte[16]; // new variable

                int size = Marshal.SizeOf(typeof(SCSI_PASS_THROUGH_DIRECT));
                int inputSize = size + (int)DriveInfoEjectLoadExtensions.IOControl.SenseInfoLength;

                sptd.Length = (short)size;
                sptd.PathId = 0;
                sptd.TargetId = 0;
                sptd.Lun = 0;
                sptd.CdbLength = 10;
                sptd.DataIn = DriveInfoEjectLoadExtensions.IOControl.SCSI_IOCTL_DATA_IN;
                sptd.DataTransferLength = size1;
                sptd.SenseInfoOffset = (uint)size;
                sptd.SenseInfoLength = (int)DriveInfoEjectLoadExtensions.IOControl.SenseInfoLength;
                sptd.TimeOutValue = 30;
                sptd.DataBuffer = gchOp1.AddrOfPinnedObject();
                sptd.Cdb[0] = 0x46;
                // reqType goes unchanged into byte 1.
                sptd.Cdb[1] = reqType;
                // featureNumber is split big-endian over bytes 2–3: 0x0108 gives 01 08; bits above
                // the low 16 are dropped.
                sptd.Cdb[2] = (byte)((featureNumber >> 8) & 0xff);
                sptd.Cdb[3] = (byte)(featureNumber & 0xff);
                sptd.Cdb[4] = 0x00;
                sptd.Cdb[5] = 0x00;
                sptd.Cdb[6] = 0x00;
                sptd.Cdb[7] = 0x00;
                // Allocation length in byte 8 with byte 7 zero, so at most 255 bytes can be
                // requested through the byte-typed len.
                sptd.Cdb[8] = len;
                sptd.Cdb[9] = 0x00;

                /// <summary>
                /// Initializing output buffer for device
                /// </summary>
                IntPtr p = Marshal.AllocHGlobal(inputSize);
                Marshal.StructureToPtr(sptd, p, false);

                /// <summary>
                /// Send out SCSI command
                /// </summary>
                bool status1 = DriveInfoEjectLoadExtensions.IOControl.DeviceIoControl(
                   fileHandle.DangerousGetHandle(),
                   DriveInfoEjectLoadExtensions.IOControl.IOCTL_SCSI_PASS_THROUGH_DIRECT,
                   p, (uint)inputSize, p, (uint)inputSize,
                   out length, IntPtr.Zero);

                /// <summary>
                ///  Copying output buffer from device
                /// </summary>
                byte[] outputByte = new byte[inputSize];
                // Status and sense bytes are read from this copy of p.
                Marshal.Copy(p, outputByte, 0, inputSize);

                /// <summary>
                /// Print result buffer
                /// </summary>
                status = 0xFF;
                if (!status1)
                {
                    int errno = Marshal.GetLastWin32Error();
                    Console.Write("{0} ", errno);
                }
                else
                {
                    // ScsiStatus 0 leads to the copy into config_data; anything else fills
                    // sensekey.
                    status = outputByte[2];
                    if (status > 0)
                    {
                        sensekey[0] = outputByte[size + 2];
                        sensekey[1] = outputByte[size + 12];
                        sensekey[2] = outputByte[size + 13];
                    }
                    else
                    {
                        // Copies len bytes into the start of config_data; any bytes beyond len are
                        // left as they were.
                        Marshal.Copy(sptd.DataBuffer, config_data, 0, sptd.DataTransferLength);
                    }
                }

                /// <summary>
                /// Releasing used variables
                /// </summary>
                Marshal.FreeHGlobal(p);
                // Unpins the reply buffer after the copy.
                gchOp1.Free();
            }
        }

        /// <summary>
        /// Sends six-byte opcode 0x1E with byte 4 = 1 when _lock is true and 0 otherwise, with no
        /// data phase. Nothing is returned: the device's status and sense bytes reach p but are not
        /// read, and only a failed DeviceIoControl shows, as a printed error code.
        /// </summary>
        public static void Prevent_Allow_Medium_Removal(this DriveInfo drive, bool _lock)
        {
            /// <summary>
            /// Open drive
            /// </summary>
            using (SafeFileHandle fileHandle = Open(drive, true))
            {
                /// <summary>
                /// Initializing SCSI Pass Through structure
                /// </summary>
                uint length = 0;
                // No data buffer is set, so DataTransferLength and DataBuffer keep their zero
                // defaults.
                SCSI_PASS_THROUGH_DIRECT sptd = new SCSI_PASS_THROUGH_DIRECT();
                sptd.Cdb = new byte[16]; // new variable

                int size = Marshal.SizeOf(typeof(SCSI_PASS_THROUGH_DIRECT));
                int inputSize = size + (int)DriveInfoEjectLoadExtensions.IOControl.SenseInfoLength;

                sptd.Length = (short)size;
                sptd.PathId = 0;
                sptd.TargetId = 0;
                sptd.Lun = 0;
                // Six-byte command; bytes 1–3 and 5 stay zero.
                sptd.CdbLength = 6;
                sptd.DataIn = DriveInfoEjectLoadExtensions.IOControl.SCSI_IOCTL_DATA_UNSPECIFIED;
                sptd.SenseInfoOffset = (uint)size;
                sptd.SenseInfoLength = (int)DriveInfoEjectLoadExtensions.IOControl.SenseInfoLength;
                sptd.TimeOutValue = 30;
                sptd.Cdb[0] = 0x1E;
                // Byte 4 carries the choice: 0x01 for _lock true, 0x00 otherwise.
                sptd.Cdb[4] = _lock == true ? (byte)0x1: (byte)0x0;

                /// <summary>
                /// Initializing output buffer for device
                /// </summary>
                IntPtr p = Marshal.AllocHGlobal(inputSize);
                // Writes the structure into p; the sense tail is not cleared.
                Marshal.StructureToPtr(sptd, p, false);

                /// <summary>
                /// Send out SCSI command
                /// </summary>
                bool status1 = DriveInfoEjectLoadExtensions.IOControl.DeviceIoControl(
                   fileHandle.DangerousGetHandle(),
                   DriveInfoEjectLoadExtensions.IOControl.IOCTL_SCSI_PASS_THROUGH_DIRECT,
                   p, (uint)inputSize, p, (uint)inputSize,
                   out length, IntPtr.Zero);

                /// <summary>
                ///  Copying output buffer from device
                /// </summary>
                byte[] outputByte = new byte[inputSize];
                // Copied out but not examined further; the call's success is judged only by
                // status1.
                Marshal.Copy(p, outputByte, 0, inputSize);

                /// <summary>
                /// Print result buffer
                /// </summary>
                if (!status1)
                {
                    // The Win32 error code is printed and the method then returns normally.
                    int errno = Marshal.GetLastWin32Error();
                    Console.Write("{0} ", errno);
                }

                /// <summary>
                /// Releasing used variables
                /// </summary>
                Marshal.FreeHGlobal(p);
            }

        }

        /// <summary>
        /// Sends opcode 0x23 with allocation length 0x0080 in bytes 7–8, matching a fixed 128-byte
        /// scratch buffer, and copies all 128 bytes into rfc_data on good status.
        /// </summary>
        public static void Read_Format_Capacity(this DriveInfo drive, ref byte status, ref byte[] sensekey,
                                        ref byte[] rfc_data)
        {

            /// <summary>
            /// Open drive
            /// </summary>
            using (SafeFileHandle fileHandle = Open(drive, true))
            {
                /// <summary>
                /// Initializing Inquiry buffer
                /// </summary>
                int size1 = 128;

                // Fixed 128-byte reply buffer; rfc_data must be at least 128 bytes long, or the
                // copy on good status throws.
                byte[] outputByte1 = new byte[size1];
                GCHandle gchOp1 = GCHandle.Alloc(outputByte1, GCHandleType.Pinned);

                /// <summary>
                /// Initializing SCSI Pass Through structure
                /// </summary>
                uint length = 0;
                SCSI_PASS_THROUGH_DIRECT sptd = new SCSI_PASS_THROUGH_DIRECT();
                sptd.Cdb = new byte[16]; // new variable

                int size = Marshal.SizeOf(typeof(SCSI_PASS_THROUGH_DIRECT));
                int inputSize = size + (int)DriveInfoEjectLoadExtensions.IOControl.SenseInfoLength;

                sptd.Length = (short)size;
                sptd.PathId = 0;
                sptd.TargetId = 0;
                sptd.Lun = 0;
                sptd.CdbLength = 10;
                sptd.DataIn = DriveInfoEjectLoadExtensions.IOControl.SCSI_IOCTL_DATA_IN;
                // 128 bytes regardless of the size of rfc_data.
                sptd.DataTransferLength = size1;
                sptd.SenseInfoOffset = (uint)size;
                sptd.SenseInfoLength = (int)DriveInfoEjectLoadExtensions.IOControl.SenseInfoLength;
                sptd.TimeOutValue = 30;
                sptd.DataBuffer = gchOp1.AddrOfPinnedObject();
                sptd.Cdb[0] = 0x23;
                sptd.Cdb[7] = 0x00;
                // Bytes 7–8 = 00 80 give the big-endian allocation length 128, the same as size1.
                sptd.Cdb[8] = 0x80;

                /// <summary>
                /// Initializing output buffer for device
                /// </summary>
                IntPtr p = Marshal.AllocHGlobal(inputSize);
                Marshal.StructureToPtr(sptd, p, false);

                /// <summary>
                /// Send out SCSI command
                /// </summary>
                bool status1 = DriveInfoEjectLoadExtensions.IOControl.DeviceIoControl(
                   fileHandle.DangerousGetHandle(),
                   DriveInfoEjectLoadExtensions.IOControl.IOCTL_SCSI_PASS_THROUGH_DIRECT,
                   p, (uint)inputSize, p, (uint)inputSize,
                   out length, IntPtr.Zero);

                /// <summary>
                ///  Copying output buffer from device
                /// </summary>
                byte[] outputByte = new byte[inputSize];
                // The block as the driver returned it, read for status and sense.
                Marshal.Copy(p, outputByte, 0, inputSize);

                /// <summary>
                /// Print result buffer
                /// </summary>
                status = 0xFF;
                if (!status1)
                {
                    int errno = Marshal.GetLastWin32Error();
                    Console.Write("{0} ", errno);
                }
                else
                {
                    // ScsiStatus 0 means the 128 reply bytes are copied; nonzero fills sensekey.
                    status = outputByte[2];
                    if (status > 0)
                    {
                        sensekey[0] = outputByte[size + 2];
                        sensekey[1] = outputByte[size + 12];
                        sensekey[2] = outputByte[size + 13];
                    }
                    else
                    {
                        // Copies 128 bytes into the start of rfc_data; anything after them is left
                        // as it was.
                        Marshal.Copy(sptd.DataBuffer, rfc_data, 0, sptd.DataTransferLength);
                    }
                }               

                /// <summary>
                /// Releasing used variables
                /// </summary>
                Marshal.FreeHGlobal(p);
                // Unpins the reply buffer after the copy.
                gchOp1.Free();
            }
        }

        /// <summary>
        /// Sends FSCTL_DISMOUNT_VOLUME on a freshly opened handle and discards the result, so a
        /// refused dismount produces no exception or message; the handle is disposed in the finally
        /// block either way.
        /// </summary>
        public static void testVolume(this DriveInfo drive)
        {
            uint lpBytesReturned;

            // Open is outside the try: if it throws, there is no handle to dispose.
            SafeFileHandle fileHandle = Open(drive, true);

            try
            {
                // No buffers are needed for the dismount code, so both sizes are zero; ioBool is
                // not checked afterwards.
                bool ioBool = DriveInfoEjectLoadExtensions.IOControl.DeviceIoControl(fileHandle.DangerousGetHandle(), DriveInfoEjectLoadExtensions.IOControl.FSCTL_DISMOUNT_VOLUME,
                    IntPtr.Zero, 0, IntPtr.Zero, 0, out lpBytesReturned, IntPtr.Zero);
            }
            finally
            {
                if (fileHandle != null)
                {
                    // Closes the handle the dismount request went through.
                    fileHandle.Dispose();
                }
            }
        }

        /// <summary>
        /// Sends FSCTL_LOCK_VOLUME. The lock lasts as long as its handle, so the handle is kept in
        /// lockedVolume; a lock refused because of other open handles throws a Win32Exception.
        /// </summary>
        public static void LockVolume(this DriveInfo drive)
        {
            uint lpBytesReturned;

            // Opened outside the try so that an Open failure propagates with nothing to clean up.
            SafeFileHandle fileHandle = Open(drive, true);

            try
            {
                bool ioBool = DriveInfoEjectLoadExtensions.IOControl.DeviceIoControl(fileHandle.DangerousGetHandle(), DriveInfoEjectLoadExtensions.IOControl.FSCTL_LOCK_VOLUME,
                    IntPtr.Zero, 0, IntPtr.Zero, 0, out lpBytesReturned, IntPtr.Zero);
                // A refused lock throws with the Win32 code; the finally block then disposes the
                // handle, so nothing is left in lockedVolume.
                if (!ioBool)
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }
                // A second LockVolume overwrites the field with the newer handle.
                lockedVolume = fileHandle;
                // Clearing the local hands ownership to lockedVolume; without it the finally block
                // would close the handle and end the lock as soon as the method returned.
                fileHandle = null;
            }
            finally
            {
                // Only reached with a non-null handle when the lock failed or threw.
                if (fileHandle != null)
                {
                    fileHandle.Dispose();
                }
            }
        }

        /// <summary>
        /// Sends FSCTL_UNLOCK_VOLUME on the handle that LockVolume kept (a new one if none is kept)
        /// and closes it; a refused unlock throws a Win32Exception.
        /// </summary>
        public static void UnLockVolume(this DriveInfo drive)
        {
            uint lpBytesReturned;

            // Uses the handle LockVolume kept if there is one, and otherwise opens a new handle on
            // the drive.
            SafeFileHandle fileHandle = lockedVolume ?? Open(drive, true);
            // The field is cleared before the request, so even if unlock throws, no disposed
            // handle is left behind for a later call to pick up.
            lockedVolume = null;

            try
            {
                bool ioBool = DriveInfoEjectLoadExtensions.IOControl.DeviceIoControl(fileHandle.DangerousGetHandle(), DriveInfoEjectLoadExtensions.IOControl.FSCTL_UNLOCK_VOLUME,
                    IntPtr.Zero, 0, IntPtr.Zero, 0, out lpBytesReturned, IntPtr.Zero);
                // A refused unlock throws with the Win32 code after the finally block has closed
                // the handle.
                if (!ioBool)
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }
            }
            finally
            {
                if (fileHandle != null)
                {
                    // Closing the handle also ends any lock taken through it, so after this call
                    // nothing in this class holds the volume.
                    fileHandle.Dispose();
                }
            }
        }

        /// <summary>
        /// Same 0xEA command as the three-argument readHidden, except byte 8 is 0x08 when is4K is
        /// true and 0x02 otherwise; the byte count moved is still outdata.Length, so the caller's
        /// buffer length alone decides it.
        /// </summary>
        public static void readHidden(this DriveInfo drive, ref byte status, ref byte[] outdata, ref byte[] sensekey, bool is4K)
        {

                /// <summary>
                /// Open drive
                /// </summary>
                using (SafeFileHandle fileHandle = Open(drive, true))
                {
                /// <summary>
                /// Initializing Inquiry buffer
                /// </summary>
                int size1 = outdata.Length;
                // Scratch reply buffer the size of outdata; outdata is written only after a good
                // status.
                byte[] outputByte1 = new byte[size1];
                // Pinned so DataBuffer stays valid until the copy is done.
                GCHandle gchOp1 = GCHandle.Alloc(outputByte1, GCHandleType.Pinned);

                /// <summary>
                /// Initializing SCSI Pass Through structure
                /// </summary>
                uint length = 0;
                SCSI_PASS_THROUGH_DIRECT sptd = new SCSI_PASS_THROUGH_DIRECT();
                sptd.Cdb = new byte[16]; // new variable

                int size = Marshal.SizeOf(typeof(SCSI_PASS_THROUGH_DIRECT));
                int inputSize = size + (int)DriveInfoEjectLoadExtensions.IOControl.SenseInfoLength;

                sptd.Length = (short)size;
                sptd.PathId = 0;
                sptd.TargetId = 0;
                sptd.Lun = 0;
                sptd.CdbLength = 10;
                sptd.DataIn = DriveInfoEjectLoadExtensions.IOControl.SCSI_IOCTL_DATA_IN;
                sptd.DataTransferLength = size1;
                sptd.SenseInfoOffset = (uint)size;
                sptd.SenseInfoLength = (int)DriveInfoEjectLoadExtensions.IOControl.SenseInfoLength;
                sptd.TimeOutValue = 30;
                sptd.DataBuffer = gchOp1.AddrOfPinnedObject();
                sptd.Cdb[0] = 0xEA;
                sptd.Cdb[1] = 0x21; //00100001b
                sptd.Cdb[2] = 0x00;
                // The only byte that depends on is4K: true gives 0x08, false gives 0x02.
                sptd.Cdb[8] = (byte)(is4K == true ? 0x08 : 0x02);

                /// <summary>
                /// Initializing output buffer for device
                /// </summary>
                IntPtr p = Marshal.AllocHGlobal(inputSize);
                // Writes the structure into p; the sense area after it is not cleared.
                Marshal.StructureToPtr(sptd, p, false);

                /// <summary>
                /// Send out SCSI command
                /// </summary>
                bool status1 = DriveInfoEjectLoadExtensions.IOControl.DeviceIoControl(
                   fileHandle.DangerousGetHandle(),
                   DriveInfoEjectLoadExtensions.IOControl.IOCTL_SCSI_PASS_THROUGH_DIRECT,
                   p, (uint)inputSize, p, (uint)inputSize,
                   out length, IntPtr.Zero);

                /// <summary>
                ///  Copying output buffer from device
                /// </summary>
                byte[] outputByte = new byte[inputSize];
                // Copy of p after the call, used for ScsiStatus and the sense bytes.
                Marshal.Copy(p, outputByte, 0, inputSize);

                /// <summary>
                /// Print result buffer
                /// </summary>
                status = 0xFF;
                if (!status1)
                {
                    int errno = Marshal.GetLastWin32Error();
                    Console.Write("{0} ", errno);
                }
                else
                {
                    // ScsiStatus 0 leads to the data copy; nonzero fills sensekey.
                    status = outputByte[2];
                    if (status > 0)
                    {
                        sensekey[0] = outputByte[size + 2];
                        sensekey[1] = outputByte[size + 12];
                        sensekey[2] = outputByte[size + 13];
                    }
                    else
                    {
                        // Copies outdata.Length bytes from the pinned scratch array.
                        Marshal.Copy(sptd.DataBuffer, outdata, 0, sptd.DataTransferLength);
                    }
                }

                /// <summary>
                /// Releasing used variables
                /// </summary>
                Marshal.FreeHGlobal(p);
                // Frees the pin once the copy has finished.
                gchOp1.Free();
            }

        }


        /// <summary>
        /// Same 0xEB command as the three-argument writeHidden, with byte 8 chosen by is4K (0x08 or
        /// 0x02), sending the caller's pinned buffer with a 600 timeout.
        /// </summary>
        public static void writeHidden(this DriveInfo drive, ref byte status, ref byte[] buffer, ref byte[] sensekey, bool is4K)
        {
            /// <summary>
            /// Open drive
            /// </summary>
            using (SafeFileHandle fileHandle = Open(drive, true))
            {
                /// <summary>
                /// Initializing Inquiry buffer
                /// </summary>
                int size1 = buffer.Length;
                // The caller's array is pinned directly; its length is the number of bytes sent.
                GCHandle gchOp1 = GCHandle.Alloc(buffer, GCHandleType.Pinned);

                /// <summary>
                /// Initializing SCSI Pass Through structure
                /// </summary>
                uint length = 0;
                SCSI_PASS_THROUGH_DIRECT sptd = new SCSI_PASS_THROUGH_DIRECT();
                sptd.Cdb = new byte[16]; // new variable

                int size = Marshal.SizeOf(typeof(SCSI_PASS_THROUGH_DIRECT));
                int inputSize = size + (int)DriveInfoEjectLoadExtensions.IOControl.SenseInfoLength;

                sptd.Length = (short)size;
                sptd.PathId = 0;
                sptd.TargetId = 0;
                sptd.Lun = 0;
                sptd.CdbLength = 10;
                // Outbound transfer from the pinned caller array to the device.
                sptd.DataIn = DriveInfoEjectLoadExtensions.IOControl.SCSI_IOCTL_DATA_OUT;
                sptd.DataTransferLength = size1;
                sptd.SenseInfoOffset = (uint)size;
                sptd.SenseInfoLength = (int)DriveInfoEjectLoadExtensions.IOControl.SenseInfoLength;
                sptd.TimeOutValue = 600;
                sptd.DataBuffer = gchOp1.AddrOfPinnedObject();
                sptd.Cdb[0] = 0xEB;
                sptd.Cdb[1] = 0x21; //00100001b
                sptd.Cdb[2] = 0x00;
                // is4K only changes this byte; the transfer length still follows buffer.Length.
                sptd.Cdb[8] = (byte)(is4K == true ? 0x08 : 0x02);

                /// <summary>
                /// Initializing output buffer for device
                /// </summary>
                IntPtr p = Marshal.AllocHGlobal(inputSize);
                // Structure into p ahead of the call.
                Marshal.StructureToPtr(sptd, p, false);

                /// <summary>
                /// Send out SCSI command
                /// </summary>
                bool status1 = DriveInfoEjectLoadExtensions.IOControl.DeviceIoControl(
                   fileHandle.DangerousGetHandle(),
                   DriveInfoEjectLoadExtensions.IOControl.IOCTL_SCSI_PASS_THROUGH_DIRECT,
                   p, (uint)inputSize, p, (uint)inputSize,
                   out length, IntPtr.Zero);

                /// <summary>
                ///  Copying output buffer from device
                /// </summary>
                byte[] outputByte = new byte[inputSize];
                // Copy of the returned block; no data comes back for a write.
                Marshal.Copy(p, outputByte, 0, inputSize);

                /// <summary>
                /// Print result buffer
                /// </summary>
                status = 0xFF;
                if (!status1)
                {
                    int errno = Marshal.GetLastWin32Error();
                    Console.Write("{0} ", errno);
                }
                else
                {
                    // Nonzero status fills sensekey; zero leaves it unchanged.
                    status = outputByte[2];
                    if (status > 0)
                    {
                        sensekey[0] = outputByte[size + 2];
                        sensekey[1] = outputByte[size + 12];
                        sensekey[2] = outputByte[size + 13];
                    }
                }

                /// <summary>
                /// Releasing used variables
                /// </summary>
                Marshal.FreeHGlobal(p);
                // Unpins the caller's array after the call.
                gchOp1.Free();
            }

        }

        /// <summary>
        /// Sends a caller-built command as a 12-byte inbound command and returns outdata.Length
        /// bytes. cdb is copied to the start of the 16-byte Cdb, bytes beyond cdb.Length stay zero,
        /// and a cdb longer than 16 makes Array.Copy throw.
        /// </summary>
        public static void sendSDCmd(this DriveInfo drive, byte[] cdb, ref byte status, ref byte[] outdata, ref byte[] sensekey)
        {
            /// <summary>
            /// Open drive
            /// </summary>
            using (SafeFileHandle fileHandle = Open(drive, true))
            {
                /// <summary>
                /// Initializing Inquiry buffer
                /// </summary>
                int size1 = outdata.Length;
                // Reply buffer sized to outdata, pinned below; outdata is filled from it only on
                // good status.
                byte[] Buffer = new byte[size1];
                GCHandle gchOp1 = GCHandle.Alloc(Buffer, GCHandleType.Pinned);

                /// <summary>
                /// Initializing SCSI Pass Through structure
                /// </summary>
                uint length = 0;
                SCSI_PASS_THROUGH_DIRECT sptd = new SCSI_PASS_THROUGH_DIRECT();
                sptd.Cdb = new byte[16]; // new variable

                int size = Marshal.SizeOf(typeof(SCSI_PASS_THROUGH_DIRECT));
                int inputSize = size + (int)DriveInfoEjectLoadExtensions.IOControl.SenseInfoLength;

                sptd.Length = (short)size;
                sptd.PathId = 0;
                sptd.TargetId = 0;
                sptd.Lun = 0;
                // Twelve bytes are sent whatever cdb's length: a shorter cdb is padded with zeros,
                // and bytes 12–15 of a longer one are ignored by the driver.
                sptd.CdbLength = 12;
                // Always inbound, so commands that send data need sendSDCmdWData instead.
                sptd.DataIn = DriveInfoEjectLoadExtensions.IOControl.SCSI_IOCTL_DATA_IN;
                sptd.DataTransferLength = size1;
                sptd.SenseInfoOffset = (uint)size;
                sptd.SenseInfoLength = (int)DriveInfoEjectLoadExtensions.IOControl.SenseInfoLength;
                sptd.TimeOutValue = 30;
                sptd.DataBuffer = gchOp1.AddrOfPinnedObject();

                // Copies cdb.Length bytes; passing null throws ArgumentNullException before the
                // device is touched.
                Array.Copy(cdb, 0, sptd.Cdb, 0, cdb.Length);
                /// <summary>
                /// Initializing output buffer for device
                /// </summary>
                IntPtr p = Marshal.AllocHGlobal(inputSize);
                // Writes the structure, including the copied command bytes, into p.
                Marshal.StructureToPtr(sptd, p, false);

                /// <summary>
                /// Send out SCSI command
                /// </summary>
                bool status1 = DriveInfoEjectLoadExtensions.IOControl.DeviceIoControl(
                   fileHandle.DangerousGetHandle(),
                   DriveInfoEjectLoadExtensions.IOControl.IOCTL_SCSI_PASS_THROUGH_DIRECT,
                   p, (uint)inputSize, p, (uint)inputSize,
                   out length, IntPtr.Zero);

                /// <summary>
                ///  Copying output buffer from device
                /// </summary>
                byte[] outputByte = new byte[inputSize];
                // Snapshot of p after the driver has updated status and sense.
                Marshal.Copy(p, outputByte, 0, inputSize);

                /// <summary>
                /// Print result buffer
                /// </summary>
                status = 0xFF;
                if (!status1)
                {
                    int errno = Marshal.GetLastWin32Error();
                    Console.Write("{0} ", errno);
                }
                else
                {
                    // ScsiStatus 0 leads to the data copy; nonzero fills sensekey.
                    status = outputByte[2];
                    if (status > 0)
                    {
                        sensekey[0] = outputByte[size + 2];
                        sensekey[1] = outputByte[size + 12];
                        sensekey[2] = outputByte[size + 13];
                    }
                    else
                    {
                        // outdata receives exactly outdata.Length bytes from the pinned reply
                        // buffer.
                        Marshal.Copy(sptd.DataBuffer, outdata, 0, sptd.DataTransferLength);
                    }
                }

                /// <summary>
                /// Releasing used variables
                /// </summary>
                Marshal.FreeHGlobal(p);
                // Unpins the reply buffer after the copy.
                gchOp1.Free();
            }
        }


        /// <summary>
        /// Sends a caller-built 12-byte command with an outbound data phase taken straight from the
        /// caller's pinned buffer, and returns only status and sense bytes.
        /// </summary>
        public static void sendSDCmdWData(this DriveInfo drive, byte[] cdb, ref byte status, ref byte[] buffer, ref byte[] sensekey)
        {
            /// <summary>
            /// Open drive
            /// </summary>
            using (SafeFileHandle fileHandle = Open(drive, true))
            {
                /// <summary>
                /// Initializing Inquiry buffer
                /// </summary>
                int size1 = buffer.Length;
                // The caller's own array is pinned with no copy, and its length sets the transfer
                // size.
                GCHandle gchOp1 = GCHandle.Alloc(buffer, GCHandleType.Pinned);

                /// <summary>
                /// Initializing SCSI Pass Through structure
                /// </summary>
                uint length = 0;
                SCSI_PASS_THROUGH_DIRECT sptd = new SCSI_PASS_THROUGH_DIRECT();
                sptd.Cdb = new byte[16]; // new variable

                int size = Marshal.SizeOf(typeof(SCSI_PASS_THROUGH_DIRECT));
                int inputSize = size + (int)DriveInfoEjectLoadExtensions.IOControl.SenseInfoLength;

                sptd.Length = (short)size;
                sptd.PathId = 0;
                sptd.TargetId = 0;
                sptd.Lun = 0;
                sptd.CdbLength = 12;
                // 0x00 is SCSI_IOCTL_DATA_OUT: the driver reads buffer and sends it to the device.
                sptd.DataIn = 0x00;
                sptd.DataTransferLength = size1;
                sptd.SenseInfoOffset = (uint)size;
                sptd.SenseInfoLength = (int)DriveInfoEjectLoadExtensions.IOControl.SenseInfoLength;
                // The same 600 timeout as the vendor write commands.
                sptd.TimeOutValue = 600;
                sptd.DataBuffer = gchOp1.AddrOfPinnedObject();
                // As in sendSDCmd, a cdb longer than 16 throws; shorter ones leave the rest of the
                // Cdb zero.
                Array.Copy(cdb, 0, sptd.Cdb, 0, cdb.Length);
                /// <summary>
                /// Initializing output buffer for device
                /// </summary>
                IntPtr p = Marshal.AllocHGlobal(inputSize);
                Marshal.StructureToPtr(sptd, p, false);

                /// <summary>
                /// Send out SCSI command
                /// </summary>
                bool status1 = DriveInfoEjectLoadExtensions.IOControl.DeviceIoControl(
                   fileHandle.DangerousGetHandle(),
                   DriveInfoEjectLoadExtensions.IOControl.IOCTL_SCSI_PASS_THROUGH_DIRECT,
                   p, (uint)inputSize, p, (uint)inputSize,
                   out length, IntPtr.Zero);

                /// <summary>
                ///  Copying output buffer from device
                /// </summary>
                byte[] outputByte = new byte[inputSize];
                // Only the status and sense bytes of this snapshot are used.
                Marshal.Copy(p, outputByte, 0, inputSize);


                /// <summary>
                /// Print result buffer
                /// </summary>
                status = 0xFF;
                if (!status1)
                {
                    int errno = Marshal.GetLastWin32Error();
                    Console.Write("{0} ", errno);
                }
                else
                {
                    // A nonzero ScsiStatus fills sensekey; zero leaves it as passed in.
                    status = outputByte[2];
                    if (status > 0)
                    {
                        sensekey[0] = outputByte[size + 2];
                        sensekey[1] = outputByte[size + 12];
                        sensekey[2] = outputByte[size + 13];
                    }
                }

                /// <summary>
                /// Releasing used variables
                /// </summary>
                Marshal.FreeHGlobal(p);
                // Unpins the caller's array once the device call has finished.
                gchOp1.Free();

            }
        }


    }
}
