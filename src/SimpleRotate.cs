using UnityEngine;

public class SimpleRotate : MonoBehaviour
{
    /// <summary>
    /// Degrees per second about the local y axis.
    /// </summary>
    public int speed;

    // Update is called once per frame
    void Update()
    {
        //rotate on y-axis
        transform.Rotate(0, speed * Time.deltaTime, 0);
    }
}
