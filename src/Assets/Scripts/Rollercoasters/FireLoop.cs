/*
 * Loop piece with fire effects. The first non-DERAIL trigger after a reset plays a crew yell. Each
 * SPECIAL_FX trigger plays the particle system under that trigger and a random fire clip.
 */
using UnityEngine;

namespace Rollercoaster
{
  public class FireLoop : RCElementBehaviour
  {
    public AudioClip[] fireSfx;
    
    public override void OnRollercoasterEnter(TriggerDetection trigger)
    {
      if (availableCheckSpeedOnElement && trigger.typeTrigger != TriggerDetection.EVENT.DERAIL)
      {
        availableCheckSpeedOnElement = false;

        VehicleFX fx = trigger.vehicleController.GetComponent<VehicleFX>();
        fx.PlayMenYellSfx();
      }

      if (trigger.typeTrigger == TriggerDetection.EVENT.SPECIAL_FX)
      {
        ParticleSystem ps = trigger.GetComponentInChildren<ParticleSystem>();
        ps.Play();

        // Random.Range with int bounds excludes the upper bound, so the index stays inside
        // fireSfx.
        AudioSource source = AudioManager.Play(fireSfx[Random.Range(0, fireSfx.Length)]);
        // The pitch varies between 0.9 and 1.1 so repeated bursts differ.
        source.pitch = Random.Range(0.9f, 1.1f);
      }

      base.OnRollercoasterEnter(trigger);
    }

    public override void OnRollercoasterExit(TriggerDetection trigger)
    {
      
    }
  }
}
