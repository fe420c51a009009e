/*
 * Boot empties the engine, registers a builder for each of the three scene names, then creates the
 * player, camera rig, menus, effects and GAME object and fills the fields of the GAME,
 * PlayerHandler and CameraHandler components before one frame runs them. Objects made with kept
 * set also go into a list handed to GAME as keepOnLevelChange. Command turns one typed line into
 * either the next frame's input, placed in Input's axes and sets, or a menu callback. For those
 * commands it then runs exactly one frame, which reads that input and clears it at its end. Main
 * prints Help and feeds lines to Command until input ends or the engine stops running.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.SceneManagement;

// Plays the engine's and editor's part: creates the boot scene's objects, builds the scenes in code,
// runs the frame loop and takes a player's input as typed commands, one frame a command.
public static class Host
{
	/// <summary>
	/// Printed at start and for a blank line, an unknown first word, a missing argument or a number
	/// that doesn't parse; words are lower-cased first, so case doesn't matter.
	/// </summary>
	const string Help = "commands: frames N, mouse DX DY, scroll D, click left|right, key escape, press start|options|exit|resume|main|back, slider music|sound|sensitivity V, show";
	static List<GameObject> keep;

	static void Main() {
		Boot();
		Console.WriteLine(Help);
		string line;
		while (Engine.running && (line = Console.ReadLine()) != null)
			Command(line);
	}

	// The boot scene, with the fields set as the editor would; its first frame runs.
	public static void Boot() {
		// Reset also empties SceneManager.builders, so the scenes must be registered after it.
		Engine.Reset();
		// Wall looks this name up with LayerMask.NameToLayer, so its walls go on layer 8; without
		// it the lookup would give -1.
		LayerMask.layerNames[8] = "Walls";
		// A builder runs at the start of the frame after LoadScene names its scene, once every
		// object not marked by DontDestroyOnLoad, itself or through a parent, has been destroyed.
		SceneManager.builders["MainMenu"] = () => Wall("CheckpointStart", 180);
		SceneManager.builders["Level_1"] = Level1;
		SceneManager.builders["Level_2"] = () => {
			Wall("CheckpointStart", 180);
			Wall("End", 0).tag = "End";
		};
		// Must exist before the first New call with kept set, which adds to it.
		keep = new List<GameObject>();

		GAME game = New("GAME", null).AddComponent<GAME>();
		GameObject player = New("Player", null);
		game.oPlayer = player;
		game.prefabLineRenderer = New("PrefabLineRenderer", null, true);
		game.prefabLineRenderer.AddComponent<LineRenderer>();
		game.oMenuMain = New("MenuMain", null, true);
		game.oMenuPause = New("MenuPause", null, true);
		game.oMenuOptions = New("MenuOptions", null, true);
		game.oMenuCreditsText = New("MenuCreditsText", null, true);
		game.oMenuPause.SetActive(false);
		game.oMenuOptions.SetActive(false);
		game.keepOnLevelChange = keep;

		PlayerHandler handler = player.AddComponent<PlayerHandler>();
		// Body is the player's first child, and Show and the tests read it as GetChild(0);
		// parenting first and then setting localPosition puts it one unit along the player's
		// negative z.
		New("Body", player).transform.localPosition = new Vector3(0, 0, -1);
		handler.startingWall = Wall("StartingWall", 180);
		handler.particleEffectPlayer = Effect("EffectPlayer");
		handler.particleEffectCut = Effect("EffectCut");
		handler.particleEffectTooShort = Effect("EffectTooShort");
		handler.particleEffectCursorTarget = New("EffectCursorTarget", null, true);
		New("CursorMesh", handler.particleEffectCursorTarget).AddComponent<MeshRenderer>();
		handler.particleEffectTargetWall = New("EffectTargetWall", null, true);
		handler.currentWallCameraCollider = New("WallCameraCollider", null, true);
		handler.currentWallCameraCollider.AddComponent<BoxCollider>().size = new Vector3(0.5f, 0.5f, 0.1f);

		GameObject rig = New("CameraRig", null);
		CameraHandler cameraHandler = rig.AddComponent<CameraHandler>();
		GameObject camera = New("Main Camera", rig);
		camera.tag = "MainCamera";
		camera.AddComponent<Camera>();
		camera.AddComponent<AudioSource>().volume = 0.5f;
		New("CameraPoint", camera);
		cameraHandler.backgroundSphere = New("BackgroundSphere", null, true);
		// Every behaviour added above gets Awake and then Start in this one frame, before any
		// Update.
		Engine.Frame();
	}

	// Walls on a ring of radius 10, their faces turned inward; a player hangs one unit out from a face.
	static void Level1() {
		Wall("CheckpointStart", 180);
		Wall("Wall1", 135);
		Wall("Wall2", 90);
		Wall("Wall3", 240);
		Wall("Checkpoint", 45).tag = "Checkpoint";
		Wall("End", 270).tag = "End";
		GameObject moving = Wall("MovingWall", 0);
		moving.tag = "AnimatedWall";
		WallMovementSettings movement = moving.AddComponent<WallMovementSettings>();
		movement.isMoving = true;
		movement.localDestination = new Vector3(0, 3, 0);
		movement.movementTime = 4;
		movement = Wall("SpinningWall", 315).AddComponent<WallMovementSettings>();
		movement.isRotating = true;
		movement.rotationSpeedFactor = new Vector3(0, 0, 30);
		// Too far for a line of 60, seen to the west from CheckpointStart.
		GameObject far = Wall("FarWall", 270);
		// Set after Wall has placed it: from the start spot (0, 0, -9), the face at x = -66 is 66
		// away, and the collider is enlarged to 6 by 6.
		far.transform.position = new Vector3(-66, 0, -9);
		far.GetComponent<BoxCollider>().size = new Vector3(6, 6, 0.2f);
		// On the Default layer, across the trail from CheckpointStart to Wall3.
		GameObject obstacle = New("Obstacle", null);
		obstacle.AddComponent<BoxCollider>().size = new Vector3(1, 3, 1);
		// This is the midpoint of (0, 0, -9) and Wall3's spot at angle 240, about (-7.79, 0,
		// -4.5). On layer 0 it is hit by Physics.Linecast, which masks out only layer 2, but not
		// by a raycast limited to layer 8.
		obstacle.transform.position = new Vector3(-3.9f, 0, -6.75f);
	}

	/// <summary>
	/// The parent is set while the object is still at the origin, and the parent setter keeps the
	/// world pose, so a caller sets localPosition afterwards where it matters.
	/// </summary>
	static GameObject New(string name, GameObject parent, bool kept = false) {
		GameObject o = new GameObject(name);
		if (parent != null)
			o.transform.parent = parent.transform;
		if (kept)
			keep.Add(o);
		return o;
	}

	static GameObject Effect(string name) {
		GameObject o = New(name, null, true);
		o.AddComponent<ParticleSystem>();
		return o;
	}

	static GameObject Wall(string name, float angle) {
		GameObject wall = New(name, null);
		wall.layer = LayerMask.NameToLayer("Walls");
		wall.transform.rotation = Quaternion.Euler(0, angle, 0);
		// Example: angle 90 gives rotation times (0, 0, 10) = (10, 0, 0), so a level's walls stand
		// on a circle of radius 10 around the origin.
		wall.transform.position = wall.transform.rotation * new Vector3(0, 0, 10);
		BoxCollider box = wall.AddComponent<BoxCollider>();
		box.size = new Vector3(3, 3, 0.2f);
		// The face is at the wall's position.
		box.center = new Vector3(0, 0, 0.1f);
		return wall;
	}

	// One typed command: the input of one frame, which then runs.
	public static void Command(string line) {
		// A blank line leaves w empty, so w[0] throws IndexOutOfRangeException and the catch below
		// prints Help.
		string[] w = line.Trim().ToLowerInvariant().Split(' ', StringSplitOptions.RemoveEmptyEntries);
		GAME game = GAME.game;
		try {
			switch (w[0]) {
			case "frames":
				// Runs N frames and returns without the extra frame at the end; an N of zero or
				// less runs none, and a quit stops the loop early.
				for (int i = int.Parse(w[1]); i > 0 && Engine.running; i--)
					Engine.Frame();
				return;
			case "mouse":
				// Axes, keys and buttons set here last for one frame only, because Engine.Frame
				// clears Input when it ends.
				Input.axes["Mouse X"] = Number(w[1]);
				Input.axes["Mouse Y"] = Number(w[2]);
				break;
			case "scroll":
				Input.axes["Mouse ScrollWheel"] = Number(w[1]);
				break;
			case "click":
				Input.mouseButtonsDown.Add(w[1] == "right" ? 1 : 0);
				break;
			case "key":
				Input.keysDown.Add(w[1]);
				break;
			case "press":
				if (!Press(game, w[1])) {
					Console.WriteLine("no button " + w[1] + " on the menus shown");
					return;
				}
				break;
			case "slider":
				if (!game.oMenuOptions.activeSelf) {
					Console.WriteLine("the options menu isn't shown");
					return;
				}
				// Any name other than music or sound picks the sensitivity slider.
				Action<float> slider = w[1] == "music" ? game.MenuSliderMusic : w[1] == "sound" ? game.MenuSliderSound : game.MenuSliderSensitivity;
				slider(Number(w[2]));
				break;
			case "show":
				Show(game);
				return;
			default:
				Console.WriteLine(Help);
				return;
			}
		} catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException) {
			Console.WriteLine(Help);
			return;
		}
		// Every input or menu command that gets this far runs this one frame, so its input is read
		// by exactly one Update.
		Engine.Frame();
	}

	static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

	// A button works only while its menu is shown, and calls what its Unity button would.
	static bool Press(GAME game, string button) {
		var buttons = new (GameObject menu, string name, Action onClick)[] {
			(game.oMenuMain, "start", game.OnMenuMainStart), (game.oMenuMain, "options", game.OnMenuMainOptions),
			(game.oMenuMain, "exit", game.OnMenuMainExit), (game.oMenuPause, "resume", game.OnMenuPauseResume),
			(game.oMenuPause, "options", game.OnMenuPauseOptions), (game.oMenuPause, "main", game.OnMenuPauseMain),
			(game.oMenuOptions, "back", game.OnMenuOptionsBack) };
		foreach (var b in buttons)
			if (b.name == button && b.menu.activeSelf) {
				b.onClick();
				return true;
			}
		return false;
	}

	static void Show(GAME game) {
		PlayerHandler player = PlayerHandler.playerHandler;
		CameraHandler cameraHandler = CameraHandler.cameraHandler;
		string menus = "";
		foreach (GameObject menu in new[] { game.oMenuMain, game.oMenuPause, game.oMenuOptions, game.oMenuCreditsText })
			menus += menu.activeSelf ? " " + menu.name : "";
		LineRenderer trail = GameObject.Find("LinePlayerTrail").GetComponent<LineRenderer>();
		Console.WriteLine("scene " + SceneManager.GetActiveScene().name + ", level " + game.currentLevel + (game.isPaused ? ", paused" : ", playing") + "; menus shown:" + menus);
		Console.WriteLine("cursor " + Cursor.lockState + (Cursor.visible ? ", visible" : ", hidden") + "; player body at " + player.transform.GetChild(0).position);
		Console.WriteLine("camera pivot angles " + cameraHandler.transform.eulerAngles + ", camera offset " + cameraHandler.mainCamera.transform.localPosition);
		Console.WriteLine("cursor target " + player.particleEffectCursorTarget.transform.GetChild(0).GetComponent<MeshRenderer>().material.color + " at " + player.particleEffectCursorTarget.transform.position);
		Console.WriteLine("trail " + trail.positionCount + " vertices, colours " + trail.startColor + " to " + trail.endColor + ", widths " + trail.startWidth.ToString("F3") + " to " + trail.endWidth.ToString("F3") + "; attach line " + (GameObject.Find("LinePlayerAttach") != null ? "shown" : "hidden"));
		Console.WriteLine("music volume " + cameraHandler.mainCamera.GetComponent<AudioSource>().volume + ", mouse sensitivity " + cameraHandler.mouseSensitivity);
	}
}
