/*
 * Links health values across several emulators. Each time an emulator raises OnRunning, a watch is
 * placed on its health address. A change to zero loads every other emulator's death savestate. Any
 * other change advances CycleEmulators when cycleOnHurt is set. Watch callbacks only queue actions
 * into a shared delegate, which Update runs once and then clears.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityHawk;

public class DoubleFPSController : MonoBehaviour
{
    public List<HealthAddress> healthAddresses;
    public bool cycleOnHurt = true;
    public CycleEmulators cycleEmulators;

    [Serializable]
    public class HealthAddress {
        public Emulator emulator;
        public string hexAddress;
        public Savestate deathState;
        public int size;
    }

    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
        foreach(var healthAddress in healthAddresses){
            // Parses the address as hex without a 0x prefix, so "1F4A" gives 8010; invalid entries
            // are skipped with a warning.
            if(!long.TryParse(healthAddress.hexAddress, System.Globalization.NumberStyles.HexNumber, null, out var address)) {
                Debug.LogWarning("Invalid hex address: " + healthAddress.hexAddress);
                continue;
            }

            // The watch is attached only when OnRunning fires, not during Start.
            healthAddress.emulator.OnRunning += () => {
                healthAddress.emulator.WatchUnsigned(address, healthAddress.size, true, null, (value) => {
                    Debug.Log($"HealthAddress: 0x{address:X} changed to 0x{value:X}", this);
                    // A value of zero is treated as death.
                    if (value == 0) {
                        Debug.Log("Dead - kill all", this);
                        _toInvoke += () => {
                            foreach (var otherHealthAddress in healthAddresses) {
                                // Skips the entry whose health hit zero by comparing references.
                                if (otherHealthAddress != healthAddress) {
                                    otherHealthAddress.emulator.LoadState(otherHealthAddress.deathState);
                                }
                            }
                        };
                    } else {
                        if(cycleOnHurt){
                            _toInvoke += () => {
                                cycleEmulators.Next();
                            };
                        }
                    }
                });
            };
        }
    }

    Action _toInvoke;

    // Update is called once per frame
    void Update ()
    {
        _toInvoke?.Invoke(); // call within Unity's main thread, in case we're doing Unity operations
        // Cleared after invoking so each queued action runs only once.
        _toInvoke = null;
    }

}
