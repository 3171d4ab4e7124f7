/*
 * Writes the target frame rate on every frame, so any other code that changes it is overwritten at
 * the next Update.
 */
using UnityEngine;

namespace torrirex.common
{
    public class SetFramerate : MonoBehaviour
    {
        public int targetFrameRate = 60;
    
        private void Update()
        {
            Application.targetFrameRate = targetFrameRate;
        }
    }
}
