/*
 * Lays out the cursors resting on one goal and assigns goal slots to their players. Update
 * compares the target's cursor list with last frame's copy, and on any change or a one-frame
 * ForceUpdate it spaces locked-in cursors around this object, places cursors that are choosing an
 * AI, and rewrites each player's GoalSlot from the list order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GoalSlotCursorTarget : MonoBehaviour {

	private CursorTarget cursorTarget;

	private readonly List<Cursor> prevCursors = new List<Cursor>(4);

	[Range(1, 4)] public int Goal;
	[Range(0.01f, 3f)] public float MoveDuration = 0.2f;

	public float Gap;
	public float GapShrink;

	public bool ForceUpdate;

	private void Awake() {
		cursorTarget = GetComponent<CursorTarget>();
	}



	// Update is called once per frame
	private void Update() {




		// The lists are compared index by index, so a reordering counts as a change; the loop runs
		// only when the counts match, which keeps prevCursors[i] in range.
		bool changed = prevCursors.Count != cursorTarget.CurrentCursors.Count || ForceUpdate;
		if(!changed) {
			for(int i = 0; i < cursorTarget.CurrentCursors.Count; i++) {
				changed |= prevCursors[i] != cursorTarget.CurrentCursors[i];
			}
		}

		if(changed) {
			int numCursorsLocked = cursorTarget.CurrentCursors.Count(cursor => cursor.GetComponent<GoalSelectCursor>().Mode == GoalSelectCursorMode.LockedIn);
			// Spacing narrows by GapShrink for each extra locked cursor, and the row is centred:
			// Gap 1, GapShrink 0.1 and three locked cursors give a gap of 0.8 and x offsets of
			// −0.8, 0 and +0.8.
			var gap = Gap - (numCursorsLocked - 1) * GapShrink;
			var start = transform.localPosition.plusX(-0.5f * gap * (numCursorsLocked - 1));

			int numCharsLocked = 0;
			for(int i = 0; i < cursorTarget.CurrentCursors.Count; i++) {

				var cursor = cursorTarget.CurrentCursors[i].GetComponent<GoalSelectCursor>();

				switch(cursor.Mode) {
				case GoalSelectCursorMode.LockedIn:
					cursor.transform.parent = transform.parent;
					Tween.MoveTo(cursor.gameObject, start.plusX(gap * numCharsLocked).plusZ(-0.001f * numCharsLocked), MoveDuration, Interpolate.EaseType.EaseOutExpo);
					numCharsLocked++;
					break;
				case GoalSelectCursorMode.SelectingAICharacter:
					int index = 0;
					foreach(var otherCursor in cursorTarget.CurrentCursors) {
						// The cursor snaps to the position numbered by how many unlocked cursors
						// come before the cursor of the AI player it is choosing for.
						if(cursor.AIPlayerBeingSelected == otherCursor.PlayerId) {
							cursor.transform.localPosition = start.plusX(gap * index).plusZ(-0.001f*index);
						}
						if(otherCursor.GetComponent<GoalSelectCursor>().Mode == GoalSelectCursorMode.Unlocked) {
							index++;
						}
					}
					break;
				}


			}

			for(int i = 0; i < cursorTarget.CurrentCursors.Count; i++) {
				// The first SLOTS_PER_GOAL cursors in list order get consecutive slots starting at
				// (Goal − 1) × SLOTS_PER_GOAL, and any further cursor gets GoalSlot.None.
				Manager<PlayerManager>.Inst[cursorTarget.CurrentCursors[i].PlayerId].GoalSlot = i < EnumExtensions.SLOTS_PER_GOAL ? (GoalSlot)((Goal - 1) * EnumExtensions.SLOTS_PER_GOAL + i) : GoalSlot.None;
			}
		}

		ForceUpdate = false;

		prevCursors.Clear();
		foreach(var cursor in cursorTarget.CurrentCursors) {
			prevCursors.Add(cursor);
		}
	}
}
