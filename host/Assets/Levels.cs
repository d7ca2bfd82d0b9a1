using Rollercoaster;
using UnityEngine;

namespace RollerCoaster.Host
{
    // The levels: each src/Resources/Levels/<name>.json (the Level's serialized fields) becomes the prefab
    // "Levels/<name>", a GameObject with the Level, whose star and parachute prefabs it instantiates
    public static class Levels
    {
        public static void Register()
        {
            GameObject star = StarPrefab();
            GameObject parachute = ParachutePrefab();
            foreach (string name in JsonFields.List("Levels"))
            {
                GameObject prefab = Make.Prefab(name);
                Level level = prefab.AddComponent<Level>();
                JsonFields.Overwrite(level, JsonFields.Read("Levels/" + name), null);
                level.starPrefab = star;
                level.parachutePrefab = parachute;
                Ground(prefab.transform, level);
                Resources.Register("Levels/" + name, prefab);
            }
        }

        // The level's floor, under the grid's bottom (limitGridDown): the box a derailed coaster crashes on (the Level
        // tags its boxes "Ground" and keeps rails out of them)
        static void Ground(Transform prefab, Level level)
        {
            Vector3 start = level.editingSerialized.startPosition, end = level.editingSerialized.endPosition;
            GameObject ground = Make.Placed("Ground", prefab, new Vector3((start.x + end.x) * 0.5f, level.limitGridDown - 5f, 0f));
            ground.AddComponent<BoxCollider>().size = new Vector3(end.x - start.x + 200f, 10f, 20f);
        }

        // A star: its trigger box, the star that hides when collected and the sparkle
        static GameObject StarPrefab()
        {
            GameObject prefab = Make.Prefab("Star");
            prefab.tag = "Collectibles";
            CollectibleStar star = prefab.AddComponent<CollectibleStar>();
            star.collider = prefab.AddComponent<BoxCollider>();
            star.collider.isTrigger = true;
            star.star = Make.Object("StarMesh", prefab.transform);
            star.star.AddComponent<MeshFilter>();
            star.star.AddComponent<MeshRenderer>().material = Make.Material("Star");
            star.pfx = Make.Object<ParticleSystem>("StarPfx", prefab.transform);
            return prefab;
        }

        // A parachute: its trigger box and the canopy that hides when the cart takes it
        static GameObject ParachutePrefab()
        {
            GameObject prefab = Make.Prefab("Parachute");
            prefab.tag = "Collectibles";
            BoxCollider box = prefab.AddComponent<BoxCollider>();
            box.isTrigger = true;
            CollectibleParachute parachute = prefab.AddComponent<CollectibleParachute>();
            parachute.sfx = new AudioClip { name = "Parachute" };
            Make.Object("Canopy", prefab.transform).AddComponent<MeshRenderer>().material = Make.Material("Parachute");
            return prefab;
        }
    }
}
