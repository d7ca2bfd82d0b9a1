using UnityEngine;

using Rollercoaster;

/// <summary>
/// Moves the vehicle along its path at a speed that never changes, placing it directly with no
/// physics or smoothing.
/// </summary>
public class ConstantSpeedVehicleState : VehicleState
{
    private float t;    //posizione lungo la corva
    private float v;    //velocità lungo la curva
    private BezierRailPath path;    //percorso

    /// <summary>
    /// Costruttore della classe
    /// </summary>
    /// <param name="Path">percorso</param>
    /// <param name="StartVel">velocità iniziale</param>
    /// <param name="T">posizione iniziale</param>
    public ConstantSpeedVehicleState(BezierRailPath Path, float StartVel, float T = 0)
    {
        t = T;
        v = StartVel;
        path = Path;
    }

    /// <summary>
    /// Evento di ingresso in questo stato
    /// </summary>
    /// <param name="parentController">Il vehicle controller di appartenenza</param>
    public override void OnEnterState(VehicleController parentController)
    {
        base.OnEnterState(parentController);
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
        return path;
    }

    /// <summary>
    /// Update del comportamento
    /// </summary>
    public override void Update()
    {
        //next
        float p = t + 0.001f;

        //se siamo alla fine del binario distacchiamo e non facciamo progredire la corsa
        if (p >= 1 || p < 0)
        {
            // Derails once t + 0.001 reaches 1, so the run ends just before the path end.
            vehicleController.Derail();
            return;
        }

        //tangente a questo step della corsa
        Vector3 tangent = path.InterpolateTangent(t);

        //normalizziamo la tangente
        float tMag = tangent.magnitude;
        tangent /= tMag;
        // tMag becomes world units per unit of t. A length of 10 on 5 segments gives 50, so v = 5
        // at a 0.02 s step adds 0.002 to t.
        tMag *= path.NumSegments();

        //incrementiamo la nostra posizione lungo la curva
        t += v / tMag * Time.fixedDeltaTime;

        //trattandosi a velocità costante
        //posiziona il veicolo direttamente alla nuova posizione
        Vector3 targetPosition = path.InterpolatePositions(t);

        // Records the position before it is overwritten.
        vehicleController.UpdateLastPosition();
        vehicleController.gameObject.transform.position = targetPosition;

        //se siamo di spalle rispetto alla direzione di viaggio rovesciamo la tangente
        if (Vector3.Dot(vehicleController.gameObject.transform.right, tangent) <= 0)
        {
            // The tangent is flipped so the look direction follows the vehicle's facing.
            tangent *= -1;
        }

        //normale per assorbire la rotazione
        Vector3 normal = path.InterpolateNormals(t).normalized;

        //targetPoint da cui guardare
        Vector3 targetLookAt = vehicleController.gameObject.transform.position + Vector3.Cross(tangent, normal).normalized;

        //nuovo up inclinato per farci seguire la curva
        Vector3 newUp = Vector3.Cross(targetLookAt - vehicleController.gameObject.transform.position, tangent);

        //Update della posizione
        vehicleController.gameObject.transform.LookAt(targetLookAt, newUp);
    }
}
