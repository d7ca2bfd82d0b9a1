/*
 * Base behaviour for track elements. Awake gives each instance an increasing id, raises the static
 * created event and then calls Init for subclass setup. Triggers register themselves through
 * AddTrigger. A too-high speed is handled at most once per Reset, either by derailing at once or
 * by waiting for a DERAIL trigger.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Rollercoaster
{
    public class RCElementBehaviour : MonoBehaviour
    {
        public int cost;

        public int unlockLevel;

        public int minSpeedKmH;
        public int maxSpeedKmH = int.MaxValue;
        public AudioClip sfx;
        public Sprite guiImg;
        public string pieceName;
        public int orderInMenu;

        /// <summary>
        /// Allows the speed-too-high response only once until Reset sets it again.
        /// </summary>
        protected bool availableCheckSpeedOnElement = true;

        /// <summary>
        /// Unique per instance within the run, because idCount is static and only ever incremented.
        /// </summary>
        protected int idPiece = -1;

        private List<TriggerDetection> triggers = new List<TriggerDetection>();

        public delegate void RCElementBehaviourCreatedDelegate(RCElementBehaviour behaviour);
        public static RCElementBehaviourCreatedDelegate RCElementBehaviourCreated;

        /// <summary>
        /// Set when a too-high speed was found and a DERAIL trigger exists. The derail is then done
        /// when the vehicle enters that trigger.
        /// </summary>
        protected bool waitTriggerToDerail = false;

        private static int idCount = 0;

        public virtual void OnRollercoasterEnter(TriggerDetection trigger)
        {
            if (trigger.typeTrigger == TriggerDetection.EVENT.DERAIL && waitTriggerToDerail)
            {
                trigger.vehicleController.Derail();
                waitTriggerToDerail = false;
            }
        }

        public virtual void OnRollercoasterExit(TriggerDetection trigger)
        {
        }

        public virtual bool RollercoasterSpeedTooHigh(VehicleController rc, BezierRailPath brp)
        {
            if (availableCheckSpeedOnElement)
            {
                // With a DERAIL trigger present the derail is postponed to that trigger. Otherwise
                // the vehicle derails right away.
                if (HasDerailTrigger())
                {
                    waitTriggerToDerail = true;
                }
                else
                {
                    rc.Derail();
                }
                availableCheckSpeedOnElement = false;
                return true;
            }

            return false;
        }

        public virtual void RollercoasterSpeedTooLow(VehicleController rc, BezierRailPath brp)
        {
        }

        /// <summary>
        /// Also resets every registered trigger, so they fire again on the next run.
        /// </summary>
        public virtual void Reset()
        {
            waitTriggerToDerail = false;
            availableCheckSpeedOnElement = true;

            foreach (var it in triggers)
            {
                it.Reset();
            }
        }

        public void AddTrigger(TriggerDetection trigger)
        {
            triggers.Add(trigger);
        }

        protected bool HasDerailTrigger()
        {
            foreach (var it in triggers)
            {
                if (it.typeTrigger == TriggerDetection.EVENT.DERAIL)
                    return true;
            }
            return false;
        }

        public virtual void ApplyLimitSpeedToBezier(int subID)
        {
            // km/h divided by 3.6 gives m/s, so 90 becomes 25. Only data points whose w equals
            // subID receive the limits in y (minimum) and z (maximum).
            float minSpeedMs = minSpeedKmH/3.6f;
            float maxSpeedMs = maxSpeedKmH/3.6f;
            BezierRailPath brp = PathsManager.instance.GetPath(subID);
            for (int i=0; i<brp.Count(); i++)
            {
                Vector4 data = brp.GetData(i);
                if(data.w!=subID)
                    continue;
                data.y = minSpeedMs;
                data.z = maxSpeedMs;
                brp.SetData(i, data);
            }
        }

        void Awake()
        {
            idPiece = idCount++;
            if (RCElementBehaviourCreated != null)
            {
                RCElementBehaviourCreated(this);
            }
            // Init runs after the created event, so listeners see the object before subclass
            // setup.
            Init();
        }

        protected virtual void Init()
        {

        }
    }
}
