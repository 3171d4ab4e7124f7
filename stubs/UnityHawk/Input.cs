// Stand-in for the UnityHawk emulator package (a device): input. An InputEvent is a named button
// (or axis) value for one controller; a BasicInputProvider queues events and hands them all over,
// in order, to the emulator's next frame.
using System.Collections.Generic;
using UnityEngine;

namespace UnityHawk
{
    public enum Controller
    {
        P1,
        P2,
        P3,
        P4
    }

    public class InputEvent
    {
        public string name;
        public int value;
        public Controller controller;
        public bool isAnalog;

        // value for a button: 1 pressed, 0 released.
        public InputEvent(string name, int value, Controller controller, bool isAnalog)
        {
            this.name = name;
            this.value = value;
            this.controller = controller;
            this.isAnalog = isAnalog;
        }

        public override string ToString() => $"{controller} {name}={value}";
    }

    public class BasicInputProvider : MonoBehaviour
    {
        readonly List<InputEvent> queued = new List<InputEvent>();

        public void AddInputEvent(InputEvent inputEvent) => queued.Add(inputEvent);

        // Everything queued since the last call, oldest first; the queue is left empty.
        public virtual List<InputEvent> InputForFrame()
        {
            var frame = new List<InputEvent>(queued);
            queued.Clear();
            return frame;
        }
    }
}
