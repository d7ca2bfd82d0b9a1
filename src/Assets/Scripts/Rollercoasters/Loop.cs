/*
 * Loop piece whose only effect is one crew yell, played on the first non-DERAIL trigger while
 * availableCheckSpeedOnElement is set, before the base handling.
 */
using UnityEngine;

namespace Rollercoaster
{
  public class Loop : RCElementBehaviour
  {
    public override void OnRollercoasterEnter(TriggerDetection trigger)
    {
      if (availableCheckSpeedOnElement && trigger.typeTrigger != TriggerDetection.EVENT.DERAIL)
      {
        availableCheckSpeedOnElement = false;

        VehicleFX fx = trigger.vehicleController.GetComponent<VehicleFX>();
        fx.PlayMenYellSfx();
      } 
      
      base.OnRollercoasterEnter(trigger);
    }

    public override void OnRollercoasterExit(TriggerDetection trigger)
    {
      
    }
  }
}
