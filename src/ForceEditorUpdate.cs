/*
 * Component marked to run in edit mode as well as play mode, with empty enable and disable
 * handlers.
 */
using UnityEngine;

[ExecuteAlways]
public class ForceEditorUpdate : MonoBehaviour
{
    void OnEnable()
    {
    }

    void OnDisable()
    {
    }
}
