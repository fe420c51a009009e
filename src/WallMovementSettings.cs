/*
 * While the game is unpaused, moves a wall between its start position and that position plus
 * localDestination over movementTime seconds, and spins it by rotationSpeedFactor per second. It
 * removes itself when neither movement is enabled.
 */
using UnityEngine;

public class WallMovementSettings : MonoBehaviour
{
	public bool isMoving;
	public bool loopBack = true;
	public bool isRotating;
	public Vector3 localDestination = Vector3.zero;
	public float movementTime = 2;
	public float movementTimeOffset;
	private Vector3 origin = Vector3.zero;
	public float loopPause;
	private bool isLoopingBack = false;
	public Vector3 rotationSpeedFactor = Vector3.zero;
	
	void Start()
	{
		if (!isRotating && !isMoving) {
			Destroy(this);
		}
		origin = transform.position;
	}
	
	void FixedUpdate()
	{
		if (!GAME.game.isPaused) {
			if (isMoving) {
				float factor;
				if (loopBack) {
					// Example: with movementTime 2 at a time of 1.5, factor is 1.5, folded back to
					// 0.5, so the wall is halfway back toward its origin.
					factor = (Mathf.Repeat (Time.time + movementTimeOffset, movementTime) / movementTime) * 2;
					if (factor > 1) {
						factor = 2 - factor;
					}
				} else {
					// Without loopBack the wall slides out and then jumps back to its origin at
					// the start of each cycle.
					factor = (Mathf.Repeat (Time.time + movementTimeOffset, movementTime) / movementTime);
				}
				transform.position = Vector3.Lerp (origin, origin + localDestination, factor);
			}
			if (isRotating) {
				transform.localEulerAngles += rotationSpeedFactor * Time.deltaTime;
			}
		}
	}
}
