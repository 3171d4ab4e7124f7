// Stand-in for the UnityHawk emulator package (a device): Savestate, an asset holding a saved
// machine state. Plain: it holds only memory values, filled with WriteUnsigned (by tests).
using System;
using UnityEngine;

namespace UnityHawk
{
    public class Savestate : ScriptableObject
    {
        [NonSerialized] internal readonly Memory memory = new Memory();

        public void WriteUnsigned(long address, uint value, int size, bool littleEndian = true, string domain = null) =>
            memory.Write(address, value, size, littleEndian, domain);

        public uint ReadUnsigned(long address, int size, bool littleEndian = true, string domain = null) =>
            memory.Read(address, size, littleEndian, domain);
    }
}
