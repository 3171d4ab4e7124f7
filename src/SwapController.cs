/*
 * Passes on the base provider's input for each frame, with every event reassigned to the
 * configured controller.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using UnityHawk;

public class SwapController : BasicInputProvider
{
    public Controller controller;

    override public List<InputEvent> InputForFrame()
    {
        return base.InputForFrame().Select(input => { input.controller = controller; return input; }).ToList();
    }
}
