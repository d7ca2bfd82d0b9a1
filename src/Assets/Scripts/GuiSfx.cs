/*
 * Loads the game's interface and level sound clips from Resources once and plays them through
 * static methods. Awake fills every clip field before it publishes the component as
 * staticInstance. Every static method reads staticInstance, so none may be called before this
 * component's Awake has run. The build and star sounds are arrays of variants, and a caller can
 * pick one by index or get a random one.
 */
using UnityEngine;

public class GuiSfx : MonoBehaviour {
	
	public static GuiSfx staticInstance;
	
	AudioClip buttonSFX;
	AudioClip[] buildRailSFX;
	AudioClip[] buildSpecialSFX;
	AudioClip deleteRailSFX;
	AudioClip errorSFX;
	AudioClip flipSFX;
	AudioClip[] starCollectedSFX;
	AudioClip lastStarCollectedSFX;
	
	AudioClip buttonCartStartSfx;
	AudioClip hintOnScreenSfx;
	
	AudioClip unlockContinent;
	AudioClip unlockLevel;
	
	AudioClip levelLoseSFX;
	AudioClip levelWinSFX;
	AudioClip levelPerfectSFX;
	
	void Awake(){
		GetSfxResources();
		
		staticInstance=this;
	}
	
	/// <summary>
	/// Every clip is loaded from the Resources folder under Audio/SFX/, so the names below are
	/// asset file names without extensions.
	/// </summary>
	void GetSfxResources(){
		string rootPath="Audio/SFX/";
		
		buttonSFX=Resources.Load<AudioClip>(rootPath+"Button");
		
		deleteRailSFX=Resources.Load<AudioClip>(rootPath+"cancel");
		
		errorSFX=Resources.Load<AudioClip>(rootPath+"Error");
		
		flipSFX=Resources.Load<AudioClip>(rootPath+"Flip");
		
		int count=2;
		buildRailSFX=new AudioClip[count];
		buildSpecialSFX=new AudioClip[count];
		for(int i=0;i<count;i++){
			// D2 pads the one-based number to two digits, so i=0 loads Build_Rail_01 and
			// Build_Special_01, and i=1 loads the 02 files.
			buildRailSFX[i]=Resources.Load<AudioClip>(rootPath+"Build_Rail_"+(i+1).ToString("D2"));
			buildSpecialSFX[i]=Resources.Load<AudioClip>(rootPath+"Build_Special_"+(i+1).ToString("D2"));
		}
		
		count=3;
		starCollectedSFX=new AudioClip[count];
		for(int i=0;i<count;i++){
			// With count=3 this loads Star_collected_01 to Star_collected_03 into indices 0 to 2.
			starCollectedSFX[i]=Resources.Load<AudioClip>(rootPath+"Star_collected_"+(i+1).ToString("D2"));
		}
		
		lastStarCollectedSFX=Resources.Load<AudioClip>(rootPath+"Star_Perfect");
		
		buttonCartStartSfx=Resources.Load<AudioClip>(rootPath+"Button_Cart");
		
		levelLoseSFX=Resources.Load<AudioClip>(rootPath+"Jingle_Lose");
		levelWinSFX=Resources.Load<AudioClip>(rootPath+"Jingle_Win");
		levelPerfectSFX=Resources.Load<AudioClip>(rootPath+"Jingle_Perfect");
		
		hintOnScreenSfx=Resources.Load<AudioClip>(rootPath+"Hint_on_screen");
		
		unlockLevel=Resources.Load<AudioClip>(rootPath+"Unlock_Level");
		unlockContinent=Resources.Load<AudioClip>(rootPath+"Unlock_Continent");
	}
	
	/// <summary>
	/// Calls LoadAudioData on each listed clip so its sample data is loaded before it is first
	/// played. The loop bound of 2 matches the size of the two build arrays.
	/// </summary>
	void ForcePreloadSfx(){
		buttonSFX.LoadAudioData();
		
		deleteRailSFX.LoadAudioData();
		
		errorSFX.LoadAudioData();
		
		flipSFX.LoadAudioData();
		
		buttonCartStartSfx.LoadAudioData();
		
		levelLoseSFX.LoadAudioData();
		levelWinSFX.LoadAudioData();
		levelPerfectSFX.LoadAudioData();
		
		for(int i=0;i<2;i++){
			buildRailSFX[i].LoadAudioData();
			buildSpecialSFX[i].LoadAudioData();
		}
		
		hintOnScreenSfx.LoadAudioData();
		unlockLevel.LoadAudioData();
		unlockContinent.LoadAudioData();
	}
	

	/// <summary>
	/// Each play method passes its clip to AudioManager.Play with the same 1.0f and false
	/// arguments.
	/// </summary>
	public static void PlayButtonSfx(){
		AudioManager.Play(staticInstance.buttonSFX,1.0f,false);
	}
	
	public static void PlayDeleteRailSfx(){
		AudioManager.Play(staticInstance.deleteRailSFX,1.0f,false);
	}
	
	public static void PlayErrorSfx(){
		AudioManager.Play(staticInstance.errorSFX,1.0f,false);
	}
	
	public static void PlayFlipSfx(){
		AudioManager.Play(staticInstance.flipSFX,1.0f,false);
	}
	
	public static void PlayButtonCartSfx(){
		AudioManager.Play(staticInstance.buttonCartStartSfx,1.0f,false);
	}

	public static void PlayLevelLoseSfx(){
		AudioManager.Play(staticInstance.levelLoseSFX,1.0f,false);
	}
	
	public static void PlayLevelWinSfx(){
		AudioManager.Play(staticInstance.levelWinSFX,1.0f,false);
	}
	
	public static void PlayLevelPerfectSfx(){
		AudioManager.Play(staticInstance.levelPerfectSFX,1.0f,false);
	}
	
	public static void PlayUnlockLevel(){
		AudioManager.Play(staticInstance.unlockLevel,1.0f,false);
	}
	
	public static void PlayUnlockContinent(){
		AudioManager.Play(staticInstance.unlockContinent,1.0f,false);
	}
	
	public static void PlayHintOnScreen(){
		AudioManager.Play(staticInstance.hintOnScreenSfx,1.0f,false);
	}
	
	public static void PlayLastStarCollectedSfx(){
		AudioManager.Play(staticInstance.lastStarCollectedSFX,1.0f,false);
	}
	
	/// <summary>
	/// A negative variant picks a random index. The int Random.Range excludes its upper bound, so
	/// with 3 clips it gives 0, 1 or 2. A variant of 0 or more is used as it is, and it must be
	/// below 3 or the index is out of range.
	/// </summary>
	public static void PlayStarCollectedSfx(int variant=-1){
		int trueVar=variant;
		if(trueVar<0)
			trueVar=Random.Range(0,staticInstance.starCollectedSFX.Length);
		
		AudioManager.Play(staticInstance.starCollectedSFX[trueVar],1.0f,false);
	}
	
	/// <summary>
	/// Same selection as the star sound, over the 2 rail variants: a random index gives 0 or 1.
	/// </summary>
	public static void PlayBuildRailSfx(int variant=-1){
		
		int trueVar=variant;
		if(trueVar<0)
			trueVar=Random.Range(0,staticInstance.buildRailSFX.Length);
		
		AudioManager.Play(staticInstance.buildRailSFX[trueVar],1.0f,false);
	}
	
	/// <summary>
	/// Same selection over the 2 special build variants.
	/// </summary>
	public static void PlayBuildSpecialSfx(int variant=-1){
		int trueVar=variant;
		if(trueVar<0)
			trueVar=Random.Range(0,staticInstance.buildSpecialSFX.Length);
		
		AudioManager.Play(staticInstance.buildSpecialSFX[trueVar],1.0f,false);
	}
}
