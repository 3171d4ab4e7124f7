/*
 * Reloads the active scene when Ctrl+Shift+R is pressed.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneRestarter : MonoBehaviour
{
    // Update is called once per frame
    void Update()
    {
        bool ctrlPressed = Input.GetKey (KeyCode.LeftControl) || Input.GetKey (KeyCode.RightControl);
        bool shiftPressed = Input.GetKey (KeyCode.LeftShift) || Input.GetKey (KeyCode.RightShift);
        bool rPressed = Input.GetKeyDown(KeyCode.R);

        // R uses GetKeyDown, so holding the keys reloads only once.
        if (ctrlPressed && shiftPressed && rPressed) SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }
}
