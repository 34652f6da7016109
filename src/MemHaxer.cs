/*
 * Finds a running process by name, opens a handle to it with query, read, write and operation
 * rights, and then searches its memory for raw bytes, doubles or UTF-8 text, and reads or writes
 * 8-byte doubles. The factory methods create the handle, and every other method uses the stored
 * hProcess. Search walks memory regions with VirtualQueryEx, reads the usable ones through
 * ReadBytes, and returns an address that ReadDouble and SetDouble can then use. Every address is
 * cast to 32 bits before a native call, so only the low 4 GB of the target can be reached.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Valvilio
{
    public partial class MemHaxer
    {
            /// <summary>
            /// Access rights that CreateFromProcessName ORs together, giving 0x0438.
            /// </summary>
            const int PROCESS_VM_READ = 0x0010;
            const int PROCESS_VM_WRITE = 0x0020;
            const int PROCESS_VM_OPERATION = 0x0008;
            const int PROCESS_QUERY_INFORMATION = 0x0400;

            public readonly string Name;
            public readonly UInt32 ID;

            /// <summary>
            /// All seven fields are uint, so this matches the 32-bit form of the structure (28
            /// bytes). Search sizes its unmanaged buffer with Marshal.SizeOf of this type.
            /// </summary>
            [StructLayout(LayoutKind.Sequential)]
            public struct MEMORY_BASIC_INFORMATION
            {
                public uint BaseAddress;
                public uint AllocationBase;
                public uint AllocationProtect;
                public uint RegionSize;
                public uint State;
                public uint Protect;
                public uint Type;
            }


            [DllImport("kernel32.dll")]
            public static extern IntPtr OpenProcess(int dwDesiredAccess, bool bInheritHandle, int dwProcessId);

            [DllImport("kernel32.dll", SetLastError = true)]
            public static extern UInt32 ReadProcessMemory(IntPtr hProcess, int lpBaseAddress, IntPtr lpBuffer, int dwSize, ref int lpNumberOfBytesRead);

            [DllImport("kernel32.dll", SetLastError = true)]
            public static extern UInt32 WriteProcessMemory(IntPtr hProcess, int lpBaseAddress, IntPtr lpBuffer, int dwSize, ref int lpNumberOfBytesWritten);

            [DllImport("kernel32.dll", SetLastError = true)]
            public static extern UInt32 VirtualProtectEx(IntPtr hProcess, UInt32 lpAddress, UInt32 dwSize, UInt32 flNewProtect, IntPtr lpflOldProtect);

            [DllImport("kernel32.dll", SetLastError = true)]
            public static extern UInt32 VirtualQueryEx(IntPtr hProcess, UInt32 lpAddress, IntPtr lpBuffer, UInt32 dwLength);

            [DllImport("kernel32.dll")]
            public static extern UInt32 GetProcessId(IntPtr hProcess);


            /// <summary>
            /// Set once by the constructor from OpenProcess's result, and passed to every native
            /// call.
            /// </summary>
            IntPtr hProcess = (IntPtr)0;
            /// <summary>
            /// Private, so instances come only from the CreateFromProcessName factories, which
            /// check the handle first.
            /// </summary>
            MemHaxer(string _Name, IntPtr _hProcess, UInt32 id)
            {
                this.Name = _Name;
                this.hProcess = _hProcess;
                this.ID = id;
            }

            /// <summary>
            /// The pointer write stores val's eight bytes in machine byte order, the same layout
            /// SetDouble writes. Only exact bit patterns match, so 0.1 will not find 0.1000001.
            /// </summary>
            public unsafe ulong SearchDouble(double val, ulong offset = 0, ulong maxOffset = 0)
            {
                byte[] bytes = new byte[8];
                fixed (byte* p = bytes)
                {
                    *(double*)p = val;
                }
                return Search(bytes, offset, maxOffset);
            }

            public ulong SearchString(string text, ulong offset = 0, ulong maxOffset = 0)
            {
                // The bytes are searched with no terminator, so "abc" matches three bytes.
                return Search(Encoding.UTF8.GetBytes(text), offset, maxOffset);
            }

            const uint MEM_COMMIT = 0x1000;
            const uint PAGE_GUARD = 0x100;
            const uint PAGE_NOACCESS = 0x01;

            /// <summary>
            /// Address of the first copy of pattern at or after offset, or 0 when none. Committed,
            /// readable regions are walked with VirtualQueryEx up to maxOffset (0 means the whole
            /// 32-bit address space); a match may not start at or past maxOffset.
            /// </summary>
            public ulong Search(byte[] pattern, ulong offset, ulong maxOffset)
            {
                if (pattern == null || pattern.Length == 0)
                    return 0;
                // A maxOffset of 0 or above 32 bits becomes 0xFFFFFFFF, which is the highest start
                // a match may have.
                ulong end = (maxOffset == 0 || maxOffset > uint.MaxValue) ? uint.MaxValue : maxOffset;
                int mbiSize = Marshal.SizeOf(typeof(MEMORY_BASIC_INFORMATION));
                IntPtr mbiPtr = Marshal.AllocHGlobal(mbiSize);
                try
                {
                    ulong address = offset;
                    while (address < end)
                    {
                        // A failed query, for example past the highest address the target has,
                        // ends the whole search with 0, even if later regions exist.
                        if (VirtualQueryEx(hProcess, (uint)address, mbiPtr, (uint)mbiSize) == 0)
                            return 0;
                        MEMORY_BASIC_INFORMATION mbi = (MEMORY_BASIC_INFORMATION)Marshal.PtrToStructure(mbiPtr, typeof(MEMORY_BASIC_INFORMATION));
                        ulong regionEnd = (ulong)mbi.BaseAddress + mbi.RegionSize;
                        // Stops if the region would not move address forward, which would
                        // otherwise loop forever.
                        if (mbi.RegionSize == 0 || regionEnd <= address)
                            return 0;
                        // Skips reserved or free regions and guard or no-access pages, because
                        // reading them fails.
                        if (mbi.State == MEM_COMMIT && (mbi.Protect & (PAGE_GUARD | PAGE_NOACCESS)) == 0)
                        {
                            // The region is read in chunks of at most 1 MB that overlap by one
                            // pattern length, so a match across a chunk border is still found.
                            ulong readEnd = Math.Min(regionEnd, end - 1 + (ulong)pattern.Length);
                            // readEnd lets a match that starts just below end be read in full.
                            // With end 0x1000 and a 4-byte pattern, reading stops at 0x1003.
                            for (ulong chunk = address; chunk < readEnd && chunk < end; chunk += 0x100000)
                            {
                                // Each read covers 1 MB plus pattern.Length-1 bytes. With chunk
                                // 0x400000 and an 8-byte pattern, chunkEnd is 0x500007, so a match
                                // starting at 0x4FFFFF fits, and the next chunk starts at
                                // 0x500000.
                                ulong chunkEnd = Math.Min(readEnd, chunk + 0x100000 + (ulong)pattern.Length - 1);
                                byte[] data = ReadBytes(chunk, (int)(chunkEnd - chunk));
                                // An unreadable chunk drops the rest of this region, and the
                                // search goes on with the next region.
                                if (data == null)
                                    break;
                                // The bound uses data.Length, not the size asked for, because
                                // ReadBytes may return fewer bytes. Starts at or past end are not
                                // tried.
                                for (int i = 0; i + pattern.Length <= data.Length && chunk + (ulong)i < end; i++)
                                {
                                    int j = 0;
                                    while (j < pattern.Length && data[i + j] == pattern[j])
                                        j++;
                                    if (j == pattern.Length)
                                        return chunk + (ulong)i;
                                }
                            }
                        }
                        // The next query starts at the first byte after this region.
                        address = regionEnd;
                    }
                    return 0;
                }
                finally
                {
                    // Runs on every return path, including the early returns inside the loop.
                    Marshal.FreeHGlobal(mbiPtr);
                }
            }

            /// <summary>
            /// count bytes of the other process's memory at address, or null when they can't be
            /// read.
            /// </summary>
            byte[] ReadBytes(ulong address, int count)
            {
                // Gives an empty array rather than null, so Search's loop just skips it.
                if (count <= 0)
                    return new byte[0];
                IntPtr buffer = Marshal.AllocHGlobal(count);
                try
                {
                    int read = 0;
                    // The double cast keeps the low 32 bits of the address as pointer bits;
                    // addresses above 0x7FFFFFFF become negative ints. A zero byte count is
                    // treated as failure.
                    if (ReadProcessMemory(hProcess, (int)(uint)address, buffer, count, ref read) == 0 || read <= 0)
                        return null;
                    // The array is sized by the bytes actually read, which can be fewer than
                    // count, so callers must check the length.
                    byte[] data = new byte[read];
                    Marshal.Copy(buffer, data, 0, read);
                    return data;
                }
                finally
                {
                    Marshal.FreeHGlobal(buffer);
                }
            }

            /// <summary>
            /// The double stored at address, or 0 when it can't be read.
            /// </summary>
            public double ReadDouble(ulong address)
            {
                byte[] data = ReadBytes(address, 8);
                // A stored 0.0 and a failed read both give 0.
                if (data == null || data.Length < 8)
                    return 0;
                return BitConverter.ToDouble(data, 0);
            }

            /// <summary>
            /// Writes value as 8 bytes at address; a failed write is ignored.
            /// </summary>
            public void SetDouble(ulong address, double value)
            {
                // Machine byte order, the same layout ReadDouble and SearchDouble use.
                byte[] data = BitConverter.GetBytes(value);
                IntPtr buffer = Marshal.AllocHGlobal(data.Length);
                try
                {
                    Marshal.Copy(data, 0, buffer, data.Length);
                    int written = 0;
                    // The return value and written count are not checked.
                    WriteProcessMemory(hProcess, (int)(uint)address, buffer, data.Length, ref written);
                }
                finally
                {
                    Marshal.FreeHGlobal(buffer);
                }
            }

            /// <summary>
            /// Tries the names in order and returns the first process that can be opened, or null
            /// if none can.
            /// </summary>
            public static MemHaxer CreateFromProcessName(IEnumerable<string> names)
            {
                foreach (var name in names)
                {
                    var result = CreateFromProcessName(name);
                    if (result != null)
                    {
                        return result;
                    }
                }
                return null;
            }
            public static MemHaxer CreateFromProcessName(string name)
            {
                // GetProcessesByName expects the name without ".exe". When several processes
                // match, only the first one in the array is used.
                var ps = Process.GetProcessesByName(name);
                if (ps.Length == 0)
                {
                    return null;
                }
                Process p = ps[0];
                // A zero handle, for example when access is denied, makes the factory return null.
                var proc = OpenProcess(PROCESS_QUERY_INFORMATION | PROCESS_VM_READ | PROCESS_VM_WRITE | PROCESS_VM_OPERATION, false, p.Id);
                if (proc == IntPtr.Zero)
                {
                    return null;
                }
                // Name stores the string passed in, not the name of the process.
                return new MemHaxer(name, proc, (uint)p.Id);
            }
        }
}
