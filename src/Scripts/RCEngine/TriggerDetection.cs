/*
 * Forwards physics trigger contacts from vehicles to the owning element behaviour, tagged with
 * this trigger's event type. The enter and exit events each fire only once, for the first collider
 * that carries a VehicleController. They fire again only after Reset, which the behaviour calls on
 * each registered trigger.
 */
using UnityEngine;

namespace Rollercoaster
{
    public class TriggerDetection : MonoBehaviour
    {
        public enum EVENT
        {
            START = 0,
            APPLY_LOGIC,
            END,
            DERAIL,

            SPECIAL_FX,
            START_TRIGGER,
        }

        public EVENT typeTrigger;
        public RCElementBehaviour behaviour;

        /// <summary>
        /// Overwritten on every contact while active, so a collider without a VehicleController
        /// sets it to null.
        /// </summary>
        [HideInInspector] public VehicleController vehicleController = null;
        [HideInInspector] public bool activeEnter = true;
        [HideInInspector] public bool activeExit = true;

        private void Start()
        {
            // Registers the trigger so the behaviour can reset it and find its DERAIL triggers.
            behaviour.AddTrigger(this);

        }

        public void Reset()
        {
            activeEnter = true;
            activeExit = true;
        }

        private void OnTriggerEnter(Collider other)
        {
            if (activeEnter)
            {
                vehicleController = other.gameObject.GetComponent<VehicleController>();
                if (vehicleController != null)
                {
                    // The flag is cleared before the callback, so contacts from other carriages
                    // are ignored until Reset.
                    activeEnter = false;
                    behaviour.OnRollercoasterEnter(this);
                }
            }
        }

        private void OnTriggerExit(Collider other)
        {
            if (activeExit)
            {
                vehicleController = other.gameObject.GetComponent<VehicleController>();
                if (vehicleController != null)
                {
                    activeExit = false;
                    behaviour.OnRollercoasterExit(this);
                }
            }
        }
    }

}
