/*
 * Holds the game-wide state that other scripts read through the static game instance: whether play
 * is paused, whether the pause menu is shown, and which level is loaded, where level 0 is the main
 * menu. Menu button and slider callbacks switch panel objects, pause flags, volumes and camera
 * sensitivity. Every scene change goes through LoadNewScene, which pauses, loads the scene by name
 * and starts a coroutine. That coroutine waits for the scene, resets the player, and unpauses only
 * inside a level.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

// This class handle all game settings.
public class GAME : MonoBehaviour
{
	public static GAME game;
	
	// the scene objects
	public GameObject oPlayer;
	public GameObject prefabLineRenderer;
	public GameObject oMenuMain;
	public GameObject oMenuPause;
	public GameObject oMenuOptions;
	public GameObject oMenuCreditsText;
	public List<GameObject> keepOnLevelChange;

	// scene settings
	public int currentLevel;
	public bool displayPauseMenu;
	/// <summary>
	/// Stays true until the first Update, which loads the main menu once and then clears it.
	/// </summary>
	private bool introActive = true;
	public bool isPaused = true;

	// sound settings
	private float volumeDefault = 0.5f;
	public float volumeFactorMusic = 1;
	public float volumeFactorSound = 1;


	void Awake() {
		// ensure this instance is unique
		InstanceUnicityCheck ();
		// initiate instance
		DontDestroyOnLoad(this.gameObject);
		// set up tracked objects
		foreach(GameObject tGameObject in keepOnLevelChange) {
			DontDestroyOnLoad (tGameObject);
		}
	}
	
	void Update() {
		if(introActive) {
			LoadNewScene("MainMenu");
			introActive = false;
		}
		UpdateCursor ();
	}
	
	private void UpdateCursor() {
		// Escape opens the pause menu only inside a level, and only when it is not already open.
		// While play runs, the cursor is locked again every frame.
		if(Input.GetKeyDown("escape") && !displayPauseMenu && currentLevel!=0)
			PauseGame ();
		if(!isPaused)
			Cursor.lockState = CursorLockMode.Locked;
	}
	

	
	// ensure this instance is unique
	private void InstanceUnicityCheck() {
		if(game==null) {
			DontDestroyOnLoad(this.gameObject);
			game = this;
		} else if(game!=this) {
			Debug.LogError("GAME:InstanceUnicityCheck: duplicate found, destroy.");
			Destroy(this.gameObject);
		}
	}

	private void PauseGame() {
		isPaused = true;
		displayPauseMenu = true;
		Cursor.lockState = CursorLockMode.None;
		Cursor.visible = true;
		oMenuPause.SetActive (true);
		oMenuCreditsText.SetActive (true);
	}
	
	public void OnMenuOptionsBack() {
		oMenuOptions.SetActive (false);
		// The options menu is reached from the pause menu inside a level or from the main menu at
		// level 0, so going back returns to whichever one applies.
		if(currentLevel > 0)
			oMenuPause.SetActive (true);
		else
			oMenuMain.SetActive (true);
	}
	
	public void OnMenuPauseResume() {
		oMenuPause.SetActive (false);
		isPaused = false;
		displayPauseMenu = false;
		Cursor.visible = false;
		oMenuCreditsText.SetActive (false);
	}
	
	public void OnMenuPauseOptions() {
		oMenuPause.SetActive (false);
		oMenuOptions.SetActive (true);
	}
	
	public void OnMenuPauseMain() {
		oMenuPause.SetActive (false);
		oMenuMain.SetActive (true);
		currentLevel = 0;
		oMenuCreditsText.SetActive (true);
		LoadNewScene ("MainMenu");
	}
	
	public void OnMenuMainOptions() {
		oMenuMain.SetActive (false);
		oMenuOptions.SetActive (true);
	}
	
	public void OnMenuMainStart() {
		oMenuMain.SetActive (false);
		isPaused = false;
		
		// load level_1
		LoadLevel (1);
	}
	
	public void OnMenuMainExit() {
		Application.Quit ();
	}
	
	public void MenuSliderMusic(float sliderValue) {
		// Example: a slider value of 0.5 gives a music factor of 1 and a music source volume of
		// 0.25.
		volumeFactorMusic = sliderValue*2;
		CameraHandler.cameraHandler.mainCamera.GetComponent<AudioSource> ().volume = volumeDefault * sliderValue;
	}
	
	public void MenuSliderSound(float sliderValue) {
		volumeFactorSound = sliderValue*2;
	}
	
	public void MenuSliderSensitivity(float sliderValue) {
		// Maps a 0..1 slider onto the camera's sensitivity range: with the default limits, 0.5
		// gives 0.5 × (5 − 1) + 1 = 3.
		float sensitivity = sliderValue*(CameraHandler.cameraHandler.mouseSensitivityMax-CameraHandler.cameraHandler.mouseSensitivityMin)+CameraHandler.cameraHandler.mouseSensitivityMin;
		CameraHandler.cameraHandler.mouseSensitivity = sensitivity;
	}
	
	private void LoadNewScene(string levelName) {
		isPaused = true;
		displayPauseMenu = false;
		
		// LoadScene finishes on a later frame, so the player reset waits in the coroutine rather
		// than running right after this call.
		SceneManager.LoadScene(levelName);
		StartCoroutine(WaitForLevelLoaded(levelName));
	}
	
	public void LoadLevel(int level) {
		currentLevel = level;
		oMenuCreditsText.SetActive (false);
		LoadNewScene ("Level_" + level);
	}
	
	IEnumerator WaitForLevelLoaded(string levelName) {
		Scene tScene = SceneManager.GetSceneByName (levelName);
		ushort nb = 0;
		// Checks every 0.15 seconds. After 41 waits, about 6 seconds, it logs an error and stops
		// without resetting the player or unpausing.
		while(!tScene.isLoaded) {
			if(nb > 40) {
				Debug.LogError("GAME:OnMenuMainStart: scene " + levelName + " couldn't be loaded");
				yield break;
			} else {
				Debug.LogWarning("GAME:OnMenuMainStart: scene " + levelName + " still loading...");
				yield return new WaitForSeconds(0.15f);
				nb ++;
			}
		}
		Debug.Log ("GAME:OnMenuMainStart: scene " + levelName + " loaded");
		PlayerHandler.playerHandler.ResetPlayerForNewScene ();
		// The main menu, level 0, stays paused so the player does not move there.
		if (currentLevel > 0)
			isPaused = false;
		Debug.Log ("GAME:OnMenuMainStart: player variables reset for new scene");
		yield return null;
	}


}
