/*
 * Option state that adds nothing to the base state's behaviour.
 */
using UnityEngine;

namespace Rollercoaster
{
    public class StateOption : TALRORA_State
    {
    }
}
