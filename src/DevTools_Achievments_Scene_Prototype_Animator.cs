using UnityEngine;

/// <summary>
/// One component either casts a ray from the main camera every frame (isCamera) or is a target that
/// slides along local Z when that ray hits it.
/// </summary>
public class DevTools_Achievments_Scene_Prototype_Animator : MonoBehaviour
{

	public bool isCamera;

	public float posZUp;
	public float posZDown;

	public bool isMoveUp;
	public bool isMoveDown;

	public bool isMoving;

	public float animation;
	public float animationTimer = 1f;
	// Use this for initialization
	void Start ()
	{
		// Keeps world X and Y but writes them as local coordinates, so this only matches when the
		// object has no offset parent.
		if (!isCamera)
		{
			transform.localPosition = new Vector3(transform.position.x, transform.position.y, posZDown);
		}
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (!isCamera)
		{
			if (animation > 0)
			{
				isMoving = true;
				// With animationTimer at 1, the timer falls from 1 to 0 in about 3.3
				// seconds; the lerp runs from the end value by that fraction, so a move ends
				// exactly at its end value.
				animation -= 0.3f * Time.deltaTime;

				if (isMoveUp && !isMoveDown)
				{
					transform.position =
						Vector3.Lerp(new Vector3(transform.localPosition.x, transform.localPosition.y, posZUp),
									new Vector3(transform.localPosition.x, transform.localPosition.y, posZDown), animation / animationTimer);
				}
				if (isMoveDown && !isMoveUp)
				{
					transform.position =
						Vector3.Lerp(new Vector3(transform.localPosition.x, transform.localPosition.y, posZDown),
							new Vector3(transform.localPosition.x, transform.localPosition.y, posZUp), animation / animationTimer);
				}
				
				
			}
			// Once the timer reaches zero the flags reset, which lets CameraPointedAt start a new
			// move.
			if (animation == 0 || animation < 0)
			{
				isMoveDown = false;
				isMoveUp = false;
				isMoving = false;
			}
		}

		if (isCamera)
		{
			RaycastHit hit;
			if (Physics.Raycast(Camera.main.transform.position, Camera.main.transform.forward, out hit))
			{
				// SendMessage with no receiver option logs an error if the hit object has no
				// CameraPointedAt method.
				hit.transform.gameObject.SendMessage("CameraPointedAt");
				Debug.Log("hit");
			}
			Debug.DrawRay(Camera.main.transform.position, Camera.main.transform.forward, Color.green, 0.007f);
		}
	}

	void CameraPointedAt()
	{
		// Ignores hits while a move runs. The exact float compares mean a move only starts when Z
		// equals one end value exactly.
		if (!isMoving)
		{
			if (transform.position.z == posZDown)
			{
				animation = animationTimer;
				isMoveUp = true;
			}

			if (transform.position.z == posZUp)
			{
				animation = animationTimer;
				isMoveDown = true;
			}
		}
	}

	void MoveUp()
	{
		
	}

	void MoveDown()
	{
		
	}
}
