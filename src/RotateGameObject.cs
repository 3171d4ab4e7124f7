/*
 * Spins the object each physics step at the set per-axis speeds, scaled by fixedDeltaTime.
 */
using UnityEngine;

public class RotateGameObject : MonoBehaviour {
	
	public float rot_speed_x, rot_speed_y, rot_speed_z;
	public bool local;

	void Start () {
	}
	
	void FixedUpdate () {

		// Local mode turns only about up, using rot_speed_x.
		if(local) 
			transform.RotateAroundLocal( Vector3.up, Time.fixedDeltaTime * rot_speed_x);
		else
			transform.Rotate( Time.fixedDeltaTime * new Vector3(rot_speed_x, rot_speed_y, rot_speed_z));
		
	}
}
