/*
 * Adds water drag to a vehicle while it passes through this element, then puts the old air
 * friction back. On an APPLY_LOGIC entry it plays the cached particle system, saves the vehicle's
 * air friction and raises it by waterFriction. Exit writes the saved value back, and Reset does
 * the same for a vehicle still inside. Reset also restarts the parent's "Run" animation, fetches
 * the particle system again and clears the one-shot flag that RollercoasterSpeedTooLow checks.
 */
using UnityEngine;

namespace Rollercoaster
{
    public class WaterSplash : RCElementBehaviour
    {
        [Space(10)] public float waterFriction = 10.0f;
        public float minSpeed = 10.0f;
        private bool startEnabled = false;
        /// <summary>
        /// -1 means no friction is saved; Reset restores only when this is 0 or more.
        /// </summary>
        private float airFriction = -1;
        private VehicleController vc;
        private ParticleSystem pfx;

        private bool used = false;

        public override void OnRollercoasterEnter(TriggerDetection trigger)
        {
            if (availableCheckSpeedOnElement && trigger.typeTrigger == TriggerDetection.EVENT.APPLY_LOGIC)
            {
                if (pfx != null)
                {
                    pfx.Play();
                    // Nulling the reference makes the splash play once per run, until Reset
                    // fetches it again.
                    pfx = null;
                }
                vc = trigger.vehicleController;
                // Saved before water friction is added, so exit restores the value from before
                // entry.
                airFriction = vc.physicsParameters.AirFriction;
                vc.physicsParameters.AirFriction = vc.physicsParameters.AirFriction + waterFriction;
                // Each change to physicsParameters in this class is followed by this call, which
                // passes the new values to the vehicle's current state.
                vc.GetCurrentState().UpdateVehiclePhysicsParameters(vc.physicsParameters);

                AudioManager.Play(sfx);
            }

            base.OnRollercoasterEnter(trigger);
        }

        private void FixedUpdate()
        {
            if (startEnabled && vc != null)
            {
                // Speed is scaled by 3.6 before the minSpeed test; a speed of 2.5 gives 9, which
                // is at or below the default 10 and sets air friction to 0.
                float vel = vc.GetCurrentState().GetSpeed() * 3.6f;
                if (vel <= minSpeed)
                {
                    vc.physicsParameters.AirFriction = 0;
                    vc.GetCurrentState().UpdateVehiclePhysicsParameters(vc.physicsParameters);
                }
            }
            
        }

        public override void OnRollercoasterExit(TriggerDetection trigger)
        {
            if (trigger.typeTrigger == TriggerDetection.EVENT.APPLY_LOGIC && vc != null)
            {
                vc.physicsParameters.AirFriction = airFriction;
                vc.GetCurrentState().UpdateVehiclePhysicsParameters(vc.physicsParameters);

                vc = null;
            }
        }

        public override void Reset()
        {
            used = false;
            startEnabled = false;

            base.Reset();

            Animator animator = this.transform.parent.GetComponentInChildren<Animator>();
            animator.Play("Run");

            if(pfx == null)
            {
                pfx = this.transform.parent.GetComponentInChildren<ParticleSystem>();
            }

            if (vc != null && airFriction>=0)
            {
                vc.physicsParameters.AirFriction = airFriction;
                airFriction = -1;
                vc = null;
            }
        }

        /// <summary>
        /// The first report goes to the base class unless startEnabled is set; later reports are
        /// ignored until Reset clears used.
        /// </summary>
        public override void RollercoasterSpeedTooLow(VehicleController rc, BezierRailPath brp)
        {
            if(used)
                return;
            if (!startEnabled)
            {
                base.RollercoasterSpeedTooLow(rc, brp);
            }
            used = true;
        }
    }

}
