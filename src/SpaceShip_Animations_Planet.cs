/*
 * Flies this object from startPosition toward endPosition, carrying one randomly chosen planet.
 * The planet base grows from nothing to full size at the midpoint and shrinks back to nothing at
 * the end. On arrival the object picks a new planet and rotation and restarts. The flight only
 * ends when z drops to endPosition.z, so the end must lie at a lower z than the start.
 */
using UnityEngine;

public class SpaceShip_Animations_Planet : MonoBehaviour {

	public GameObject planetsBase;
	public GameObject planet_01;
	public GameObject planet_02;
	public GameObject planet_03;

	public Vector3 startPosition;
	public Vector3 endPosition;

	float timer = 0.0f;
	public float scale;

	public float velocity = 1.0f;
	public float flySpeed = 0.7f;

	void Start () {

		planet_01.SetActive (false);
		planet_02.SetActive (false);
		planet_03.SetActive (false);

		ResetAnimation ();
	}

	void ResetAnimation(){

		// The integer overload excludes its maximum, so r is 0, 1 or 2 and exactly one planet is
		// shown.
		int r = Random.Range (0, 3);
		if (r == 0) {planet_01.SetActive (true);}
		if (r == 1) {planet_02.SetActive (true);}
		if (r == 2) {planet_03.SetActive (true);}

		transform.eulerAngles = new Vector3 (0,0,Random.Range(-360f,360f));
		transform.position = startPosition;	
		planetsBase.transform.localPosition = new Vector3 (0,0,0);	
		planetsBase.transform.localScale = new Vector3 (0,0,0);
		timer = 0;
	}	

	void Update () {

		timer += Time.deltaTime * flySpeed;

		if (transform.position.z > endPosition.z) {

			// The product timer*velocity is the Lerp t, and Lerp clamps it at 1. Once t reaches 1
			// the position equals the end, the z test fails, and the next frame resets.
			transform.position = Vector3.Lerp (startPosition, endPosition, timer * velocity);

			// The scale forms a triangle over the path. For example, at 25% of the way the scale
			// is 0.25*2 = 0.5, and at 75% the remaining 0.25*2 also gives 0.5. At exactly the
			// midpoint neither branch runs, so the previous scale is kept.
			if (Vector3.Distance(startPosition, transform.position) / Vector3.Distance(startPosition, endPosition) < 0.5f){
				scale = Vector3.Distance(startPosition, transform.position) / Vector3.Distance(startPosition, endPosition) * 2;		
			}
			if (Vector3.Distance(startPosition, transform.position) / Vector3.Distance(startPosition, endPosition) > 0.5f){
				scale = Vector3.Distance(endPosition, transform.position) / Vector3.Distance(startPosition, endPosition) * 2;		
			}

			planetsBase.transform.localScale = new Vector3 (scale, scale, scale);
			// The base is raised 300 units for each unit of scale.
			planetsBase.transform.localPosition = new Vector3 (0, 300 * scale, 0);
		
		}else{

			planet_01.SetActive (false);
			planet_02.SetActive (false);
			planet_03.SetActive (false);
					
			ResetAnimation ();
		}
	}
}
