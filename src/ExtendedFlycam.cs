/*
 * Holds two rotation angles and Inspector-tunable sensitivity, climb and movement speed values for
 * a fly camera.
 */
using UnityEngine;

public class ExtendedFlycam : MonoBehaviour
{
	private float rotationX = 0.0f;
	private float rotationY = 0.0f;

	public float cameraSensitivity = 90f;
	public float climbSpeed = 4f;
	public float normalMoveSpeed = 10f;
	public float slowMoveFactor = 0.25f;
	public float fastMoveFactor = 3f;
}
