/*
 * On left-button press, picks a bone rigidbody whose screen position lies within selectionRadius
 * pixels of the pointer, preferring the one nearest the camera. While the button is held, it
 * pushes that bone horizontally toward the point where the pointer ray meets a flat plane at the
 * bone's picked height. Bones are gathered once in OnEnable, so rigidbodies added under boneParent
 * later are not pickable until the component is re-enabled.
 */
using System.Linq;
using UnityEngine;
using torrirex.common;

[ExecuteInEditMode]
public class JiazhouDrag : MonoBehaviour
{
    [SerializeField]
    private float forceStrength = 100.0f;
    
    public Transform boneParent;
    
    // Radius: in pixel coordinates
    public float selectionRadius;
    
    public Subscene microscene;
    
    private Rigidbody[] bones;
    
    [SerializeField]
    private Rigidbody pickedBone;
    [SerializeField]
    private Vector3 pickPosition;
    [SerializeField]
    private Vector3 targetPosition;
    
    private void OnEnable()
    {
        bones = boneParent.GetComponentsInChildren<Rigidbody>();
    }
    private void Update()
    {
        Vector2 mousePos = microscene.GetPointerPixels();
        if (Input.GetMouseButtonDown(0))
        {
            float selectionRadiusSqr = selectionRadius * selectionRadius;
            // Squared distances skip the square root. A negative z means the bone is behind the
            // camera. Among bones inside the circle, the smallest depth wins, not the one closest
            // to the pointer: bones at depths 3 and 5 both within radius give the depth-3 one.
            var hit = bones
                .Select(bone =>
                {
                    var boneScreen = microscene.camera.WorldToScreenPoint(bone.transform.position);
                    var distSqr = (new Vector2(boneScreen.x, boneScreen.y) - new Vector2(mousePos.x, mousePos.y)).sqrMagnitude;
                    return new {bone, boneScreen, distSqr};
                })
                .Where(x => x.boneScreen.z >= 0 && x.distSqr <= selectionRadiusSqr)
                .OrderBy(x => x.boneScreen.z)
                .FirstOrDefault();
            if (hit != null && hit.bone != null)
            {
                pickedBone = hit.bone;
                pickPosition = pickedBone.transform.position;
                targetPosition = pickPosition;
            }
        }
        if (Input.GetMouseButtonUp(0) && pickedBone != null)
        {
            pickedBone = null;
        }
        if (pickedBone != null)
        {
            var ray = microscene.camera.ScreenPointToRay(new Vector3(mousePos.x, mousePos.y, 0));
            // The plane is fixed through the position recorded at pick time, so the drag target
            // stays at that height even if the bone rises or falls.
            var plane = new Plane(Vector3.up, pickPosition);
            // No force is applied on frames where the ray runs parallel to the plane or meets it
            // behind the camera.
            if(plane.Raycast(ray, out var distance))
            {
                targetPosition = ray.GetPoint(distance);
                
                var dir = (targetPosition - pickedBone.transform.position);
                // Zeroing y keeps the push horizontal. The force grows with the offset: 0.5 units
                // away at strength 100 gives 50, and heavier bones respond less.
                dir.y = 0;
                var force = dir * this.forceStrength;
                pickedBone.AddForce(force, ForceMode.Force);
            }
        }
    }
    private void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        foreach (var bone in bones)
        {
            Gizmos.DrawWireSphere(bone.transform.position, 0.1f);
        }
        if(microscene.camera != null)
        {
            Vector3 mousePos = Input.mousePosition;

            int num = 32;
            // There is one extra point at angle 2π, equal to the first, which closes the loop.
            Vector3[] circlePoints = new Vector3[num + 1];
            float angleStep = 2 * Mathf.PI / num;
            
            for (int i = 0; i <= num; i++)
            {
                // Calculate the current angle
                float angle = i * angleStep;

                // Calculate the X and Y positions using trigonometry
                float x = Mathf.Cos(angle) * selectionRadius;
                float y = Mathf.Sin(angle) * selectionRadius;

                var circlePoint = new Vector3(mousePos.x + x, mousePos.y + y, microscene.camera.nearClipPlane + 1);
                var circlePoint_world = microscene.camera.ScreenToWorldPoint(circlePoint);

                circlePoints[i] = circlePoint_world;
            }

            for (int i = 0; i < num; i++)
            {
                Gizmos.DrawLine(circlePoints[i], circlePoints[i + 1]);
            }
        }
    }
}
