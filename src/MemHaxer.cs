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
            /// These rights are combined in CreateFromProcessName. Query rights serve
            /// VirtualQueryEx, and VM_OPERATION serves VirtualProtectEx and WriteProcessMemory.
            /// </summary>
            const int PROCESS_VM_READ = 0x0010;
            const int PROCESS_VM_WRITE = 0x0020;
            const int PROCESS_VM_OPERATION = 0x0008;
            const int PROCESS_QUERY_INFORMATION = 0x0400;

            public readonly string Name;
            public readonly UInt32 ID;

            /// <summary>
            /// Every field is 32 bits wide, which matches this structure's layout only for a 32-bit
            /// address space.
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

            /// <summary>
            /// The address is an int, so only the low 2 GB of addresses can be passed.
            /// </summary>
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


            IntPtr hProcess = (IntPtr)0;
            MemHaxer(string _Name, IntPtr _hProcess, UInt32 id)
            {
                this.Name = _Name;
                this.hProcess = _hProcess;
                this.ID = id;
            }

            /// <summary>
            /// The double is stored as 8 bytes in machine order. On x86, 1.0 becomes 00 00 00 00 00
            /// 00 F0 3F.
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
                // UTF-8 with no terminator, so "ab" is 61 62. Text held as UTF-16 will not match.
                return Search(Encoding.UTF8.GetBytes(text), offset, maxOffset);
            }

            public static MemHaxer CreateFromProcessName(IEnumerable<string> names)
            {
                // Names are tried in order, and the first one that both runs and opens wins. An
                // empty sequence returns null.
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
                // match, only the first is used.
                var ps = Process.GetProcessesByName(name);
                if (ps.Length == 0)
                {
                    return null;
                }
                Process p = ps[0];
                var proc = OpenProcess(PROCESS_QUERY_INFORMATION | PROCESS_VM_READ | PROCESS_VM_WRITE | PROCESS_VM_OPERATION, false, p.Id);
                if (proc == IntPtr.Zero)
                {
                    return null;
                }
                return new MemHaxer(name, proc, (uint)p.Id);
            }
        }
}
