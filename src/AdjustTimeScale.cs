using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class AdjustTimeScale : MonoBehaviour {
    //Keep track of Text mesh component
    private TextMeshProUGUI textMesh;

	// Use this for initialization
	void Start () {
        // Without a TextMeshProUGUI on this object the field stays null, and only the text updates
        // are skipped.
        textMesh = GetComponent<TextMeshProUGUI>();
    }
	
	// Update is called once per frame
	void Update () {
        // if scroll on the way up
        if (Input.GetAxis("Mouse ScrollWheel") > 0f)
        {
            // speeds up
            // time scale max value is 1  
            if (Time.timeScale < 1)
                Time.timeScale += 0.1f;

            // The fixed step scales with time scale so physics keeps 50 steps per real second,
            // e.g. scale 0.5 gives 0.01.
            Time.fixedDeltaTime = 0.02f * Time.timeScale;
            // if text mesh is asigned updates the text
            if (textMesh != null)
                textMesh.text = "Time Scale : " + System.Math.Round(Time.timeScale, 2).ToString();
        }

        // if scroll on the way down
        else if (Input.GetAxis("Mouse ScrollWheel") < 0f)
        {
            // slows down 
            // stops slowing down once time scale is below 0.2
            if (Time.timeScale >= .2f)
                Time.timeScale -= 0.1f;
            Time.fixedDeltaTime = 0.02f * Time.timeScale;


            // if text mesh is asigned updates the text
            if (textMesh != null)
                textMesh.text = "Time Scale : " + System.Math.Round(Time.timeScale, 2).ToString();
        }


    }

    private void OnApplicationQuit()
    {
        //reset time scale to 1 when applcation quits
        Time.timeScale = 1f;
        // 0.02 is the fixed step used above at scale 1.
        Time.fixedDeltaTime = 0.02f;
    }
}
