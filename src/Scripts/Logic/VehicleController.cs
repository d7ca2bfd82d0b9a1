using Rollercoaster;
using UnityEngine;

/// <summary>
/// Parameters used to simulate constrainted physics of the vehicle
/// </summary>
[System.Serializable]
public class VehiclePhysicsParameters
{
	public float Gravity;
	public float AirFriction;
	// Mass affects also the physics
	public float Mass;
}

/// <summary>
/// Controller to handle a vehicle for the rollercoaster
/// </summary>
public class VehicleController : MonoBehaviour
{
	#region Fields
	// Parameters to tweek for vehicle physics
	public VehiclePhysicsParameters physicsParameters;

	// The 2 carrellini
	// Car1 is the one in the front (following the path)
	public Carrellino carrellino1;
	// Car2 is the one in the back with a spring joint to car1
	public Carrellino carrellino2;
	// Manage the state
	private Vector3 lastPosition;
	/// <summary>
	/// Starts as a plain VehicleState so FixedUpdate and the boost calls have a state before Go
	/// runs. Stop returns to this same kind of state.
	/// </summary>
	private VehicleState currentState = new VehicleState();
	#endregion

	#region API Events
	// Events expressing a change in the state of the rollercoaster
	public event VehicleEventHandler SpeedIsTooLow;
	public event VehicleEventHandler SpeedIsTooHigh;
	public event VehicleEventHandler GoingBackward;
	#endregion

	public delegate void VehicleEventHandler(object sender, VehicleSpeedEventArgs e);

	#region Functions

	// Auto: Called each time in the FixedUpdate function
	void FixedUpdate()
	{
		// Update the state to execute the state's behaviour
		currentState.Update();

		// Update car1 and car2
		carrellino1.UpdateCarrellino(gameObject, currentState.GetPathT(), currentState.GetSpeed());
		// Order matters here. Car1 is moved first from the vehicle's path position, then car2
		// reads car1's t and speed from this same step.
		carrellino2.UpdateCarrellino(carrellino1.gameObject, carrellino1.GetT(), carrellino1.GetV());
	}

	void Update(){
	}

    public VehicleState GetCurrentState() {
        return currentState;
    }

	/// <summary>
	/// Changes the state.
	/// </summary>
	/// <param name="newState">New state.</param>
	public void ChangeState(VehicleState newState)
	{
		// inform current state that we are exiting
		currentState.OnExitState();
		// inform new state that we are entering
		newState.OnEnterState(this);
		// change to new state
		currentState = newState;
	}

	/// <summary>
	/// Raises the speed is too low.
	/// </summary>
	/// <param name="e">Event arguments.</param>
	public void OnSpeedIsTooLow(VehicleSpeedEventArgs e)
	{
		// The event is null when nobody subscribed, and invoking it would throw. The same guard is
		// used for the other two events.
		if (SpeedIsTooLow != null)
			SpeedIsTooLow(this, e);
	}
	/// <summary>
	/// Raises the speed is too high.
	/// </summary>
	/// <param name="e">Event arguments.</param>
	public void OnSpeedIsTooHigh(VehicleSpeedEventArgs e)
	{
		if (SpeedIsTooHigh != null)
			SpeedIsTooHigh(this, e);
	}
	/// <summary>
	/// Raises the going backward.
	/// </summary>
	/// <param name="e">Event arguments.</param>
	public void OnGoingBackward(VehicleSpeedEventArgs e)
	{
		if (GoingBackward != null)
			GoingBackward(this, e);
	}

	/// <summary>
	/// Speed of the vehicle
	/// </summary>
	public float Speed()
	{
		return currentState.GetSpeed();
	}

	/// <summary>
	/// Return the scalar correspondent of the actual velocity (it is an approximation)
	/// </summary>
	/// <returns>The scalar velocity correspondent of the actual velocity</returns>
	public float Speed2D()
	{
		// This gives a per-second speed only if UpdateLastPosition ran exactly one fixed step
		// earlier. Moving 0.1 units with fixedDeltaTime 0.02 gives 5.
		return (transform.position - lastPosition).magnitude / Time.fixedDeltaTime;
	}

	/// <summary>
	///  Returns the vector velocity (it is an approximation)
	/// </summary>
	/// <returns>The vector velocity</returns>
	public Vector3 Velocity()
	{
		// Speed2D times the direction of motion. If the position has not changed, normalized is
		// the zero vector, so the result is zero.
		return (transform.position - lastPosition).magnitude / Time.fixedDeltaTime * (transform.position - lastPosition).normalized;
	}

	/// <summary>
	/// Updates the last position
	/// </summary>
	/// <remarks>
	/// This is required to get speed through this simple method
	/// </remarks>
	public void UpdateLastPosition()
	{
		lastPosition = transform.position;
	}

	/// <summary>
	/// Start following a path with normal and constrained physics
	/// </summary>
	/// <param name="followCurve">Follow curve.</param>
	/// <param name="curveIndex">Curve index.</param>
	public void Go(BezierRailPath followCurve, int curveIndex)
	{
		// Set the vehicle to serve the carrellini (to get info about speed)
		carrellino1.vehicle = this;
		// Set before the states change so the carrellini can read the vehicle's speed.
		carrellino2.vehicle = this;

		// Restore carrellini joints (destroying it)
		SpringJoint joint = carrellino1.GetComponent<SpringJoint>();
		// Destroy is deferred to the end of the frame, so the old joints still exist for the rest
		// of this call.
		if (joint != null)
			Destroy(joint);
		joint = carrellino2.GetComponent<SpringJoint>();
		if (joint != null)
			Destroy(joint);


		// Set carrellino 2
		CarrellinoOnPath state = new CarrellinoOnPath(followCurve, 0, 0.2f, false);
		// Car2 is placed at t 0, car1 carrellino2.distance further along, and the body
		// carrellino1.distance beyond car1. tBody depends on this order.
		carrellino2.ChangeState(state);

		// Initial position for the body between the 2 carrellini
		float tBody = followCurve.GetPointForwardFrom(0, carrellino2.distance, 50);

		state = new CarrellinoOnPath(followCurve, tBody, 0.2f, false);
		carrellino1.ChangeState(state);

		// Initial position for the body behind the 2 carrellini
		tBody = followCurve.GetPointForwardFrom(tBody, carrellino1.distance, 50);

		// Put the transform orientation facing smooth
		transform.rotation = Quaternion.identity;
		// Rotation is reset before the constrained state takes over the orientation.
		ConstrainedPhysicsVehicleState vehicleState = new ConstrainedPhysicsVehicleState(followCurve, tBody, 0.2f, physicsParameters);
		ChangeState(vehicleState);
	}

	/// <summary>
	/// Start following a path at constant speed
	/// </summary>
	public void GoConstantSpeed(BezierRailPath followCurve, float speed)
	{
		// Unlike Go, this leaves the carrellini states and their joints untouched.
		ConstantSpeedVehicleState vehicleState = new ConstantSpeedVehicleState(followCurve, speed, 0);
		ChangeState(vehicleState);
	}

	/// <summary>
	/// Only works if already following a path with normal and constrained physics
	/// </summary>
	public void Restart()
	{
		(currentState as ConstrainedPhysicsVehicleState).Restart(physicsParameters);
	}

	/// <summary>
	/// Starts a boost.
	/// </summary>
	/// <param name="value">Value.</param>
	/// <param name="idPiece">Identifier piece.</param>
	public void BeginBoost(float value, int idPiece)
	{
		// Boosts are tagged with a piece id so a matching EndBoost can end them. The current state
		// handles both calls.
		currentState.BeginBoost(value, idPiece);
	}

	/// <summary>
	/// Stops the boost.
	/// </summary>
	/// <param name="idPiece">Identifier piece.</param>
	public void EndBoost(int idPiece)
	{
		currentState.EndBoost(idPiece);
	}

	/// <summary>
	/// Stop the vehicle
	/// </summary>
	public void Stop()
	{
		// The vehicle drops to the base state first, then each carrellino gets a bare
		// CarrellinoBehaviour.
		ChangeState(new VehicleState());

		carrellino1.ChangeState(new CarrellinoBehaviour());
		carrellino2.ChangeState(new CarrellinoBehaviour());
	}

	/// <summary>
	/// Reset this instance.
	/// </summary>
	public void Reset()
	{
		// Ends any boost through id -1, then restores the constraints that FreePhysics removed.
		currentState.EndBoost(-1);
		ResetConstraintsPhysics();
	}

	/// <summary>
	/// Ragdolls the men.
	/// </summary>
	/// <param name="factorPush">Factor push.</param>
	public void RagdollMen(float factorPush = 1)
	{
		Rigidbody carG2 = GetComponent<Rigidbody>();

		// Every LittleMan in the scene is affected, not only the ones riding this vehicle.
		LittleMan[] littleMans = FindObjectsOfType<LittleMan>();

		foreach (var littleMan in littleMans) {
            // Child 0 must be the skin that holds the Animator, so men without children are
            // skipped.
            if (littleMan.gameObject.transform.childCount == 0)
                continue;

			GameObject skin = littleMan.gameObject.transform.GetChild(0).gameObject;
			// The Animator is disabled so it stops posing the bones that physics now drives.
			// Detaching keeps later vehicle motion from moving the man.
			skin.GetComponent<Animator>().enabled = false;
			littleMan.gameObject.transform.SetParent(null);

			Rigidbody[] rigidbodies = skin.transform.GetComponentsInChildren<Rigidbody>();
			foreach (var r in rigidbodies) {
				// The integer Random.Range excludes its maximum. The upward push is 3 or 4 times
				// factorPush, and the spin is 65 to 174 on top of the carriage's own.
				r.isKinematic = false;
				// Rotate first a random small amount (up direction)
				var rot = Quaternion.Euler(Random.Range(-25f,25f), Random.Range(-25f,25f), Random.Range(-25f,25f));
				// Apply the sum of the carriage velocity and this new velocity
				r.velocity = carG2.velocity + rot * Vector3.up * Random.Range(3,5) * factorPush;
				
				// Apply some initial roll for the articulations (more sphere-like activity)
				r.angularVelocity = carG2.angularVelocity + Random.onUnitSphere * Random.Range(65, 175);
			}
		}
	}

	/// <summary>
	/// Derail the wagon from the current track
	/// </summary>
	public void Derail()
	{
		// Constraints are lifted before the free-fall states are entered.
		FreePhysics();


		// Understand the direction and the velocity of the vehicle when it derails
		Vector3 v = Velocity();
        BezierRailPath curve = currentState.GetCurrentCurve();
		FreeFallVechicleState tmpState = currentState as FreeFallVechicleState;
		// If the vehicle is already falling, the position-based estimate is replaced by the
		// rigidbody's own velocity.
		if (tmpState != null) {
			Rigidbody carG2 = GetComponent<Rigidbody>();
			v = carG2.velocity;
		}

		// Add some velocity in relation to the length of the train to keep the relative position of the wagons
		FreeFallVechicleState state = new FreeFallVechicleState(v + new Vector3(0, 0, -1), curve);
		ChangeState(state);
		CarrellinoFreeFall carrellinostate = new CarrellinoFreeFall(v + new Vector3(0, 0, 1), curve, null);
		carrellino1.ChangeState(carrellinostate);
		// Each joint is removed only after its carrellino has entered free fall.
		carrellino1.DestroyJoint();
		carrellinostate = new CarrellinoFreeFall(v + new Vector3(0, 0, -1), curve, null);
		carrellino2.ChangeState(carrellinostate);
		carrellino2.DestroyJoint();
	}

	/// <summary>
	/// Jump from the current track, the actual object stops to follow the track and tries to reach the target of the jump
	/// </summary>
	/// <param name="v">Target of the jump</param>
	public void Jump(Vector3 v)
	{
		// Follow the current curve when ends
		BezierRailPath curve = currentState.GetCurrentCurve();

		// Jump cycle from current position to v
		FreeFallVechicleState state = new FreeFallVechicleState(v, curve);
		// All three bodies aim at the same target. Car1 is given the vehicle object, and car2 is
		// given car1's object.
		state.stabilize = true;
		state.enableHooking = true;
		ChangeState(state);
		CarrellinoFreeFall carrellinostate = new CarrellinoFreeFall(v, curve, gameObject);
		carrellino1.ChangeState(carrellinostate);
		// These flags are set after ChangeState, so anything reading them on entry sees their
		// initial values.
		carrellinostate.stabilize = true;
		carrellinostate.enableHooking = true;
		carrellinostate = new CarrellinoFreeFall(v, curve, carrellino1.gameObject);
		carrellino2.ChangeState(carrellinostate);
		carrellinostate.stabilize = true;
		carrellinostate.enableHooking = true;
	}

	/// <summary>
	/// Delete all the constraints and make the wagon physics free (gravity apply, no track)
	/// </summary>
	public void FreePhysics()
	{
		Rigidbody carG2 = GetComponent<Rigidbody>();
		// Free the objects and spring joints
		carG2.constraints = RigidbodyConstraints.None;

		// Free the carrellini
		carrellino1.FreePhysics();
		carrellino2.FreePhysics();
	}

	/// <summary>
	/// Resets the constraints physics. (from FreePhysics)
	/// </summary>
	public void ResetConstraintsPhysics()
	{
		// Motion stays in the XY plane, and rotation is allowed only around Z.
		Rigidbody carG2 = GetComponent<Rigidbody>();
		// Reset constraints
		carG2.constraints = RigidbodyConstraints.FreezePositionZ | RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY;

		// Reset the carrellini physics
		carrellino1.ResetConstraintsPhysics();
		carrellino2.ResetConstraintsPhysics();
	}
	#endregion
}
