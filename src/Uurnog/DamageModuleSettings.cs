/*
 * Asset of tuning values for damage handling: effects to play instantly, on death or on stacking,
 * plus the switches and timings for death, use, callbacks, reactivation and push.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Uurnog
{
	[CreateAssetMenu(fileName = "Damage Module Settings", menuName = "Game Specific/Damage Module Settings")]
	public class DamageModuleSettings : ScriptableObject
	{
		[Header("Instant Effect")]
		public Explosion instantEffect;
		public bool instantEffectTrackTransform;
		[Header("Death")]
		public bool death;
		public float deathDelay;
		public Explosion deathEffect;
		[Header("Use")]
		public bool use;
		[Header("Stack")]
		public bool stack;
		public bool stackPlayer;
		public Explosion stackEffect;
		[Header("Callback")]
		public bool callback;
		public bool delayedCallback;
		public float delayedCallbackTime;
		[Header("Reactivation")]
		public float reactivationTime = 0.5f;
		[Header("Push")]
		public Vector2 pushVector = new Vector2(0.5f, 1f);
		public float pushAngularMultiplier = 20f;
		public float useDelay = 0.3f;
		public bool useResetsReactivationTime = true;
		public Color stackEffectColor = Color.magenta;
	}
}
