/*
 * Abstract base for play-menu pages, which implement Initialize, OnOpen and OnClose and reach the
 * shared PlayMenuRoot through a cached lookup.
 */
using Toolbox;
using UnityEngine;

namespace Uurnog {
	public abstract class PlayMenuBase : MonoBehaviour {
		private PlayMenuRoot _playMenuRoot;
		protected PlayMenuRoot playMenuRoot {
			get {
				// Searched on first use only; inactive parents count, so a hidden menu still finds
				// it.
				if( _playMenuRoot == null )
				{
					_playMenuRoot = HierarchyTools.GetComponentInParentIncludingInactive<PlayMenuRoot>( transform );
				}
				return _playMenuRoot;
			}
		}
		protected PlayMenuRoot.MenuMode currentMenu {
			get {
				return playMenuRoot.currentMenu;
			}
		}

		public abstract void Initialize();
		public abstract void OnOpen();
		public abstract void OnClose();
	}
}
