// Stand-in for Spine's Unity runtime: a skeleton component playing animations from registered data.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Spine.Unity
{
	// The host registers the animations: asset.skeletonData.Animations.Add(new Animation("Special", 1.2f, new Event(0.4f, "RockBurn") { Int = 10 })).
	public class SkeletonDataAsset : UnityEngine.Object
	{
		public readonly SkeletonData skeletonData = new SkeletonData();
	}

	public class SkeletonAnimation : MonoBehaviour
	{
		public SkeletonDataAsset skeletonDataAsset;
		public bool loop;
		public float timeScale = 1;
		[SerializeField] string animationName;
		[NonSerialized] public AnimationState state;
		[NonSerialized] Skeleton skeleton;
		public readonly Dictionary<Material, Material> CustomMaterialOverride = new Dictionary<Material, Material>();

		public Skeleton Skeleton
		{
			get
			{
				Initialize(false);
				return skeleton;
			}
		}

		// Track 0's current animation once playing.
		public string AnimationName
		{
			get => state?.GetCurrent(0)?.Animation.Name ?? animationName;
			set
			{
				Initialize(false);
				var current = state?.GetCurrent(0);
				if (value == animationName && current != null && current.Loop == loop)
					return;
				animationName = value;
				if (state == null)
					return;
				if (string.IsNullOrEmpty(value))
					state.ClearTrack(0);
				else
					state.SetAnimation(0, value, loop);
			}
		}

		void Awake()
		{
			Initialize(false);
		}

		// A new skeleton and state (without the old state's handlers), starting AnimationName from its beginning.
		public void Initialize(bool overwrite)
		{
			if (state != null && !overwrite)
				return;
			state?.Discard();
			state = null;
			if (skeletonDataAsset == null)
				return;
			skeleton = new Skeleton();
			state = new AnimationState(new AnimationStateData(skeletonDataAsset.skeletonData));
			if (!string.IsNullOrEmpty(animationName))
				state.SetAnimation(0, animationName, loop);
		}

		void Update()
		{
			Update(Time.deltaTime);
		}

		public void Update(float deltaTime)
		{
			state?.Update(deltaTime * timeScale);
		}
	}
}
