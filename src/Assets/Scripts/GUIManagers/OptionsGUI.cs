/*
 * Drives the options panel. Opening it pauses play when a GameGUI is attached, syncs the two audio
 * toggles to the managers' flags and pauses sound effects. Closing it reverses those steps and
 * saves the player's game. The static OPEN flag mirrors whether the panel is showing, and
 * OnDestroy clears it as well. The other buttons restart the level, return to the world map, open
 * the credits popup, or ask for confirmation before wiping progress through
 * ResetGameProgressCallback.
 */
using UnityEngine;
using UnityEngine.UI;
using Rollercoaster;

public class OptionsGUI : MonoBehaviour
{
	/// <summary>
	/// Static, so other code can read it without a reference to the panel. It is cleared in
	/// OnDestroy so it doesn't stay true once the panel is gone.
	/// </summary>
	public static bool OPEN = false;

	public Animator anim;
	public GameGUI gui;
	public ConfirmationPopupGUI popup;
	public ConfirmationPopupGUI credits;
	public StateWorldMap map;

	public Toggle sfxToggle;
	public Toggle musicToggle;

	public RCElementsScrollView scrollView;

	private void OnDestroy()
	{
		OPEN = false;
	}

	public void OpenOptions()
	{
		OPEN = true;
		gameObject.SetActive(true);
		anim.Play("Open");

		// With no GameGUI attached, the editing mode and Time.timeScale are left untouched.
		// Otherwise gameplay is frozen at time scale 0 until CloseOptions sets it back to 1.
		if (gui != null)
		{
			gui.SetEditingMode(GameGUI.EditingMode.INACTIVE);
			Time.timeScale = 0f;
		}

		sfxToggle.isOn = AudioManager.sfxActive;
		musicToggle.isOn = MusicManager.musicActive;

		AudioManager.PauseSfx(true);
	}

	public void CloseOptions()
	{
		OPEN = false;
		GuiSfx.PlayButtonSfx();
		if (gui != null)
		{
			gui.SetEditingMode(GameGUI.EditingMode.CAMERA_DRAG);
			Time.timeScale = 1f;
		}

		anim.Play("Close");

		Player.instance.saveGame.Save();

		AudioManager.PauseSfx(false);
	}

	public void ToggleMusic()
	{
		MusicManager.SetMusicActive(musicToggle.isOn);
		GuiSfx.PlayButtonSfx();
	}

	public void ToggleSfx()
	{
		AudioManager.SetSfxActive(sfxToggle.isOn);
		GuiSfx.PlayButtonSfx();
	}

	public void ResetLevelButton()
	{
		// Sound effects are unpaused before the restart. CloseOptions below then restores the time
		// scale and saves, and the scroll view is refreshed last with the current level's budget.
		AudioManager.PauseSfx(false);
		gui.stateGame.RestartLevel();
		gui.StopRunButton();

		this.CloseOptions();

		scrollView.UpdatePieceForBudget(gui.currentLevel.budget);
	}

	public void QuitToMapButton()
	{
		MusicManager.PlayMainMenuMusic(true);
		AudioManager.PauseSfx(false);
		AudioManager.StopAll();
		GuiSfx.PlayButtonSfx();

		TALRORA_StatesManager.instance.StartTransition("GameToWorldMap");
		// The panel may have set the time scale to 0, and it isn't closed on this path, so the
		// scale is restored here.
		Time.timeScale = 1f;

		TutorialSystem.GetTutorialSystem().RemoveCurrentTutorials();
	}

	public void RestoreIAPs()
    {
		GuiSfx.PlayButtonSfx();
	}

	public void ResetGameProgress()
	{
		GuiSfx.PlayButtonSfx();
		popup.OpenPopup("RCCE.Options.ResetGameConfirm", true, ResetGameProgressCallback);
	}

	public void OpenCredits()
	{
		GuiSfx.PlayButtonSfx();
		// The credits popup gets ReOpenOptionsCallback, so dismissing it brings back the options
		// panel that CloseOptions hides next.
		credits.OpenPopup("", true, ReOpenOptionsCallback);
		this.CloseOptions();
	}

	public void ReOpenOptionsCallback()
	{
		this.OpenOptions();
	}

	public void OpenDaltavikLink()
	{
		GuiSfx.PlayButtonSfx();
		Application.OpenURL("http://www.publisher.example");
	}

	public void OpenTeldevioLink()
	{
		GuiSfx.PlayButtonSfx();
		Application.OpenURL("http://www.studio.example");
	}

	private void ResetGameProgressCallback()
	{
		TutorialSystem.GetTutorialSystem().ResetTutorial();

		Player.instance.Initialize();
		Player.instance.saveGame.Save();

		if (map != null)
		{
			DraggableMap draggable = map.dragMap;
			if (draggable != null)
			{
				// Only x is reset, which scrolls the world map back to its start while y and z are
				// kept.
				Vector3 mapPosition = draggable.map.transform.position;
				mapPosition.x = 0f;
				draggable.map.transform.position = mapPosition;
			}

			map.UpdateLevelAvailability();
		}

		// Leaves for the main menu only when the state manager's current index is 3 or 7.
		if (TALRORA_StatesManager.instance.currentStateIndex == 3 || TALRORA_StatesManager.instance.currentStateIndex == 7)
		{
			TALRORA_StatesManager.instance.StartTransition("WorldMapToMainMenu");
		}
	}
}
