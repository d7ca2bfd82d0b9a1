using UnityEngine;

using Rollercoaster;

/// <summary>
/// Implementa un comportamento di caduta libera
/// </summary>
public class FreeFallVechicleState : VehicleState
{
    private Vector3 startVelocity;      //velocità iniziale
    private BoxCollider boxCollider;    //Collider per testare intersezioni con altri BezierRailPath
    private Rigidbody rb;               //Rigidbody per poter attivare la fisica naturale di Unity
    private BezierRailPath startingCurve; //percorso di caduta libera

    public bool enableHooking;      //attiva l'attaccarsi automatico ad una curva
    public bool stabilize;          //attiva l'effetto di annullamento delle vibrazioni

    /// <summary>
    /// Costruttore della classe
    /// </summary>
    /// <param name="startVel">velocità iniziale</param>
    /// <param name="StartingCurve">percorso di caduta libera</param>
    public FreeFallVechicleState(Vector3 startVel, BezierRailPath StartingCurve)
    {
        startVelocity = startVel;
        startingCurve = StartingCurve;
    }

    /// <summary>
    /// Evento di ingresso in questo stato
    /// </summary>
    /// <param name="parentController">Il vehicle controller di appartenenza</param>
    public override void OnEnterState(VehicleController parentController)
    {
        base.OnEnterState(parentController);

        //attiviamo la fisica
        rb = vehicleController.gameObject.GetComponent<Rigidbody>();
        rb.isKinematic = false;
        // Non-kinematic so the physics engine moves the vehicle. The start velocity carries on the
        // previous motion.
        rb.velocity = startVelocity;
        //per dettagli, ruotiamo sull'asse z
        rb.angularVelocity = new Vector3(0, 0, -0.5f * Mathf.Sign(startVelocity.x));

        //attiviamo la fisica degli ometti
        if (!stabilize)
        {
            // Every LittleMan in the scene is released, not only those on this vehicle. Nothing is
            // released when stabilize is on.
            LittleMan[] littles = Object.FindObjectsOfType<LittleMan>();
            foreach (LittleMan lm in littles)
            {
                //se sono ancora vincolati
                if (lm.gameObject.transform.childCount > 0)
                {
                    //attiviamo il joint dell'ometto
                    GameObject littleJoint = lm.gameObject.transform.GetChild(0).gameObject;

                    //spezziamo la gerarchia
                    Animator animator = littleJoint.GetComponent<Animator>();
                    // The Animator is turned off so it no longer drives the parts, and the
                    // rigidbodies take over.
                    animator.enabled = false;

                    // Unparented so the figure no longer follows the vehicle.
                    lm.gameObject.transform.SetParent(null);

                    //attiviamo il rigidbody di tutti i pezzi dell'ometto
                    Rigidbody[] littleParts = littleJoint.transform.GetComponentsInChildren<Rigidbody>();

                    //gli impostiamo velocità e rotazione in modo da seguire la traiettoria del cart
                    //con qualche sbandata extra
                    foreach (Rigidbody r in littleParts)
                    {
                        r.isKinematic = false;

                        // Up to 25 degrees of tilt per axis. The integer overloads of Random.Range
                        // exclude the maximum, so the extra upward speed is 3 or 4 and the extra
                        // spin is 65 to 174.
                        Quaternion randomRot = Quaternion.Euler(Random.Range(-25f, 25f), Random.Range(-25f, 25f), Random.Range(-25f, 25f));
                        r.velocity = rb.velocity + randomRot * Vector3.up * Random.Range(3, 5);
                        r.angularVelocity = rb.angularVelocity + Random.onUnitSphere * Random.Range(65, 175);
                    }
                }
            }
        }

        //salviamo il bounding box del veicolo
        boxCollider = vehicleController.gameObject.GetComponent<BoxCollider>();
    }

    /// <summary>
    /// Update del comportamento
    /// </summary>
    public override void Update()
    {
        //se attivato l'effetto che ripara le imprecisioni dei joint
        if (stabilize)
        {
            float sign = Mathf.Sign(Vector3.Dot(Vector3.right, rb.transform.right));
            Quaternion targetR = Quaternion.LookRotation((Vector3.forward * sign), Vector3.up);

            // Turns toward facing +Z or -Z, whichever side the right axis is on, and cancels any
            // spin. This uses deltaTime.
            rb.rotation = Quaternion.Slerp(rb.rotation, targetR, Time.deltaTime);
            rb.angularVelocity = Vector3.zero;
        }

        //se attivato l'aggancio ai binari
        if (enableHooking)
        {
            float startTParam;

            //invocazione del metodo che testa tramite i bounding box
            //se le posizioni intersecano un Bezier RailPath
            BezierRailPath path = PathsManager.instance.CheckIntersections(boxCollider, out startTParam);

            //se il path non è uguale alla precedente
            if (path != null && path != startingCurve)
            {
                //occorre scendere alla posizione lungo il binario
                Vector3 p = path.InterpolatePositions(startTParam);
                Vector3 tg = path.InterpolateTangent(startTParam);
                tg = tg.normalized;

                // Signed distance of the vehicle from the hit point along the tangent, used to
                // move t to the point level with the vehicle.
                float dotScale = Vector3.Dot(tg, vehicleController.gameObject.transform.position - p);
                startTParam = path.GetPointForwardFrom(startTParam, dotScale, 50);

                //calcoliamo la sua velocità lungo l'asse x della tg passata la corda del punto trovato
                //e dell'attuale posizione
                float v = Vector3.Dot(tg, rb.velocity);

                // v is the velocity along the tangent at the hit point; the tangent is not re-read
                // after t moves. Its sign becomes the start direction of the constrained state.
                float sign = Vector3.Dot(tg, vehicleController.gameObject.transform.right);
                // The cosine to the right axis with its sign dropped: above 0.5, within 60
                // degrees, the vehicle hooks whichever way it faces.
                sign = Mathf.Abs(sign);

                //se ci siamo ortogonalmente consideriamo la fisica simplificata
                if (sign > 0.5f)
                {
                    ConstrainedPhysicsVehicleState cof = new ConstrainedPhysicsVehicleState(path, startTParam, v, vehicleController.physicsParameters);
                    vehicleController.ChangeState(cof);
                }
                //altrimenti non si aggancia e continua cadendo
            }
        }
    }
}
