using UnityEngine;

/// <summary>
/// Componente Carrellino attaccato al prefab
/// ne gestisce lo stato ed il comportamento
/// </summary>
public class Carrellino : MonoBehaviour 
{
    public VehicleController vehicle;   //il veicolo di questo carrellino
    public float distance;              //distanza relativa tra questo carrellino ed il precedente

    public CarrellinoBehaviour currentState = new CarrellinoBehaviour();


    /// <summary>
    /// Aggiorna questo carrellino in base a quanto fa il precedente
    /// </summary>
    /// <param name="nextCarrellino">Il successivo</param>
    /// <param name="nextCarrellinoPosition1D">La posizione lungo la curva del carrellino successivo</param>
    /// <param name="nextCarrellinoV">La velocità del carrellino successivo</param>
    public void UpdateCarrellino(GameObject nextCarrellino, float nextCarrellinoPosition1D, float nextCarrellinoV)
    {
        currentState.Update(nextCarrellino, nextCarrellinoPosition1D, nextCarrellinoV);
    }

    /// <summary>
    /// Cambia lo stato di questo carrellino
    /// </summary>
    /// <param name="newState"> Il nuovo stato</param>
    public void ChangeState(CarrellinoBehaviour newState)
    {
        currentState.OnExitState();
        newState.OnEnterState(this);

        currentState = newState;
    }

    /// <summary>
    /// Distrugge lo SpringJoint
    /// eventualmente presente su questo carrellino
    /// (attivo per i precedenti carrellini)
    /// </summary>
    public void DestroyJoint()
    {
        SpringJoint sj = GetComponent<SpringJoint>();
        if (sj != null)
        {
            Destroy(sj);
        }
    }

    /// <summary>
    /// Ritorna la posizione lungo la curva
    /// </summary>
    public float GetT()
    {
        return currentState.GetT();
    }

    /// <summary>
    /// Ritorna la velocità lungo la curva
    /// </summary>
    public float GetV()
    {
        return currentState.GetV();
    }

    /// <summary>
    /// Slega le restrizioni di rigidbody
    /// </summary>
    public void FreePhysics()
    {
        Rigidbody rb = GetComponent<Rigidbody>();
        rb.constraints = RigidbodyConstraints.None;
    }

    /// <summary>
    /// Blocca il rigidbody lungo le z
    /// e nelle rotazioni attorno ad x ed y
    /// </summary>
    public void ResetConstraintsPhysics()
    {
        Rigidbody rb = GetComponent<Rigidbody>();
        rb.constraints = RigidbodyConstraints.FreezePositionZ | RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY;
    }
}
