// Stand-in for the Spil SDK's entry point (ad and analytics service): Spil.Instance is an in-memory implementation that keeps events and shows no ad unless a test makes one available.
using SpilGames.Unity.Implementations;
using UnityEngine;

namespace SpilGames.Unity
{
    public class Spil : MonoBehaviour
    {
        private static readonly SpilInMemoryImplementation instance = new SpilInMemoryImplementation();

        public static SpilUnityImplementationBase Instance { get { return instance; } }
    }
}
