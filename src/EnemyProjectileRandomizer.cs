using UnityEngine;

public class EnemyProjectileRandomizer : MonoBehaviour {

	public GameObject particlesType_01;
	public GameObject particlesType_02;
	public GameObject particlesType_03;
	public int rand;

	// Use this for initialization
	void Start () {
	
		// The integer overload leaves out the upper bound, so this is 0, 1 or 2, one for each
		// particle object.
		rand = Random.Range(0, 3);
		
		if (rand == 0)
		{
			particlesType_01.SetActive(true);
		}
		
		if (rand == 1)
		{
			particlesType_02.SetActive(true);
		}

		if (rand == 2)
		{		
			particlesType_03.SetActive(true);
		}

	}
	
	// Update is called once per frame
	void Update () {
	
	

	
	}
}
