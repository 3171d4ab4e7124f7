/*
 * Turns a held pointer into continuous input: pointer down sets a flag, pointer up clears it, and
 * every frame in between calls the controller's Push with this button's direction.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class CTScanButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    public CTScanController controller;
    public CTScanController.PushDirection direction;
    bool isPressed = false;

    void Start()
    {

    }

    void Update()
    {
        if (isPressed)
        {
            controller.Push(direction);
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        isPressed = true;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        isPressed = false;
    }
}
