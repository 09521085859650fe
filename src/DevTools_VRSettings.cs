using UnityEngine;

public class DevTools_VRSettings : MonoBehaviour {

	
	/// <summary>
	/// Kept between zero and one in the inspector. Nothing here reads it.
	/// </summary>
	[Range(0.0f, 1.0f)]
	public float renderScale = 0.7f;

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
	}
}
