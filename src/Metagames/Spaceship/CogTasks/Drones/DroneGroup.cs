/*
 * Moves a list of Drones through Spawn, Fly and Return phases by appending curves to each drone's
 * spline and feeding each drone a progress value every frame from Update. Spawn must come first:
 * it stores the list, params and appearance point, builds the splines, generates the first
 * waypoint set and staggers each drone's timing. StartFlying computes target points around enemies
 * and steps through DroneSpeed waypoint sets, the last of which lands on those targets; Return
 * flies the drones back to the appearance point. SetState zeroes the shared Timer, while Fly
 * measures each step with FlyTimer. The Drones field holds the caller's list itself, so
 * RemoveFromGroup and the trimming in SwapWaypoints change that list.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Settworks.Hexagons;
using Galtenor.Tools;

namespace Galtenor.Metagames.Spaceship.CogTasks.Drones
{
// Handles Drones
public class DroneGroup : MonoBehaviour
{
	/// <summary>
	/// Swaps caps the swaps per phase, and SwapChance is the chance of a swap for each waypoint
	/// set; Spawn and StartFlying reset the count.
	/// </summary>
	public int Swaps = 2;
	public float SwapChance = 0.7f;

	/// <summary>
	/// FinalHexScale sizes the hex around each enemy in StartFlying, where it is multiplied by 1, 2
	/// and so on until there are enough targets.
	/// </summary>
	public float FinalHexScale = 2;
	public float WaypointHexScale = 1;

    public event Action ReturnComplete;

    public event Action SpawnComplete;
	public event Action FlyingComplete;

    [Header("Random Params")]
    public RandomSpline.SplineParams SplineParams = RandomSpline.DefaultParams;

    [Space(10)]
    public Vector2 WaypointOffsetX = new Vector2(-2, 2);
	public Vector2 WaypointOffsetY = new Vector2(-2, 2);
	/// <summary>
	/// WaypointOffsetZ.x is also the fixed z push for spawn waypoints, and .y is the z push for the
	/// last Fly step.
	/// </summary>
	public Vector2 WaypointOffsetZ = new Vector2(-2, -5);
	public Vector2 WaypointScaleRange = new Vector2(0.5f, 3);

	// Local
	private float Timer;
	private float FlyTimer;

	private GroupParams Params;
	private List<Drone> Drones;
	private Vector3[] Waypoints;
	private List<Vector3> Formation;
	private List<Vector3> FinalPositions;
	private int SwapsComplete;
	private GroupState State;
	private int FlyCount;
	private int WaypointsPassed;
	private Transform appearancePoint;

	/// <summary>
	/// Gives each drone its own staggered progress during Spawn and Return.
	/// </summary>
	private TimingDistributor timings = new TimingDistributor(16);

	public void Reset()
	{
		SetState(GroupState.Idle);
	}

    void Update()
	{
		switch (State)
		{
			case GroupState.Spawn:
				UpdateSpawn();
				break;
			case GroupState.Fly:
				UpdateFly();
				break;
			case GroupState.Return:
				MoveDrones();
				// Return ends as soon as Timer reaches ReturnDuration, however far each drone's
				// staggered progress has got.
				if (Timer >= Params.ReturnDuration)
				{
					OnComplete();
				}
				break;
		}
	}

	private void UpdateSpawn()
	{
		MoveDrones();
		// The delay counts toward the end time: with SpawnDelay 0.2 and SpawnDuration 2, spawn
		// completes at Timer 2.2.
		if (Timer >= Params.SpawnDuration + Params.SpawnDelay)
		{
			SetState(GroupState.Idle);

			if (SpawnComplete != null)
			{
				SpawnComplete();
			}
		}
	}

	private void UpdateFly()
	{
		// Timer is not advanced per frame in Fly; only FlyTimer is, and Timer grows by whole steps
		// below.
		MoveDrones(false);

		FlyTimer += Time.deltaTime;

		if (FlyTimer >= Params.FlyStepDuration)
		{
			// With FlyDuration 4 and DroneSpeed 2, each step is 2 s: after the first step Timer is
			// at least 2, so new waypoints are generated; after the second it is at least 4, so
			// flying ends.
			Timer += FlyTimer;

			if (Timer >= Params.FlyDuration)
			{
				SetState(GroupState.Idle);

				if (FlyingComplete != null)
				{
					FlyingComplete();
				}
			}
			else
			{
				FlyTimer = 0;
				// WaypointsPassed must rise before GenToWaypoint, which picks the final targets
				// when it equals DroneSpeed - 1.
				WaypointsPassed += 1;
				GenToWaypoint();
			}
		}
	}

	private void MoveDrones(bool updateTimer = true)
	{
		float t;

		if (updateTimer)
		{
			Timer += Time.deltaTime;
		}

		for (int i = 0; i < Drones.Count; i++)
		{
			t = 0;

			switch (State)
			{
				case GroupState.Spawn:
					// During SpawnDelay t stays 0, so the drones wait at their spline start.
					if (Timer > Params.SpawnDelay)
					{
						t = timings.ProgressFor(i, Timer - Params.SpawnDelay);
					}
					break;
				case GroupState.Fly:
					// In Fly every drone shares the same progress through the current step.
					t = FlyTimer / Params.FlyStepDuration;
					break;
				case GroupState.Return:
					t = timings.ProgressFor(i, Timer);
					break;
			}
			// The clamp keeps staggered or overshooting progress within 0..1.
			Drones[i].Move(Mathf.Clamp01(t));
		}
	}

	private void OnDrawGizmos() //To show the waypoints in the Editor
	{
		if (Waypoints == null) return;
		Gizmos.color = Color.yellow;
		foreach (Vector3 p in Waypoints)
		{
			Gizmos.DrawSphere(p, 0.3f);
		}
	}

	private void SetState(GroupState state)
	{
		Timer = 0;
		State = state;
	}

    public void RemoveFromGroup(Drone drone)
    {
        Drones.Remove(drone);
    }

    public void Spawn(List<Drone> drones, GroupParams groupParams, Transform appearancePoint)
	{
        this.appearancePoint = appearancePoint;

        // The state is set before GenToWaypoint, because that method branches on State to choose
        // curve types and offsets.
        SetState(GroupState.Spawn);
		
		Drones = drones;
		Params = groupParams;

		SwapsComplete = 0;
		WaypointsPassed = 0;
		FlyCount = 0; 

		foreach (Drone drone in Drones)
		{
			drone.CreateSpline(transform, SplineParams);
		}

		// Generate all waypoints for spawn formation
		GenToWaypoint();

		// Randomly sequence drone movements over Overlap% of total Spawn duration
		timings.DistributeOverlapped(Drones.Count, Params.TimingOverlap, Params.SpawnDuration);
	}


	public void StartFlying(EnemyCollection enemies)
	{
		SetState(GroupState.Fly);

		FlyTimer = 0;
		SwapsComplete = 0;
		WaypointsPassed = 0;

		// Get target positions over enemies (slightly bigger hex each time)
		FinalPositions = new List<Vector3>();
		int scaleMult = 0;
		// Each pass adds a ring at the next multiple of the scale: with FinalHexScale 2, rings at
		// 2, 4, 6 and so on until there are at least as many targets as drones.
		while (FinalPositions.Count < Drones.Count)
		{
			scaleMult++;
			FinalPositions.AddRange(CreateFinalPositions(enemies, FinalHexScale * scaleMult));
		}

		// Generate first waypoints (down formation, offsets etc)
		GenToWaypoint();
	}

	public void Return()
	{
		// An empty group completes at once, with no curves generated.
		if (Drones.Count == 0)
		{
			OnComplete();
		}
		else
		{
			SetState(GroupState.Return);
			foreach (Drone drone in Drones)
			{
				// Each spline restarts at the drone's current position. In Return, newWaypoints
				// stays null, so every drone heads to the appearance point.
				drone.Spline.Reset(drone.transform.position, true);
				drone.ScaleOut(Params.ReturnDuration);
			}

			// Gen waypoint
			GenToWaypoint();

			// Randomly sequence drone movements over Overlap% of total return duration
			timings.DistributeOverlapped(Drones.Count, Params.TimingOverlap, Params.ReturnDuration);
		}
	}

	private void OnComplete() //This could be called in any State
	{
        SetState(GroupState.Complete);

		if (ReturnComplete != null)
		{
			ReturnComplete();
		}
	}


    // Generates the new set of waypoints
    private void GenToWaypoint ()
	{
		// FlyCount is reset only in Spawn, so it counts the Fly waypoint sets made since the last
		// spawn.
		if (State == GroupState.Fly)
		{
			FlyCount++;
		}

        // Formation is rebuilt when the number of drones changes
		if (Formation == null || Formation.Count != Drones.Count)
		{
			Formation = CreateFormation(Drones.Count, transform.position, WaypointHexScale);
		}

		Vector3[] newWaypoints = null;
		Vector3[] lastWaypoints = null;

		// In Spawn the previous point falls back to the appearance point, so drones start there.
		if (State != GroupState.Spawn)
		{
			lastWaypoints = Waypoints;
		}

		// new position for each drone at where they want to be in a moment
		if (State != GroupState.Return)
		{
			// With DroneSpeed 3, the steps at WaypointsPassed 0 and 1 use the shifted formation
			// and step 2 uses the final targets; with DroneSpeed 1 the first Fly set is already
			// final.
			if (State == GroupState.Fly && WaypointsPassed == Params.DroneSpeed - 1)
			{
				// Final waypoints are just a random order of final positions.
				newWaypoints = GetRandomPositions(FinalPositions, Drones.Count);
			}
			else
			{
				// Randomize offset for formation
				newWaypoints = RandWaypoints(Formation);
				SwapWaypoints(newWaypoints);
			}
		}

        Waypoints = newWaypoints;

		RandomSpline.CurvesType type = RandomSpline.CurvesType.Middle;

		if (State == GroupState.Spawn)
		{
			type = RandomSpline.CurvesType.Begin;
		}
		else if (State == GroupState.Fly && WaypointsPassed == 0)
		{
			type = RandomSpline.CurvesType.BeginNext;
		}
		else if (State == GroupState.Return)
		{
			type = RandomSpline.CurvesType.End;
		}

		// True only for the first waypoint set of a second or later Fly phase since the last
		// Spawn.
		bool inFlight = (FlyCount > 1 && State == GroupState.Fly && WaypointsPassed == 0);

		for (int i = 0; i < Drones.Count; i++)
		{
            // Drone i always pairs with index i of both the old and the new waypoint arrays.
            Vector3 prev = lastWaypoints == null ? appearancePoint.position : lastWaypoints[i];
            Vector3 next = newWaypoints == null ? appearancePoint.position : newWaypoints[i];


            Drones[i].Spline.AddCurves(next, Drones[i].Spline.GenCurvesData(prev, next, inFlight), type);
		}
	}

	// Determine the positions in the BG grid to remain in until the next flying sequence begins
	private List<Vector3> CreateFormation (int count, Vector3 center, float scale)
	{
		List<Vector3> formation = new List<Vector3>();

		// A random preset for this drone count, turned into a set of hex cells.
		HashSet<HexCoord> hexMap = HexMap.FromPreset(HexMapPresets.GetRandomPreset(count, HexMapPresets.PresetType.Drone));

        // Final positions of waypoints (pre-center)
        Vector3 min = new Vector3 (float.MaxValue, float.MaxValue, 0);
		Vector3 max = new Vector3 (float.MinValue, float.MinValue, 0);

		foreach (HexCoord hex in hexMap)
		{
			HexCoord scaled = hex.Scale(scale);
			Vector2 xy = scaled.Position();
			formation.Add(new Vector3(xy.x, xy.y, 0));

			if (xy.x < min.x) min.x = xy.x;
			if (xy.y < min.y) min.y = xy.y;
			if (xy.x > max.x) max.x = xy.x;
			if (xy.y > max.y) max.y = xy.y;
		}

		// Center everything and add actual offset
		Vector3 offset = min + ((max - min) / 2);
		for (int i = 0; i < formation.Count; i++)
		{
			formation[i] -= offset;
			formation[i] += center;
		}

		return formation;
	}


	private Vector3[] RandWaypoints (List<Vector3> formation)
	{
		Vector3[] newWaypoints = new Vector3[formation.Count];
		formation.CopyTo(newWaypoints);

		float scale;
		Quaternion rotation;
		Vector3 offset;

		// Spawn and the last Fly step keep the formation's shape and only push it along z; middle
		// steps get a random scale, a rotation about Y and Z, and an offset.
		if (State == GroupState.Spawn)
		{
			scale = 1;
			rotation = Quaternion.identity;
			offset = new Vector3 (0, 0, WaypointOffsetZ.x);
		}
		else if (WaypointsPassed == Params.DroneSpeed - 1)
		{
			scale = 1;
			rotation = Quaternion.identity;
            offset = new Vector3(0, 0, WaypointOffsetZ.y);

        }
		else
		{
			scale = MathExtensions.RandomRange(WaypointScaleRange);
			rotation = Quaternion.Euler(new Vector3 (0, RandomAngle, RandomAngle));
			offset = new Vector3 (MathExtensions.RandomRange(WaypointOffsetX), MathExtensions.RandomRange(WaypointOffsetY), MathExtensions.RandomRange(WaypointOffsetZ));
		}

		for (int i = 0; i < newWaypoints.Length; i++)
		{
			// Working relative to the group's position makes scale and rotation pivot around it.
			Vector3 current = newWaypoints[i] - transform.position;
			current *= scale;
			current = rotation * current;
			current += offset;

			newWaypoints[i] = current + transform.position;
		}

        return newWaypoints;
    }

    private void SwapWaypoints(Vector3[] points)
    {
        // Allow more formation points than drones.
        if (points.Length < Drones.Count)
        {
            int overflow = Drones.Count - points.Length;
            Drones.RemoveRange(Drones.Count - overflow, overflow);
        }

        // No swap once the cap is reached, when the random roll fails, or with fewer than two
        // drones, since the loop below needs two different indices.
        if (Swaps <= SwapsComplete || !(UnityEngine.Random.value <= SwapChance) || Drones.Count <= 1)
        {
            return;
        }

        int one = UnityEngine.Random.Range(0, Drones.Count);
        int two;
        do
        {
            two = UnityEngine.Random.Range(0, Drones.Count);
        }
        while (one == two);

        // Exchanges two drones' targets so their order in the formation changes; at most one swap
        // per call.
        Vector3 tmp = points[one];
        points[one] = points[two];
        points[two] = tmp;
        SwapsComplete++;
    }

    // For each enemy hex, creates another one in 6 directions, bigger by some scale
    private List<Vector3> CreateFinalPositions (EnemyCollection enemies, float scale)
	{
		List<Vector3> finalPositions = new List<Vector3>();

		foreach (EnemyDesc enemy in enemies)
		{
			Vector3 finalPos = enemy.Transform.position;
			
			// The enemy's position is snapped to its hex, and the ring is built around that hex's
			// center.
			Vector2 pos = HexCoord.VectorXYtoQR(new Vector2(finalPos.x, finalPos.y));
			HexCoord hex = HexCoord.FromQRVector(pos);

			IEnumerable<Vector2> corners = hex.Corners(0); // Six surrounding coords (~around enemy)

			Vector2 xyEnemy = hex.Position();
			Vector3 enemyPosition = new Vector3(xyEnemy.x, xyEnemy.y, finalPos.z);

			foreach (Vector2 corner in corners)
			{
				// Each corner is taken relative to the hex center, scaled, turned by the enemy's
				// rotation, then moved back.
				Vector3 scaledPosition = new Vector3(corner.x, corner.y, finalPos.z) - enemyPosition;

				scaledPosition *= scale;
				scaledPosition = enemy.Transform.rotation * scaledPosition;
				finalPositions.Add(scaledPosition + enemyPosition);
			}
		}

		return finalPositions;
	}

	private Vector3[] GetRandomPositions (List<Vector3> fromList, int count)
	{
		Vector3[] finalPositions = new Vector3[count];
		// Working on a copy keeps FinalPositions intact, and removing each pick keeps targets from
		// repeating.
		List<Vector3> allPositions = fromList.GetRange(0, fromList.Count);

		for (int i = 0; i < count; i++)
		{
			if (allPositions.Count > 0)
			{
				int rand = UnityEngine.Random.Range(0, allPositions.Count);
				finalPositions[i] = allPositions[rand];
				allPositions.RemoveAt(rand);
			}
			else // Should not happen, but just in case
			{
				Debug.LogError("Error: Not enough positions!");
				finalPositions[i] = Vector3.zero;
			}
		}
		
		return finalPositions;
	}

	private float RandomAngle
	{
		get
		{
			return UnityEngine.Random.Range(0f, 360f);
		}
	}

    /// <summary>
    /// With these values FlyStepDuration is 4 / 1 = 4 s, so a single step covers the whole flight.
    /// </summary>
    public static GroupParams DefaultParams
    {
        get
        {
            return new GroupParams
            {
                DroneSpeed = 1,
                SpawnDelay = 0.2f,
                SpawnDuration = 2,
                ReturnDuration = 0.75f,
                TimingOverlap = 0.6f,
                FlyDuration = 4
            };
        }
    }

    [Serializable]
    public struct GroupParams 
    {
        public int DroneSpeed; //This is the number of movement steps or, Formations the drones take in Fly state
        public float SpawnDelay;
        public float SpawnDuration;
        public float ReturnDuration;
        public float TimingOverlap;
        public float FlyDuration;

        public float FlyStepDuration {
            get {
                // For example, FlyDuration 4 and DroneSpeed 2 give 2 s per step.
                return FlyDuration / DroneSpeed;
            }
        }
    }

    private enum GroupState
    {
        Idle,
        Spawn,
        Fly,
        Return,
        /// <summary>
        /// Only OnComplete sets Complete; Update does nothing in Idle or Complete.
        /// </summary>
        Complete
    }
}
}
