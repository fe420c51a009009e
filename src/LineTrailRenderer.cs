/*
 * Wraps one LineRenderer whose vertices are fixed dots on walls followed by a last vertex that
 * tracks the player; size is the index of that last vertex. PlayerHandler adds and removes dots as
 * walls are chosen and moves the last vertex each step. Dots on walls tagged AnimatedWall are kept
 * in two parallel lists and recomputed every step. For the player trail, each position written is
 * also copied into PlayerHandler's arrayLineDots at the same index. Colour and width come from the
 * ratio of current distance to maximum distance.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// PlayerTrail dots sit one unit off the wall along its back direction, while PlayerAttach dots sit
/// at the wall's own position.
/// </summary>
public enum LineType{PlayerTrail, PlayerAttach};

public class LineTrailRenderer {
	
	public GameObject oLine;
	private LineRenderer rLine;
	private LineType lineType;
	private float lineCurrentWidth;
	private float lineWidthMin;
	private float lineWidthMax;
	private float lineDistanceForMinWidth;
	public int size;
	private List<int> animatedDotIndex = new List<int>();
	private List<GameObject> animatedDotWalls = new List<GameObject>();
	
	public LineTrailRenderer(GameObject oLine, LineType lineType, float distMax) {
		this.oLine = oLine;
		this.lineType = lineType;
		lineDistanceForMinWidth = distMax;
		rLine = oLine.GetComponent<LineRenderer> ();
		ResetLineRenderer ();
	}
	
	// updates the last line as player position
	public void UpdateLastLine(Vector3 tPosition) {
		rLine.SetPosition (size, tPosition);
		if(lineType == LineType.PlayerTrail) {
			PlayerHandler.playerHandler.arrayLineDots[size] = tPosition;
		}
	}
	
	public void UpdateAnimatedDots() {
		for(int i = 0; i<animatedDotIndex.Count; i++) {
			Vector3 tPosition = GetPositionFromWall(animatedDotWalls[i]);
			rLine.SetPosition(animatedDotIndex[i], tPosition);
			if(lineType == LineType.PlayerTrail) {
				PlayerHandler.playerHandler.arrayLineDots[animatedDotIndex[i]] = tPosition;
			}
		}
	}
	
	private Vector3 GetPositionFromWall(GameObject tWall) {
		return tWall.transform.position + (tWall.transform.rotation * Vector3.back);
	}
	
	public void AddDot(GameObject tWall) {
		if(tWall!=null) {
			Vector3 newDot;
			if(lineType == LineType.PlayerTrail) {
				newDot = GetPositionFromWall(tWall);
			} else {
				newDot = tWall.transform.position;
			}
			size ++;
			// Example: at size 0 the line has one vertex, the player. After this call size is 1,
			// vertex 0 holds the wall dot, and vertex 1 is left for UpdateLastLine to move.
			rLine.SetVertexCount(size+1);
			rLine.SetPosition (size-1, newDot);
			if(lineType == LineType.PlayerTrail) {
				PlayerHandler.playerHandler.arrayLineDots[size-1] = newDot;
			}
			if(tWall.tag == "AnimatedWall") {
				animatedDotIndex.Add(size-1);
				animatedDotWalls.Add(tWall);
			}
		} else {
			Debug.LogWarning("LineTrailRenderer:AddDot:" + lineType + ": wall doesn't exist");
		}
	}
	
	public void RemoveLastDot() {
		size --;
		rLine.SetVertexCount (size+1);
		// The removed dot's index equals the new size, and removing it from both lists at the same
		// position keeps the lists aligned.
		if(animatedDotIndex.Contains(size)) {
			int removeIndex = animatedDotIndex.IndexOf(size);
			animatedDotIndex.RemoveAt(removeIndex);
			animatedDotWalls.RemoveAt(removeIndex);
		}
		Debug.Log ("LineTrailRenderer:RemoveLastDot:" + lineType + ": dot removed, size=" + size);
	}
	
	public void ResetLineRenderer() {
		size = 0;
		// Leaves a single vertex, the player end of the line.
		rLine.SetVertexCount (size+1);
		animatedDotIndex.Clear();
		animatedDotWalls.Clear();
		if (lineType == LineType.PlayerTrail) {
			lineWidthMin = 0.05f;
			lineWidthMax = 0.27f;
		} else {
			lineWidthMin = 0.02f;
			lineWidthMax = 0.07f;
		}
		lineCurrentWidth = lineWidthMax;
	}
	
	// update colors and widths of line. Player line is green to red in function of distance
	public void UpdateLineColor(float distMax, float distCurrent) {
		float distanceColorPercent = distCurrent/distMax;
		if(lineType == LineType.PlayerTrail) {
			Color tColor, tColorEnd;
			// At a ratio of 0.25 the line starts green (0.098, 0.714, 0.098) and its end has a red
			// channel of 0.098 + 0.5 × 0.616 ≈ 0.406. At a ratio of 1 the start's red channel is
			// 0.714 and the end is (0.714, 0.098, 0.098).
			if(distanceColorPercent < 0.5f) {
				tColor = new Color(0.098f, 0.7137f, 0.098f, 1.00f);
				tColorEnd = new Color(0.098f+((distanceColorPercent*2)*0.6157f), 0.7137f, 0.098f, 1.00f);
			} else {
				tColor = new Color(0.098f+((distanceColorPercent*2-1)*0.6157f), 0.7137f, 0.098f, 1.00f);
				tColorEnd = new Color(0.7137f, 0.7137f-((distanceColorPercent*2-1)*0.6157f), 0.098f, 1.00f);
			}
			rLine.SetColors(tColor, tColorEnd);
		} else {
			rLine.SetColors(Color.white, Color.white);
		}
		// The width shrinks as the ratio grows: the trail at a ratio of 0.5 is 0.05 + 0.22 × 0.5 =
		// 0.16 wide at the end and 0.135 at the start.
		lineCurrentWidth = lineWidthMin + (lineWidthMax - lineWidthMin) * (1 - distanceColorPercent);
		rLine.SetWidth (lineCurrentWidth-(lineWidthMin*0.5f), lineCurrentWidth);
	}
}
