/*
 * Keeps a list of emulator memory freezes, set in the Inspector, in step with the emulator.
 * Enabling hooks the emulator's start event and applies the list at once if it is already running.
 * Restarts and Inspector edits diff the enabled entries against a copy of what was last applied,
 * freezing the new ones and unfreezing the dropped ones. Disabling unhooks the event and unfreezes
 * everything. Entries match on address and size only, so renaming one sends nothing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityHawk;

[ExecuteInEditMode]
public class FreezeMemory : MonoBehaviour
{
    [SerializeField]
    private List<Freeze> freezes = new List<Freeze>();
    /// <summary>
    /// Snapshot of the entries last sent to the emulator, used as the baseline for the next diff.
    /// </summary>
    private List<Freeze> _appliedFreezes = new List<Freeze>();

    public Emulator emulator;

    private void OnEnable()
    {
        if (emulator == null)
        {
            emulator = GetComponent<Emulator>();
        }

        if (emulator.IsRunning)
        {
            OnEmulatorStart();
        }
        emulator.OnRunning += OnEmulatorStart;
    }

    private void OnEmulatorStart()
    {
        // A fresh start has no freezes in place, so the baseline is cleared and every enabled
        // entry counts as new.
        _appliedFreezes.Clear();
        UpdateFreezes(freezes);
    }

    /// <summary>
    /// Inspector edits take effect immediately; before OnEnable has found the emulator there is
    /// nothing to update.
    /// </summary>
    private void OnValidate()
    {
        if (emulator == null)
        {
            return;
        }
        UpdateFreezes(freezes);
    }

    private void UpdateFreezes(List<Freeze> toFreeze)
    {
        var enabledFreezes = toFreeze.Where(freeze => freeze.enabled).ToList();
        // Contains uses Freeze.Equals, so an entry whose address or size was edited shows up as
        // removed under its old key and added under its new one.
        var newFreezes = enabledFreezes.Where(freeze => !_appliedFreezes.Contains(freeze)).ToList();
        var freezesToRemove = _appliedFreezes.Where(freeze => !enabledFreezes.Contains(freeze)).ToList();
        // While the emulator is stopped nothing is sent, but the baseline below is still replaced.
        if (emulator.IsRunning)
        {
            foreach (var newFreeze in newFreezes)
            {
                ApplyFreeze(newFreeze);
            }
            foreach (var freezeToRemove in freezesToRemove)
            {
                UnapplyFreeze(freezeToRemove);
            }
        }
        // Copies, so an Inspector edit of an applied entry shows up as a change on the next diff.
        _appliedFreezes = enabledFreezes
            .Select(freeze => new Freeze { enabled = freeze.enabled, name = freeze.name, hexAddress = freeze.hexAddress, size = freeze.size })
            .ToList();
    }

    private void OnDisable()
    {
        emulator.OnRunning -= OnEmulatorStart;
        if (emulator.IsRunning)
        {
            // Diffing against an empty list unfreezes every applied entry.
            UpdateFreezes(new List<Freeze>());
        }
    }

    private void ApplyFreeze(Freeze freeze)
    {
        if (!freeze.enabled)
        {
            return;
        }
        emulator.Freeze(ParseAddress(freeze.hexAddress), freeze.size);
    }

    private void UnapplyFreeze(Freeze freeze)
    {
        emulator.Unfreeze(ParseAddress(freeze.hexAddress), freeze.size);
    }

    private long ParseAddress(string hexAddress)
    {
        // The address must be bare hex digits: "1F40" parses to 8000, while "0x1F40" fails and
        // throws.
        if (!long.TryParse(hexAddress, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var address))
        {
            throw new Exception("Invalid hex address: " + hexAddress);
        }
        return address;
    }

    [Serializable]
    public class Freeze
    {
        public bool enabled = true;
        public string name = "";
        public string hexAddress = "";
        public int size = 4;

        public override bool Equals(object other)
        {
            var otherFreeze = other as Freeze;
            if (otherFreeze == null)
            {
                return false;
            }
            // Equality ignores enabled and name, which gives the diff one key per address and
            // size.
            return hexAddress == otherFreeze.hexAddress && size == otherFreeze.size;
        }

        public override int GetHashCode()
        {
            return hexAddress.GetHashCode() ^ size.GetHashCode();
        }
    }
}
