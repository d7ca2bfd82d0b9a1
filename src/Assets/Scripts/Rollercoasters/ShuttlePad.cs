/*
 * Shuttle pad that carries the vehicle off the rail on an animated platform and puts it back on
 * the same curve further along, with a boost. A START_TRIGGER entry above maxSpeedKmH marks the
 * pad as failed and shows a message, and any exit while failed derails the vehicle. A normal
 * START_TRIGGER exit sends the vehicle and both carrellino objects into go-to states beside the
 * rail. AnimStart is handed to VehicleGoTo as its callback; once called, it waits 1.5 seconds,
 * then rebuilds the on-path states at the target T and starts the boost.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


namespace Rollercoaster
{
  public class ShuttlePad : RCElementBehaviour
  {
    private BezierRailPath brp;
    /// <summary>
    /// Path parameter on brp, set on a START_TRIGGER exit or by ApplyLimitSpeedToBezier.
    /// </summary>
    private float T;
    /// <summary>
    /// Set by a too-fast entry or by an END exit, and held until Reset; while set, every exit
    /// derails.
    /// </summary>
    private bool fail;

    private GameGUI gui;

    [Space(10f)]
    public float boostFactor = 0.6f;

 
    protected override void Init()
    {
      gui = GameObject.FindObjectOfType<GameGUI>();
    }

    public override void OnRollercoasterEnter(TriggerDetection trigger)
    {
      VehicleController vc = trigger.vehicleController;

      if (trigger.typeTrigger == TriggerDetection.EVENT.START_TRIGGER)
      {
        // Multiplying GetSpeed by 3.6 gives km/h. For example, 10 gives 36, which fails against a
        // maxSpeedKmH of 30.
        if(vc.GetCurrentState().GetSpeed() * 3.6f > maxSpeedKmH)
        {
          fail = true;

          gui.ShowTextMessage("RCCE.InGame.TooFast");
        }
      }
    }

    public override void OnRollercoasterExit(TriggerDetection trigger)
    {
      VehicleController vc = trigger.vehicleController;

      FreeFallVechicleState freeFallState = vc.GetCurrentState() as FreeFallVechicleState;
      if (fail)
      {
        // A failed pad also drops the parachute if the vehicle is already in free fall, then
        // derails it.
        if (freeFallState != null)
        {
          StateGame.instance.DeselectParachute();
        }
        vc.Derail();
        return;
      }

      if (trigger.typeTrigger == TriggerDetection.EVENT.START_TRIGGER)
      {
        // Derails here, before the casts below that read T and the curve from
        // ConstrainedPhysicsVehicleState.
        if (freeFallState != null)
        {
          vc.Derail();
          return;
        }

        T = (vc.GetCurrentState() as ConstrainedPhysicsVehicleState).GetPathT();
        brp = (vc.GetCurrentState() as ConstrainedPhysicsVehicleState).GetCurrentCurve();

        Vector3 tangent = brp.InterpolateTangent(T);
        // _vcTowards is +1 or -1 from the world x of the vehicle's right axis. inDirection is +1
        // when that axis runs with the curve tangent, -1 against it, and Mathf.Sign gives +1 for
        // zero.
        float _vcTowards = Mathf.Sign(vc.transform.right.x);
        float inDirection = Mathf.Sign(Vector3.Dot(vc.transform.right, tangent));

        // The exit point lies 6 along the curve from T in the travel direction;
        // GetPointForwardFrom takes a signed distance.
        float travelledT = brp.GetPointForwardFrom(T, 6f * inDirection);
        Animator a1 = gameObject.transform.parent.FindChild("GFX(Clone)/platform_parent/moving_platform").GetComponent<Animator>();
        Animator a2 = gameObject.transform.parent.FindChild("GFX(Clone)/platform_parent/circle_arrow").GetComponent<Animator>();

        // The vehicle target is the rail point at T shifted 3 in world x toward _vcTowards. Each
        // carrellino target sits further back by its distance, the second measured from the first.
        Vector3 posT = brp.InterpolatePositions(T) + Vector3.right * _vcTowards * 3f;
        Vector3 posC1 = posT - Vector3.right * _vcTowards * vc.carrellino1.distance;
        CarrellinoGoTo c1ToGoState = new CarrellinoGoTo(posC1, vc.gameObject.transform.rotation, 2f, a1.gameObject.transform);
        vc.carrellino1.ChangeState(c1ToGoState);

        posC1 -= Vector3.right * _vcTowards * vc.carrellino2.distance;
        c1ToGoState = new CarrellinoGoTo(posC1, vc.gameObject.transform.rotation, 2f, a1.gameObject.transform);
        vc.carrellino2.ChangeState(c1ToGoState);

        VehicleGoTo toGoState = new VehicleGoTo(posT, 2.0f, a1, a2, AnimStart, brp, travelledT);

        vc.ChangeState(toGoState);
      }
      if (trigger.typeTrigger == TriggerDetection.EVENT.END)
      {
        fail = true;

        trigger.vehicleController.EndBoost(idPiece);
      }
    }

    public delegate void AnimationStart(VehicleController vc, float endT, BezierRailPath brp, Animator animator1, Animator animator2);
    private void AnimStart(VehicleController vc, float endT, BezierRailPath brp, Animator animator1, Animator animator2)
    {
      StartCoroutine(WaitForAnimationEnding(vc, endT, brp, animator1, animator2));
      AudioManager.Play(sfx);
    }

    IEnumerator WaitForAnimationEnding(VehicleController vc, float endT, BezierRailPath brp, Animator animator1, Animator animator2)
    {
      // Wait for scaleDown anim
      yield return new WaitForSeconds(1.5f);

      // Detaches the vehicle and both carrellino objects from any parent before placing them back
      // on the path.
      vc.transform.SetParent(null);
      vc.carrellino1.transform.SetParent(null);
      vc.carrellino2.transform.SetParent(null);

      Vector3 tangent = brp.InterpolateTangent(endT);
      float inDirection = Mathf.Sign(Vector3.Dot(vc.transform.right, tangent));
      // Carrellino positions step back from endT, against travel, by each distance plus 0.5, the
      // second from the first. For example, distance 2 with inDirection 1 gives a signed distance
      // of -2.5.
      float deltaT = brp.GetPointForwardFrom(endT, -(vc.carrellino1.distance + 0.5f) * inDirection);
      CarrellinoOnPath c1G = new CarrellinoOnPath(brp, deltaT, 10f * inDirection, true);
      vc.carrellino1.ChangeState(c1G);

      deltaT = brp.GetPointForwardFrom(deltaT, -(vc.carrellino2.distance + 0.5f) * inDirection);
      c1G = new CarrellinoOnPath(brp, deltaT, 10f * inDirection, true);
      vc.carrellino2.ChangeState(c1G);

      // The vehicle resumes at endT with the same signed 10 * inDirection as the carrellino
      // states, and the boost begins only after this state change.
      ConstrainedPhysicsVehicleState newState = new ConstrainedPhysicsVehicleState(brp, endT, 10f * inDirection, vc.physicsParameters);

      vc.ChangeState(newState);

      vc.BeginBoost(boostFactor, idPiece);

      animator1.SetTrigger("OutAnimation");
      animator2.SetTrigger("OutAnimation");
    }

    public override void Reset()
    {
      fail = false;
      base.Reset();
    }

    public override void ApplyLimitSpeedToBezier(int subID)
    {
      brp = PathsManager.instance.GetPath(subID);
      // Chooses the curve end that belongs to subID: T is 0 when the first data point's w equals
      // subID, otherwise 1.
      T = brp.GetData(0).w == subID ? 0f : 1f;
    }

    public override bool RollercoasterSpeedTooHigh(VehicleController rc, BezierRailPath brp)
    {
      // Always false, so this check never flags the vehicle here; the pad's own limit is the
      // START_TRIGGER test in OnRollercoasterEnter.
      return false;
    }
  }
}
