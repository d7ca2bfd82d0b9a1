/*
 * Ends a level when the vehicle reaches this element: unless it is free-falling, the vehicle
 * stops, cheer or boo sounds play depending on whether enough stars were collected, and after
 * endLevelDelay seconds StateGame is told the level ended. Update counts the delay down only after
 * the trigger has set levelEnded.
 */
using UnityEngine;

namespace Rollercoaster
{
  public class EndLevel : RCElementBehaviour
  {
    private bool levelEnded = false;
    private Timer timer = new Timer();
    private StateGame game;
    private GameGUI gui;
    public float endLevelDelay = 3.0f;
    
    protected override void Init()
    {
      gui = FindObjectOfType<GameGUI>();
      game = FindObjectOfType<StateGame>();
    }

    void Update()
    {
      if (levelEnded == true)
      {
        if (timer.Update(Time.deltaTime))
        {
          StateGame.instance.EndLevel(false);
          // Clearing the flag makes EndLevel(false) fire once per arrival.
          levelEnded = false;
        }
      }
    }

    public override void OnRollercoasterEnter(TriggerDetection trigger)
    {
      if (StateGame.instance != null)
      {
        Reset();
        VehicleController vc = trigger.vehicleController;
        FreeFallVechicleState freeFallState = vc.GetCurrentState() as FreeFallVechicleState;
        // A free-falling vehicle passes through without stopping or ending the level.
        if (freeFallState != null)
          return;

        VehicleFX fx = vc.GetComponent<VehicleFX>();
        fx.StopVehicleRunSfx();
        vc.Stop();

        fx.PlayVehicleLandingSfx();

        // Enough stars plays the particles, this element's sfx and yells; otherwise only boos are
        // played.
        if (game.PlayerHasEnoughStars())
        {
          ParticleSystem ps = transform.parent.GetComponentInChildren<ParticleSystem>();
          if (ps != null)
            ps.Play();

          AudioManager.Play(sfx);
          fx.PlayMenYellSfx();
        }
        else
        {
          fx.PlayMenBooSfx();
        }

        gui.SetFirstPersonCameraButton(false);
        levelEnded = true;
        timer.Start(endLevelDelay, Timer.Type.NORMAL);
      }
    }

    public override void OnRollercoasterExit(TriggerDetection trigger)
    {
      
    }

    public override void Reset()
    {
      levelEnded = false;
      base.Reset();
    }
  }
}
