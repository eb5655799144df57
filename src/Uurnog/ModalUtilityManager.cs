/*
 * Manager exposing the zone, spawner and tilemap editing tools set in the inspector; awake does
 * nothing.
 */
using DravaVia;
using UnityEngine;

namespace Uurnog
{
	public class ModalUtilityManager : OctopusManagerBase
	{
		public ZoneEditor zoneEditor;
		public SpawnerEditor spawnerEditor;
		public TilemapResizer tilemapResizer;
		public TilemapPainter tilemapPainter;

		public TilemapSelector tilemapSelector;
		
		public override void OnAwake()
		{
		}
	}
}
