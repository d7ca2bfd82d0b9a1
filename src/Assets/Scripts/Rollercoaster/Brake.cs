using UnityEngine;

using Rollercoaster;

namespace Rollercoaster
{
    /// <summary>
    /// Classe usata per implementare il comportamento
    /// del veicolo che frena con un certo tempo di rallentamento definito
    /// </summary>
    public class DecelerateVehicleState : VehicleState
    {
        private float t;    //posizione lungo la curva
        private float timer;    //conto del tempo nello stato
        private float duration; //durata del rallentamento
        private float v;        //velocità lungo la curva
        private float startV;   //velocità all'inizio del rallentamento
        private BezierRailPath path;    //percorso

        /// <summary>
        /// Costruttore della classe
        /// </summary>
        /// <param name="Path">percorso</param>
        /// <param name="T">posizione lungo la corva</param>
        /// <param name="StartVel">velocità iniziale</param>
        /// <param name="Timer">timer di rallentamento</param>
        public DecelerateVehicleState(BezierRailPath Path, float T, float StartVel, float Timer)
        {
            path = Path;
            t = T;
            v = StartVel;
            startV = StartVel;
            // With a duration of 0, timer already equals duration at the first Update, so the
            // vehicle never moves.
            duration = Timer;
            timer = 0;
        }

        /// <summary>
        /// speed getter
        /// </summary>
        public override float GetSpeed()
        {
            return v;
        }

        /// <summary>
        /// Update del comportamento
        /// </summary>
        public override void Update()
        {
            //se il timer è a max allora abbiamo finito il rallentamento, non facciamo progredire oltre il veicolo
            if (timer == duration)
            {
                // Exact equality holds because the timer is clamped to duration below.
                return;
            }

            //next
            float p = t + 0.001f;

            //se siamo alla fine del binario distacchiamo e non facciamo progredire la corsa
            if (p >= 1 || p < 0)
            {
                // The probe only looks forward, so the vehicle derails just before t reaches 1.
                vehicleController.Derail();
                return;
            }

            //tangente di questo tratto
            Vector3 tangent = path.InterpolateTangent(t);

            //normalizziamo la tangente
            float tMag = tangent.magnitude;
            tangent /= tMag;
            // Scaled as in the other states, so v / tMag * dt is a step in t.
            tMag *= path.NumSegments();

            //calcoliamo la nuova posizione
            t += v / tMag * Time.fixedDeltaTime;

            //trattandosi a velocità costante
            //posiziona il veicolo direttamente alla nuova posizione
            Vector3 targetPosition = path.InterpolatePositions(t);
            vehicleController.gameObject.transform.position = targetPosition;

            //se siamo di spalle rispetto alla direzione di viaggio rovesciamo la tangente
            if (Vector3.Dot(vehicleController.gameObject.transform.right, tangent) <= 0)
            {
                // The tangent is flipped so the look direction follows the way the vehicle faces,
                // not the curve's own direction.
                tangent *= -1;
            }

            //normale per assorbire la rotazione
            Vector3 normal = path.InterpolateNormals(t).normalized;

            //targetPoint da cui guardare
            Vector3 targetLookAt = vehicleController.gameObject.transform.position + Vector3.Cross(tangent, normal).normalized;

            //nuovo upVector inclinato per farci seguire la curva
            Vector3 newUp = Vector3.Cross(targetLookAt - vehicleController.gameObject.transform.position, tangent);

            //Update della posizione e rotazione
            vehicleController.gameObject.transform.LookAt(targetLookAt, newUp);

            timer += Time.fixedDeltaTime;
            if (timer > duration)
            {
                // Clamping keeps timer / duration at most 1 and lets the equality check end the
                // slowdown. Speed falls linearly: with duration 2 and startV 10, v is 5 after 1 s.
                // Each move uses the speed computed in the previous step.
                timer = duration;
            }

            //calcoliamo la nuova velocità
            v = Mathf.Lerp(startV, 0, timer / duration);
        }
    }
}
