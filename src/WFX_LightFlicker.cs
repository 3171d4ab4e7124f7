using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

//This script will make the object flicker, like a light that's flickering
[RequireComponent(typeof(Light))]
public class WFX_LightFlicker : MonoBehaviour {
    //Time between each toggle of the light
	public float time = 0.05f;
    //Timer
    private float timer;

    private void Start()
    {
        timer = time;
        StartCoroutine("Flicker");
    }

    IEnumerator Flicker()
    {
        while (true)
        {
            //Enables or disables the light, to simulate the light flicker
            GetComponent<Light>().enabled = !GetComponent<Light>().enabled;

            // Waits for the set time
            do
            {
                // At least one frame passes per toggle, so a time shorter than a frame still
                // toggles only once per frame.
                timer -= Time.deltaTime;
                yield return null;
            }
            while (timer > 0);

            timer = time;
        }
    }

}
