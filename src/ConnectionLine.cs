using UnityEngine;

/// <summary>
/// Keeps its LineRenderer running from start to end. Ends are assigned at runtime (see
/// SkinnedBoneTracker); until both are set the line is left as it is.
/// </summary>
[RequireComponent(typeof(LineRenderer))]
public class ConnectionLine : MonoBehaviour
{
    public Transform start;
    public Transform end;

    private LineRenderer _line;

    private void Awake()
    {
        _line = GetComponent<LineRenderer>();
    }

    // LateUpdate, so the ends have already been moved by animation and IK this frame.
    private void LateUpdate()
    {
        if (start == null || end == null) return;
        _line.positionCount = 2;
        _line.SetPosition(0, start.position);
        _line.SetPosition(1, end.position);
    }
}
