/*
 * Spawns one LittleMan per locator at start, then periodically compares the vehicle's speed with
 * thrillThreshold to move the whole crew between idle and cheering. Each Play method records the
 * crew state, sets the delay before the next speed check and forwards the animation to every man.
 * ResetLittleMen puts the bodies back on their locators, frozen and animated, before returning the
 * crew to idle.
 */
using UnityEngine;

public class Crew : MonoBehaviour
{
  public GameObject littleMan;
  public Transform[] locators;

  private enum AnimState { PANIC, IDLE, CHEERS, DISAPPOINTMENT };

  private LittleMan[] littleMen;

  private AnimState animState = AnimState.IDLE;
  private VehicleController vehicleController;
  /// <summary>
  /// Countdown in seconds before Update reads the speed again; zero means the check runs on the
  /// next frame.
  /// </summary>
  private float timeToNextCheck = 0f;

  public float thrillThreshold = 15.0f;
  public float timeBetweenChecks = 1.5f;

  void Start()
  {
    vehicleController = GetComponent<VehicleController>();

    littleMen = new LittleMan[locators.Length];
    for (int i = 0; i < locators.Length; ++i)
    {
      GameObject man = Instantiate(littleMan, Vector3.zero, Quaternion.identity);
      Transform loc = locators[i];
      littleMen[i] = man.GetComponent<LittleMan>();
      littleMen[i].Init();
      littleMen[i].AddRandomCustomizazion();
      littleMen[i].PlaceInGame(loc, Vector3.zero, Quaternion.identity);
    }

    PlayIdle();
  }

  void Update()
  {
    // While the countdown runs nothing is checked; with timeBetweenChecks at 1.5, a switch to
    // cheers holds for about 1.5 s of frames before speed is read again.
    if (timeToNextCheck > 0f)
    {
      timeToNextCheck -= Time.deltaTime;
      if (timeToNextCheck > 0f)
        return;
    }

    float vehiclesSpeed = vehicleController.Speed();
    float th = thrillThreshold;

    switch (animState)
    {
    case AnimState.IDLE:
      {
        if (vehiclesSpeed > th)
          PlayCheers(timeBetweenChecks);
      }
      break;

    // PANIC always ends on the next check: to cheers if fast enough, otherwise to idle.
    case AnimState.PANIC:
      {
        if (vehiclesSpeed > th)
        {
          PlayCheers(timeBetweenChecks);
          return;
        }

        PlayIdle(timeBetweenChecks);
      }
      break;

    case AnimState.CHEERS:
      {
        // A speed exactly equal to the threshold keeps the crew cheering, while IDLE needs
        // strictly more than the threshold to start cheering.
        if (vehiclesSpeed < th)
          PlayIdle(timeBetweenChecks);
      }
      break;

    // Nothing here leaves DISAPPOINTMENT; only an outside Play call changes it.
    case AnimState.DISAPPOINTMENT:
      {
      }
      break;
    }
  }

  public void PlayIdle(float t = 0.0f)
  {
    animState = AnimState.IDLE;
    timeToNextCheck = t;
    for (int i = 0; i < littleMen.Length; ++i)
      littleMen[i].PlayIdle();
  }

  public void PlayPanic(float t = 0.0f)
  {
    animState = AnimState.PANIC;
    timeToNextCheck = t;
    for (int i = 0; i < littleMen.Length; ++i)
      littleMen[i].PlayPanic();
  }

  public void PlayCheers(float t = 0.0f)
  {
    animState = AnimState.CHEERS;
    timeToNextCheck = t;
    for (int i = 0; i < littleMen.Length; ++i)
      littleMen[i].PlayCheers();
  }

  public void PlayDisappointment(float t = 0.0f)
  {
    animState = AnimState.DISAPPOINTMENT;
    timeToNextCheck = t;
    for (int i = 0; i < littleMen.Length; ++i)
      littleMen[i].PlayDisappointment();
  }

  public void ResetLittleMen()
  {
    // Indexes littleMen by locator count, relying on Start having built one man per locator.
    for (int i = 0; i < locators.Length; ++i)
    {
      LittleMan man = littleMen[i];

      // Takes the man's first child, the body added by LittleMan.Init, and zeroes the local pose
      // of that body's own first child.
      GameObject body1 = man.gameObject.transform.GetChild(0).gameObject;
      Transform body2 = body1.transform.GetChild(0);
      body2.localPosition = Vector3.zero;
      body2.localRotation = Quaternion.identity;

      // Freezing every rigidbody and re-enabling the Animator hands the body back from physics to
      // animation.
      Rigidbody[] rigidbodies = body1.transform.GetComponentsInChildren<Rigidbody>();
      foreach (Rigidbody body in rigidbodies)
      {
        body.isKinematic = true;
        body.velocity = Vector3.zero;
        body.angularVelocity = Vector3.zero;
      }

      Animator animator = body1.GetComponent<Animator>();
      animator.enabled = true;

      man.transform.SetParent(locators[i]);
      man.transform.localPosition = Vector3.zero;
      man.transform.localRotation = Quaternion.identity;
    }

    PlayIdle();
  }
}
