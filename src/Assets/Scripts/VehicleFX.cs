/*
 * Drives the vehicle's sounds, its speed particles and the crew's reactions. Awake loads the clips
 * from Resources and finds the vehicle, crew and game state. Each Update reads the speed and
 * whether the current state has a path T of zero or more, then adjusts the running loop and the
 * particle emission. Leaving the rail without a valid jump plays terror and fly sounds, and
 * returning plays a landing sound. The yell, terror and boo methods also start crew panic or
 * disappointment.
 */
using UnityEngine;

public class VehicleFX : MonoBehaviour
{
  public ParticleSystem[] excessiveSpeedPfx;
  /// <summary>
  /// Compared against speed times 3.6 (km/h), and mapped onto excessiveSpeedPfxEmissionMinMax.
  /// </summary>
  public Vector2 excessiveSpeedMinMax;
  public Vector2 excessiveSpeedPfxEmissionMinMax;

  public Vector2 runSfxPitchMinMax;
  /// <summary>
  /// Compared against the raw absolute speed, without the km/h factor, and mapped onto
  /// runSfxPitchMinMax.
  /// </summary>
  public Vector2 runSfxSpeedMinMax;

  private AudioClip vehicleStartSFX;
  private AudioClip vehicleRunSFX;
  private AudioClip vehicleSprintSFX;
  private AudioClip vehicleCrashSFX;
  private AudioClip vehicleFlySFX;
  private AudioClip vehicleLandingSFX;

  private AudioClip[] peopleYellSFX;
  private AudioClip[] peopleTerrorSFX;
  private AudioClip[] peopleBooSFX;

  private VehicleController vehicle;
  private Rollercoaster.StateGame stateGame;

  private AudioSource vehicleRunSfxSource;
  /// <summary>
  /// Eased toward 0.75 on the rail and 0 off it, by deltaTime per frame, so a full fade-in takes
  /// 0.75 seconds.
  /// </summary>
  private float vehicleRunSfxVolume = 0f;
  /// <summary>
  /// Whether the previous Update saw the vehicle on the rail; UpdateRunSfx compares against it to
  /// detect take-off and landing.
  /// </summary>
  bool wasOnRails = false;

  private Crew crew;

  void Awake()
  {
    vehicle = GetComponent<VehicleController>();
    GetSfxResources();
    crew = FindObjectOfType<Crew>();
    stateGame = FindObjectOfType<Rollercoaster.StateGame>();
  }

  void Update()
  {
    float speed = Mathf.Abs(vehicle.Speed());
    // A path T of zero or more counts as on the rail; a negative T means off the rail.
    bool isOnRail = vehicle.GetCurrentState().GetPathT() >= 0f;

    FreeFallVechicleState ffState = vehicle.GetCurrentState() as FreeFallVechicleState;
    VehicleGoTo toGoState = vehicle.GetCurrentState() as VehicleGoTo;
    // Leaving the rail counts as a valid jump in free fall with hooking enabled or in VehicleGoTo,
    // and valid jumps skip the terror sound.
    bool validJump = (ffState != null && ffState.enableHooking) || toGoState != null;
    UpdateRunSfx(speed, isOnRail, validJump);
    UpdateSpeedPfx(speed, isOnRail);
  }

  void UpdateSpeedPfx(float speed, bool isOnRail)
  {
    float _speed = speed * 3.6f;

    float e = 0f;
    // Emission stays 0 off the rail or at or below the minimum. For example, with speeds 50–100
    // and emission 0–20, 75 km/h gives InverseLerp 0.5 and a rate of 10; InverseLerp clamps, so
    // faster speeds keep 20.
    if (_speed > excessiveSpeedMinMax.x && isOnRail)
      e = Mathf.Lerp(excessiveSpeedPfxEmissionMinMax.x, excessiveSpeedPfxEmissionMinMax.y, Mathf.InverseLerp(excessiveSpeedMinMax.x, excessiveSpeedMinMax.y, _speed));

    foreach (ParticleSystem ps in excessiveSpeedPfx)
    {
      var emission = ps.emission;
      // rate is a struct copy, so it must be assigned back to emission for the new constant to
      // apply.
      var rate = emission.rate;
      rate.mode = ParticleSystemCurveMode.Constant;
      rate.constantMax = e;
      emission.rate = rate;
    }
  }

  void GetSfxResources()
  {
    string path = "Audio/SFX/";
    vehicleStartSFX = Resources.Load<AudioClip>(path + "Cart_Start");
    vehicleRunSFX = Resources.Load<AudioClip>(path + "Cart_Run");
    vehicleCrashSFX = Resources.Load<AudioClip>(path + "Cart_Crash");
    vehicleFlySFX = Resources.Load<AudioClip>(path + "Cart_Fly");
    vehicleLandingSFX = Resources.Load<AudioClip>(path + "Landing");

    // Clip names are numbered from 01 with two digits, so i = 0 loads Men_yell_01. The counts 7, 3
    // and 3 set the array sizes used by the random picks.
    int count = 7;
    peopleYellSFX = new AudioClip[count];
    for (int i = 0; i < count; ++i)
      peopleYellSFX[i] = Resources.Load<AudioClip>(path + "Men_yell_" + (i + 1).ToString("D2"));

    count = 3;
    peopleTerrorSFX = new AudioClip[count];
    for (int i = 0; i < count; ++i)
      peopleTerrorSFX[i] = Resources.Load<AudioClip>(path + "Men_die_" + (i + 1).ToString("D2"));

    count = 3;
    peopleBooSFX = new AudioClip[count];
    for (int i = 0; i < count; ++i)
      peopleBooSFX[i] = Resources.Load<AudioClip>(path + "Men_Boohh_" + (i + 1).ToString("D2"));
  }

  void ForcePreloadSfx()
  {
    vehicleStartSFX.LoadAudioData();
    vehicleRunSFX.LoadAudioData();
    vehicleCrashSFX.LoadAudioData();
    vehicleFlySFX.LoadAudioData();
    vehicleLandingSFX.LoadAudioData();

    foreach (AudioClip clip in peopleYellSFX)
      clip.LoadAudioData();

    foreach (AudioClip clip in peopleTerrorSFX)
      clip.LoadAudioData();

    foreach (AudioClip clip in peopleBooSFX)
      clip.LoadAudioData();
  }

  void UpdateRunSfx(float speed, bool isOnRail, bool validJump)
  {
    // The vehicle just left the rail. Terror and fly sounds play only for a departure that is not
    // a valid jump, and only while a run loop source exists.
    if (isOnRail == false && wasOnRails == true)
    {
      if (validJump == false)
      {
        if (vehicleRunSfxSource != null)
        {
          PlayMenTerrorSfx(-1);
          PlayVehicleFlySfx();
        }
      }
      wasOnRails = false;
    }

    // wasOnRails starts false, so an on-rail first frame before PlayVehicleStartSfx also plays the
    // landing sound.
    if (wasOnRails == false && isOnRail == true)
      PlayVehicleLandingSfx();

    wasOnRails = isOnRail;

    if (isOnRail == true)
    {
      vehicleRunSfxVolume = Mathf.MoveTowards(vehicleRunSfxVolume, 0.75f, Time.deltaTime);
    }
    else
    {
      vehicleRunSfxVolume = Mathf.MoveTowards(vehicleRunSfxVolume, 0f, Time.deltaTime);
    }

    if (vehicleRunSfxSource != null)
    {
      vehicleRunSfxSource.volume = vehicleRunSfxVolume;

      // Pitch changes only on the rail, so it holds its last value while the volume fades in the
      // air.
      if (isOnRail == true)
        vehicleRunSfxSource.pitch = Mathf.Lerp(runSfxPitchMinMax.x, runSfxPitchMinMax.y, Mathf.InverseLerp(runSfxSpeedMinMax.x, runSfxSpeedMinMax.y, speed));
    }
  }

  public void PlayVehicleStartSfx()
  {
    AudioManager.Play(vehicleStartSFX);
    // The source is kept so UpdateRunSfx can set its volume and pitch each frame. Setting
    // wasOnRails avoids a landing sound on start.
    vehicleRunSfxSource = AudioManager.Play(vehicleRunSFX, 1f, true);
    wasOnRails = true;
  }

  public void PlayVehicleCrashSfx()
  {
    AudioManager.Play(vehicleCrashSFX);
  }

  public void PlayVehicleFlySfx()
  {
    AudioManager.Play(vehicleFlySFX);
  }

  public void PlayVehicleLandingSfx()
  {
    AudioManager.Play(vehicleLandingSFX);
  }

  public void PlayMenYellSfx(int variant = -1)
  {
    int _variant = variant;
    // A negative variant picks a random clip, and the exclusive int upper bound keeps the index
    // inside the array.
    if (_variant < 0)
      _variant = Random.Range(0, peopleYellSFX.Length);

    AudioManager.Play(peopleYellSFX[_variant]);
    crew.PlayPanic(1.5f);
  }

  public void PlayMenTerrorSfx(int variant = -1)
  {
    int _variant = variant;
    if (_variant < 0)
      _variant = Random.Range(0, peopleTerrorSFX.Length);

    AudioManager.Play(peopleTerrorSFX[_variant]);
    // Passes 5 to PlayPanic, against 1.5 for a yell.
    crew.PlayPanic(5f);
  }

  public void PlayMenBooSfx(int variant = -1)
  {
    int _variant = variant;
    if (_variant < 0)
      _variant = Random.Range(0, peopleBooSFX.Length);

    AudioManager.Play(peopleBooSFX[_variant]);
    crew.PlayDisappointment();
  }

  public void StopVehicleRunSfx()
  {
    if (vehicleRunSfxSource != null)
    {
      // Clearing the source also stops UpdateRunSfx from playing terror and fly sounds, since
      // those need a source.
      vehicleRunSfxSource.Stop();
      vehicleRunSfxSource = null;
    }
  }

  void OnCollisionEnter(Collision collision)
  {
    // A collider tagged Ground plays the crash sound and, if a StateGame was found, calls
    // OnLoseConditionVerified with false.
    if (collision.collider.CompareTag("Ground"))
    {
      PlayVehicleCrashSfx();

      if (stateGame != null)
        stateGame.OnLoseConditionVerified(false);
    }
  }
}
