using UnityEngine;

using Rollercoaster;

/// <summary>
/// Implementa un comporatmento fisico del veicolo su un binario
/// mediato dall'aggiornamento del vettore tangente valutato punto per punto sul percorso
/// senza usare le specifiche fisiche di Unity
/// </summary>
public class ConstrainedPhysicsVehicleState : VehicleState
{
    //parametri fisici
    private float Gravity;
    private float TrailFriction;
    private float AirFriction;
    private float Mass;

    private BezierRailPath curve;       //percorso
    private float boost;    //velocità aggiunta per il raggiungimento della pendenza
    /// <summary>
    /// -1 means no piece has started a boost.
    /// </summary>
    private int idBoost = -1;
    private float t;    //posizione lungo la curva
    private float v;    //velocità lungo la curva
    /// <summary>
    /// Fixed at construction, so orientation keeps this sign even if the vehicle later rolls back.
    /// </summary>
    public float startDirectionSign = 1f;   //sign della velocità iniziale

    /// <summary>
    /// Costruttore della classe
    /// </summary>
    /// <param name="simpleCurve">percorso</param>
    /// <param name="startPosition">posizione inziale lungo la curva</param>
    /// <param name="startVelocity">velocità iniziale lungo la curva</param>
    /// <param name="physicsParameters">parametri fisici</param>
    public ConstrainedPhysicsVehicleState(BezierRailPath simpleCurve, float startPosition, float startVelocity, VehiclePhysicsParameters physicsParameters)
    {
        startPosition = Mathf.Clamp(startPosition, 0, 1);

        //assegnazione dei parametri fisici
        Gravity = physicsParameters.Gravity;
        AirFriction = physicsParameters.AirFriction;
        Mass = physicsParameters.Mass;

        //percorso
        curve = simpleCurve;
        t = startPosition;
        v = startVelocity;

        //impostiamo il sign della velocità iniziale
        //bisogna anche gestire il caso in cui il la velocità iniziale può essere 0
        //in questo caso si imposta il sign a 1

        //In questo caso basta fare il controllo solo in questo punto dato
        //che il movimento avanti e indietro non lo riconosciamo dopo
        //si guadagna velocità avanti e poi si inverte la direzione ma resta il sign di quella iniziale
        //per cui non bisogna mai piu tornare indietro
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
    /// Evento di ingresso in questo stato
    /// </summary>
    /// <param name="parentController">Il vehicle controller di appartenenza</param>
    public override void OnEnterState(VehicleController parentController)
    {
        base.OnEnterState(parentController);

        //semplifichiamo lo stato fisico del veicolo
        Rigidbody rb = vehicleController.GetComponent<Rigidbody>();
        // Kinematic, so the physics engine does not fight the direct transform writes in Update.
        rb.isKinematic = true;
    }

    /// <summary>
    /// Ricambiamo i parametri fisici
    /// </summary>
    /// <param name="physicsParameters">nuovi parametri fisici</param>
    public override void UpdateVehiclePhysicsParameters(VehiclePhysicsParameters physicsParameters)
    {
        //assegnazione dei parametri fisici
        Gravity = physicsParameters.Gravity;
        AirFriction = physicsParameters.AirFriction;
        Mass = physicsParameters.Mass;
    }

    /// <summary>
    /// t getter
    /// </summary>
    public override float GetPathT()
    {
        return t;
    }

    /// <summary>
    /// speedgetter
    /// </summary>
    public override float GetSpeed()
    {
        return v;
    }

    /// <summary>
    /// path getter
    /// </summary>
    public override BezierRailPath GetCurrentCurve()
    {
        return curve;
    }

    /// <summary>
    /// Update of the state
    /// </summary>
    public override void Update()
    {
        //next
        float p = t + 0.001f;

        //se siamo alla fine del percorso, distacchiamo e non muoviamo oltre il veicolo
        if (p >= 1 || p < 0)
        {
            // Derails once t + 0.001 leaves [0, 1).
            vehicleController.Derail();
            return;
        }

        //tangente dello step attuale
        Vector3 tangent = curve.InterpolateTangent(t);

        //normalizziamo la tangente
        float tMag = tangent.magnitude;
        // With a unit tangent, the gravity term below is Gravity times the sine of the downhill
        // slope, for example half of it on a 30 degree drop. By its use here, datas holds trail
        // friction in x, minimum and maximum speed in y and z, and the piece id in w. Friction has
        // a constant size against the motion; at v = 0 Mathf.Sign gives 1, so it pushes backward.
        // Gravity is multiplied and then divided by Mass, so only friction and air drag depend on
        // mass.
        tangent /= tMag;

        //otteniamo flag e attrito "trail friction"
        Vector4 datas = curve.InterpolateDatas(t);

        //calcolo delle forze agenti sul veicolo

        //forza gravitazionale
        float g = Vector3.Dot(tangent, Vector3.down) * Gravity;

        //forza d'attrito verso la rotaia
        float f = datas.x * -Mathf.Sign(v);

        //forza d'attrito con l'aria
        float d = -AirFriction * v;

        //forza totale
        float forces = g * Mass + d + f;

        //calcolo dell'accelerazione
        float acceleration = forces / Mass;

        //nuova velocità
        v = v + acceleration * Time.fixedDeltaTime;

        // Boost is scaled to the fixed step. At 0.02 s it adds exactly boost per step and at 0.01
        // s half of it, so the rate per second stays the same.
        if (boost != 0)
        {
            v += ((boost * Time.fixedDeltaTime) / 0.02f);
        }

        //eseguiamo in un ciclo 20 ricalcoli della distanza di step
        //per evitare spostamenti scattosi
        for (int i = 0; i < 20; ++i)
        {
            //tangente della step corrente
            tangent = curve.InterpolateTangent(t);

            //nuova posizione del veicolo
            float tMagn = tangent.magnitude;
            // Twenty sub-steps of 0.05 add up to one full step. Each one re-reads the tangent, so
            // the step size follows the curve.
            tMagn *= curve.NumSegments();

            // Only the upper end is checked here. An overrun past either end is caught by the next
            // Update.
            t += (v * 0.05f) / tMagn * Time.fixedDeltaTime;

            //se abbiamo sforato, abbiamo troppa velocità in questo step
            //quindi usciamo ed il veicolo non sussulta
            if (t > 1) break;
        }

        //otteniamo normale e positioni per valutare la posizione
        //e l'orientamento del veicolo
        Vector3 normal = new Vector3();
        Vector3 position = new Vector3();
        // This also overwrites datas with the values at the new t, so the speed checks below use
        // the new position.
        curve.Interpolate(t, ref position, ref normal, ref datas);

        //calcoliamo binormale e normale per creare una rotazione corretta attorno alla curva
        Vector3 n = Vector3.Cross(tangent, normal).normalized * startDirectionSign;

        //non seguiamo binormale e normale perchè hanno orientamento assoluto nella scena
        //quindi creiamo un nuovo vettore normale perpendicolare alla tangente e binormale
        //e includiamo il sign della velocità iniziale
        Vector3 binormal = Vector3.Cross(n, tangent) * startDirectionSign;

        //creiamo un nuovo vettore che esce perpendicolare dalla curva
        //e includiamo il sign della velocità iniziale
        Quaternion targetRotation = Quaternion.LookRotation(n, binormal);

        //gradualmente gli diamo la rotazione
        vehicleController.gameObject.transform.rotation = Quaternion.Slerp(vehicleController.gameObject.transform.rotation, targetRotation, Time.fixedDeltaTime * 20);

        // Records the position before the move.
        vehicleController.UpdateLastPosition();
        vehicleController.gameObject.transform.position = Vector3.Lerp(vehicleController.gameObject.transform.position, position, Time.fixedDeltaTime * 20);

        //controlli errori

        //errore di minima velocità
        if (Mathf.Abs(v) < datas.y)
        {
            // The minimum is checked first, so at most one speed event fires per step.
            vehicleController.OnSpeedIsTooLow(new VehicleSpeedEventArgs((int)datas.w, v));
        }
        //errore di massima velocità
        else if (Mathf.Abs(v) > datas.z)
        {
            vehicleController.OnSpeedIsTooHigh(new VehicleSpeedEventArgs((int)datas.w, v));
        }

        //se stiamo andando marcia indietro
        if (Vector3.Dot(tangent * Mathf.Sign(v), vehicleController.transform.right) <= 0)
        {
            // Fires when the tangent, signed by v, points against the vehicle's right axis.
            vehicleController.OnGoingBackward(new VehicleSpeedEventArgs((int)datas.w, v));
        }
    }

    /// <summary>
    /// associa un boost a questo veicolo
    /// </summary>
    /// <param name="b">Velocità di boost</param>
    /// <param name="idPiece">id del pezzo che lo ha impostato, per evitare sovrapposizioni</param>
    public override void BeginBoost(float b, int idPiece)
    {
        // A later call replaces any earlier boost and its id.
        boost = b;
        idBoost = idPiece;
    }

    /// <summary>
    /// termina l'effetto di impulso di velocità
    /// </summary>
    /// <param name="idPiece">id del pezzo, per evitare errori(o -1)</param>
    public override void EndBoost(int idPiece)
    {
        //se siamo usciti dalla zona di boost, non c'è piu boost per il veicol
        if (idBoost == idPiece || idPiece < 0)
        {
            // Only the piece that started the boost can end it, so leaving an older piece does not
            // cancel a newer boost. A negative id always ends it.
            boost = 0;
        }
    }

    public void Restart(VehiclePhysicsParameters physicsParameters)
    {
        //assegnazione dei parametri fisici
        Gravity = physicsParameters.Gravity;
        AirFriction = physicsParameters.AirFriction;
        Mass = physicsParameters.Mass;

        t = 0;
        v = 0;
        // t, v, the physics parameters and the position are reset; rotation and the start sign
        // keep their values.
        vehicleController.gameObject.transform.position = curve.FirstPosition(0);
    }
}
