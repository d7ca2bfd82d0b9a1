using UnityEngine;

namespace Rollercoaster
{
    // An agglomerate of data used to store a special pieace scriptable object on disk
    public class SerializableSpecialPiece : ScriptableObject
    {
        public BezierRailPath path;
        public GameObject ObjectToInstantiate;
    }
}
