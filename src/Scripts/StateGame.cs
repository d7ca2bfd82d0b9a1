/*
 * Runs a level's editing and simulation phase as a state of the state manager. Map-selection
 * parameters start a full load. LoadLevel instantiates the level prefab and wires the logic
 * manager callbacks. The level loader's completion callback then loads the environment scene
 * additively, and EndLoad clears the paths, rebuilds the rails and starts editing. Null
 * parameters, sent by the result screen's Retry, only reset the loaded level. StartSimulation and
 * StopSimulation switch between building track and riding the vehicle along the first path. A lose
 * condition arms a countdown in Update that hands a shared ResultParameters object to the result
 * state, and Update also runs a one-second music crossfade.
 */
using UnityEngine;
using System.Collections;

namespace Rollercoaster
{
    public class StateGame : TALRORA_State
    {
        /// <summary>
        /// Seconds between a verified lose condition and the switch to the result screen;
        /// OnLoseConditionVerified passes it to StartCountdownToLevelLoss.
        /// </summary>
        public float timeToLevelLossPopup = 3f;
        /// <summary>
        /// A negative value means no countdown is running. Update only ticks it while it is
        /// positive, and StartCountdownToLevelLoss only arms it while it is negative, so a second
        /// lose report during a running countdown is ignored.
        /// </summary>
        private float countdownToLevelLoss = -1f;

        public PathBuilder pathBuilder;
        public SpecialPiecePlacing piecePlacing;
        public PathsManager pathManager;
        public LevelLoader levelLoader;
        public GridRender gridRender;
        public CameraController cameraController;

        //offset from sx limit where the drag is ignored (tutorial area)
        [Space(10f)]
        public int limitClickSX = 0;

        public GameGUI gui;
        public GIFRecorder recorder;

        [Space(5f)]
        public VehicleController vehicleController;
        public RCElementsScrollView scrollView;

        public RCElementsDB dbSpecialSpieces;

        public GameObject parachute;

        public UnityEngine.UI.CanvasScaler canvasScaler = null;
        public UnityEngine.UI.Image fadeImage = null;


        /// <summary>
        /// Set by ShowHint and cleared by EndHint after the hint's time, and also cleared by retry,
        /// restart and simulation start.
        /// </summary>
        [HideInInspector]
        public bool hintVisible = false;

        private Level currentLevel;
        private string environmentScene;
        private PathLogicManager logicManager = null;
        private HintSystem hintSystem = null;

        /// <summary>
        /// The parachute collectible currently held. Picking up another one or deselecting first
        /// deactivates this one, so at most one is tracked.
        /// </summary>
        private CollectibleParachute lastParachute = null;
        private Environment environment;

        /// <summary>
        /// Assigned in OnActiveState; the result state reaches back into the game through this
        /// reference.
        /// </summary>
        public static StateGame instance = null;

        /// <summary>
        /// Starting bounds only; each LoadLevel replaces them with the rectangle returned by the
        /// level's grid setup.
        /// </summary>
        public static Rect validDrawArea = new Rect(-1000, -1000, 2000, 2000);

        /// <summary>
        /// For example, level index 7 gives "Level_7"; used as the level name in hint and level
        /// tracking events.
        /// </summary>
        public string levelName { get { return "Level_" + currentLevel.idx; } }

        /// <summary>
        /// Both cameras are assigned in EndLoad, so ResetCamera, SetCamera, ShowHint and
        /// ToggleFirstPerson depend on a finished load.
        /// </summary>
        Camera regularCamera;
        Camera fpsCamera;
        public Camera editingCamera { get { return regularCamera; } }

        public override void OnActiveState()
        {
            instance = this;

            fadeImage.gameObject.SetActive(false);

            gui.ResetSettings();
        }

        /// <summary>
        /// A non-null argument is cast to map-selection parameters. Any other parameter type would
        /// yield null here and fail inside LoadLevel.
        /// </summary>
        public override void OnEnterState(TALRORA_TransitionParameters parameters)
        {
            if (parameters == null)
            {
                Retry();
            }
            else
            {
                StateWorldMap.MapSelectionParameters mapParameters = parameters as StateWorldMap.MapSelectionParameters;
                LoadLevel(mapParameters);

                //set camera limits for the level
                float scaleFactorInPixel = limitClickSX * Screen.height / canvasScaler.referenceResolution.y;
                if (mapParameters.levelSelected <= 2)
                {
                    scaleFactorInPixel = 0;
                }
                // The camera's vertical limits sit 15 and 20 units above the tallest level object.
                // Its horizontal limits run from 2 units past the start to 5 units past the end.
                cameraController.limitTopMinZoom = currentLevel.MaxYObject() + 15f;
                cameraController.limitTopMaxZoom = currentLevel.MaxYObject() + 20f;
                cameraController.SetLimit(currentLevel.startPosition.x + 2f, currentLevel.endPosition.x + 5f, scaleFactorInPixel);
                HideRollercoaster();

                // Stars use the editing z position here, and StartSimulation switches them to the
                // simulation one.
                currentLevel.SetStarsZPosition(true);
            }
        }

        /// <summary>
        /// Runs once per fresh load, after the environment scene exists, because ResetCamera calls
        /// into the environment. All path state is cleared and the next ID set to zero before the
        /// level rebuilds its rails, and trails are regenerated only afterwards.
        /// </summary>
        private void EndLoad()
        {
            logicManager.Reset();

            PathsManager.instance.SetNextID(0);
            PathsManager.instance.paths.Clear();
            PathsManager.instance.Generator.ClearPaths();
            PathsManager.instance.CreateAllBoundingBoxes();

            currentLevel.ResetRails(piecePlacing);

            PathsManager.instance.UpdateCurrentID();
            PathsManager.instance.GenerateTrails();

            regularCamera = cameraController.GetComponent<Camera>();
            // The first-person camera is a child of the vehicle and may be inactive, hence the
            // include-inactive flag.
            fpsCamera = vehicleController.GetComponentInChildren<Camera>(true);
            gui.regularCamera = regularCamera;

            gui.ResetSettings();

            ResetCamera();

            logicManager.StartEditing();

            piecePlacing.enabledDeltaCenter = true;
            piecePlacing.enabledOffsetFirstPoint = true;

            piecePlacing.feedbackGenerator.ClearMesh();

            // If this level introduces a new piece and the player has not gone beyond it, the
            // unlock popup is shown instead of the intro camera flyover.
            RCElementBehaviour element = scrollView.GetNewPieceAvailable(currentLevel.idx);
            if (element != null && Player.instance.maxLevelReached <= currentLevel.idx)
            {
                UnlockPopupGui.instance.OpenPopup(element.pieceName, element.guiImg.name);
            }
            else
            {
                EnterCameraAnimation();
            }
        }

        /// <summary>
        /// The prefab name pads the level number to three digits, e.g. level 7 loads
        /// "Levels/LEVEL_007". The prefab container and the logic manager are set up before
        /// CreateLevel and the start/end placement.
        /// </summary>
        private void LoadLevel(StateWorldMap.MapSelectionParameters p)
        {
            GameObject levelObject = Resources.Load("Levels/" + "LEVEL_" + string.Format("{0,1:000}", p.levelSelected), typeof(GameObject)) as GameObject;
            GameObject levelInstance = Object.Instantiate(levelObject, Vector3.zero, Quaternion.identity);
            currentLevel = levelInstance.GetComponent<Level>();
            piecePlacing.prefabContainer = currentLevel.prefabContainer;
            logicManager = new PathLogicManager(this.vehicleController, currentLevel, pathBuilder);
            currentLevel.CreateLevel(pathManager);
            currentLevel.PlaceStartEndRollercoaster(piecePlacing);
            currentLevel.limitGridOverStartEndPoints = 15f;
            validDrawArea = currentLevel.SetupGrid(gridRender);
            currentLevel.idx = p.levelSelected;

            dbSpecialSpieces.CreateList(p.levelReached);

            // These callbacks are static fields that get assigned, not added, so each load
            // replaces whatever handler was there before.
            PathLogicManager.RCRailPieceBuilt = new PathLogicManager.RCRailPieceBuiltDelegate(OnRailPieceBuilt);
            PathLogicManager.RCLoseConditionVerified = new PathLogicManager.RCLoseConditionDelegate(OnLoseConditionVerified);
            PathLogicManager.RCTooFast = new PathLogicManager.RCTooFastDelegate(OnExcessiveSpeed);
            pathBuilder.PathFail += new PathBuilder.PathFailEventHandler(OnRailPlacementFail);

            gui.logicManager = this.logicManager;
            gui.currentLevel = this.currentLevel;
            gui.SetMinimumStarsTag();

            gui.SetPiecesPanelVisibility();

            hintSystem = FindObjectOfType<HintSystem>();
        
            // EndGenerationHint is called when the loader finishes, which continues the chain into
            // LoadEnvironmentScene and then EndLoad.
            levelLoader.LoadLevel(this.currentLevel, pathBuilder, piecePlacing, EndGenerationHint);
            environmentScene = p.environmentScene;

            TutorialSystem.GetTutorialSystem().InitializeTutorialForLevel(currentLevel.idx);

            // Setup player settings
            Player p_instance = Player.instance;
            // Keeps the highest level ever played and saves at once, before the level has been
            // played.
            p_instance.maxLevelPlayed = Mathf.Max(p_instance.maxLevelPlayed, currentLevel.idx);
            p_instance.saveGame.Save();
        }

        private void EndGenerationHint()
        {
            StartCoroutine(LoadEnvironmentScene(environmentScene));
        }

        /// <summary>
        /// Scene progress fills the last quarter of the loading bar, e.g. progress 0.5 shows 0.875.
        /// The wait for end of frame lets the new scene's objects be found by FindObjectOfType.
        /// </summary>
        private IEnumerator LoadEnvironmentScene(string path)
        {
            AsyncOperation op = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(path, UnityEngine.SceneManagement.LoadSceneMode.Additive);
            while (!op.isDone)
            {
                LoadingScreenController.UpdateProgressBar(.75f + op.progress * .25f);
                yield return null;
            }

            LoadingScreenController.UpdateProgressBar(1);

            yield return new WaitForEndOfFrame();

            environment = FindObjectOfType<Environment>();

            // The environment is laid out from 10 units before the start to 100 units past the
            // end.
            environment.Place(currentLevel.startPosition.x - 10f, currentLevel.endPosition.x + 100f);
            MusicManager.CrossfadeMusic(environment.music);
            // Resetting the timer to zero starts the crossfade that Update drives.
            musicCrossfadeTimer = 0;

            // EndLoad needs the environment assigned above, since its ResetCamera call uses it.
            EndLoad();

            yield return new WaitForEndOfFrame();

            // Set active
            UnityEngine.SceneManagement.Scene scene = UnityEngine.SceneManagement.SceneManager.GetSceneByName(environmentScene);
            UnityEngine.SceneManagement.SceneManager.SetActiveScene(scene);

            LoadingScreenController.HideLoadingScreen();

            EnvironmentSettings.Set();
        }

        /// <summary>
        /// Skipped for levels 1 to 5, and when start and end are less than 45 units apart
        /// horizontally. Each pan lasts distance × 3 / 150 seconds, so 150 units gives 3 seconds.
        /// The camera zooms, pans to the end, waits 0.2 s and pans back to the start.
        /// </summary>
        public void EnterCameraAnimation()
        {
            Vector2 start = currentLevel.startPosition;
            Vector2 end = currentLevel.endPosition;
            int levelId = currentLevel.idx;
            bool tutorial = levelId <= 5;

            if (Mathf.Abs(start.x - end.x) < 45f || tutorial)
                return;

            float time = (start - end).magnitude * 3f / 150f;
            cameraController.AddZoomAnimation(-20f, 0.3f);
            cameraController.AddAnimation(end, time);
            cameraController.AddWaitAnimation(0.2f);
            cameraController.AddAnimation(start, time);
            cameraController.AddAnimation(start, 4000f, 0.3f);
        }

        /// <summary>
        /// Lighter than RestartLevel: built rails and path IDs are kept, and only the parachute,
        /// trails, hint, grid, vehicle visibility, collectibles and camera are reset, so the same
        /// track can be edited again.
        /// </summary>
        private void Retry()
        {
            DeselectParachute();
            PathsManager.instance.GenerateTrails();
            hintVisible = false;
            gridRender.enabled = true;

            HideRollercoaster();

            currentLevel.ResetCollectibleObjects();
            ResetCamera();

            GuiSfx.PlayButtonSfx();
        }

        /// <summary>
        /// Clears every built path and rebuilds the level's rails. The placement offsets are off
        /// during ResetRails and back on afterwards, and bounding boxes are built both before and
        /// after. Also disarms any pending level-loss countdown.
        /// </summary>
        public void RestartLevel()
        {
            DeselectParachute();
            hintVisible = false;
            gridRender.enabled = true;

            logicManager.Reset();
            PathsManager.instance.SetNextID(0);
            PathsManager.instance.paths.Clear();
            PathsManager.instance.Generator.ClearPaths();
            PathsManager.instance.CreateAllBoundingBoxes();
            piecePlacing.enabledDeltaCenter = false;
            piecePlacing.enabledOffsetFirstPoint = false;
            currentLevel.ResetRails(piecePlacing);
            currentLevel.ResetCollectibleObjects();
            piecePlacing.enabledDeltaCenter = true;
            piecePlacing.enabledOffsetFirstPoint = true;
            PathsManager.instance.CreateAllBoundingBoxes();
            PathsManager.instance.UpdateCurrentID();
            PathsManager.instance.GenerateTrails();

            piecePlacing.ClearFeedback();

            ResetCamera();

            logicManager.StartEditing();

            GuiSfx.PlayButtonSfx();
            HideRollercoaster();
            countdownToLevelLoss = -1f;
        }

        /// <summary>
        /// Needs at least one built path: the vehicle is put one unit above the first point of path
        /// 0 and sent along it from index 0. Recording starts here and is paused by StopSimulation
        /// and EndLevel.
        /// </summary>
        public void StartSimulation()
        {
            recorder.StartRecord();
            
            hintVisible = false;
            gridRender.enabled = false;

            logicManager.ResetBehaviours();
            PathsManager.instance.GenerateAll();
            vehicleController.transform.position = pathBuilder.Paths[0].FirstPosition(0) + Vector3.up;
            vehicleController.Go(pathBuilder.Paths[0], 0);

            vehicleController.Reset();

            currentLevel.ResetCollectibleObjects();

            //sound
            vehicleController.GetComponent<VehicleFX>().PlayVehicleStartSfx();

            ShowRollercoaster();
            cameraController.SetTarget(vehicleController.transform, -25);

            currentLevel.SetStarsZPosition(false);
            gui.SetEditingMode(GameGUI.EditingMode.INACTIVE);
        }

        /// <summary>
        /// With resetLevel false, as the result state calls it, trails, grid and collectibles stay
        /// as the run left them.
        /// </summary>
        public void StopSimulation(bool resetLevel = true)
        {
            environment.NormalCamera();
            recorder.PauseRecord();

            DeselectParachute();
            
            if (resetLevel)
            {
                PathsManager.instance.GenerateTrails();
                gridRender.enabled = true;
                currentLevel.ResetCollectibleObjects();
            }

            logicManager.ResetBehaviours();

            vehicleController.GetComponent<Crew>().ResetLittleMen();
            
            HideRollercoaster();
            ResetCamera();

            countdownToLevelLoss = -1f;

            //sound
            vehicleController.GetComponent<VehicleFX>().StopVehicleRunSfx();

            //reset car and carrellinos parent
            vehicleController.transform.SetParent(null);
            // The two cars are detached along with the vehicle, so they no longer follow it.
            vehicleController.carrellino1.transform.SetParent(null);
            vehicleController.carrellino2.transform.SetParent(null);

            currentLevel.SetStarsZPosition(true);
            gui.SetEditingMode(GameGUI.EditingMode.CAMERA_DRAG);
        }

        /// <summary>
        /// Leaves the controller without a target at the editing camera's current position, and
        /// switches back from the first-person view.
        /// </summary>
        public void ResetCamera()
        {
            cameraController.DisableTarget(regularCamera.transform.position);
            fpsCamera.gameObject.SetActive(false);
            regularCamera.gameObject.SetActive(true);

            environment.NormalCamera();
        }

        /// <summary>
        /// Copies the editing camera's position and rotation, so the result screen's camera starts
        /// from the same view.
        /// </summary>
        public void SetCamera(Camera camera)
        {
            camera.transform.position = regularCamera.transform.position;
            camera.transform.rotation = regularCamera.transform.rotation;
        }

        /// <summary>
        /// When the level-loss countdown crosses below zero, the level ends as a forced failure and
        /// the recording is saved. The crossfade uses unscaled time, so it is unaffected by
        /// timeScale changes. The first half-second fades out and the second fades in: at 0.25 the
        /// fade-out is at 0.5, at 0.75 the fade-in is at 0.5. Past one second the crossfade is
        /// forced to finish.
        /// </summary>
        private void Update()
        {
            if (countdownToLevelLoss > 0)
            {
                countdownToLevelLoss -= Time.deltaTime;
                if (countdownToLevelLoss < 0)
                {
                    EndLevel(true);

                    recorder.StartSave();
                }
            }

            if(musicCrossfadeTimer < 1)
            {
                if(musicCrossfadeTimer < 0.5f)
                {
                    MusicManager.FadeOut(musicCrossfadeTimer * 2f);
                }
                else
                {
                    MusicManager.FadeIn((musicCrossfadeTimer - 0.5f) * 2f);
                }
                
                musicCrossfadeTimer += Time.unscaledDeltaTime;

                if(musicCrossfadeTimer > 1f)
                {
                    MusicManager.ForceCrossfadeEnd();
                }
            }
        }

        /// <summary>
        /// Starts at 2, so Update runs no crossfade until LoadEnvironmentScene sets it to zero.
        /// </summary>
        private float musicCrossfadeTimer = 2f;

        private void HideRollercoaster()
        {
            vehicleController.gameObject.SetActive(false);
            vehicleController.carrellino1.gameObject.SetActive(false);
            vehicleController.carrellino2.gameObject.SetActive(false);
            // Hiding includes the parachute, while ShowRollercoaster does not show it again; only
            // PickUpParachute does.
            parachute.gameObject.SetActive(false);
        }

        private void ShowRollercoaster()
        {
            vehicleController.gameObject.SetActive(true);
            vehicleController.carrellino1.gameObject.SetActive(true);
            vehicleController.carrellino2.gameObject.SetActive(true);

            Crew pc = vehicleController.gameObject.GetComponent<Crew>();
            pc.PlayPanic(0f);
        }

        //Initialize the system for show the hint to the player and start the coroutine
        public void ShowHint(Vector2 touchPosition, float time)
        {
            WrapperSpil.TrackHintEvent(levelName);
            hintVisible = true;
            Vector3 touchPositionWithCameraZ = new Vector3(touchPosition.x, touchPosition.y, -regularCamera.transform.position.z);
            Vector3 worldPosition = regularCamera.ScreenToWorldPoint(touchPositionWithCameraZ);
            hintSystem.BeginShowInt(worldPosition);

            // The hint stays visible for `time` seconds; EndHint then hides it and clears the
            // flag.
            StartCoroutine(EndHint(time));
        }

        //Coroutine for end of the hint after the indicated amount of time
        private IEnumerator EndHint(float time)
        {
            yield return new WaitForSeconds(time);
            hintSystem.EndShowInt();
            hintVisible = false;
        }

        public void ChangeFlipMode(bool flip)
        {
            scrollView.ChangeFlipMode(flip);
            GuiSfx.PlayButtonSfx();
        }

        /// <summary>
        /// Swaps which camera is active and tells the environment which view is in use.
        /// </summary>
        public void ToggleFirstPerson(bool t)
        {
            if (t)
            {
                environment.FPSCamera();
            }else{
                environment.NormalCamera();
            }

            fpsCamera.gameObject.SetActive(t);
            regularCamera.gameObject.SetActive(!t);
        }

        // SFX
        public void OnRailPieceBuilt(bool special_piece)
        {
            if (special_piece)
            {
                GuiSfx.PlayBuildSpecialSfx();
                if (logicManager.IsFlipCommand())
                {
                    //delete feedback mesh when flipped
                    piecePlacing.ClearFeedback();
                }
            }
            else {
                GuiSfx.PlayBuildRailSfx();
            }

            gui.SetEditingMode(GameGUI.EditingMode.CAMERA_DRAG);
        }

        /// <summary>
        /// Subscribed to the path builder's failure event in LoadLevel. It plays the error sound
        /// and, for flip commands only, briefly shows the failed flip.
        /// </summary>
        public void OnRailPlacementFail(object sender, DrawFailEventArgs e)
        {
            StartCoroutine(FlippedFail());
            GuiSfx.PlayErrorSfx();
            gui.SetEditingMode(GameGUI.EditingMode.CAMERA_DRAG);
        }

        /// <summary>
        /// Any verified loss starts the countdown. Only a too-slow loss also stops the ride sound,
        /// plays boos and shows the message.
        /// </summary>
        public void OnLoseConditionVerified(bool insufficientSpeed)
        {
            StartCountdownToLevelLoss(timeToLevelLossPopup);
            if (insufficientSpeed)
            {
                VehicleFX fx = vehicleController.GetComponent<VehicleFX>(); 
                fx.StopVehicleRunSfx();
                fx.PlayMenBooSfx();
                gui.ShowTextMessage("RCCE.InGame.TooSlow");
            }
        }

        public void OnExcessiveSpeed()
        {
            gui.ShowTextMessage("RCCE.InGame.TooFast");
        }

        /// <summary>
        /// Only flip commands react: the feedback mesh shows for 0.35 s, then the flipped special
        /// piece is restored.
        /// </summary>
        private IEnumerator FlippedFail()
        {
            if (logicManager.IsFlipCommand())
            {
                piecePlacing.CreateFeedback();
                yield return new WaitForSeconds(0.35f);
                logicManager.RestoreFlippedSpecialPiece(piecePlacing);
            }
        }

        public void Undo()
        {
            logicManager.Undo();
        }

        public void PickUpParachute(CollectibleParachute p)
        {
            if (lastParachute)
            {
                lastParachute.Deactivate();
            }
            lastParachute = p;
            parachute.gameObject.SetActive(true);
            parachute.GetComponentInChildren<Animator>().Play("Open");
        }

        public void DeselectParachute()
        {
            if (lastParachute)
            {
                lastParachute.Deactivate();
            }
            lastParachute = null;
            parachute.gameObject.SetActive(false);
        }

        /// <summary>
        /// Only arms a countdown when none is running, so the first reported loss sets the delay.
        /// </summary>
        public void StartCountdownToLevelLoss(float time)
        {
            if (countdownToLevelLoss < 0)
            {
                countdownToLevelLoss = time;

                Debug.Log("LEVEL LOST");
            }
        }

        /// <summary>
        /// Fills the single shared ResultParameters object and passes it to the result state. A
        /// short hint-tooltip delay is set when the level failed or not every available star was
        /// collected.
        /// </summary>
        public void EndLevel(bool forceLevelFail = false)
        {
            recorder.PauseRecord();
            parameters.levelSelected = currentLevel.idx;
            parameters.level = this.currentLevel;
            parameters.forceLevelFailed = forceLevelFail;
            if (forceLevelFail || currentLevel.StarsCollected() < currentLevel.starsAvailable)
            {
                gui.SetHintTooltipDelay(3f);
            }
            TALRORA_StatesManager.instance.StartTransition("GameToResult", parameters);
            vehicleController.Stop();
        }

        /// <summary>
        /// True when the collected stars reach the required minimum, e.g. 2 collected with 2
        /// required.
        /// </summary>
        public bool PlayerHasEnoughStars()
        {
            return currentLevel.StarsCollected() >= currentLevel.starsRequired;
        }

        public class ResultParameters : TALRORA_TransitionParameters
        {
            public int levelSelected;
            public Level level;
            public bool forceLevelFailed;
        }
        /// <summary>
        /// Reused across every EndLevel call rather than created per transition.
        /// </summary>
        ResultParameters parameters = new ResultParameters();
    }
}
