/*
 * Moves a scanner transform between two local positions and spins a sculpture about its own up
 * axis, one frame's worth of motion per call. Push maps each of the four directions to one of
 * these actions.
 */
using UnityEngine;

public class CTScanController : MonoBehaviour
{
    public Transform scanner;
    public Transform sculpture;
    public float pushSpeed = 1f;
    public float rotateSpeed = 1f;
    public Vector3 scannerMinPosition;
    public Vector3 scannerMaxPosition;

    public enum PushDirection
    {
        Up,
        Down,
        Left,
        Right
    }

    public void Push(PushDirection direction)
    {
        switch (direction)
        {
            case PushDirection.Up:
                PushUp();
                break;
            case PushDirection.Down:
                PushDown();
                break;
            case PushDirection.Left:
                RotateLeft();
                break;
            case PushDirection.Right:
                RotateRight();
                break;
        }
    }

    public void PushUp()
    {
        // MoveTowards never overshoots scannerMaxPosition, so repeated calls stop there. For
        // example, pushSpeed 1 at 60 fps moves about 0.0167 units per frame.
        scanner.localPosition = Vector3.MoveTowards(scanner.localPosition, scannerMaxPosition, pushSpeed * Time.deltaTime);
    }

    public void PushDown()
    {
        scanner.localPosition = Vector3.MoveTowards(scanner.localPosition, scannerMinPosition, pushSpeed * Time.deltaTime);
    }

    public void RotateLeft()
    {
        // Rotate takes degrees, so rotateSpeed is in degrees per second, and left uses the
        // negative angle.
        sculpture.Rotate(Vector3.up, -rotateSpeed * Time.deltaTime);
    }

    public void RotateRight()
    {
        sculpture.Rotate(Vector3.up, rotateSpeed * Time.deltaTime);
    }
}
