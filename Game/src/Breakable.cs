using Mirror;
using UnityEngine;

/// <summary>
/// An obstacle that pucks wear down. Breaking it emits its orbs, then it is destroyed or, by
/// default, hidden until Reset brings it back at full health.
/// </summary>
public class Breakable : NetworkBehaviour
{
	[SyncVar, Range(1, 10)]
	public int InitialHealth = 1;
	[SyncVar]
	public int CurrentHealth;
	public bool Invincible;
	public bool DestroyWhenBroken;

	public int NetworkInitialHealth { get => InitialHealth; set => InitialHealth = value; }
	public int NetworkCurrentHealth { get => CurrentHealth; set => CurrentHealth = value; }

	private SpecialOrbEmitter emitter;
	private AnimationUtilities animationUtilities;

	private void Awake()
	{
		emitter = GetComponent<SpecialOrbEmitter>();
		animationUtilities = GetComponent<AnimationUtilities>();
		CurrentHealth = InitialHealth;
	}

	/// <summary>
	/// Invincible or already broken ones take no damage.
	/// </summary>
	public void Decay(int amount)
	{
		if (Invincible || CurrentHealth <= 0) return;

		if (CurrentHealth > amount)
		{
			NetworkCurrentHealth = CurrentHealth - amount;
			showHealth();
		}
		else
		{
			Die();
		}
	}

	/// <summary>
	/// Breaks it whatever its health or invincibility; a broken one stays as it is.
	/// </summary>
	public void Die()
	{
		if (CurrentHealth <= 0) return;

		if (emitter) emitter.SpawnSpecialOrb();
		if (DestroyWhenBroken)
			Destroy(gameObject);
		else
			Disable();
	}

	/// <summary>
	/// Hides it as broken, without orbs.
	/// </summary>
	public void Disable()
	{
		NetworkCurrentHealth = 0;
		gameObject.SetActive(false);
	}

	public void Reset()
	{
		NetworkCurrentHealth = InitialHealth;
		showHealth();
		gameObject.SetActive(true);
	}

	private void showHealth()
	{
		if (animationUtilities) animationUtilities.SetSprite(CurrentHealth - 1);
	}
}
