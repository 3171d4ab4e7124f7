/*
 * Links every child Rigidbody to every other one with a SpringJoint, after removing the spring
 * joints already on it and setting its linear damping. Three bodies get six joints, two on each
 * body.
 */
using UnityEngine;

public class SoftBones : MonoBehaviour

{
    [SerializeField] private float springStiffness = 1000f;
    [SerializeField] private float springDamping = 100f;
    [SerializeField] private float linearDamping = 100f;
    
    private void Setup()
    {
        Rigidbody[] rigidbodies = GetComponentsInChildren<Rigidbody>();

        foreach (Rigidbody rb in rigidbodies)
        {
            SpringJoint[] existingJoints = rb.GetComponents<SpringJoint>();
            foreach (SpringJoint joint in existingJoints)
            {
                DestroyImmediate(joint);
            }

            rb.linearDamping = linearDamping;

            foreach (Rigidbody otherRigidbody in rigidbodies)
            {
                if (otherRigidbody != rb)
                {
                    SpringJoint springJoint = rb.gameObject.AddComponent<SpringJoint>();
                    springJoint.connectedBody = otherRigidbody;

                    springJoint.spring = springStiffness;
                    springJoint.damper = springDamping;

                    float distance = Vector3.Distance(rb.position, otherRigidbody.transform.position);
                    // Each joint can stretch only to slightly less than the current gap: bodies 2
                    // units apart get a maxDistance of 1.9 and a minDistance of 0.
                    springJoint.maxDistance = distance - 0.1f;
                    springJoint.minDistance = 0f;
                }
            }
        }
    }

}
