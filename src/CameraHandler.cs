/*
 * Drives an orbit camera around the player: each physics step the pivot snaps to the player's
 * first child, turns by the mouse motion summed since the last step, and holds the child camera at
 * a distance set by the scroll wheel. CheckForObstacles must run before UpdateCameraZoom, because
 * it sets the cap that the zoom eases toward. While the pause menu is open, or on level 0 (the
 * main menu), a fixed offset and a slow spin replace the orbit. The summed input is cleared after
 * every step.
 */
using UnityEngine;
using System.Collections.Generic;

public class CameraHandler : MonoBehaviour
{

	public static CameraHandler cameraHandler;
	public GameObject mainCamera;
	public GameObject backgroundSphere;

	private int totalRaycastTargets;	
	private float zoomCurrent = 3;
	private float zoomTarget = 3;
	private float zoomTargetForced = 5;
	private float zoomMin = 0.6f;
	private float zoomMax = 8;
	private float cameraVerticalLimit = 90;
	public float mouseSensitivityMin = 1;
	public float mouseSensitivityMax = 5;
	public float mouseSensitivity = 3;
	private List<Vector3> raycastTargets = new List<Vector3>();
	private float mouseX, mouseY, mouseScroll; // mouse input since the last physics step
	
	void Awake() {
		InstanceUnicityCheck ();
		mainCamera = transform.GetChild (0).gameObject;
		UpdateCameraZoom();
		// add offsets to target motion to raycast from, to avoid cutting through thin walls at too close zoom
		raycastTargets.Add(new Vector3(0.5f, 0, 0));
		// These offsets are in world axes and do not turn with the pivot.
		raycastTargets.Add(new Vector3(0, -0.5f, 0));
		raycastTargets.Add(new Vector3(-0.5f, 0, 0));
		raycastTargets.Add(new Vector3(0, 0.5f, 0));
		totalRaycastTargets = raycastTargets.Count;
		DontDestroyOnLoad (this.gameObject);
	}
	
	// Mouse input comes each frame, which may run no physics step or several: it is summed here.
	void Update() {
		if(!GAME.game.isPaused) {
			mouseX += Input.GetAxis("Mouse X");
			mouseY += Input.GetAxis("Mouse Y");
			mouseScroll += Input.GetAxis("Mouse ScrollWheel");
		}
	}
	
	public void FixedUpdate() {
		transform.position = GAME.game.oPlayer.transform.GetChild(0).position;
		backgroundSphere.transform.position = this.transform.position;
		if(!GAME.game.isPaused)
			UpdateCameraRotation();
		CheckForObstacles();
		if(!GAME.game.isPaused)
			UpdateCameraZoom();
		if(GAME.game.displayPauseMenu || GAME.game.currentLevel == 0)
			UpdateCameraMenu();
		mouseX = mouseY = mouseScroll = 0;
	}
	
	private void UpdateCameraRotation() {
		Vector3 r = transform.eulerAngles;
		// Moving the mouse up lowers x, which tilts the view up. eulerAngles reports x in 0..360,
		// so a value above 180 is an upward pitch and is kept at or above 270; any other value is
		// kept at or below 90.
		r.x += -mouseY*mouseSensitivity;
		if(r.x > 180)
			r.x = Mathf.Max(r.x, 360-cameraVerticalLimit);
		else
			r.x = Mathf.Min(r.x, cameraVerticalLimit);
		r.y += mouseX*mouseSensitivity;
		transform.eulerAngles = new Vector3(r.x, r.y, 0);
	}

	private void UpdateCameraZoom() {
		// Example: a zoomTarget of 3 and a scroll of 0.1 give 3 - 0.4 = 2.6, kept within 0.6..8.
		// zoomCurrent then moves a fifth of the way toward min(2.6, cap), from 3 to 2.92. The
		// camera sits at zoomCurrent times (-0.2, 0.3, -1), so a zoom of 3 places it at (-0.6,
		// 0.9, -3).
		zoomTarget = Mathf.Max(zoomMin, Mathf.Min(zoomMax, zoomTarget-mouseScroll*4));
		zoomCurrent = Mathf.Lerp(zoomCurrent, Mathf.Min(zoomTarget, zoomTargetForced), 0.2f);
		mainCamera.transform.localPosition = new Vector3(-1*zoomCurrent*0.2f, 1.5f*zoomCurrent*0.2f, -zoomCurrent);
	}
	
	private void UpdateCameraMenu() {
		// This runs after UpdateCameraZoom, so it replaces the zoomed offset; the yaw turns 6
		// degrees per second of step time.
		mainCamera.transform.localPosition = new Vector3(-2f, 2.5f, -12f);
		transform.eulerAngles += new Vector3(0, -Time.deltaTime*6, 0);
	}

	private void CheckForObstacles() {
		zoomTargetForced = zoomTarget;
		for(int i = 0; i<totalRaycastTargets; i++) {
			if(zoomTarget > zoomMin) {
				RaycastHit hit;
				Vector3 cameraPosition = mainCamera.transform.GetChild(0).position;
				// A linecast misses a collider it starts inside, so one cast is made in each
				// direction. The cap is the hit's distance from the pivot minus 0.5, and the
				// smallest cap over all targets wins.
				if(Physics.Linecast(cameraPosition, transform.position+raycastTargets[i], out hit)) {
					zoomTargetForced = Mathf.Min(zoomTargetForced, Mathf.Max(zoomMin, Vector3.Distance(hit.point, transform.position)-0.5f));
				} if(Physics.Linecast(transform.position+raycastTargets[i], cameraPosition, out hit)) {
					// Keeps the camera 0.5 in front of the nearest hit, never closer than zoomMin.
					zoomTargetForced = Mathf.Min(zoomTargetForced, Mathf.Max(zoomMin, Vector3.Distance(hit.point, transform.position)-0.5f));
				}
			}
		}
	}
	
	// ensure this instance is unique
	private void InstanceUnicityCheck() {
		if(cameraHandler==null) {
			DontDestroyOnLoad(this.gameObject);
			cameraHandler = this;
		} else if(cameraHandler!=this) {
			Debug.LogError("CameraHandler:InstanceUnicityCheck: duplicate found, destroy.");
			Destroy(this.gameObject);
		}
	}
}
