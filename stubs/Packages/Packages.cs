// Stand-ins for small outside packages the scripts name:
// - Pixelplacement DisplayObject: Solo activates its object and deactivates sibling DisplayObjects.
// - Plundertools CaptureTexture: Capture blits its source into its target (Graphics.Blit), counting captures.
// - QuickOutline Outline: the outline modes (no rendering).
// - Animation Rigging RigBuilder: Evaluate(dt) records the evaluation (no rig is solved).
// - URP UniversalAdditionalCameraData: keeps the volume layer mask.
using UnityEngine;

namespace Pixelplacement
{
    public class DisplayObject : MonoBehaviour
    {
        public void Solo()
        {
            gameObject.SetActive(true);
            var parent = transform.parent;
            if (parent == null) return;
            foreach (Transform sibling in parent)
                if (sibling != transform && sibling.GetComponent<DisplayObject>() != null) sibling.gameObject.SetActive(false);
        }
    }
}

namespace Plundertools
{
    public class CaptureTexture : MonoBehaviour
    {
        public Texture source;
        public RenderTexture target;
        public int captureCount { get; private set; }

        public void Capture()
        {
            Graphics.Blit(source, target);
            captureCount++;
        }
    }
}

namespace QuickOutline
{
    public class Outline : MonoBehaviour
    {
        public enum Mode { OutlineAll, OutlineVisible, OutlineHidden, OutlineAndSilhouette, SilhouetteOnly }
    }
}

namespace UnityEngine.Animations.Rigging
{
    public class RigBuilder : Behaviour
    {
        public int evaluations { get; private set; }
        public float evaluatedTime { get; private set; }
        public void Evaluate(float deltaTime)
        {
            evaluations++;
            evaluatedTime += deltaTime;
        }
    }
}

namespace UnityEngine.Rendering.Universal
{
    public class UniversalAdditionalCameraData : MonoBehaviour
    {
        public LayerMask volumeLayerMask = 1;
    }
}
