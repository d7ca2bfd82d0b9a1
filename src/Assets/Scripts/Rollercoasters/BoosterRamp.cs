/*
 * Boost piece that also launches the vehicle. The first APPLY_LOGIC entry starts a boost keyed by
 * idPiece, or deselects the parachute in free fall, and arms a jump. A later END trigger then ends
 * the boost and jumps along the current velocity.
 */
using UnityEngine;

namespace Rollercoaster
{
  public class BoosterRamp : RCElementBehaviour
  {
    [Space(10f)]
    public float boostFactor = 0.03f;

    bool startEnabled = false;
    bool jump = false;

    public override void OnRollercoasterEnter(TriggerDetection trigger)
    {
      if (availableCheckSpeedOnElement)
      {
        if (trigger.typeTrigger == TriggerDetection.EVENT.APPLY_LOGIC)
        {
          availableCheckSpeedOnElement = false;
          // Armed even in the free-fall branch, so an END trigger afterwards still runs EndBoost
          // and the jump.
          jump = true;
          FreeFallVechicleState freeFallState = trigger.vehicleController.GetCurrentState() as FreeFallVechicleState;
          if (freeFallState != null)
          {
            StateGame.instance.DeselectParachute();
          }
          else
          {
            trigger.vehicleController.BeginBoost(boostFactor, idPiece);
            AudioManager.Play(sfx);
          }
        }
      }
      else if (jump == true)
      {
        if (trigger.typeTrigger == TriggerDetection.EVENT.END)
        {
          VehicleController vc = trigger.vehicleController;
          vc.EndBoost(idPiece);         

          // The jump direction is the vehicle's own velocity, so it leaves the ramp along its line
          // of travel.
          Vector3 dir = vc.Velocity();
          vc.Jump(dir);
        }
      }

      base.OnRollercoasterEnter(trigger);
    }

    public override void OnRollercoasterExit(TriggerDetection trigger)
    {
      
    }

    public override void Reset()
    {
      jump = false;
      startEnabled = false;
      base.Reset();
    }
  }
}
