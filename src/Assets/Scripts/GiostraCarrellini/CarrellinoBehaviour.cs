using UnityEngine;

/// <summary>
/// Classe per implementare il comportamento base
/// dei carrellini
/// </summary>
public class CarrellinoBehaviour
{
    protected Carrellino carrellino;    //il carrellino a cui viene attaccato il componente

    /// <summary>
    /// Evento alla quale il carrellino entra in questo stato
    /// </summary>
    /// <param name="parentCarrellino"></param>
    public virtual void OnEnterState(Carrellino parentCarrellino)
    {
        carrellino = parentCarrellino;
    }

    /// <summary>
    /// Evento alla quale il carrellino esce da questo stato
    /// </summary>
    public virtual void OnExitState()
    {

    }

    /// <summary>
    /// Evento al quale il carrellino si aggiorna (equivalente allo update di un monobehaviour)
    /// </summary>
    /// <param name="nextCarrellino">il GameObject del carrellino successivo</param>
    /// <param name="nextCarrellinoPosition1D">la posizione lungo la curva del carrellino successivo</param>
    /// <param name="nextCarrellinoV">la velocità del carrellino successivo</param>
    public virtual void Update(GameObject nextCarrellino, float nextCarrellinoPosition1D, float nextCarrellinoV)
    {

    }

    /// <summary>
    /// Ritorna T relativo alla curva
    /// </summary>
    public virtual float GetT()
    {
        return -1f;
    }

    /// <summary>
    /// Ritorna la velocità lungo la curva
    /// </summary>
    public virtual float GetV()
    {
        return 0f;
    }
}
