using UnityEngine;

public class Animations_ObjectRotator : MonoBehaviour
{

	public Vector3 direction;
	// Used if you want the rotation to stop when object disappears from view.
	public bool dontRotateInvisible;

	private float stopTime = 0;

	void Start()
	{
		// Starts the clock so the first catch-up rotation counts from scene load.
		stopTime = Time.timeSinceLevelLoad;
	}

	void OnBecameVisible()
	{
		if (dontRotateInvisible)
		{
			// Catch up on the rotation missed while invisible
			float deltaTime = Time.timeSinceLevelLoad - stopTime;
			// direction is in degrees per second, so the catch-up equals the rotation missed while
			// hidden.
			Rotate(deltaTime);

			enabled = true;
		}
	}

	void OnBecameInvisible()
	{
		if (dontRotateInvisible)
		{
			stopTime = Time.timeSinceLevelLoad;
			// Disabling stops Update, but the visibility callbacks still arrive and turn it back
			// on.
			enabled = false;
		}
	}

	void Rotate(float deltaTime)
	{
		transform.Rotate(direction * deltaTime, Space.Self);
	}

	// Update is called once per frame
	void Update()
	{
		Rotate(Time.deltaTime);
	}
}
