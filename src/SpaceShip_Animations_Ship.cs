/*
 * Animates a ship's idle bob, shield blink, shooting, hit flashes and destruction. Public bool
 * flags act as one-shot triggers: Update starts the matching coroutine and clears the flag in the
 * same frame. Hit flashes write _Hit into one MaterialPropertyBlock applied to every ship
 * renderer, and the shield's visibility uses its own block. Prepare runs once, whether it is
 * reached from Awake or from Init, so Init may be called before Awake. Clean stops coroutines and
 * resets all triggers and the shot timer for reuse.
 */
using UnityEngine;
using System.Collections;

public class SpaceShip_Animations_Ship : MonoBehaviour {

	[Header("References")]
	public GameObject ship;
	public Renderer[] shipRenderers;

	public GameObject shield;
	private Renderer shieldRend;

	[Header("Shields Params")]
	public AnimationCurve shieldIdleBlinkCurve;
	public float shieldIdleCycleDuration = 2.0f;
	public ParticleSystem shieldParticlesHit;
	public ParticleSystem shieldParticlesDestroy;

	[Header("Animations")]
	public float animation_idle_duration;
	Animator anim;
	float animation_idle_random;



	[Header("Shoot")]
	public bool shoot;
	public float shoot_Duration = 3.0f;
	private float shootDurationTimer;
	public ParticleSystem shoot_Particles;

	[Header("Shield")]
	public bool hitShield;
	public float hitShieldDurationTime = 1.0f;
	public GameObject hitShipParticlesPrefab;
	public bool hitShip;

	[Header("Destroy")]
	public bool destroyShield;
	public GameObject destroyShipParticlesPrefab;
	public bool destroyShip;

	bool isStarted = false;

	int idHit;
	MaterialPropertyBlock shipMpb;
	void Awake()
	{
		Prepare();
	}

	void Prepare()
	{
		if (isStarted) return;
		
		anim = ship.GetComponent<Animator>();
		shieldRend = shield.GetComponent<Renderer>();

		shipMpb = new MaterialPropertyBlock();
		idHit = Shader.PropertyToID("_Hit");
		// The block starts at 0, but it is only pushed to the renderers by SetHitValue.
		shipMpb.SetFloat(idHit, 0.0f);

		shieldMpb = new MaterialPropertyBlock();
		idShieldVisibility = Shader.PropertyToID("_Shield_Visibility");
		shieldMpb.SetFloat(idShieldVisibility, 0.0f);

		// The shield stays hidden unless Init is called with hasShields true.
		shieldRend.enabled = false;

		shootDurationTimer = shoot_Duration;

		isStarted = true;
	}

	bool hasShields = false;
	int idShieldVisibility;
	MaterialPropertyBlock shieldMpb;
	float shieldAnimTimer = 0;
	public void Init(bool hasShields)
	{
		Prepare();

		this.hasShields = hasShields;

		if (hasShields) {
			// A random phase keeps several shielded ships from blinking in sync.
			shieldAnimTimer = Random.value;
			shieldRend.enabled = true;
		}
		
		// Each ship gets its own idle speed factor between 0.7 and 1.
		animation_idle_random = Random.Range(0.7f, 1.0f);
	}

	public void Clean()
	{
		if (!isStarted)
			return;

		StopAllCoroutines();

		// A stopped flash coroutine could leave _Hit at 1, so the colour is reset explicitly.
		HitShipChangeColorsToNormal();

		shoot = false;
		anim.SetBool ("Attack", false);
		shootDurationTimer = shoot_Duration;
		hitShield = false;
		hitShip = false;
		destroyShield = false;
		destroyShip = false;

	}

	void Update () {

		// Idle Ship
		float v = Mathf.Cos(Time.time / animation_idle_duration * animation_idle_random * Mathf.PI);		
		ship.transform.localPosition = new Vector3 (0, v ,0);
	    
		shield.transform.position = ship.transform.position;

		//have to be shoot
		if(shoot){	

			shootDurationTimer -= Time.deltaTime;

			anim.SetBool ("Attack", true);
			
            // With shoot_Duration 3, the particles are started while the timer is above 2.7 and
            // stopped once it falls below 1.
            if (shootDurationTimer > shoot_Duration - 0.3f)
            {
                shoot_Particles.Play(true);
            }

            if (shootDurationTimer < shoot_Duration / 3f)
            {
                shoot_Particles.Stop(false);
            }           
		}

		// The shot ends once the timer goes negative, and the timer is refilled for the next shot.
		if(shoot && shootDurationTimer < 0){			
			anim.SetBool ("Attack", false);
			shoot = false;
			shootDurationTimer = shoot_Duration;
		}

		if (hasShields) {

			shieldAnimTimer += Time.deltaTime / shieldIdleCycleDuration;
			// Wraps the phase back into the range 0 to 1.
			if(shieldAnimTimer >= 1) shieldAnimTimer--;
			float v2 = shieldIdleBlinkCurve.Evaluate(shieldAnimTimer);
			shieldMpb.SetFloat(idShieldVisibility, v2);

			shieldRend.SetPropertyBlock(shieldMpb);
		}

		if (hitShield) {
			StartCoroutine (HitShield ());

			hitShield = false;		
		}
		if (destroyShield) {
			StartCoroutine (DestroyShield ());

			destroyShield = false;			
		}

		if (hitShip) {
			StartCoroutine (HitShip ());

			hitShip = false;						
		}		
		if (destroyShip) {
			StartCoroutine (DestroyShip(null));

			destroyShip = false;								
		}


	}	

	IEnumerator HitShield(){
		
		shieldParticlesHit.Play (true);

		yield return new WaitForSeconds (hitShieldDurationTime);
	}

	IEnumerator DestroyShield(){

		shieldParticlesDestroy.Play (true);

		yield return new WaitForSeconds (0.3f);

		// The shield is hidden 0.3 s after the destroy particles start.
		shieldRend.enabled = false;
	}	

	IEnumerator HitShip(){
		HitShipChangeColorsToHit ();
		Instantiate (hitShipParticlesPrefab, ship.transform.position, ship.transform.rotation);	
		yield return new WaitForSeconds (0.13f);

		HitShipChangeColorsToNormal ();
	}


	/// <summary>
	/// This is the only path that passes a completion callback. The destroyShip flag passes null.
	/// </summary>
	public void AnimateDestroyShip(System.Action onFinished)
	{
		StartCoroutine(DestroyShip(onFinished));
	}

	/// <summary>
	/// Alternates hit and normal colours, then leaves the hit colour on. The particles spawn after
	/// 0.54 s in total, and the callback fires after them.
	/// </summary>
	IEnumerator DestroyShip(System.Action onFinished){

		HitShipChangeColorsToHit ();
		yield return new WaitForSeconds (0.07f);
		HitShipChangeColorsToNormal ();
		yield return new WaitForSeconds (0.07f);

		HitShipChangeColorsToHit ();
		yield return new WaitForSeconds (0.13f);
		HitShipChangeColorsToNormal ();
		yield return new WaitForSeconds (0.07f);

		HitShipChangeColorsToHit ();

		yield return new WaitForSeconds (0.2f);
		Instantiate (destroyShipParticlesPrefab, ship.transform.position, ship.transform.rotation);	

		if (onFinished != null)
			onFinished();
	}




	void SetHitValue(float value)
	{
		shipMpb.SetFloat(idHit, value);
		// All ship renderers share the same block, so one value sets them all.
		foreach (Renderer rend in shipRenderers)
		{
			rend.SetPropertyBlock(shipMpb);
		}
	}

	void HitShipChangeColorsToHit(){
		SetHitValue(1.0f);		
	}

	void HitShipChangeColorsToNormal(){
		SetHitValue(0.0f);			
	}      
}
