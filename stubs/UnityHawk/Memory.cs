// Stand-in for the UnityHawk emulator package (a device): the memory of an emulated machine and of a
// Savestate. Plain: sparse byte values by address, one table per domain (null = the default domain);
// bytes never written read 0. Multi-byte values are 1 to 4 bytes, little-endian unless told otherwise.
using System;
using System.Collections.Generic;

namespace UnityHawk
{
    internal sealed class Memory
    {
        readonly Dictionary<string, Dictionary<long, byte>> domains = new Dictionary<string, Dictionary<long, byte>>();

        Dictionary<long, byte> Domain(string domain)
        {
            domain = domain ?? "";
            if (!domains.TryGetValue(domain, out var bytes))
            {
                bytes = new Dictionary<long, byte>();
                domains[domain] = bytes;
            }
            return bytes;
        }

        public byte this[string domain, long address]
        {
            get => Domain(domain).TryGetValue(address, out var b) ? b : (byte)0;
            set => Domain(domain)[address] = value;
        }

        public uint Read(long address, int size, bool littleEndian, string domain)
        {
            CheckSize(size);
            uint value = 0;
            for (int i = 0; i < size; i++)
            {
                value |= (uint)this[domain, address + i] << (8 * Shift(i, size, littleEndian));
            }
            return value;
        }

        public void Write(long address, uint value, int size, bool littleEndian, string domain)
        {
            CheckSize(size);
            for (int i = 0; i < size; i++)
            {
                this[domain, address + i] = (byte)(value >> (8 * Shift(i, size, littleEndian)));
            }
        }

        // Copies every byte of this memory over the same addresses of the other.
        public void CopyTo(Memory other)
        {
            foreach (var domain in domains)
            {
                foreach (var b in domain.Value)
                {
                    other[domain.Key, b.Key] = b.Value;
                }
            }
        }

        static int Shift(int i, int size, bool littleEndian) => littleEndian ? i : size - 1 - i;

        static void CheckSize(int size)
        {
            if (size < 1 || size > 4)
            {
                throw new ArgumentOutOfRangeException(nameof(size), size, "size is 1 to 4 bytes");
            }
        }
    }
}
