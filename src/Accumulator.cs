/*
 * Holds a float level that Add raises by the given amount on each call.
 */
using UnityEngine;

public class Accumulator : MonoBehaviour
{
    public float level;

    void Start()
    {
        
    }

    public void Add(float amount){
        level += amount;
    }
}
