using UnityEngine;

using Rollercoaster;

/// <summary>
/// Free-fall state for one carrellino. Unity physics moves it, an optional spring joint pulls it
/// toward the next carrellino, and it can hook onto a different rail path.
/// </summary>
public class CarrellinoFreeFall : CarrellinoBehaviour
{
    private Vector3 startVelocity;    //velocità iniziale
    private BezierRailPath startingPath;      //path dello spostamento

    private BoxCollider boxCollider;
    private Rigidbody rb;

    private GameObject nextCarrellino;

    public bool enableHooking;  //Se attivo il carrellino si attacca al binario
    public bool stabilize;      //Se attivo viene attuato un effetto che stabilizza le piccole fluttuazioni degli spring joint

    /// <summary>
    /// Costruttore della classe
    /// </summary>
    /// <param name="startVel">velocità iniziale</param>
    /// <param name="StartingPath">path dello spostamento</param>
    public CarrellinoFreeFall(Vector3 startVel, BezierRailPath StartingPath, GameObject NextCarrellino)
    {
        startVelocity = startVel;
        startingPath = StartingPath;
        nextCarrellino = NextCarrellino;
    }

    /// <summary>
    /// Implementa il comportamento a caduta libera
    /// Spingendosi con una certa velocità, un carrellino può attaccarsi al binario
    /// attraverso lo spring joint che aveva attivato per raggiungere il carrellino precedente
    /// </summary>
    /// <param name="parentCarrellino">Il carrellino a cui viene attaccato il componente</param>
    public override void OnEnterState(Carrellino parentCarrellino)
    {
        base.OnEnterState(parentCarrellino);

        rb = carrellino.GetComponent<Rigidbody>();
        rb.isKinematic = false;
        // The body is made non-kinematic so the physics engine moves it. The start velocity
        // carries on the motion of the previous state.
        rb.velocity = startVelocity;

        boxCollider = carrellino.gameObject.GetComponent<BoxCollider>();

        //se ci sono ancora carrellini che seguono attivo lo spring joint
        if (nextCarrellino != null && carrellino.gameObject.GetComponent<SpringJoint>() == null)
        {
            // The joint is added only when none exists, so entering this state again does not
            // stack joints.
            SpringJoint sj = carrellino.gameObject.AddComponent<SpringJoint>();

            sj.spring = 1000;
            sj.damper = 0.2f;

            // Anchors at x = +0.5 here and x = -0.5 on the next body join the facing ends of the
            // two carts, half a unit up.
            sj.anchor = new Vector3(0.5f, 0.5f, 0);
            sj.connectedBody = nextCarrellino.GetComponent<Rigidbody>();
            sj.autoConfigureConnectedAnchor = false;
            sj.connectedAnchor = new Vector3(-0.5f, 0.5f, 0);
        }
    }

    /// <summary>
    /// Aggiornamento del comportamento.
    /// Se attivi perche possiamo intersecarci con il binario ed accasciarci,
    /// ruotare cosi da rendere piu piccole le vibrazioni dello SpringJoint
    /// </summary>
    public override void Update(GameObject notUsed, float nextCarrellinoPosition1D, float nextCarrellinoV)
    {
        if (stabilize)
        {
            float sign = Mathf.Sign(Vector3.Dot(Vector3.right, rb.transform.right));
            Quaternion targetR = Quaternion.LookRotation((Vector3.forward * sign), Vector3.up);

            rb.rotation = Quaternion.Slerp(rb.rotation, targetR, Time.deltaTime);
            rb.angularVelocity = Vector3.zero;
        }

        float t;
        BezierRailPath path = PathsManager.instance.CheckIntersections(boxCollider, out t);

        //errore
        if (nextCarrellino != null)
        {
            float mag = (carrellino.transform.position - nextCarrellino.transform.position).sqrMagnitude;
            // This is a squared distance: the limit of 5 means a gap over about 2.24 units removes
            // the joint and derails the vehicle.
            if (mag > 5f)
            {
                SpringJoint sj = carrellino.GetComponent<SpringJoint>();
                Object.Destroy(sj);

                carrellino.vehicle.Derail();
            }
        }

        //se questo carrellino interseca il binario
        if (enableHooking && path != null && path != startingPath)
        {
            // The path the cart fell from is excluded, so it cannot hook straight back onto it.
            Vector3 tangent = path.InterpolateTangent(t);
            float v = rb.velocity.magnitude;

            float p = Vector3.Dot(tangent.normalized, carrellino.gameObject.transform.right);
            float w = Mathf.Sign(p);
            // p becomes the cosine between the tangent and the cart's right axis. Above 0.5 means
            // within 60 degrees either way, and w keeps which way.
            p = Mathf.Abs(p);

            //se è ortogonale al binario
            if (p > 0.5f)
            {
                // The speed keeps its magnitude and takes the sign of w, so it follows the tangent
                // direction the cart faces.
                CarrellinoOnPath cof = new CarrellinoOnPath(path, t, v * w, true);
                carrellino.ChangeState(cof);
            }
        }
    }
}
