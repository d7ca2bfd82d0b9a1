/*
 * Builds a scene's coaster machinery by creating GameObjects and setting their components' public
 * fields directly. Create runs four steps in order: the event system, the camera with its tools,
 * the paths manager with its rail generator, and the vehicle with its carts. The event system
 * comes first because the camera controller keeps a reference to it. The instance fields hold the
 * components made along the way so the scene code can hand them on. The passenger prefab is cached
 * in a static field, so every Machinery shares the one made first.
 */
using Rollercoaster;
using UnityEngine;
using UnityEngine.EventSystems;

namespace RollerCoaster.Host
{
    // The roller coaster's working parts, as a scene holds them (the main menu's attract coaster, the game):
    // - the main camera (tagged MainCamera) with CameraController, GridRender, PathBuilder and SpecialPiecePlacing,
    //   which find each other with GetComponent;
    // - PathsManager with the RollerCoasterGenerator that builds a rail mesh per path from its "Binaries" template;
    // - the vehicle (VehicleController, VehicleFX, Crew and its seats, the first-person camera) and its two carts.
    public class Machinery
    {
        public Camera camera;
        public CameraController cameraController;
        public GridRender gridRender;
        public PathBuilder pathBuilder;
        public SpecialPiecePlacing piecePlacing;
        public PathsManager pathsManager;
        public RollerCoasterGenerator generator;
        public VehicleController vehicle;
        public GameObject eventSystem;

        /// <summary>
        /// Shared by all instances: made on the first LittleManPrefab call and reused by every
        /// later one.
        /// </summary>
        static GameObject littleManPrefab;

        // Under parent (null: scene roots), the event system at the root; the camera at cameraPosition, looking along +z
        public static Machinery Create(Vector3 cameraPosition, Transform parent = null)
        {
            Machinery m = new Machinery();
            // Made without the parent, so it is always a scene root even when parent is given.
            m.eventSystem = Make.Object("EventSystem");
            m.eventSystem.AddComponent<EventSystem>();
            // Tools must run after the event system exists, since it passes eventSystem to the
            // CameraController.
            m.Tools(cameraPosition, parent);
            m.Paths(parent);
            m.Vehicle(parent);
            return m;
        }

        void Tools(Vector3 cameraPosition, Transform parent)
        {
            GameObject cam = Make.Object("Main Camera", parent);
            cam.tag = "MainCamera";
            cam.transform.position = cameraPosition;
            camera = cam.AddComponent<Camera>();
            camera.farClipPlane = 2000f;

            cameraController = cam.AddComponent<CameraController>();
            // A linear curve from (0,0) to (1,1): the eased value equals the elapsed fraction.
            cameraController.movementAnimation = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
            cameraController.eventSystem = eventSystem;
            cameraController.limitZoomIN = -10f;
            cameraController.limitZoomOUT = -60f;

            gridRender = cam.AddComponent<GridRender>();
            gridRender.linesMaterial = Make.Material("GridLines");
            gridRender.coloreLineaSottile = new Color(1f, 1f, 1f, 0.2f);
            gridRender.coloreLineaSpessa = new Color(1f, 1f, 1f, 0.4f);
            gridRender.backgroundColor = new Color(0.1f, 0.2f, 0.4f, 0.3f);
            gridRender.minZoomAlpha = 0.1f;
            gridRender.maxZoomAlpha = 0.3f;

            pathBuilder = cam.AddComponent<PathBuilder>();
            // The dots container goes under parent, not under the camera, so it does not move with
            // the camera.
            pathBuilder.dotsContainer = Make.Object("Dots", parent);
            // The dot template is created inactive, as a child of the container it will fill.
            pathBuilder.dotPrefab = Make.Object("Dot", pathBuilder.dotsContainer.transform, false);
            pathBuilder.feedbackMaterial = Make.Material("DrawFeedback");
            pathBuilder.joinColor = Color.green;
            pathBuilder.invalidColor = new Color(1f, 0f, 0f, 1f);
            pathBuilder.CurveMaterial = Make.Material("Curve");
            // The temporary path uses the feedback material for both rails and supports.
            pathBuilder.TemporaryPathGenerator = Generator("TemporaryPath", parent, pathBuilder.feedbackMaterial);

            piecePlacing = cam.AddComponent<SpecialPiecePlacing>();
            piecePlacing.feedbackMaterial = Make.Material("PieceFeedback");
            piecePlacing.feedbackGenerator = Generator("PieceFeedback", parent, piecePlacing.feedbackMaterial);
        }

        // A rail mesh builder: two rails and a spine, from the offsets of its "Tubes" children
        static PathGenerator Generator(string name, Transform parent, Material material)
        {
            PathGenerator generator = Make.Object<PathGenerator>(name, parent);
            generator.materialeRotaia = material;
            generator.materialeSupporto = material;
            // An empty array rather than null, so the generator has no tiles to lay.
            generator.tiles = new ShapeTile[0];
            generator.tubeRadius = 0.06f;
            generator.tubeSides = 6;
            generator.tubesLayout = Make.Object("Tubes", generator.transform);
            // The rails sit 0.25 up and 0.4 to either side on z, 0.8 apart, with the spine on the
            // centre line.
            Make.Placed("RailLeft", generator.tubesLayout.transform, new Vector3(0f, 0.25f, 0.4f));
            Make.Placed("RailRight", generator.tubesLayout.transform, new Vector3(0f, 0.25f, -0.4f));
            Make.Placed("Spine", generator.tubesLayout.transform, Vector3.zero);
            return generator;
        }

        void Paths(Transform parent)
        {
            GameObject go = Make.Object("PathsManager", parent);
            pathsManager = go.AddComponent<PathsManager>();
            generator = go.AddComponent<RollerCoasterGenerator>();
            generator.binaries_material = Make.Material("Rails");
            // The Binaries template is a child of the PathsManager object, not of parent.
            generator.binaries = Generator("Binaries", go.transform, generator.binaries_material).gameObject;
            // Generator gave rails and supports the same material; this swaps in a separate one
            // for the supports only.
            generator.binaries.GetComponent<PathGenerator>().materialeSupporto = Make.Material("RailSupports");
            generator.pillars_material = Make.Material("Pillars");
            generator.pillars = Make.Object("Pillars", go.transform);
            generator.ground_y = -10f;
            generator.pillars_distance = 2f;
        }

        void Vehicle(Transform parent)
        {
            GameObject car = Make.Object("Vehicle", parent);
            car.tag = "Cart";
            vehicle = car.AddComponent<VehicleController>();
            vehicle.physicsParameters = new VehiclePhysicsParameters { Gravity = 9.81f, AirFriction = 0.02f, Mass = 1f };
            // Body centres the box at y 0.5, so with height 1 the car's box spans y 0 to 1.
            Body(car, new Vector3(1.6f, 1f, 1f));

            VehicleFX fx = car.AddComponent<VehicleFX>();
            fx.excessiveSpeedPfx = new[] { Make.Object<ParticleSystem>("SpeedSparks", car.transform) };
            fx.excessiveSpeedMinMax = new Vector2(60f, 120f);
            fx.excessiveSpeedPfxEmissionMinMax = new Vector2(0f, 50f);
            fx.runSfxPitchMinMax = new Vector2(0.8f, 1.4f);
            fx.runSfxSpeedMinMax = new Vector2(0f, 30f);

            Crew crew = car.AddComponent<Crew>();
            // Every car of every Machinery gets the same cached prefab object.
            crew.littleMan = LittleManPrefab();
            crew.locators = new[]
            {
                Make.Placed("Seat_1", car.transform, new Vector3(0.4f, 0.5f, 0f)).transform,
                Make.Placed("Seat_2", car.transform, new Vector3(-0.4f, 0.5f, 0f)).transform
            };

            // The first-person camera starts inactive, so it does not render alongside the main
            // camera.
            Camera fps = Make.Placed("FirstPersonCamera", car.transform, new Vector3(0f, 1.5f, 0f), false).AddComponent<Camera>();
            fps.fieldOfView = 80f;

            // The carts are made under parent as siblings of the car, not as its children; each is
            // linked back to the car only through its vehicle field.
            vehicle.carrellino1 = Cart("Carrellino_1", parent, vehicle);
            vehicle.carrellino2 = Cart("Carrellino_2", parent, vehicle);
        }

        static Carrellino Cart(string name, Transform parent, VehicleController vehicle)
        {
            GameObject go = Make.Object(name, parent);
            go.tag = "Cart";
            Carrellino cart = go.AddComponent<Carrellino>();
            cart.vehicle = vehicle;
            cart.distance = 1.2f;
            // With height 0.8 and centre y 0.5, a cart's box spans y 0.1 to 0.9, slightly above
            // the car's floor.
            Body(go, new Vector3(1f, 0.8f, 1f));
            return cart;
        }

        // Moved along the rails by the game (kinematic) until it flies off them
        static void Body(GameObject go, Vector3 size)
        {
            // Kinematic, so physics forces and collisions do not move the body until isKinematic
            // is cleared.
            go.AddComponent<Rigidbody>().isKinematic = true;
            BoxCollider box = go.AddComponent<BoxCollider>();
            box.center = new Vector3(0f, 0.5f, 0f);
            box.size = size;
        }

        // A passenger: LittleMan instantiates its body (animated, with ragdoll parts) at a seat
        static GameObject LittleManPrefab()
        {
            // A static cache: only the first call builds the body and the prefab.
            if (littleManPrefab != null)
                return littleManPrefab;
            // The body is made a prefab before its children and rigidbodies are added, so nothing
            // on it wakes as a scene object.
            GameObject body = Make.Prefab("LittleManBody");
            Make.Animator(body);
            GameObject hips = Make.Object("Hips", body.transform);
            hips.AddComponent<Rigidbody>().isKinematic = true;
            // The head sits 0.5 above the hips. Both are kinematic, so the ragdoll stays still
            // until they are released.
            Make.Placed("Head", hips.transform, new Vector3(0f, 0.5f, 0f)).AddComponent<Rigidbody>().isKinematic = true;

            littleManPrefab = Make.Prefab("LittleMan");
            LittleMan man = littleManPrefab.AddComponent<LittleMan>();
            man.bodyPrefab = body;
            // Empty arrays and a single 1x1 texture keep these fields non-null without supplying
            // real art.
            man.customizazions = new GameObject[0];
            man.textures = new Texture[] { new Texture2D(1, 1) { name = "LittleManSkin" } };
            return littleManPrefab;
        }
    }
}
