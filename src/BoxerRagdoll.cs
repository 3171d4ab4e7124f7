using UnityEngine;

/// <summary>
/// Told by BoxerController when an arm punches. While an arm punches its rigidbodies are made
/// kinematic so physics does not fight the IK; when it stops they get their own state back.
/// </summary>
public class BoxerRagdoll : MonoBehaviour
{
    public Rigidbody[] leftArmBodies;
    public Rigidbody[] rightArmBodies;

    public bool IsLeftPunching { get; private set; }
    public bool IsRightPunching { get; private set; }

    private bool[] _leftWasKinematic;
    private bool[] _rightWasKinematic;

    public void SetPunching(bool isLeft, bool punching)
    {
        if (isLeft)
        {
            if (IsLeftPunching == punching) return;
            IsLeftPunching = punching;
            Apply(leftArmBodies, ref _leftWasKinematic, punching);
        }
        else
        {
            if (IsRightPunching == punching) return;
            IsRightPunching = punching;
            Apply(rightArmBodies, ref _rightWasKinematic, punching);
        }
    }

    private static void Apply(Rigidbody[] bodies, ref bool[] wasKinematic, bool punching)
    {
        if (bodies == null) return;
        if (punching)
        {
            // The bodies' own setting is kept so release restores it rather than forcing physics on.
            wasKinematic = new bool[bodies.Length];
            for (int i = 0; i < bodies.Length; i++)
            {
                if (bodies[i] == null) continue;
                wasKinematic[i] = bodies[i].isKinematic;
                bodies[i].isKinematic = true;
            }
        }
        else if (wasKinematic != null)
        {
            for (int i = 0; i < bodies.Length && i < wasKinematic.Length; i++)
            {
                if (bodies[i] != null) bodies[i].isKinematic = wasKinematic[i];
            }
        }
    }
}
