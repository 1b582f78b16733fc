/*
 * Runs the main menu scene. On wake it hides the post-splash objects, then either plays the splash
 * (at most once per run, tracked by the static flag) with a delayed SkipSplash, or calls
 * SkipSplash at once. When the static ScreenOnLoad is non-null, Start jumps the menu animator and
 * every player panel straight to that screen's state. Each frame, Update picks the mode screen
 * from the current options. While the friends popup is open, the listed behaviours and objects are
 * turned off, and they are turned back on when it closes.
 */
using System;
using UnityEngine;

public class Menu : MonoBehaviour
{
	/// <summary>
	/// Null means a plain menu entry, which is the only case where the splash can play.
	/// </summary>
	public static Screen? ScreenOnLoad = null;
	public static bool PlayedSplashAnimationAlready = false;

	public enum Screen { Start, Main, Characters, Levels }

	[Range(0, 15)]
	public float SplashDuration = 1.2f;
	public Animator SplashAnimator;
	public GameObject[] EnableAfterSplash;
	public AudioSource MenuMusic;
	public Cursor StartCursor, MainCursor;
	public CursorTarget RegulationTarget, EliminationTarget;
	public Animator[] PlayerPanels;
	public GameObject MultiplayerScreen, TrainingModeScreen, CupModeScreen;
	public FriendsPopup FriendsPopup;
	public MonoBehaviour[] FriendsPopupOpenDisableBehaviors;
	public GameObject[] FriendsPopupOpenDisableObjects;

	Animator animator;

	void Awake()
	{
		animator = GetComponent<Animator>();

		EnableAfterSplash.ForEach(obj => obj.SetActive(false));
		if (ScreenOnLoad == null)
		{
			if (!PlayedSplashAnimationAlready)
			{
				// The flag is set before the splash runs, so later loads of this scene with a null
				// ScreenOnLoad skip straight to the menu.
				PlayedSplashAnimationAlready = true;
				SplashAnimator.gameObject.SetActive(true);
				StartCursor.enabled = false;
				MenuMusic.Stop();
				Manager<EventManager>.Inst.Delay(SkipSplash, SplashDuration);
			}
			else SkipSplash();
		}
		else SkipSplash();

		FriendsPopup.OnOpen += popup => {
			FriendsPopupOpenDisableBehaviors.ForEach(item => item.enabled = false);
			FriendsPopupOpenDisableObjects.ForEach(item => item.SetActive(false));
		};
		FriendsPopup.OnClose += popup => {
			FriendsPopupOpenDisableBehaviors.ForEach(item => item.enabled = true);
			FriendsPopupOpenDisableObjects.ForEach(item => item.SetActive(true));
		};
	}

	public void SkipSplash()
	{
		// Clears the delayed SkipSplash set up in Awake, so a call before the delay ends does not
		// run again when the delay expires.
		Manager<EventManager>.Inst.ClearAction(SkipSplash);
		SplashAnimator.gameObject.SetActive(false);
		StartCursor.enabled = true;
		EnableAfterSplash.ForEach(obj => obj.SetActive(true));
		// Music already playing keeps going instead of restarting.
		if (!MenuMusic.isPlaying) MenuMusic.Play();
	}

	void Start()
	{
		// Timescale requests are dropped on entering the menu, so none carry into it.
		Manager<TimeManager>.Inst.TimescaleRequests.Clear();
		if (ScreenOnLoad != null)
		{
			switch (ScreenOnLoad)
			{
				case Screen.Start:
					animator.Play("OnStart");
					for (int i = 0; i < PlayerPanels.Length; i++) PlayerPanels[i].PlayAtEnd("Unjoin", 0);
					break;
				case Screen.Main:
					animator.Play("OnMain");
					for (int i = 0; i < PlayerPanels.Length; i++) PlayerPanels[i].PlayAtEnd("Unjoin", 0);
					break;
				case Screen.Characters:
					animator.Play("OnCharacters");
					// Panel i belongs to player i + 1, because player indices start at 1.
					for (int i = 0; i < PlayerPanels.Length; i++) PlayerPanels[i].PlayAtEnd(Manager<PlayerManager>.Inst[i + 1].Status == PlayerStatus.Joined ? "Join" : "Unjoin", 0);
					break;
				case Screen.Levels:
					animator.Play("OnLevels");
					for (int i = 0; i < PlayerPanels.Length; i++)
					{
						// On the levels screen, unjoined players' panels are hidden, joined humans
						// show as ready and AI players show as joined. Any other status leaves the
						// panel as it is.
						switch (Manager<PlayerManager>.Inst[i + 1].Status)
						{
							case PlayerStatus.Unjoined:
								PlayerPanels[i].PlayAtEnd("Hide", 0);
								break;
							case PlayerStatus.Joined:
								PlayerPanels[i].PlayAtEnd("Ready", 0);
								break;
							case PlayerStatus.AI:
								PlayerPanels[i].PlayAtEnd("Join", 0);
								break;
						}
					}
					break;
			}
		}
	}

	void Update()
	{
		// Either multiplayer rule shows this screen, unless in cup mode.
		MultiplayerScreen.SetActive(!OptionsManager.Inst.Options.CupMode && (OptionsManager.Inst.Options.GameMode == GameMode.Elimination || OptionsManager.Inst.Options.GameMode == GameMode.Regulation));
		TrainingModeScreen.SetActive(!OptionsManager.Inst.Options.CupMode && OptionsManager.Inst.Options.GameMode == GameMode.Training);
		// Cup mode shows only this screen, since the two screens above both require CupMode to be
		// off.
		CupModeScreen.SetActive(OptionsManager.Inst.Options.CupMode);
	}
}
