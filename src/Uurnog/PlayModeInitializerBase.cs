/*
 * A base for components that expose a single Initialize hook, such as the linkers that rebuild
 * door, border and key-glyph links.
 */
using Toolbox;
using UnityEngine;

namespace Uurnog
{
	public abstract class PlayModeInitializerBase : MonoBehaviour
	{
		public abstract void Initialize();
	}
}
