using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;

namespace RollerCoaster.Host
{
    // The environment scenes, loaded additively under a level (StateGame.LoadEnvironmentScene): EU, NORD_AMERICA,
    // SUD_AMERICA, AFRICA, ASIA. Each holds one root with its Environment subclass (Europa, NordArmerica, SudAmerica,
    // Africa, Asia) and EnvironmentSettings, and under it the scenery it lays along the level: blank placeholder
    // tiles, each a BoxCollider that gives its width and a mesh, behind the track (z > 0); the dummies that place
    // the scenery seen from the first person camera, behind the editing camera; the environment's music.
    public static class Environments
    {
        public const float TileWidth = 60f;

        public static void Register()
        {
            SceneManager.RegisterScene("EU", EuropeScene);
            SceneManager.RegisterScene("NORD_AMERICA", () => Scene<NordArmerica>("NordArmerica", "music_north_america", new Color(0.6f, 0.7f, 0.8f, 1f), new Color(0.8f, 0.8f, 0.85f, 1f)));
            SceneManager.RegisterScene("SUD_AMERICA", SouthAmericaScene);
            SceneManager.RegisterScene("AFRICA", () => Scene<Africa>("Africa", "music_africa", new Color(0.9f, 0.7f, 0.4f, 1f), new Color(0.9f, 0.8f, 0.6f, 1f)));
            SceneManager.RegisterScene("ASIA", () => Scene<Asia>("Asia", "music_asia", new Color(0.8f, 0.6f, 0.7f, 1f), new Color(0.9f, 0.8f, 0.85f, 1f)));
        }

        static void EuropeScene()
        {
            Europa e = Scene<Europa>("Europa", "music_europe", new Color(0.5f, 0.7f, 0.9f, 1f), new Color(0.7f, 0.8f, 0.9f, 1f));
            e.barchetta = Boat();
            e.start = Make.Placed("BoatsStart", e.transform, new Vector3(0f, -1f, 40f)).transform;
            e.end = Make.Placed("BoatsEnd", e.transform, new Vector3(0f, -1f, 40f)).transform;
        }

        static void SouthAmericaScene()
        {
            SudAmerica e = Scene<SudAmerica>("SudAmerica", "music_south_america", new Color(0.4f, 0.7f, 0.9f, 1f), new Color(0.6f, 0.8f, 0.9f, 1f));
            e.sea = e.firstSideScene.prefab;
            e.buildings = Tile("Buildings", e.transform, new Vector3(0f, 0f, 90f), 40f);
        }

        // The root with the environment and its settings, its three layers of scenery, its background and its dummies
        static T Scene<T>(string name, string music, Color sky, Color fog) where T : Environment
        {
            GameObject root = Make.Object(name);
            T environment = root.AddComponent<T>();
            environment.baseLayer = new Environment.SideScene { prefab = Tile("BaseLayer", root.transform, new Vector3(0f, -3f, 30f), TileWidth) };
            environment.firstSideScene = new Environment.SideScene { prefab = Tile("FirstSideScene", root.transform, new Vector3(0f, 0f, 60f), TileWidth) };
            environment.secondSideScene = new Environment.SideScene { prefab = Tile("SecondSideScene", root.transform, new Vector3(0f, 5f, 120f), TileWidth) };
            environment.backGround = new Environment.SideScene { prefab = Make.Placed("BackGround", root.transform, new Vector3(0f, 20f, 300f)) };
            Mesh(environment.backGround.prefab.transform);
            Dummies(environment);
            environment.music = new AudioClip { name = music, length = 60f };

            EnvironmentSettings settings = root.AddComponent<EnvironmentSettings>();
            settings.skybox = Make.Material("Skybox_" + name);
            settings.ambientMode = AmbientMode.Flat;
            settings.ambientIntensity = 1f;
            settings.ambientLight = sky;
            settings.fogMode = FogMode.Linear;
            settings.fogColor = fog;
            settings.fogStartDistance = 100f;
            settings.fogEndDistance = 400f;
            return environment;
        }

        // Where the first person scenery goes: turned round, behind the editing camera (each environment declares its
        // own dummyFlip and dummyClose, set by name as the scene file sets them)
        static void Dummies(Environment environment)
        {
            GameObject flip = Make.Placed("DummyFlip", environment.transform, new Vector3(0f, 0f, -60f));
            flip.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
            GameObject close = Make.Placed("DummyClose", environment.transform, new Vector3(-20f, 0f, -30f));
            close.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
            environment.GetType().GetField("dummyFlip").SetValue(environment, flip);
            environment.GetType().GetField("dummyClose").SetValue(environment, close);
        }

        // A piece of scenery: its box gives its width (Environment.SizeX), its mesh shows it
        static GameObject Tile(string name, Transform parent, Vector3 position, float width)
        {
            GameObject tile = Make.Placed(name, parent, position);
            tile.AddComponent<BoxCollider>().size = new Vector3(width, 10f, 10f);
            Mesh(tile.transform);
            return tile;
        }

        static void Mesh(Transform parent)
        {
            GameObject mesh = Make.Object("Mesh", parent);
            mesh.AddComponent<MeshFilter>();
            mesh.AddComponent<MeshRenderer>().material = Make.Material("Scenery");
        }

        // The rowing boat of the European lake (Europa spawns some between its start and end)
        static GameObject boat;

        static GameObject Boat()
        {
            if (boat != null)
                return boat;
            boat = Make.Prefab("Barchetta");
            Mesh(boat.transform);
            boat.AddComponent<BarchettaRemi>();
            return boat;
        }
    }
}
