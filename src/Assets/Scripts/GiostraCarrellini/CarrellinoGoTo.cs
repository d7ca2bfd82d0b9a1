using UnityEngine;

/// <summary>
/// Implementa uno stato dove il carrellino va ad
/// incastrarsi in una certa posizione
/// </summary>
public class CarrellinoGoTo : CarrellinoBehaviour
{
    private bool going;           //finchè non arriva a destinazione sarà lerpato
    private Quaternion targetRotation;            //rotazione finale
    private Vector3 targetPoint;  //posizione finale

    private float lerpFactor;     //velocità del lerp da iniziale a finale
    private Transform parentTo;   //con cui parentizzare il carrellino quando  arrivato

    /// <summary>
    /// Costruttore della classe
    /// </summary>
    /// <param name="TargetPoint">posizione finale</param>
    /// <param name="TargetRotation">rotazione finale</param>
    /// <param name="LerpFactor">velocità del lerp da iniziale a finale</param>
    /// <param name="ParentTo">con cui parentizzare il carrellino quando  arrivato</param>
    public CarrellinoGoTo(Vector3 TargetPoint, Quaternion TargetRotation, float LerpFactor, Transform ParentTo)
    {
        targetRotation = TargetRotation;
        targetPoint = TargetPoint;
        lerpFactor = LerpFactor;
        parentTo = ParentTo;

        going = true;
    }

    /// <summary>
    /// Esegue il lerp fino ad una certa soglia
    /// </summary>
    /// <param name="nextCarrellino">non usato</param>
    /// <param name="nextCarrellinoPosition1D">non usato</param>
    /// <param name="nextCarrellinoV">non usato</param>
    public override void Update(GameObject nextCarrellino, float nextCarrellinoPosition1D, float nextCarrellinoV)
    {
        if (going)
        {
            carrellino.transform.position = Vector3.Lerp(carrellino.transform.position, targetPoint, Time.deltaTime * lerpFactor);
            carrellino.transform.rotation = Quaternion.Lerp(carrellino.transform.rotation, targetRotation, Time.deltaTime * lerpFactor);

            float mag = (carrellino.transform.position - targetPoint).sqrMagnitude;
            if (mag < 0.001f)
            {
                carrellino.transform.position = targetPoint;
                carrellino.transform.SetParent(parentTo);

                going = false;
            }
        }
    }
}
