/*
 * Pushes an ambient colour and a sun Light into the global RenderSettings. This happens on enable,
 * on inspector edits (also in edit mode), and whenever either property is set from code.
 */
using UnityEngine;

namespace torrirex.common
{
    [ExecuteInEditMode]
    public class EnvironmentLighting : MonoBehaviour
    {
        public Color AmbientColor
        {
            get => _ambientColor;
            set
            {
                _ambientColor = value;
                // Calling OnValidate from the setter makes a change from code take effect at once
                // instead of waiting for the next inspector edit.
                OnValidate();
            }
        }
        [SerializeField] private Color _ambientColor = Color.grey;

        public Light SunSource
        {
            get => _sunSource;
            set
            {
                _sunSource = value;
                OnValidate();
            }
        }
        [SerializeField] private Light _sunSource;
        
        private void OnEnable()
        {
            OnValidate();
        }

        private void OnValidate()
        {
            RenderSettings.ambientLight = _ambientColor;
            RenderSettings.sun = _sunSource;
        }
    }
}
