/*
 * Keeps one emulator in the list active at a time. Start deactivates all of them and activates the
 * one at index 0. Pressing nextKey, or holding it when whileHeld is set, hands Next to SetTimeout
 * with delay. Next deactivates the current emulator and activates the following one. Activating
 * enables CaptureTexture and unpauses and unmutes the emulator. Deactivating disables capture and,
 * if the emulator is running, pauses it, or mutes it when pausing is off.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityHawk;

public class CycleEmulators : MonoBehaviour
{
    public List<Emulator> emulators;
    public bool pauseInactive = true;
    public bool muteInactive = true;
    public KeyCode nextKey = KeyCode.Z;
    public float delay = .2f;
    private int _currentIndex;
    public bool whileHeld;

    bool _isWaiting;

    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
        foreach (var emulator in emulators)
        {
            Deactivate(emulator);
        }
        // Indexing here requires the list to hold at least one emulator.
        Activate(emulators[_currentIndex]);
    }

    // Update is called once per frame
    void Update()
    {
        if (!_isWaiting){
            if(Input.GetKeyDown(nextKey) || (whileHeld && Input.GetKey(nextKey))){
                // Blocks further presses until the SetTimeout callback has run Next, so holding
                // the key cycles at most once per callback.
                _isWaiting = true;
                Utility.SetTimeout(this, () => {
                    Next();
                    _isWaiting = false;
                }, delay);
            }
        }
    }

    public void Next(){
        Deactivate(emulators[_currentIndex]);
        // Wraps to 0 after the last entry; for example, index 2 of 3 goes to 0.
        _currentIndex = (_currentIndex + 1) % emulators.Count;
        Activate(emulators[_currentIndex]);
    }

    void Activate(Emulator emulator)
    {
        emulator.GetComponent<Plundertools.CaptureTexture>().enabled = true;
        if (emulator.IsPaused)
        {
            emulator.Unpause();
        }
        if (emulator.IsMuted)
        {
            emulator.Unmute();
        }
    }
    void Deactivate(Emulator emulator)
    {
        emulator.GetComponent<Plundertools.CaptureTexture>().enabled = false;
        if (emulator.IsRunning)
        {
            if (pauseInactive)
            {
                emulator.Pause();
            }
            else if (muteInactive)
            {
                emulator.Mute();
            }
        }
    }
}
