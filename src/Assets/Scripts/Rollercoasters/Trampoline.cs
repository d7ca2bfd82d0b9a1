/*
 * Trampoline piece. On an APPLY_LOGIC trigger while the speed check is available, it jumps the
 * vehicle with its current velocity plus verticalForce on y, then plays its sound and the parent's
 * Jump animation. Reset returns that animation to Idle.
 */
using UnityEngine;

namespace Rollercoaster
{
  public class Trampoline : RCElementBehaviour
  {
    Animator anim;

    [Space(10f)]
    public float verticalForce = 1.0f;

    public override void OnRollercoasterEnter(TriggerDetection trigger)
    {
      if (availableCheckSpeedOnElement && trigger.typeTrigger == TriggerDetection.EVENT.APPLY_LOGIC)
      {
        VehicleController vc = trigger.vehicleController;

        Vector3 jumpForce = vc.Velocity();
        // For example, a velocity of (5, -2, 0) with verticalForce 1 gives a jump vector of (5,
        // -1, 0).
        jumpForce.y += verticalForce;

        vc.Jump(jumpForce);

        AudioManager.Play(sfx);

        // The Animator is looked up once, on first use, so Reset skips Idle until a jump has
        // happened.
        if(anim == null)
        {
          anim = transform.parent.GetComponentInChildren<Animator>();
        }
        anim.Play("Jump");
      }

      base.OnRollercoasterEnter(trigger);
    }

    public override void OnRollercoasterExit(TriggerDetection trigger)
    {

    }

    public override void Reset()
    {
      base.Reset();
      if (anim != null)
      {
        anim.Play("Idle");
      }
    }
  }
}
