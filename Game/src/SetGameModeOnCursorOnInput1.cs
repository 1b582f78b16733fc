/*
 * On Action1, writes this item's mode, cup flag, points and puck count into the shared options.
 * All four are set together, so nothing from an earlier choice is left behind.
 */
using UnityEngine;

public class SetGameModeOnCursorOnInput1 : MonoBehaviour
{
	public int Points = 2;
	public int Pucks = 1;
	public GameMode ModeToSet;
    public bool CupModeToSet;

	void OnCursorInputAction1(Cursor cursor)
	{
		Manager<OptionsManager>.Inst.Options.GameMode = ModeToSet;
        Manager<OptionsManager>.Inst.Options.CupMode = CupModeToSet;
		Manager<OptionsManager>.Inst.Options.GamePoints = Points;
		Manager<OptionsManager>.Inst.Options.Pucks = Pucks;
	}
}
