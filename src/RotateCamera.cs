/*
 * Turns this transform with mouse movement, then takes the main camera's pitch and yaw with roll
 * cleared; also declares a serializable Vector3 and Quaternion event type.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

public class RotateCamera : MonoBehaviour
{
    float MouseRotateSpeed = 80;

    void Start()
    {
    }

    void Update()
    {
        var mouseX = Input.GetAxis("Mouse X") * MouseRotateSpeed * Time.deltaTime;
        var mouseY = Input.GetAxis("Mouse Y") * MouseRotateSpeed * Time.deltaTime;
        // Negating the Y input makes moving the mouse up pitch upward.
        transform.Rotate(-mouseY, mouseX, 0f, Space.Self);

        var ea = Camera.main.transform.eulerAngles;
        transform.eulerAngles = new Vector3(ea.x, ea.y, 0f);
    }
}

[Serializable]
public class AnimatorMoveEvent : UnityEvent<Vector3, Quaternion> { }
