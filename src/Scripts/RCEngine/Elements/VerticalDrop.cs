/*
 * Runs a track element where the vehicle is carried to a platform, lowered by animation and
 * released at a fixed speed. The START trigger is used twice. On enter it compares the speed in
 * km/h with maxSpeedKmH and sets fail. On exit it reads the path position from the constrained
 * state, then sends both carrellino objects and the vehicle to GoTo states with the platform
 * animators. AnimStart, passed as a callback, starts a coroutine that later puts the carrellino
 * objects and the vehicle back on the path and starts the boost. The fail flag is shared by both
 * handlers and is cleared only by Reset.
 */
using UnityEngine;
using System.Collections;

namespace Rollercoaster
{
    public class VerticalDrop : RCElementBehaviour
    {
        /// <summary>
        /// Release speed along the path; its sign is taken from the travel direction.
        /// </summary>
        private const float VERTICAL_DROP_SPEED = 10.0f;

        private BezierRailPath brp;
        /// <summary>
        /// Path parameter on brp, set on the START exit or by ApplyLimitSpeedToBezier.
        /// </summary>
        private float T;
        /// <summary>
        /// Once true, every later exit derails the vehicle until Reset clears it.
        /// </summary>
        private bool fail = false;
        [Space(10)] public float boostFactor = 0.6f;
        private GameGUI gui;

        protected override void Init()
        {
            gui = FindObjectOfType<GameGUI>();
        }

        public override void OnRollercoasterEnter(TriggerDetection trigger)
        {
            VehicleController vc = trigger.vehicleController;

            if (trigger.typeTrigger == TriggerDetection.EVENT.START)
            {
                // Speed in m/s times 3.6 gives km/h; for example 20 m/s is 72 km/h, which fails
                // when maxSpeedKmH is 60. With the default int.MaxValue this never fails.
                if (vc.GetCurrentState().GetSpeed() * 3.6f > maxSpeedKmH)
                {
                    fail = true;
                    gui.ShowTextMessage("RCCE.InGame.TooFast");
                }
            } 
        }

        public override void OnRollercoasterExit(TriggerDetection trigger)
        {
            VehicleController vc = trigger.vehicleController;

            FreeFallVechicleState freeFall = vc.GetCurrentState() as FreeFallVechicleState;
            if (fail)
            {
                // A vehicle in free fall also drops its parachute selection before derailing.
                if (freeFall != null)
                {
                    StateGame.instance.DeselectParachute();
                }

                vc.Derail();
                return;
            }

            if (trigger.typeTrigger == TriggerDetection.EVENT.START)
            {
                // Leaving the start in free fall means the vehicle is off the rails, so the
                // element is not run.
                if (freeFall != null)
                {
                    vc.Derail();
                    return;
                }
                // Both casts assume the vehicle is in a ConstrainedPhysicsVehicleState once the
                // free-fall case has returned.
                T = (vc.GetCurrentState() as ConstrainedPhysicsVehicleState).GetPathT();
                brp = (vc.GetCurrentState() as ConstrainedPhysicsVehicleState).GetCurrentCurve();
                Vector3 tangent = brp.InterpolateTangent(T);
                // directionRight is the side of world X that the vehicle's right axis faces.
                // Mathf.Sign gives 1 for zero, so it is never 0.
                float directionRight = Mathf.Sign(vc.transform.right.x);
                // direction is +1 when the vehicle's right axis runs along the path tangent and -1
                // when it runs against it. It scales each forward step taken on the path.
                float direction = Mathf.Sign(Vector3.Dot(vc.transform.right, tangent));
                float tCarrellinos = brp.GetPointForwardFrom(T, 6*direction, 100);

                Animator animator1 = transform.parent.FindChild("GFX(Clone)/platform_parent/moving_platform").GetComponent<Animator>();
                Animator animator2 = transform.parent.FindChild("GFX(Clone)/platform_parent/circle_arrow").gameObject.GetComponent<Animator>();

                // The platform target lies 3 units off the path point along world X, on the side
                // the vehicle faces.
                Vector3 endPosition = brp.InterpolatePositions(T) + Vector3.right * directionRight * 3;
                
                // ***** Carrellino logic ******
                Vector3 posCarrellino = endPosition - Vector3.right * directionRight * vc.carrellino1.distance;
                Quaternion rotation = vc.transform.rotation;
                CarrellinoGoTo cgt = new CarrellinoGoTo(posCarrellino, rotation, 2.0f, animator1.gameObject.transform);
                vc.carrellino1.ChangeState(cgt);
                posCarrellino -= Vector3.right * directionRight * vc.carrellino2.distance;
                cgt = new CarrellinoGoTo(posCarrellino, rotation, 2.0f, animator1.gameObject.transform);
                vc.carrellino2.ChangeState(cgt);
                // ****************************

                VehicleGoTo vehicleGoTo = new VehicleGoTo(endPosition, 2.0f, animator1, animator2, AnimStart, brp, tCarrellinos);
                vc.ChangeState(vehicleGoTo);
            }

            if (trigger.typeTrigger == TriggerDetection.EVENT.END)
            {
                fail = true;
                trigger.vehicleController.EndBoost(idPiece);
            }
        }

        public delegate void AnimationStart(VehicleController vc, float endT, BezierRailPath brp, Animator animator1, Animator animator2);
        /// <summary>
        /// Called through the AnimationStart delegate handed to VehicleGoTo. It starts the wait and
        /// plays the element's sound.
        /// </summary>
        private void AnimStart(VehicleController vc, float endT, BezierRailPath brp, Animator animator1, Animator animator2)
        {
            StartCoroutine(WaitForAnimationEnding(vc, endT, brp, animator1, animator2));
            AudioManager.Play(sfx);
        }

        IEnumerator WaitForAnimationEnding(VehicleController vc, float endT, BezierRailPath brp, Animator animator1, Animator animator2)
        {
            // The wait gives the platform animation time to run before the vehicle is put back on
            // the path.
            yield return new WaitForSeconds(1.5f);

            // The vehicle and carrellino objects are unparented first, so they no longer follow
            // the platform transform.
            vc.transform.SetParent(null);
            vc.carrellino1.transform.SetParent(null);
            vc.carrellino2.transform.SetParent(null);

            Vector3 tangent = brp.InterpolateTangent(endT);
            float direction = Mathf.Sign(Vector3.Dot(vc.transform.right, tangent));

            // Each carrellino object is placed behind the previous point, against the travel
            // direction, by its distance plus 0.5. The second one chains from the first.
            float prevT = brp.GetPointForwardFrom(endT, - (vc.carrellino1.distance+0.5f) * direction);
            CarrellinoOnPath cp = new CarrellinoOnPath(brp, prevT, VERTICAL_DROP_SPEED * direction);
            vc.carrellino1.ChangeState(cp);
            prevT = brp.GetPointForwardFrom(prevT, -(vc.carrellino2.distance + 0.5f) * direction);
            cp = new CarrellinoOnPath(brp, prevT, VERTICAL_DROP_SPEED * direction);
            vc.carrellino2.ChangeState(cp);

            ConstrainedPhysicsVehicleState state = new ConstrainedPhysicsVehicleState(brp, endT, VERTICAL_DROP_SPEED * direction, vc.physicsParameters);
            vc.ChangeState(state);

            // The boost is tied to idPiece, so the EndBoost call in the END exit handler matches
            // this call.
            vc.BeginBoost(boostFactor, idPiece);

            animator1.SetTrigger("OutAnimation");
            animator2.SetTrigger("OutAnimation");

            yield break;
        }

        public override void Reset()
        {
            fail = false;

            base.Reset();
        }

        /// <summary>
        /// Unlike the base, this writes no speed limits. It only picks the path and sets T to 0
        /// when the first data point belongs to subID, and to 1 otherwise.
        /// </summary>
        public override void ApplyLimitSpeedToBezier(int subID)
        {
            brp = PathsManager.instance.GetPath(subID);
            T = (brp.GetData(0).w==subID)?0:1;
        }

        /// <summary>
        /// Always returns false, so the base derail-on-speed logic never runs for this element.
        /// </summary>
        public override bool RollercoasterSpeedTooHigh(VehicleController rc, BezierRailPath brp)
        {
            return false;
        }
    }
}
