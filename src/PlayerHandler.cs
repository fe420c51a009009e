using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Persistent player: walks a chain of walls from the current checkpoint, drawing the trail.
/// </summary>
public class PlayerHandler : MonoBehaviour
{
	public static PlayerHandler playerHandler;
	
	// Player current state
	private GameObject targetWall; // wall currently pointed at
	public GameObject startingWall; // set in editor
	private GameObject currentCheckpoint; // current checkpoint position/rotation/distance

	// References
	private LineTrailRenderer playerLine; // creates the line
	private LineTrailRenderer playerAttachLine; // creates the small line
	public GameObject testHit; // useless ?
	public GameObject testDestination; // useless ?
	public GameObject particleEffectPlayer; // the body of the player
	public GameObject particleEffectCut; // hitting a wall
	public GameObject particleEffectTooShort; // reaching max distance
	public GameObject particleEffectCursorTarget; // itersection with wall
	public GameObject particleEffectTargetWall; // current pointed wall
	public GameObject currentWallCameraCollider; // collider used by the camera to avoid clipping
	/// <summary>
	/// Set after a right click; the next near approach then drops the trailing dot.
	/// </summary>
	private bool isReturningToPreviousDot; // to avoid infinite loop when going back to previous dot
	private bool isLeftClicked, isRightClicked; // clicks since the last physics step
	
	// To find targets (walls)
	private LayerMask lmWalls;
	/// <summary>
	/// listWalls[0] is always the checkpoint; the last entry is the wall the player moves toward.
	/// The trail has one dot fewer than the list.
	/// </summary>
	private List<GameObject> listWalls = new List<GameObject>();
	
	// Line distance
	private float distanceCurrent;
	private float distanceMax = 60;
	
	// Line max dot size is half of this value
	public Vector3[] arrayLineDots = new Vector3[50];
	
	void Awake() {
		/* Check if initiated */
		InstanceUnicityCheck ();
		DontDestroyOnLoad (this.gameObject);
		// Bit mask with only the Walls layer set, so aiming ignores everything else.
		lmWalls = (1 << LayerMask.NameToLayer ("Walls"));
	}
	
	void Start() {
		listWalls.Add (startingWall);
		playerLine = CreateLineTrailRenderer (LineType.PlayerTrail);
		playerAttachLine = CreateLineTrailRenderer (LineType.PlayerAttach);
		currentCheckpoint = startingWall;
	}
	
	/* Creates and initialize a line */
	private LineTrailRenderer CreateLineTrailRenderer(LineType lineType) {
		GameObject newLine = Instantiate(GAME.game.prefabLineRenderer, transform.GetChild(0).position, Quaternion.identity) as GameObject;
		newLine.name = "Line" + lineType;
		float maxDist;
		if(lineType == LineType.PlayerTrail)
			maxDist = distanceMax;
		else
			maxDist = 1.5f;

		// Lines persist with the player; recreating them would lose the references held here.
		DontDestroyOnLoad (newLine);

		return new LineTrailRenderer (newLine, lineType, maxDist);
	}
	
	/* A click lasts one frame, which may run no physics step: keep it for the next step */
	void Update() {
		if(!GAME.game.isPaused) {
			isLeftClicked |= Input.GetMouseButtonDown(0);
			isRightClicked |= Input.GetMouseButtonDown(1);
		}
	}
	
	/* Check for transform and line updates for player and attach */
	public void FixedUpdate() {
		if(!GAME.game.isPaused) {
			TestForCuts();
			UpdatePosition();
			UpdateLineRenderer();
			TestForCheckpointProximity();
			UpdateDistance();
		}
		// Colors and effects refresh even while paused, so menus show the live line.
		playerLine.UpdateLineColor(distanceMax, distanceCurrent);
		playerAttachLine.UpdateLineColor (distanceMax, distanceCurrent);
		UpdateParticleEffect();
		UpdateWallCameraCollider ();
		isLeftClicked = isRightClicked = false;
	}
	
	private void UpdatePosition() {
		/* Update player position, get wall target */
		RaycastHit hit;
		// Aims straight through the screen centre, where the locked cursor sits.
		Ray cameraRay = Camera.main.ScreenPointToRay(new Vector3(Screen.width * 0.5F, Screen.height * 0.5F, 0.5F));
		if (Physics.Raycast (cameraRay, out hit, 150f, lmWalls)) {
			targetWall = hit.collider.gameObject;
			if(!IsAlreadyInWallList(targetWall)) {
				
				/* Create line dot on click if target is not already in the list & on last hit position */
				if(isLeftClicked) {
					// The dot goes on the wall being left, not the new target.
					playerLine.AddDot(listWalls[listWalls.Count-1]);
					listWalls.Add(targetWall);
					Debug.Log ("PlayerHandler:UpdatePosition: wall added, count=" + listWalls.Count);
				}
				particleEffectTargetWall.SetActive(true);
				particleEffectTargetWall.transform.position = targetWall.transform.position;
				particleEffectTargetWall.transform.eulerAngles = targetWall.transform.eulerAngles;
				particleEffectCursorTarget.transform.GetChild(0).GetComponent<MeshRenderer>().material.color = Color.green;
			} else {
				particleEffectCursorTarget.transform.GetChild(0).GetComponent<MeshRenderer>().material.color = new Color(0.2f, 0.2f, 0.2f, 1.00f);
			}
			particleEffectCursorTarget.transform.parent = null;
			particleEffectCursorTarget.transform.position = hit.point;
			particleEffectCursorTarget.transform.eulerAngles = targetWall.transform.eulerAngles;
		} else {
			particleEffectTargetWall.SetActive(false);
			particleEffectCursorTarget.transform.parent = CameraHandler.cameraHandler.mainCamera.transform;
			particleEffectCursorTarget.transform.localRotation = Quaternion.identity;
			particleEffectCursorTarget.transform.localPosition = new Vector3(0, 0, 20);
			particleEffectCursorTarget.transform.GetChild(0).GetComponent<MeshRenderer>().material.color = Color.red;
		}
		
		/* Remove wall/dot on right click, only if not in checkpoint */
		if(isRightClicked) {
			RemoveLastWall();
		}

		/* Interpolate player position towards last wall in list, with lerp factor */
		if(listWalls[listWalls.Count-1]!=null) {
			// Eases about 3*deltaTime of the remaining gap per step, slowing near the wall.
			transform.position = Vector3.Lerp(transform.position, listWalls[listWalls.Count-1].transform.position, Time.deltaTime*3);
			transform.rotation = Quaternion.Lerp(transform.rotation, listWalls[listWalls.Count-1].transform.rotation, Time.deltaTime*3);
		} else {
			Debug.LogWarning("PlayerHandler:UpdatePosition: the wall listWalls[" + (listWalls.Count-1) + "] doesn't exist");
		}
	}
	
	private void UpdateLineRenderer() {
		/* Update last dot in line with player position */
		playerLine.UpdateLastLine(transform.GetChild(0).position);
		playerLine.UpdateAnimatedDots();
		playerAttachLine.UpdateLastLine(transform.GetChild(0).position);
		playerAttachLine.UpdateAnimatedDots();
	}
	
	private void TestForCuts() {
		/* Test if any line dot is cutting */
		/* No water tight process to detect line cutting walls */
		int lastIndex = playerLine.size;
		RaycastHit hit;
		for(int i = 0; i<lastIndex; i++) {
			if(Physics.Linecast(arrayLineDots[i], arrayLineDots[i+1], out hit)) {
				ResetToLastCheckpoint ();
				particleEffectCut.transform.position = hit.point;
				particleEffectCut.GetComponent<ParticleSystem>().Play();
				Debug.Log("PlayerHandler:TestForCuts: cut by " + hit.collider.name + ", player reset to previous checkpoint");
				break;
			}
			Debug.DrawLine(arrayLineDots[i], arrayLineDots[i+1], Color.red);
		}
	}
	
	private void TestForCheckpointProximity() {
		/* Change checkpoint on checkpoint proximity */
		GameObject tTarget = listWalls[listWalls.Count-1];
		if(tTarget!=null) {
			float distToTarget = Vector3.Distance(tTarget.transform.position, transform.position);
			// Within 1.5 the short attach line is rebuilt each step from wall to player.
			if(distToTarget < 1.5f) {
				// Activate small attach line if near enough a target
				playerAttachLine.oLine.SetActive(true);
				playerAttachLine.ResetLineRenderer();
				playerAttachLine.AddDot(tTarget);
				if(isReturningToPreviousDot) {
					// remove dot if attach
					playerLine.RemoveLastDot();
					isReturningToPreviousDot = false;
				}
			} else {
				// deactivate when not near enough
				playerAttachLine.oLine.SetActive(false);
			}
			// Checkpoint and end need 0.5, closer than the attach range.
			if(tTarget.tag == "Checkpoint" && distToTarget < 0.5f) {
				SetNewCheckpoint(tTarget);
			} else if(tTarget.tag == "End" && distToTarget < 0.5f) {
				Debug.Log("PlayerHandler:TestForCheckpointProximity: End reached ! preparing to start level " + (GAME.game.currentLevel+1));
				GAME.game.LoadLevel(GAME.game.currentLevel+1);
			}
		} else {
			Debug.LogWarning("PlayerHandler:TestForCheckpointProximity: wall listWalls[" + (listWalls.Count-1) + "] doesn't exist");
		}
	}
	
	private void SetNewCheckpoint(GameObject tCheckpoint) {
		// Re-entering the same checkpoint would wipe progress each step, so it is ignored.
		if(tCheckpoint != currentCheckpoint) {
			listWalls.Clear();
			listWalls.Add(tCheckpoint);
			playerLine.ResetLineRenderer();
			isReturningToPreviousDot = false;
			currentCheckpoint = tCheckpoint;
			Debug.Log ("PlayerHandler:SetNewCheckpoint: checkpoint changed for " + tCheckpoint.name + ", count=" + listWalls.Count);
		}
	}
	
	private void ResetToLastCheckpoint() {
		listWalls.Clear ();
		listWalls.Add (currentCheckpoint);
		playerLine.ResetLineRenderer();
		isReturningToPreviousDot = false;
		Debug.Log ("PlayerHandler:ResetToLastCheckpoint: reset to checkpoint, count=" + listWalls.Count);
	}
	
	private void RemoveLastWall() {
		// The checkpoint entry is never removed.
		if(listWalls.Count>1) {
			listWalls.RemoveAt(listWalls.Count-1);
			// A second removal before arrival drops the dot left pending by the first.
			if(isReturningToPreviousDot) {
				playerLine.RemoveLastDot ();
			}
			isReturningToPreviousDot = true;
			Debug.Log ("PlayerHandler:UpdatePosition: Wall removed; count=" + listWalls.Count);
		}
	}
	
	private void UpdateDistance() {
		distanceCurrent = 0;
		Vector3 oldPoint = Vector3.zero;
		Vector3 newPoint = Vector3.zero;
		// Sums segments between dot spots of the fixed walls; the last wall contributes only via
		// the player's distance below.
		for(int i = 0; i<listWalls.Count-1; i++) {
			if(i>0) {
				oldPoint = newPoint;
			}
			newPoint = listWalls[i].transform.position + (listWalls[i].transform.rotation * Vector3.back);
			if(i>0) {
				distanceCurrent += Vector3.Distance(oldPoint, newPoint);
			}
		}
		if(listWalls.Count>1) {
			distanceCurrent += Vector3.Distance(listWalls[listWalls.Count-2].transform.position, transform.GetChild(0).position);
		}
		// Over the 60 limit the last wall is undone, as if the player right-clicked.
		if(distanceCurrent>distanceMax) {
			RemoveLastWall();
			particleEffectTooShort.transform.rotation = CameraHandler.cameraHandler.mainCamera.transform.rotation;
			particleEffectTooShort.transform.position = transform.GetChild(0).position;
			particleEffectTooShort.GetComponent<ParticleSystem>().Clear();
			particleEffectTooShort.GetComponent<ParticleSystem>().Play();
		}
	}
	
	private void UpdateParticleEffect() {
		particleEffectPlayer.transform.position = transform.GetChild (0).transform.position;
	}
	
	/* Determine if oWall is already in the list we follow */
	private bool IsAlreadyInWallList(GameObject oWall) {
		for(int i = 0; i<listWalls.Count; i++) {
			if(listWalls[i]==oWall) {
				return true;
			}
		}
		return false;
	}
	
	public void ResetPlayerForNewScene() {
		GameObject checkpoint = GameObject.Find ("CheckpointStart");
		if (checkpoint != null) {
			SetNewCheckpoint(checkpoint);
			if(GAME.game.currentLevel == 0) {
				transform.position = new Vector3 (0, 2, 1);
				transform.rotation = Quaternion.identity;
				// Parks target effects far below the menu scene.
				particleEffectCursorTarget.transform.position = Vector3.down*999;
				particleEffectTargetWall.transform.position = Vector3.down*999;
				Debug.Log ("PlayerHandler:ResetPlayerForNewScene: player position reset for main menu.");
			}
			Debug.Log ("PlayerHandler:ResetPlayerForNewScene: player reset.");
		} else {
			Debug.LogError("PlayerHandler:ResetPlayerForNewScene: CheckpointStart doesn't exist");
		}
	}
	
	private void UpdateWallCameraCollider() {
		if(listWalls[listWalls.Count - 1] != null) {
			Transform wallT = listWalls[listWalls.Count - 1].transform;
			currentWallCameraCollider.transform.rotation = wallT.rotation;
			// A quarter unit in front of the wall face so the camera's linecasts hit it.
			currentWallCameraCollider.transform.position = wallT.position + wallT.rotation*Vector3.back*0.25f;
		} else {
			Debug.LogWarning("PlayerHandler:UpdateWallCameraCollider: listWalls[" + (listWalls.Count - 1) + "] doesn't exist");
		}
	}
	
	private void InstanceUnicityCheck() {
		/* Ensure only one PlayerHandler exists */
		if(playerHandler==null) {
			DontDestroyOnLoad(this.gameObject);
			playerHandler = this;
		} else if(playerHandler!=this) {
			Debug.LogError("PlayerHandler:InstanceUnicityCheck: duplicate found, destroy.");
			Destroy(this.gameObject);
		}
	}
}
