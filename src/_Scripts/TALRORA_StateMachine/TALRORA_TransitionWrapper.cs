/*
 * Forwards StartTransition, by index or by name, to the shared TALRORA_StatesManager instance.
 */
using UnityEngine;

public class TALRORA_TransitionWrapper : MonoBehaviour
{
    public void StartTransition(int index)
    {
        TALRORA_StatesManager.instance.StartTransition(index);
    }

    public void StartTransition(string name)
    {
        TALRORA_StatesManager.instance.StartTransition(name);
    }
}
