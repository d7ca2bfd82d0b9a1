/*
 * Builds and loops the 3D rollercoaster scene behind the main menu. Start runs CreateMain3D as a
 * coroutine. It loads the menu level prefab, creates its pieces, and replays the level's stored
 * solution step by step, drawing rails or placing special pieces while advancing the loading bar.
 * It then generates all paths and hides the loading screen. Update then alternates two timers:
 * when toStart fires, the vehicle runs for 10.5 seconds, and toStop then halts it and schedules
 * the next start 1–4 seconds later. A one-second music crossfade also runs in Update.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Rollercoaster;

using System.Collections;

namespace Rollercoaster{

	public class LevelMainMenu : MonoBehaviour {
		
		[Space(10)] public PathBuilder pathBuilder;
		public SpecialPiecePlacing piecePlacing;
		public PathsManager pathManager;
		
		[Space(5)] public VehicleController vehicleController;
		
		Level currentLevel;
		PathLogicManager logicManager;
		
		Timer toStart=new Timer();
		Timer toStop=new Timer();
		/// <summary>
		/// Values of 1 or more mean no crossfade. Start resets it to 0, which begins one.
		/// </summary>
		float musicCrossfadeTimer=2.0f;

		/// <summary>
		/// Set true only when CreateMain3D has run to its end.
		/// </summary>
		[HideInInspector]public bool initialized=false;
		
		// Use this for initialization
		void Start () {
			initialized=false;
			musicCrossfadeTimer=0.0f;
			StartCoroutine(CreateMain3D());
		}
		
		/// <summary>
		/// Yields a frame between stages so the loading bar can redraw. Progress goes 0.1, 0.2,
		/// 0.4, then 0.4–0.8 across the solution steps, then 0.9 and 1.0. With 5 steps, the bar is
		/// at 0.4+0.4*0.4=0.56 after step 2.
		/// </summary>
		IEnumerator CreateMain3D(){
			string nameLevel="Levels/LEVEL_MAIN_MENU";
			GameObject prefab=(GameObject)Resources.Load(nameLevel,typeof(GameObject));
			GameObject instance=Instantiate(prefab,Vector3.zero,Quaternion.identity);
			instance.transform.SetParent(transform);
			LoadingScreenController.UpdateProgressBar(0.1f);
			yield return new WaitForEndOfFrame();
			
			currentLevel=instance.GetComponent<Level>();
			piecePlacing.prefabContainer=currentLevel.prefabContainer;
			
			currentLevel.CreateLevel(pathManager); //** instanciate everything
			currentLevel.PlaceStartEndRollercoaster(piecePlacing); //** instanciate start and end rollercoaster pieces
			LoadingScreenController.UpdateProgressBar(0.2f);
			yield return new WaitForEndOfFrame();
			
			// Created only after the level exists, because it takes currentLevel.
			logicManager=new PathLogicManager(vehicleController,currentLevel,pathBuilder);
			logicManager.StartEditing();
			
			PathsManager.instance.CreateAllBoundingBoxes();
			
			LevelEditingSerialized.StepSolution[] solution=currentLevel.editingSerialized.solution;
			LoadingScreenController.UpdateProgressBar(0.4f);
			yield return new WaitForEndOfFrame();

			// Sound effects stay paused while the solution is replayed.
			AudioManager.PauseSfx(true);

			for(int i=0;i<solution.Length;i++){ //** for each step in the solution
				LevelEditingSerialized.StepSolution step=solution[i];
				// Sets the next path ID to the step's stored pathID before building that step.
				PathsManager.instance.SetNextID(step.pathID);
				// A step without a prefab name is a plain rail drawn from startPosition to
				// endPosition inside a rect spanning -1000 to 1000. Any other step loads
				// SpecialPieces/ plus the name and places it at startPosition, reversed if the
				// step says so.
				if(step.namePrefab==null || step.namePrefab.Length==0){
					pathBuilder.StartDraw(step.startPosition,new Rect(-1000.0f,-1000.0f,2000.0f,2000.0f),float.MaxValue);
					pathBuilder.StopDraw(step.endPosition);
				}else{
					string nameSSP="SpecialPieces/"+step.namePrefab;
					SerializableSpecialPiece ssp=(SerializableSpecialPiece) Resources.Load(nameSSP,typeof(SerializableSpecialPiece));
					piecePlacing.AddPieceToLevel(ssp,step.startPosition,step.reverse,new Rect(-1000.0f,-1000.0f,2000.0f,2000.0f));
				}

				float localProgress=((float)(i+1))/solution.Length;
				LoadingScreenController.UpdateProgressBar(0.4f+localProgress*0.4f);
				yield return new WaitForEndOfFrame();
			}
			AudioManager.PauseSfx(false);
			PathsManager.instance.UpdateCurrentID();
			LoadingScreenController.UpdateProgressBar(0.9f);
			yield return new WaitForEndOfFrame();
			
			//** reset rollercoaster
			vehicleController.gameObject.SetActive(false);
			
			// The vehicle stays hidden until toStart first fires, 1 second later.
			toStart.Start(1.0f,Timer.Type.NORMAL);
			
			yield return new WaitForEndOfFrame();

			yield return new WaitForEndOfFrame();
			PathsManager.instance.GenerateAll();
			
			LoadingScreenController.UpdateProgressBar(1.0f);
			yield return new WaitForEndOfFrame();
			
			// deactivate loading bar
			LoadingScreenController.HideLoadingScreen();
			
			//gameplayer can start.
			gameObject.SetActive(TALRORA_StatesManager.instance.currentStateIndex==0);
			
			initialized=true;
		}
		
		public void StopSimulation(){
			// RESET STATE OF ALL OBJECTS
			currentLevel.ResetCollectibleObjects();
			
			vehicleController.gameObject.SetActive(false);
			vehicleController.carrellino1.gameObject.SetActive(false);
			vehicleController.carrellino2.gameObject.SetActive(false);
		}
		
		public void StartSimulation(){
			vehicleController.carrellino1.gameObject.SetActive(true);
			vehicleController.carrellino2.gameObject.SetActive(true);
			
			logicManager.ResetBehaviours(); //** reset them again in case we messed with any of them
			vehicleController.gameObject.SetActive(true);
			// Needs at least one path: the vehicle is placed one unit above the start of path 0
			// and sent along it.
			vehicleController.transform.position=pathBuilder.Paths[0].FirstPosition(0)+Vector3.up;
			vehicleController.Go(pathBuilder.Paths[0],0);
			vehicleController.Reset();
			
			currentLevel.ResetCollectibleObjects();
		}
		
		void Update(){
			if(toStart.Update(-1.0f)){ //** when the start timer ends, start the roller coaster
				//** prepare to stop + start
				toStop.Start(10.5f,Timer.Type.NORMAL);
				StartSimulation();
			}
			if(toStop.Update(-1.0f)){ //** after 10.5 seconds, stop the roller coaster
				//** prepare to stop + start
				toStart.Start(Random.Range(1.0f,4.0f),Timer.Type.NORMAL);
				StopSimulation();
			}
			
			// The first half-second fades out with an argument rising 0→1, and the second fades in
			// the same way. For example, t=0.25 calls FadeOut(0.5) and t=0.75 calls FadeIn(0.5).
			// Once t passes 1, ForceCrossfadeEnd runs once and the block stops.
			if(musicCrossfadeTimer<1.0f){
				if(musicCrossfadeTimer<0.5f){
					MusicManager.FadeOut(musicCrossfadeTimer*2.0f);
				}else{
					MusicManager.FadeIn((musicCrossfadeTimer-0.5f)*2.0f);
				}
				musicCrossfadeTimer+=Time.unscaledDeltaTime;
				if(musicCrossfadeTimer>1.0f){
					MusicManager.ForceCrossfadeEnd();
				}
			}
		}
	}

}
