/*
 * Powered ramp element: a START_TRIGGER hit arms it, and when the vehicle then reaches the
 * APPLY_LOGIC trigger it is switched to a constant speed along the current curve and the ramp's
 * animator runs. On leaving the APPLY_LOGIC trigger the vehicle returns to constrained physics
 * with its speed along the track. A vehicle that reaches APPLY_LOGIC unarmed, or arrives
 * free-falling while armed, is derailed. All of this is skipped when availableCheckSpeedOnElement
 * is false.
 */
using UnityEngine;

namespace Rollercoaster
{
  public class Mechanical : RCElementBehaviour
  {
    Animator anim;
    /// <summary>
    /// Set by the start trigger and cleared on exit or Reset; it decides which branch APPLY_LOGIC
    /// takes.
    /// </summary>
    bool startEnabled = false;

    [Space(10f)]
    public int speedRamp = 10;

    public override void OnRollercoasterEnter(TriggerDetection trigger)
    {
      if (availableCheckSpeedOnElement)
      {
        if(trigger.typeTrigger == TriggerDetection.EVENT.START_TRIGGER)
        {
          startEnabled = true;
        }

        if (trigger.typeTrigger == TriggerDetection.EVENT.APPLY_LOGIC)
        {
          VehicleController vc = trigger.vehicleController;
          FreeFallVechicleState freeFallState = vc.GetCurrentState() as FreeFallVechicleState;

          if (startEnabled)
          {
            if (freeFallState == null)
            {
              float t = trigger.vehicleController.GetCurrentState().GetPathT();
              // The constant-speed state starts at the vehicle's current path parameter so it
              // continues from the same spot on the curve.
              ConstantSpeedVehicleState StateConstanSpeed = new ConstantSpeedVehicleState(trigger.vehicleController.GetCurrentState().GetCurrentCurve(), speedRamp / 3.6f, t);
              trigger.vehicleController.ChangeState(StateConstanSpeed);

              AudioManager.Play(sfx);

              anim = transform.parent.GetComponentInChildren<Animator>();
              anim.Play("Run");
            }
            else
            {
              trigger.vehicleController.Derail();
            }
          }
          else
          {
            // Unarmed, a free-falling vehicle also has its parachute deselected before it is
            // derailed.
            if (freeFallState != null)
            {
              StateGame.instance.DeselectParachute();
            }

            trigger.vehicleController.Derail();
          }
        }
      }

      // The base handler runs for every trigger, even when speed checks are off.
      base.OnRollercoasterEnter(trigger);
    }

    public override void OnRollercoasterExit(TriggerDetection trigger)
    {
      if (availableCheckSpeedOnElement)
      {
        if (trigger.typeTrigger == TriggerDetection.EVENT.APPLY_LOGIC && startEnabled)
        {
          VehicleController vc = trigger.vehicleController;
          FreeFallVechicleState freeFallState = vc.GetCurrentState() as FreeFallVechicleState;

          if (freeFallState == null)
          {
            float t = vc.GetCurrentState().GetPathT();
            BezierRailPath brp = vc.GetCurrentState().GetCurrentCurve();
            Vector3 tangent = brp.InterpolateTangent(t);
            // Projecting velocity onto the unit tangent gives the signed speed along the track;
            // velocity (3,4,0) with tangent (1,0,0) gives 3.
            float speed = Vector3.Dot(tangent.normalized, trigger.vehicleController.Velocity());

            ConstrainedPhysicsVehicleState p = new ConstrainedPhysicsVehicleState(brp, t, speed, vc.physicsParameters);
            vc.ChangeState(p);
          }

          // Disarms after the pass, so the ramp only powers a vehicle again after another start
          // trigger.
          startEnabled = false;

          if (anim != null)
          {
            anim.Play("Idle");
          }

        }
      }
    }

    public override void Reset()
    {
      startEnabled = false;
      base.Reset();

      // anim is only looked up during a powered run, so before that Reset leaves the animator
      // alone.
      if (anim != null)
        anim.Play("Idle");
    }
  }
}
