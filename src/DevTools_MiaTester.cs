/*
 * Each Space press toggles the assigned Scenario: a playing one is force-stopped, otherwise track
 * 0 starts.
 */
using Galtenor.Mia;
using UnityEngine;

public class DevTools_MiaTester : MonoBehaviour {

    public Scenario Scenario;
	

	void Update ()
	{
	    if (Input.GetKeyDown(KeyCode.Space))
	    {
            if (Scenario.IsPlaying)
            {
                Scenario.ForceStop(false);
            }
            else
            {
	            Scenario.PlayTrack(0, null, null);
            }
        }	
	}
}
