using UnityEngine;

//Classe di supporto per gli errori nella corsa
public class VehicleSpeedEventArgs : System.EventArgs
{
    public int pathID;          //id del percorso
    public float speed;         //velocità

    /// <summary>
    /// Costruttore della classe
    /// </summary>
    /// <param name="PathID">id del percorso</param>
    /// <param name="Speed">velocità attuale</param>
    public VehicleSpeedEventArgs(int PathID, float Speed)
    {
        pathID = PathID;
        speed = Speed;
    }

}
