using UnityEngine;

namespace torrirex.common
{
    [ExecuteInEditMode]
    public class ShowInEditor : MonoBehaviour
    {
        public bool wireframe = true;
        public Color color = Color.white;

        /// <summary>
        /// Draws the MeshFilter's mesh at world pose and lossy scale, so the object shows in the
        /// scene view even without a renderer. Nothing is drawn without a mesh.
        /// </summary>
        void OnDrawGizmos()
        {
            Gizmos.color = color;
            
            // Unity's null test, as the editor hands back a stand-in object for a missing component.
            var meshFilter = GetComponent<MeshFilter>();
            var mesh = meshFilter ? meshFilter.sharedMesh : null;
            if (mesh == null) return;
            
            if (wireframe)
            {
                Gizmos.DrawWireMesh(mesh, transform.position, transform.rotation, transform.lossyScale);
            }
            else
            {
                Gizmos.DrawMesh(mesh, transform.position, transform.rotation, transform.lossyScale);
            }
        }
        
        private void Start()
        {
        }

        // Update is called once per frame
        void Update()
        {
        }
    }
}
