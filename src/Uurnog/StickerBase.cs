/*
 * Base for overlay stickers that follow a spawnable target. Attach instantiates a prefab under the
 * target zone's sticker root, places it at the target's XY plus an offset, and registers it in the
 * target's sticker list. LateUpdate keeps it at that offset. Update removes the sticker once the
 * target no longer exists. DetachAndDestroy unregisters the sticker before destroying its object.
 */
using System.Collections.Generic;
using Toolbox;
using UnityEngine;

namespace Uurnog
{
	public abstract class StickerBase : PlayObjectBase
	{
		//================================================================================
		// Protected
		//--------------------------------------------------------------------------------

		protected SpawnableBase target;

		private Vector2 positionOffset;

		//================================================================================
		// Methods
		//--------------------------------------------------------------------------------

		protected static StickerBase Attach(StickerBase prefab, SpawnableBase target, Vector2 positionOffset = default(Vector2))
		{
			StickerBase sticker = Object.Instantiate(prefab);
			sticker.target = target;
			sticker.positionOffset = positionOffset;
			sticker.name = prefab.name + " (" + target.name + ")";

			// The prefab's Z is read before reparenting and restored after, so only X and Y follow
			// the target.
			float z = sticker.transform.position.z;
			sticker.transform.SetParent(target.zone.stickerRoot, false);
			sticker.transform.SetPositionXY(target.transform.position + (Vector3) positionOffset);
			sticker.transform.SetPositionZ(z);

			// Registration is undone in DetachAndDestroy.
			target.stickers.Add(sticker);

			return sticker;
		}

		protected virtual void Update()
		{
			// Once the target is destroyed the sticker removes itself; LateUpdate skips following
			// while the target is gone.
			if (target == null)
			{
				DetachAndDestroy();
				return;
			}
		}

		protected virtual void LateUpdate()
		{
			if (target == null)
			{
				return;
			}
			transform.SetPositionXY(target.transform.position + (Vector3)positionOffset);
		}

		public void DetachAndDestroy()
		{
			if (target != null)
			{
				// The target may be gone or already have dropped this sticker, so both are checked
				// before removing.
				if (target.stickers.Contains(this))
				{
					target.stickers.Remove(this);
				}
			}

			Destroy(gameObject);
		}
    }
}
