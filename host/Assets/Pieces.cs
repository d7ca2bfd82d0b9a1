using UnityEngine;

namespace RollerCoaster.Host
{
    // The special pieces (src/Resources/SpecialPieces/*.json): each a SerializableSpecialPiece registered at
    // "SpecialPieces/<name>", where Level, LevelLoader, PathLogicManager and RCElementsDB load them.
    public static class Pieces
    {
        public const string Folder = "SpecialPieces";

        public static void Register()
        {
            foreach (string name in JsonFields.List(Folder))
                JsonFields.LoadAsset<Rollercoaster.SerializableSpecialPiece>(Folder + "/" + name);
        }
    }
}
