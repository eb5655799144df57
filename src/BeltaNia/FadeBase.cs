/*
 * A fade that sits in a player's fades list, which is kept ordered by layer. The player blends
 * each fade's per-frame color in list order.
 */
namespace BeltaNia
{
	using System.Collections.Generic;
	using ZenriLin;
	using UnityEngine;

	public abstract class FadeBase
	{
		private FadePlayerBase assignedPlayer;
		public int layer;
		public bool addToFront = true;
		public Blender.Mode blendMode;

		public void Assign(FadePlayerBase targetPlayer)
		{
			// Unassigning first means that reassigning moves the fade rather than listing it
			// twice.
			Unassign();
			List<FadeBase> fades = targetPlayer.fades;
			int j = fades.Count;
			if (j == 0)
				fades.Add(this);
			else
				for (int i = 0; i <= j; ++i)
				{
					if (i == j)
						fades.Add(this);
					else
					{
						FadeBase other = targetPlayer.fades [i];
						if (other != null)
							if ((!this.addToFront && other.layer >= this.layer) || (this.addToFront && other.layer > this.layer))
							{
								fades.Insert(i, this);
								break;
							}
					}
				} // for
			this.assignedPlayer = targetPlayer;
		} // Assign()
		
		public abstract Color FadeStep(float deltaTime);

		public void Unassign()
		{
			if (this.assignedPlayer != null)
			{
				this.assignedPlayer.fades.Remove(this);
				this.assignedPlayer = null;
			}
		} // Unassign()
	} // class
} // namespace
