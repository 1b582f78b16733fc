using System;
using System.Collections.Generic;
using System.Linq;
using InControl;
using Mirror;
using Spine.Unity;
using UnityEngine;
using UnityEngine.SceneManagement;
using static Make;

// Unity's start: the scene builders and the managers that the first scene holds and keeps across scenes.
public static class Boot
{
	public const string FirstScene = "MainMenu";

	// Every sound id that the code and the scenes' inspector values play; each gets a blank clip of its name.
	public static readonly List<string> Sounds = new List<string> { "MenuBack", "MenuJoin", "MenuSelect", "MenuUnjoin", "MenuMove" }.Concat(Arena.Sounds).Concat(Extras.Sounds).Concat(Specials.Sounds).Concat(Obstacles.Sounds).ToList();

	static readonly int[] speeds = { 5, 4, 2, 4, 3, 6, 5, 3 }, strengths = { 4, 4, 6, 4, 5, 2, 3, 5 };

	static GameObject managers;

	// Registers the builders and loads the first scene, which Engine.Frame builds.
	public static void Start(string scene = FirstScene)
	{
		SceneManager.RegisterBuilder(FirstScene, () => Scene(FirstScene, MainMenu.Build));
		foreach (var level in Training.Levels) SceneManager.RegisterBuilder(level, () => Scene(level, () => Arena.Build(level)));
		SceneManager.RegisterBuilder(Extras.Convention, () => Scene(Extras.Convention, () => Arena.Build(Extras.Convention)));
		SceneManager.RegisterFallbackBuilder(name => Scene(name, () => Arena.Build(name)));
		SceneManager.RegisterBuilder(Lobby.Name, () => {
			Console.WriteLine("== scene " + Lobby.Name);
			Lobby.Build();
		});
		SceneManager.LoadScene(scene);
	}

	static void Scene(string name, Action build)
	{
		Console.WriteLine("== scene " + name);
		if (!managers)
		{
			managers = Managers(name != FirstScene);
			if (name != FirstScene) managers.AddComponent<LoadAgainWhenHosting>();
		}
		build();
	}

	// Mirror wakes a scene's network objects (spawn points) only on a running host: started in a level, it loads
	// again once the host runs, as the menu's level load would find it.
	class LoadAgainWhenHosting : MonoBehaviour
	{
		void Update()
		{
			if (!NetworkServer.active) return;
			SceneManager.LoadScene(SceneManager.GetActiveScene().name);
			Destroy(this);
		}
	}

	// One root kept across scenes, each manager on a child: NetworkInfo puts itself beside the network manager.
	static GameObject Managers(bool startAnywhere)
	{
		var root = new GameObject("Managers");
		UnityEngine.Object.DontDestroyOnLoad(root);

		Child<InControlManager>(root, "InControl");
		foreach (var profile in new InputDeviceProfile[] { new KeyboardWASDProfile(), new KeyboardArrowsProfile(), new KeyboardIJKLProfile(), new KeyboardTFGHProfile() })
			InputManager.AttachDevice(new UnityInputDevice(profile));
		Child<EventManager>(root);
		Child<TimeManager>(root);

		var players = Child<PlayerManager>(root);
		players.SlotColors = new[] { Color.gray, Color.red, Color.blue, Color.green, new Color(1, 0.9f, 0) };
		// Each player takes slot A of the goal of its number, the default that the level select resets to.
		players.PlayerPacks = Enumerable.Range(0, 4).Select(i => new PlayerPack { GoalSlot = (GoalSlot)(i * 2) }).ToArray();
		players.StartAnywhereMode = startAnywhere;

		var characters = Child<CharacterManager>(root).CharacterPacks = CharacterManager.CHARACTER_NAMES.Select((name, i) => new CharacterPack {
			Name = name,
			CharacterPanelPortait = Art(name + " Panel"),
			CharacterOptionPortait = Art(name + " Option"),
			ResultsPortrait = Art(name + " Results"),
			HUDPortrait = Art(name + " HUD"),
			GoalPortrait = Art(name + " Goal"),
			PendantSprite = Art(name + " Pendant"),
			FrontAnimationData = Skeleton(name + " Front", new Spine.Animation("Idle", 1)),
			FrontIdleAnimation = "Idle",
			Speed = speeds[i],
			Strength = strengths[i],
			TurboName = "",
		}).ToArray();
		foreach (var pack in characters) pack.PlayerPrefab = Arena.PlayerPrefab(pack);

		Child<OptionsManager>(root);
		// The scene's general records as Unity deserializes them: the fields only, not the SaveKey property.
		var save = Child<SaveManager>(root);
		save.GeneralScores = save.GeneralScores.Select(r => new HighscoreRecord { Name = r.Name }).ToArray();
		Child<HighscoreManager>(root).HighscoreRankings = new[] { "Offense", "Defense", "Precision" }
			.Select(name => new HighscoreManager.HighscoreRanking { Name = name, Ranks = new float[] { 5, 10, 20 } }).ToArray();
		Child<TrophyManager>(root);
		Child<CupManager>(root);
		Child<AIManager>(root);
		Child<FriendsManager>(root);

		var controllers = Child<ControllerManager>(root);
		controllers.PlaystationButtons = Buttons("Playstation");
		controllers.XboxButtons = Buttons("Xbox");
		controllers.NintendoButtons = Buttons("Nintendo");
		controllers.JoyConLButtons = Buttons("JoyConL");
		controllers.JoyConRButtons = Buttons("JoyConR");

		var overlay = new GameObject("LoadOverlay").MakePrefab();
		Animate(overlay, Clip("PostLoad", 0.4f), Clip("PreLoad", 0.4f));
		overlay.AddComponent<MatchTransform>();
		Child<LevelManager>(root).OverlayPrefab = overlay;

		var instance = new GameObject("AudioInstance").MakePrefab();
		instance.AddComponent<AudioSource>();
		instance.AddComponent<AudioInstance>();
		var audio = Child<AudioManager>(root);
		audio.AudioInstancePrefab = instance;
		audio.AudioMappings = Sounds.Select(id => new AudioManager.AudioMapping {
			Id = id,
			Audios = new[] { new AudioManager.AudioDescription { Clip = new AudioClip(id, 0.5f) } },
		}).ToList();
		Child<AudioLevelManager>(root);

		var player = new GameObject("NetworkPlayer").MakePrefab();
		player.AddComponent<NetworkIdentity>();
		player.AddComponent<NetworkPlayer>();
		var info = new GameObject("NetworkInfo").MakePrefab();
		info.AddComponent<NetworkIdentity>();
		info.AddComponent<NetworkInfo>().NetworkPlayerPrefab = player;
		var network = Child<BELTETRANetworkManager>(root);
		network.playerPrefab = info;
		network.PooledNetworkObjects = new[] { Arena.BallPrefab() };
		Extras.Managers(root, !startAnywhere);
		return root;
	}

	static SkeletonDataAsset Skeleton(string name, params Spine.Animation[] animations)
	{
		var asset = new SkeletonDataAsset { name = name };
		asset.skeletonData.Animations.AddRange(animations);
		return asset;
	}

	static ControllerManager.ButtonPack Buttons(string kind) => new ControllerManager.ButtonPack {
		AcceptSprite = Art(kind + " Accept"),
		BackSprite = Art(kind + " Back"),
		ExtraSprite = Art(kind + " Extra"),
		StartSprite = Art(kind + " Start"),
		SpecialActiveSprite = Art(kind + " Special"),
	};
}
