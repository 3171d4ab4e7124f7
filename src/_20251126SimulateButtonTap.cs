/*
 * Taps a named emulator button on one controller by queuing a press now and a release after the
 * given delay.
 */
using UnityEngine;
using UnityHawk;
using torrirex.common;

public class _20251126SimulateButtonTap : MonoBehaviour
{
    public Emulator emulator;
    public Controller controller;
    public string buttonName;

    void OnEnable()
    {
        if(emulator == null) emulator = GetComponent<Emulator>();
    }

    public void Tap(float duration = 0.1f)
    {
        emulator.inputProvider.AddInputEvent(new InputEvent(buttonName, 1, controller, false));
        // A value of 1 presses and 0 releases; the default gap is 0.1 seconds.
        this.DoAfterSeconds(duration, () => emulator.inputProvider.AddInputEvent(new InputEvent(buttonName, 0, controller, false)));
    }
}
