/*
 * Scales ship by this object's local Z rotation: scaleMax at 0°, scaleMin at 180°, and growing
 * back toward scaleMax as the angle nears 360°.
 */
using UnityEngine;

public class Prinoza_Spaceship_Portal : MonoBehaviour {

    public GameObject ship;

    public Vector3 scaleMin;
    public Vector3 scaleMax;
    


    float angle;
    float scaleLerp;

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {

        angle = transform.localEulerAngles.z;

        if(angle < 180)
        {
            // Example: 90° gives 0.5, halfway between scaleMin and scaleMax; 270° in the next
            // branch also gives 0.5.
            scaleLerp = 1 - angle / 180;
        }

        if (angle == 180 || angle > 180)
        {
            scaleLerp = (angle - 180) / 180;

        }

        ship.transform.localScale = Vector3.Lerp(scaleMin, scaleMax, Mathf.Clamp01(scaleLerp));



    }
}
