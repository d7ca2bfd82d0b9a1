/*
 * An empty class with no members that is passed to TALRORA_State.OnEnterState.
 */
using UnityEngine;

public class TALRORA_TransitionParameters
{

}
