/*
 * Watches one emulator memory address, given as hex digits, and raises onValueChanged with each
 * new value. The watch is registered once the emulator is running.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityHawk;
using System;
using System.Globalization;

public class WatchMemory : MonoBehaviour
{
    public Emulator emulator;
    public string hexAddress;
    public int size;
    public UnityEvent<uint> onValueChanged;

    Action _toInvoke;

    void Start() {
        if (!long.TryParse(hexAddress, NumberStyles.HexNumber, null, out var address)) {
            Debug.LogWarning($"Invalid hex address: {hexAddress}");
            return;
        }
        if (emulator == null)
        {
            emulator = GetComponent<Emulator>();
        }
        emulator.OnRunning += () =>
        {
            emulator.WatchUnsigned(address, size, true, null, (uint value) =>
            {
                Debug.Log($"WatchMemory: 0x{address:X} changed to 0x{value:X}", this);
                // The value is raised on the next Update, not inside the callback, and only the
                // last change before a frame gets raised.
                _toInvoke = () => onValueChanged.Invoke(value);
            });
        };
    }

    void Update()
    {
        _toInvoke?.Invoke();
        _toInvoke = null;
    }
}
