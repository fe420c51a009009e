/*
 * Each test gets a fresh instance, whose constructor points Console at a new StringWriter and
 * boots, so everything the game logs from boot on can be counted with Count. Tests act through
 * Host.Command strings, as a player would, and read the outcome from the GAME, PlayerHandler and
 * CameraHandler statics, the active scene and the log; only Box and the movement test add objects
 * directly. The engine, Input and Console are static, so the assembly attribute turns off parallel
 * runs. At 0.02 s a frame, 50 frames are one second of game time.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// One test a feature of the game, then the rules the features rest on; each starts from the example's boot.
public class GameTests
{
	readonly StringWriter log = new StringWriter();

	public GameTests() {
		Console.SetOut(log);
		Host.Boot();
	}

	static GAME Game => GAME.game;
	static PlayerHandler Player => PlayerHandler.playerHandler;
	static CameraHandler Rig => CameraHandler.cameraHandler;
	static Vector3 Body => Player.transform.GetChild(0).position;
	static LineRenderer Trail => GameObject.Find("LinePlayerTrail").GetComponent<LineRenderer>();
	/// <summary>
	/// The point 9 from the origin toward the wall at that angle, one unit in front of its face at
	/// radius 10; Spot(180) is about (0, 0, -9).
	/// </summary>
	static Vector3 Spot(float angle) => Quaternion.Euler(0, angle, 0) * new Vector3(0, 0, 9);

	static void Run(params string[] commands) {
		foreach (string command in commands)
			Host.Command(command);
	}
	/// <summary>
	/// Ten frames on the main menu, start, then 80 frames, or 1.6 s, in Level_1.
	/// </summary>
	static void StartLevel() => Run("frames 10", "press start", "frames 80");
	/// <summary>
	/// The mouse command runs one frame with the turn, twenty frames pass, and the click runs one
	/// more.
	/// </summary>
	static void Attach(string mouse) => Run("mouse " + mouse, "frames 20", "click left");
	int Count(string text) => Regex.Matches(log.ToString(), Regex.Escape(text)).Count;
	static void Near(Vector3 expected, Vector3 actual, float tolerance = 0.1f) =>
		Assert.True(Vector3.Distance(expected, actual) < tolerance, expected + " != " + actual);
	static float Yaw => Rig.transform.eulerAngles.y;
	static void Box(Vector3 place, float size) {
		GameObject box = new GameObject("Box");
		box.AddComponent<BoxCollider>().size = new Vector3(size, size, size);
		box.transform.position = place;
	}
	// At 100 frames a second, a frame without a physics step and then one with it.
	static void OnAFrameWithoutPhysics(string command) {
		Time.deltaTime = 0.01f;
		Run(command, "frames 1");
		Time.deltaTime = Time.fixedDeltaTime;
	}

	[Fact]
	public void BootReachesTheMainMenu() {
		Run("frames 10");
		Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
		Assert.Equal(1, Count("player position reset for main menu"));
		Near(new Vector3(0, 2, 1), Player.transform.position, 0.001f);
		Assert.True(Game.isPaused && Game.oMenuMain.activeSelf && Game.oMenuCreditsText.activeSelf);
		Near(new Vector3(-2, 2.5f, -12), Rig.mainCamera.transform.localPosition, 0.001f);
		float yaw = Yaw;
		Run("frames 10");
		// The test expects a drift of -1.2 degrees over these 10 frames, 0.12 a frame.
		Assert.Equal(yaw - 1.2f, Yaw, 2);
	}

	[Fact]
	public void StartLoadsLevel1AndMovesThePlayerToItsStart() {
		Run("frames 10", "press start", "frames 10");
		Assert.Equal("Level_1", SceneManager.GetActiveScene().name);
		Assert.True(Game.currentLevel == 1 && !Game.isPaused && !Game.oMenuMain.activeSelf);
		Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
		Run("frames 100");
		Near(Spot(180), Body);
	}

	[Fact]
	public void OptionsSlidersAndBackToTheMainMenu() {
		// Each slider command runs a frame. The test expects music 0.2 to give a factor of 0.4 and
		// a camera volume of 0.1, sound 0.3 to give a factor of 0.6, and sensitivity 0 and 1 to
		// give 1 and 5.
		Run("press options", "slider music 0.2", "slider sound 0.3", "slider sensitivity 0");
		Assert.True(Game.oMenuOptions.activeSelf && !Game.oMenuMain.activeSelf);
		Assert.Equal(0.4f, Game.volumeFactorMusic, 4);
		Assert.Equal(0.1f, Rig.mainCamera.GetComponent<AudioSource>().volume, 4);
		Assert.Equal(0.6f, Game.volumeFactorSound, 4);
		Assert.Equal(1, Rig.mouseSensitivity);
		Run("slider sensitivity 1", "press back");
		Assert.Equal(5, Rig.mouseSensitivity);
		Assert.True(Game.oMenuMain.activeSelf && !Game.oMenuOptions.activeSelf);
	}

	[Fact]
	public void BackFromOptionsReturnsToThePauseMenuInALevel() {
		StartLevel();
		Run("key escape", "press options", "press back");
		Assert.True(Game.oMenuPause.activeSelf && !Game.oMenuMain.activeSelf && !Game.oMenuOptions.activeSelf);
	}

	[Fact]
	public void EscapePausesResumeAndMainMenu() {
		StartLevel();
		Run("key escape");
		Assert.True(Game.isPaused && Game.oMenuPause.activeSelf && Game.oMenuCreditsText.activeSelf);
		Assert.True(Cursor.lockState == CursorLockMode.None && Cursor.visible);
		Run("press resume");
		Assert.True(!Game.isPaused && !Game.oMenuPause.activeSelf && !Game.oMenuCreditsText.activeSelf && !Cursor.visible);
		Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
		Run("key escape", "press main", "frames 10");
		Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
		Assert.True(Game.currentLevel == 0 && Game.oMenuMain.activeSelf);
	}

	[Fact]
	public void EscapeIsIgnoredOnTheMainMenuAndWhilePaused() {
		Run("frames 10", "key escape");
		Assert.False(Game.oMenuPause.activeSelf);
		Run("press start", "frames 80", "key escape", "press options", "key escape");
		Assert.True(Game.oMenuOptions.activeSelf && !Game.oMenuPause.activeSelf);
	}

	[Fact]
	public void ExitQuits() {
		Run("press exit");
		Assert.False(Engine.running);
	}

	[Fact]
	public void CameraFollowsOrbitsAndZooms() {
		StartLevel();
		float yaw = Yaw;
		OnAFrameWithoutPhysics("mouse 5 0");
		Near(Body, Rig.transform.position, 0.001f);
		// 5 units of Mouse X in one frame turn the rig 15 degrees, 3 a unit.
		Assert.Equal(Mathf.Repeat(yaw + 15, 360), Yaw, 2);
		Run("mouse 55 0", "scroll -10", "frames 60");
		// Both expected offsets lie along (-0.2, 0.3, -1): 8 times it after zooming out and 0.6
		// times it after zooming in.
		Near(new Vector3(-1.6f, 2.4f, -8), Rig.mainCamera.transform.localPosition);
		Run("scroll 10", "frames 60");
		Near(new Vector3(-0.12f, 0.18f, -0.6f), Rig.mainCamera.transform.localPosition);
		Run("key escape", "mouse 5 0", "frames 1");
		// Expected: the 180 degrees turned so far, nothing from the paused mouse input, and -0.24,
		// twice the 0.12 a frame the main menu test expects.
		Assert.Equal(Mathf.Repeat(yaw + 180 - 0.24f, 360), Yaw, 2);
	}

	[Fact]
	public void PitchIsHeldWithinNinetyDegrees() {
		StartLevel();
		for (int i = 0; i < 10; i++)
			Run("mouse 0 -10");
		// Ten frames of Mouse Y -10 end at 90 degrees; twenty of +10 end at -90, which eulerAngles
		// reports as 270.
		Assert.Equal(90, Rig.transform.eulerAngles.x, 2);
		for (int i = 0; i < 20; i++)
			Run("mouse 0 10");
		Assert.Equal(270, Rig.transform.eulerAngles.x, 2);
	}

	[Fact]
	public void AWallBehindThePlayerPullsTheCameraIn() {
		StartLevel();
		Run("mouse 60 0", "frames 60");
		Assert.Equal(-3, Rig.mainCamera.transform.localPosition.z, 2);
		// A near box on the first offset's line and a farther one on the last's: the nearer holds.
		Vector3 camera = Rig.mainCamera.transform.position, pivot = Rig.transform.position;
		Vector3 near = Vector3.Lerp(camera, pivot + new Vector3(0.5f, 0, 0), 0.5f);
		Box(near, 0.1f);
		Box(Vector3.Lerp(camera, pivot + new Vector3(0, 0.5f, 0), 0.3f), 0.1f);
		Run("frames 1");
		// Expected z: -3 plus 0.2 for each unit the box lies inside 3.5 from the pivot; a box 1.5
		// from the pivot would give -3 + 0.2 * 2 = -2.6.
		float z = -3 + 0.2f * (3.5f - Vector3.Distance(near, pivot));
		Assert.InRange(Rig.mainCamera.transform.localPosition.z, z - 0.03f, z + 0.03f);
		Run("mouse -60 0", "frames 60");
		Assert.True(Rig.mainCamera.transform.localPosition.z > -1.5f);
	}

	[Fact]
	public void AimColoursTheTargetAndAClickAttaches() {
		StartLevel();
		Material cursor = Player.particleEffectCursorTarget.transform.GetChild(0).GetComponent<MeshRenderer>().material;
		Run("mouse 23 0", "frames 20");
		Assert.Equal(Color.red, cursor.color);
		Run("mouse 37 0", "frames 20");
		Assert.Equal(0.2f, cursor.color.r, 4);
		Run("mouse -33 0", "frames 20");
		Assert.Equal(Color.green, cursor.color);
		// The click goes in a frame without a physics step; the test expects the wall logged as
		// the second in the chain, a two-vertex trail and the first dot at the start spot.
		OnAFrameWithoutPhysics("click left");
		Assert.Equal(1, Count("wall added, count=2"));
		Assert.Equal(2, Trail.positionCount);
		Near(Spot(180), Player.arrayLineDots[0]);
		Run("frames 15");
		Assert.Null(GameObject.Find("LinePlayerAttach"));
		Run("frames 60");
		Near(Spot(135), Body);
		Assert.NotNull(GameObject.Find("LinePlayerAttach"));
		Assert.Equal(Color.white, GameObject.Find("LinePlayerAttach").GetComponent<LineRenderer>().startColor);
	}

	[Fact]
	public void AWallAlreadyInTheChainIsNotAddedAgain() {
		StartLevel();
		Attach("27 0");
		Run("frames 60", "click left", "frames 2");
		Assert.Equal(1, Count("wall added"));
	}

	[Fact]
	public void RightClickUndoesTheLastWallButNeverTheCheckpoint() {
		StartLevel();
		Run("click right");
		Assert.Equal(0, Count("Wall removed"));
		Attach("27 0");
		Run("frames 60", "click right", "frames 5");
		Assert.Equal(1, Count("Wall removed; count=1"));
		// The trail still has two vertices 5 frames after the undo and drops to one as the body
		// returns to the start spot.
		Assert.Equal(2, Trail.positionCount);
		Run("frames 100");
		Assert.Equal(1, Trail.positionCount);
		Near(Spot(180), Body);
	}

	[Fact]
	public void AnObstacleAcrossTheTrailCutsItBackToTheCheckpoint() {
		StartLevel();
		Attach("-21 0");
		Run("frames 30");
		Assert.Equal(1, Count("cut by Obstacle"));
		Assert.Equal(1, Trail.positionCount);
		Assert.True(Player.particleEffectCut.GetComponent<ParticleSystem>().isPlaying);
		Near(new Vector3(-3.9f, 0, -6.75f), Player.particleEffectCut.transform.position, 0.8f);
		Run("frames 60");
		Near(Spot(180), Body);
	}

	[Fact]
	public void ACutStopsTestingTheClearedTrail() {
		StartLevel();
		Attach("27 0");
		Run("frames 60");
		Attach("-15 0");
		Run("frames 60");
		// One box across each leg of the chain of start, Wall1 and Wall2; only one cut is
		// expected, on the first leg.
		foreach (Vector3 place in new[] { (Spot(180) + Spot(135)) * 0.5f, (Spot(135) + Spot(90)) * 0.5f })
			Box(place, 1);
		Run("frames 1");
		Assert.Equal(1, Count("cut by Box"));
		Near((Spot(180) + Spot(135)) * 0.5f, Player.particleEffectCut.transform.position, 0.8f);
	}

	[Fact]
	public void ACheckpointClearsTheChain() {
		StartLevel();
		Attach("9 0");
		Run("frames 80");
		Assert.Equal(1, Count("checkpoint changed for Checkpoint, count=1"));
		Assert.Equal(1, Trail.positionCount);
	}

	[Fact]
	public void TheEndLoadsTheNextLevel() {
		StartLevel();
		Attach("-15 0");
		Run("frames 80");
		Assert.Equal(1, Count("preparing to start level 2"));
		Assert.Equal("Level_2", SceneManager.GetActiveScene().name);
		Assert.Equal(2, Game.currentLevel);
	}

	[Fact]
	public void ALevelThatDoesNotExistIsGivenUp() {
		StartLevel();
		Attach("-15 0");
		Run("frames 150", "mouse 15 0", "frames 60", "click left", "frames 80");
		Assert.Equal(1, Count("preparing to start level 3"));
		Run("frames 300");
		// The newline limits the match to lines that end with these words;
		// SceneManager.LoadScene's own error for an unregistered scene goes on with ", it isn't
		// registered" and is never counted.
		Assert.Equal(0, Count("couldn't be loaded\n"));
		Run("frames 100");
		Assert.Equal(1, Count("scene Level_3 couldn't be loaded\n"));
		Assert.True(Game.isPaused && Game.currentLevel == 3);
	}

	[Fact]
	public void ALineLongerThanSixtyIsUndone() {
		StartLevel();
		Attach("-29.5 0");
		Run("frames 60");
		Assert.Equal(1, Count("Wall removed; count=1"));
		Assert.True(Player.particleEffectTooShort.GetComponent<ParticleSystem>().isPlaying);
	}

	[Fact]
	public void TheTrailTurnsRedAndNarrowsAsItLengthens() {
		StartLevel();
		// The trail's end starts 0.27 wide. Three frames into the long attach only the end has
		// gained red and lost width; 18 frames later the start has gained red too and the end is
		// under 0.16.
		Assert.Equal(0.27f, Trail.endWidth, 4);
		Attach("-29.5 0");
		Run("frames 3");
		Assert.True(Trail.startColor.r < 0.1f && Trail.endColor.r > 0.1f && Trail.endColor.g > 0.71f);
		Assert.True(Trail.endWidth < 0.27f);
		Run("frames 18");
		Assert.True(Trail.startColor.r > 0.1f && Trail.endColor.g < 0.71f && Trail.endWidth < 0.16f);
	}

	[Fact]
	public void WallsMoveAndSpinButStandStillWhilePaused() {
		StartLevel();
		Transform moving = GameObject.Find("MovingWall").transform, spinning = GameObject.Find("SpinningWall").transform;
		float y = moving.position.y, roll = spinning.localEulerAngles.z;
		Run("frames 5");
		// 5 frames are 0.1 s: the expected rise of 0.15 is 1.5 units a second, and the roll of 3
		// degrees is 30 a second, the z of the wall's rotationSpeedFactor.
		Assert.Equal(y + 0.15f, moving.position.y, 3);
		Assert.Equal(roll + 3, spinning.localEulerAngles.z, 2);
		Run("key escape");
		y = moving.position.y;
		Run("frames 10");
		Assert.Equal(y, moving.position.y);
	}

	[Fact]
	public void MovementGoesBackAndForthOrSnapsBackAndWithNothingSetIsRemoved() {
		StartLevel();
		WallMovementSettings[] movements = new WallMovementSettings[3];
		for (int i = 0; i < 3; i++) {
			movements[i] = new GameObject("Mover").AddComponent<WallMovementSettings>();
			movements[i].isMoving = i < 2;
			movements[i].loopBack = i == 0;
			movements[i].localDestination = new Vector3(0, 2, 0);
			movements[i].movementTimeOffset = -Time.time;
		}
		// 75 frames are 1.5 s. With localDestination y 2, the movers are expected at y 1 with
		// loopBack and at y 1.5 without, and the third, with isMoving and loopBack false, is
		// expected to lose its component.
		Run("frames 75");
		Assert.Equal(1, movements[0].transform.position.y, 2);
		Assert.Equal(1.5f, movements[1].transform.position.y, 2);
		Assert.Null(movements[2].GetComponent<WallMovementSettings>());
	}

	[Fact]
	public void ATrailDotOnAnAnimatedWallFollowsIt() {
		StartLevel();
		Run("frames 70");
		Attach("0 0");
		Run("frames 80");
		Attach("44 -2");
		float y = Player.arrayLineDots[1].y;
		Run("frames 10");
		Assert.NotEqual(y, Player.arrayLineDots[1].y);
		// Vector3.back is (0, 0, -1), so the expected dot is one unit from the MovingWall's
		// position toward the origin, following it as it moves.
		Near(GameObject.Find("MovingWall").transform.position + Vector3.back, Player.arrayLineDots[1]);
	}
}
