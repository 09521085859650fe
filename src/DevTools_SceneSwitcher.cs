using UnityEngine;
public class DevTools_SceneSwitcher : MonoBehaviour {

    public string Level_01;

    // Use this for initialization
    void Start ()
    {
		
    }
	
    // Update is called once per frame
    void Update ()
    {

        if (Input.GetButtonUp("Tap"))
        {
            // Loads the scene named in Level_01 each time Tap is released.
            Application.LoadLevel(Level_01);
        }

    }
}
