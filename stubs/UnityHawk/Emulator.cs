// Stand-in for the UnityHawk emulator package (a device): Emulator. Plain: no core runs. It boots in
// its first Update (IsRunning, then OnRunning). Each Update after that while not paused is one emulated
// frame: it takes its input provider's InputForFrame (kept in ReceivedInputs), writes frozen bytes back
// to their frozen values, then calls each watch whose value changed since it was last seen.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityHawk
{
    public class Emulator : MonoBehaviour
    {
        // The one on this object (a new BasicInputProvider if none) when left unset.
        public BasicInputProvider inputProvider;

        public event Action OnRunning;

        [NonSerialized] bool running, paused, muted;
        [NonSerialized] int frameCount;
        readonly Memory memory = new Memory();
        readonly Dictionary<(string, long), byte> frozen = new Dictionary<(string, long), byte>();
        readonly List<Watch> watches = new List<Watch>();
        readonly List<InputEvent> received = new List<InputEvent>();

        class Watch
        {
            public long address;
            public int size;
            public bool littleEndian;
            public string domain;
            public Action<uint> onChanged;
            public uint last;
        }

        public bool IsRunning => running;
        public bool IsPaused => paused;
        public bool IsMuted => muted;
        public int FrameCount => frameCount;
        public IReadOnlyList<InputEvent> ReceivedInputs => received;

        void Awake()
        {
            if (inputProvider == null)
            {
                inputProvider = GetComponent<BasicInputProvider>();
            }
            if (inputProvider == null)
            {
                inputProvider = gameObject.AddComponent<BasicInputProvider>();
            }
        }

        void Update()
        {
            if (!running)
            {
                running = true;
                OnRunning?.Invoke();
                return;
            }
            if (paused)
            {
                return;
            }
            frameCount++;
            if (inputProvider != null)
            {
                received.AddRange(inputProvider.InputForFrame());
            }
            foreach (var f in frozen)
            {
                memory[f.Key.Item1, f.Key.Item2] = f.Value;
            }
            foreach (var w in watches.ToArray())
            {
                uint value = memory.Read(w.address, w.size, w.littleEndian, w.domain);
                if (value != w.last)
                {
                    w.last = value;
                    w.onChanged?.Invoke(value);
                }
            }
        }

        // onChanged gets the new value in the first emulated frame after it changes.
        public void WatchUnsigned(long address, int size, bool littleEndian, string domain, Action<uint> onChanged)
        {
            watches.Add(new Watch
            {
                address = address, size = size, littleEndian = littleEndian, domain = domain, onChanged = onChanged,
                last = memory.Read(address, size, littleEndian, domain)
            });
        }

        public void WriteUnsigned(long address, uint value, int size, bool littleEndian = true, string domain = null) =>
            memory.Write(address, value, size, littleEndian, domain);

        public uint ReadUnsigned(long address, int size, bool littleEndian = true, string domain = null) =>
            memory.Read(address, size, littleEndian, domain);

        // Holds the size bytes at address at their present values every emulated frame.
        public void Freeze(long address, int size, string domain = null)
        {
            for (int i = 0; i < size; i++)
            {
                frozen[(domain ?? "", address + i)] = memory[domain, address + i];
            }
        }

        public void Unfreeze(long address, int size, string domain = null)
        {
            for (int i = 0; i < size; i++)
            {
                frozen.Remove((domain ?? "", address + i));
            }
        }

        public bool IsFrozen(long address, string domain = null) => frozen.ContainsKey((domain ?? "", address));

        public void Pause() => paused = true;
        public void Unpause() => paused = false;
        public void Mute() => muted = true;
        public void Unmute() => muted = false;

        // Copies the savestate's memory over this emulator's; other addresses keep their values.
        public void LoadState(Savestate savestate)
        {
            if (savestate == null)
            {
                Debug.LogError($"{name}: no savestate to load");
                return;
            }
            savestate.memory.CopyTo(memory);
        }
    }
}
