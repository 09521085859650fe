using UnityEngine;

public class DevTools_SetDiffuseShader : MonoBehaviour
{

	
	public GameObject baseObject;
	public MeshFilter[] meshfil;
	public Material diffuseMaterial;
	public Material diffuseStandardMaterial;

	float timer = 0f;
	bool changed = false;



	// Use this for initialization
	void Start ()
	{
		
	}
	
	// Update is called once per frame
	void Update ()
	{
		// A hold longer than one second calls Change. Change resets the timer, so a held button
		// toggles again each second.
		if (Input.GetButton("Tap"))
		{
			timer = timer + Time.deltaTime;
			if (timer > 1f)
			{
				Change();
			}

		}
		if (Input.GetButtonUp("Tap"))
		{
			timer = 0;
		}		
	}

	void Change()
	{
		timer = 0;
		AudioSource audio = GetComponent<AudioSource>();
		audio.Play();
		
		// The mesh filter list is rebuilt on every toggle, so it overwrites whatever was set in
		// the inspector.
		meshfil = baseObject.GetComponentsInChildren<MeshFilter>();
		
		if (!changed)
		{
			for (int i = 0; i < meshfil.Length; i++)
			{
				Renderer rend = meshfil[i].gameObject.GetComponent<Renderer>();


				// Assigning material makes a per-renderer instance. The loop below edits a copy of
				// the array and writes it back.
				rend.material = diffuseMaterial;
				//replacing  material colors/textures with material w/o shadows, dropshadows, shades and other affects for PREVIEW
				Material[] nomaterials = rend.materials;
				for (int z = 0; z < nomaterials.Length; z++)
				{
					nomaterials[z] = diffuseMaterial;
				}
				rend.materials = nomaterials;
			}
			// Each call flips between the diffuse and the standard preview material.
			changed = true;
		}
		else if (changed)
		{
			foreach (MeshFilter mesh in meshfil)
			{
				Renderer rend = mesh.gameObject.GetComponent<Renderer>();


				rend.material = diffuseStandardMaterial;
				//replacing  material colors/textures with material w/o shadows, dropshadows, shades and other affects for PREVIEW
				Material[] nomaterials = rend.materials;
				for (int z = 0; z < nomaterials.Length; z++)
				{
					nomaterials[z] = diffuseStandardMaterial;
				}
				rend.materials = nomaterials;
			}
			changed = false;
		}
	}
}
