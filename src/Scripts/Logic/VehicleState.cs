using UnityEngine;
using Rollercoaster;

public class VehicleState
{
	protected VehicleController vehicleController;

	#region Virtual functions
	//The following functions needs to be overwritten by child class that knew how they should handle the functions

	public virtual void OnEnterState(VehicleController parentController)
	{
		vehicleController = parentController;
	}
	public virtual void OnExitState()
	{
	}

	public virtual void Update()
	{
	}
	public virtual float GetPathT()
	{
		return -1;
	}
	public virtual float GetSpeed()
	{
		return 0;
	}
	public virtual void BeginBoost(float b, int idPiece)
	{
	}
	public virtual void EndBoost(int idPiece)
	{
	}
    public virtual BezierRailPath GetCurrentCurve() {
        return null;
    }
    public virtual void UpdateVehiclePhysicsParameters(VehiclePhysicsParameters physicsParameters) {
    }
	#endregion
}
