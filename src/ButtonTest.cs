using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Both methods are private and take no inputs from this class, so they only run when something
/// reaches them from outside, such as by reflection.
/// </summary>
public class ButtonTest : MonoBehaviour
{
    /// <summary>
    /// Example method that takes no parameters
    /// </summary>
    private void DoButton()
    {
        Debug.Log("Button clicked!");
    }

    /// <summary>
    /// Example method that takes parameters
    /// </summary>
    private void DoButtonWithParameters(Vector3 vec, string str = "default value")
    {
        Debug.Log("Button with parameters: " + vec + " " + str);
    }
}
