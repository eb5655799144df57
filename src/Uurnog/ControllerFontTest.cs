/*
 * Only stores inspector-set data (fonts, all-caps flags, controller assets, a Text template and
 * grid spacing) and defines no behavior.
 */
using UnityEngine;
using UnityEngine.UI;
using Rewired;

namespace Uurnog
{
	public class ControllerFontTest : MonoBehaviour
	{
		public Font[] fonts;

		public bool[] allCaps;

		public ScriptableObject[] controllers;

		public Text template;

		public Vector2 margin = new Vector2 (10, 10);
		public Vector2 gridSize = new Vector2 (320, 50);
	}
}
