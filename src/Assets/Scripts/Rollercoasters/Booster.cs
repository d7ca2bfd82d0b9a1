/*
 * Speed-boost track piece. On the first APPLY_LOGIC trigger while availableCheckSpeedOnElement is
 * set, it starts a boost keyed by idPiece, or deselects the parachute if the vehicle is in free
 * fall. Every APPLY_LOGIC exit ends that boost.
 */
using UnityEngine;

namespace Rollercoaster
{
  public class Booster : RCElementBehaviour
  {
    [Space(10f)]
    public float boostFactor = 0.03f;

    bool startEnabled = false;

    public override void OnRollercoasterEnter(TriggerDetection trigger)
    {
      if (availableCheckSpeedOnElement)
      {
        if (trigger.typeTrigger == TriggerDetection.EVENT.APPLY_LOGIC)
        {
          // Cleared before acting, so later APPLY_LOGIC entries skip this branch and neither boost
          // nor parachute handling repeats.
          availableCheckSpeedOnElement = false;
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
      base.OnRollercoasterEnter(trigger);
    }

    public override void OnRollercoasterExit(TriggerDetection trigger)
    {
      if (trigger.typeTrigger == TriggerDetection.EVENT.APPLY_LOGIC)
      {
        // Ends the boost with the same idPiece that BeginBoost received on entry, so the two calls
        // pair up on the vehicle.
        trigger.vehicleController.EndBoost(idPiece);
        startEnabled = false;
      }
    }

    public override void Reset()
    {
      startEnabled = false;
      base.Reset();
    }
  }
}
