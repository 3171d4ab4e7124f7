/*
 * Creatable asset holding a gradient, size and flags for a ramp.
 */
using UnityEngine;

[CreateAssetMenu()]
public class RampAsset : ScriptableObject {

	public bool up = false;
	public Gradient gradient = new Gradient();
	public int size = 16;
	public bool overwriteExisting = true;
}
