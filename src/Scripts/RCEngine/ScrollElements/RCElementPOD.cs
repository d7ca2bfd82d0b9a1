/*
 * Pairs a loaded piece resource with its shared placement helper.
 */
using UnityEngine;

namespace Rollercoaster
{
    public class RCElementPOD
    {
        public SpecialPiecePlacing specialPiecePlacing;
        public Object resource;
    }

}
