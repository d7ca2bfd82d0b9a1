using UnityEngine;

using Rollercoaster;

/// <summary>
/// Implementa uno stato in cui il carrellino si sposta lungo una curva
/// in un certo mantenendo una certa distanza dal carrellino dietro di se
/// e Settando la propria velocità in base al carrellino davanti
/// </summary>
public class CarrellinoOnPath : CarrellinoBehaviour
{
    private BezierRailPath path;        //BezierRailPath del carrellino
    private bool interpolate;           //indica se bisogna interpolare la posizione sulla curva
    public float t;                     //posizione lungo la curva
    public float startDirectionSign = 1f;    //Sign della velocità iniziale
    public float v;                     //velocità lungo la curva

    /// <summary>
    /// Costruttore della classe
    /// </summary>
    /// <param name="Path">BezierRailPath del carrellino</param>
    /// <param name="startPosition">posizione iniziale lungo la curva</param>
    /// <param name="startVelocity">velocità iniziale lungo la curva</param>
    /// <param name="Interpolate">bisogna interpolare la posizione sulla curva?</param>
    public CarrellinoOnPath(BezierRailPath Path, float startPosition, float startVelocity, bool Interpolate = true)
    {
        // Out-of-range start positions are pinned to the path ends.
        startPosition = Mathf.Clamp(startPosition, 0, 1);

        path = Path;
        t = startPosition;
        v = startVelocity;
        interpolate = Interpolate;

        //impostiamo il sign della velocità iniziale
        //bisogna anche gestire il caso in cui il la velocità iniziale può essere 0
        //in questo caso si imposta il sign a 1
        if (startVelocity != 0)
        {
            startDirectionSign = Mathf.Sign(startVelocity);
        }
        else
        {
            startDirectionSign = 1f;
        }
    }

    /// <summary>
    /// Evento alla quale il carrellino entra in questo stato
    /// </summary>
    /// <param name="parentCarrellino"></param>
    public override void OnEnterState(Carrellino parentCarrellino)
    {
        base.OnEnterState(parentCarrellino);

        //semplifichiamo lo stato fisico attivato dal carrellino
        Rigidbody rbCarrellino = carrellino.GetComponent<Rigidbody>();
        // Kinematic, so the physics engine does not fight the direct transform writes below.
        rbCarrellino.isKinematic = true;

        //facciamo vicino il carrellino alla posizione finale
        Vector3 targetPosition = path.InterpolatePositions(t);
        if (interpolate)
        {
            // This is only a partial move: at a 0.02 s frame the cart covers 40% of the gap on
            // entry, and Update does the rest.
            carrellino.transform.position = Vector3.Lerp(carrellino.transform.position, targetPosition, Time.deltaTime * 20);
        }
        else
        {
            carrellino.transform.position = targetPosition;
        }
    }

    /// <summary>
    /// Update del comportamento
    /// </summary>
    /// <param name="nextCarrellino">Il GameObject del carrellino davanti</param>
    /// <param name="nextCarrellinoPosition1D">La posizione lungo la curva del carrellino davanti</param>
    /// <param name="nextCarrellinoV">La velocità lungo la curva del carrellino davanti</param>
    public override void Update(GameObject nextCarrellino, float nextCarrellinoPosition1D, float nextCarrellinoV)
    {
        //piccolo vettore di incremento usato per valutare se
        //il carrellino si sta muovendo avanti o indietro
        //usando la sign della velocità iniziale e della velocità in questo step
        //otteniamo la direzione del movimento del veicolo
        float p = t + 0.001f * Mathf.Sign(v);

        //tangente a questo step del movimento
        Vector3 tg = path.InterpolateTangent(t);

        //normalizziamo la tangente
        float tgMag = tg.magnitude;
        // The tangent is made unit length, and its length is kept for converting speed into a step
        // in t.
        tg /= tgMag;
        // tgMag is used as world units per unit of t. A tangent of length 10 on a 4-segment path
        // gives 40, so v = 8 at a 0.02 s step advances t by 0.004.
        tgMag *= path.NumSegments();

        //se siamo alla fine della curva attiviamo un carrellino in caduta
        if (p >= 0.99f || p < 0)
        {
            //lo stato prende in input la velocità iniziale e direzione
            CarrellinoFreeFall cof = new CarrellinoFreeFall(tg * v, path, nextCarrellino);
            // p probes 0.001 ahead in the direction of v. Going forward within 0.01 of the end, or
            // going back past 0, the cart leaves in free fall with world velocity tg * v. This
            // path becomes the one it may not re-hook to, and the next carrellino is passed on so
            // the joint is kept.
            carrellino.ChangeState(cof);
        }
        else
        {
            //se la velocità del carrellino davanti è diversa da 0
            //la impostiamo uguale a questo
            if (nextCarrellinoV != 0)
            {
                // A zero speed from the cart ahead leaves this cart's own speed unchanged.
                v = nextCarrellinoV;
            }

            //se stiamo valutando la posizione di un carrellino anch'esso su una istanza di CarrellinoOnPath
            //allora prendiamo la sua posizione e ci spostiamo indietro di una certa distanza stabilita
            //al fine di mantenere una distanza rispetto al carrellino indicato
            //altrimenti incrementiamo in base alla velocità
            if (nextCarrellinoPosition1D >= 0 && nextCarrellinoPosition1D < 1)
            {
                // A leader position in [0, 1) means the leader is on a path. This cart is then
                // placed a fixed distance behind it instead of integrating its own speed, and the
                // start direction sign decides which way is behind.
                t = path.GetPointForwardFrom(nextCarrellinoPosition1D, (-carrellino.distance * startDirectionSign), 50);
                t = Mathf.Clamp(t, 0, 1);
            }
            else
            {
                // This uses the fixed step, so Update is expected to run once per physics step.
                t += v / tgMag * Time.fixedDeltaTime;
            }

            //calcoliamo la posizione finale su questo step
            Vector3 target = path.InterpolatePositions(t);

            //muoviamo il carrellino gradualmente verso
            carrellino.transform.position = Vector3.Lerp(carrellino.transform.position, target, Time.fixedDeltaTime * 20f);

            //calcoliamo binormal e normale per creare una rotazione corretta attorno alla curva
            Vector3 n = path.InterpolateNormals(t);

            //non seguiamo binormale e normale perchè hanno orientamento assoluto nella scena
            //quindi creiamo un nuovo vettore normale perpendicolare alla tangente e binormale
            //e includiamo il sign della velocità iniziale
            Vector3 normal = (Vector3.Cross(tg, n).normalized) * startDirectionSign;

            //creiamo un nuovo vettore che esce perpendicolare dalla curva
            //e includiamo il sign della velocità iniziale
            Vector3 binormal = Vector3.Cross(normal, tg) * startDirectionSign;

            //otteniamo una rotazione corretta
            Quaternion targetRotation = Quaternion.LookRotation(normal, binormal);

            //gradualmente gli diamo la rotazione
            carrellino.gameObject.transform.rotation = Quaternion.Slerp(carrellino.gameObject.transform.rotation, targetRotation, Time.fixedDeltaTime * 20);

            //errori
            //se siamo staccati dal carrellino davanti distruggiamo il joint e facciamo crashare il veicolo
            if (nextCarrellino != null)
            {
                float mag = (carrellino.transform.position - nextCarrellino.transform.position).sqrMagnitude;
                // Same break rule as in free fall: a squared gap over 5, about 2.24 units.
                if (mag > 5f)
                {
                    SpringJoint sj = carrellino.GetComponent<SpringJoint>();
                    Object.Destroy(sj);

                    carrellino.vehicle.Derail();
                }
            }
        }
    }

    /// <summary>
    /// Ritorna la posizione di questo carrellino
    /// </summary>
    public override float GetT()
    {
        // The following cart reads this as its leader position.
        return t;
    }

    /// <summary>
    /// Ritorna la velocità di questo carrellino
    /// </summary>
    public override float GetV()
    {
        return v;
    }
}
