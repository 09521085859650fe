/*
 * Watches the "Tap" button. Each release plays this object's AudioSource and flips the active
 * state of the next GameObject in objectsToDisable, cycling through the array. When
 * disableByTap_AllParticles is set, holding past one second also removes every ParticleSystem
 * component in the scene.
 */
using UnityEngine;

public class DevTools_DisableObjects : MonoBehaviour
{

	public GameObject[] objectsToDisable;

	public bool disableByTap_AllParticles;

	int groupIndex = 0;

	float timer = 0f;
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update ()
	{
		// Once timer passes 1.0007 it stops growing, so a single hold normally fires
		// DisableAllParticles on only one frame.
		if (Input.GetButton("Tap") && disableByTap_AllParticles && timer < 1.0007f)
		{
			timer = timer +Time.deltaTime;
			Debug.Log(timer);
			if (timer > 1f)
			{
				DisableAllParticles();
			}
			
		}
		if (Input.GetButtonUp("Tap"))
		{
			timer = 0;
		}

		// This also runs on the release that ends a long hold.
		if (Input.GetButtonUp("Tap"))
		{
			AudioSource audio = GetComponent<AudioSource>();
			audio.Play();
			Debug.Log("Object " + groupIndex + " of " + objectsToDisable.Length);
			if (!objectsToDisable[groupIndex].activeSelf)
			{
				objectsToDisable[groupIndex].SetActive(true);
				Debug.Log("Objects group " + objectsToDisable[groupIndex].name + " is set to " + objectsToDisable[groupIndex].activeSelf);
			}
			else if (objectsToDisable[groupIndex].activeSelf)
			{
				objectsToDisable[groupIndex].SetActive(false);
				Debug.Log("Objects group " + objectsToDisable[groupIndex].name + " is set to " + objectsToDisable[groupIndex].activeSelf);
			}

			// Adds one, so with three entries the index goes 0, 1, 2, then back to 0.
			groupIndex = groupIndex -(-1);
			if (groupIndex == objectsToDisable.Length)
			{
				groupIndex = 0;
			}

			Debug.Log(groupIndex);
		}
	}

	void DisableAllParticles()
	{
		AudioSource audio = GetComponent<AudioSource>();
		audio.Play();

		ParticleSystem[] particles = GameObject.FindObjectsOfType<ParticleSystem>();
		foreach (ParticleSystem particle in particles)
		{
			// Destroys the component only; its GameObject stays in the scene.
			Destroy(particle);
		}
	}
}
