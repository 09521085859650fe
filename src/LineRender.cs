using UnityEngine;

public class LineRender : MonoBehaviour {

    public LineRenderer LiRen;

    public Transform targ01;
    public Transform targ02;

    public Transform targ03;

    // Use this for initialization
    void Start ()
    {
        
    }
	
	// Update is called once per frame
	void Update () {

        // Four points return to targ01, closing a triangle. LiRen needs at least four positions.
        LiRen.SetPosition(0,targ01.position);

        LiRen.SetPosition(1, targ02.position);

        LiRen.SetPosition(2, targ03.position);

        LiRen.SetPosition(3, targ01.position);

    }
}
