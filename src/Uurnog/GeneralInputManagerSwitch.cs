using UnityEngine;
using DravaVia;

namespace Uurnog
{
	/// <summary>
	/// Adds no overrides, so all menu queries return false.
	/// </summary>
	public class GeneralInputManagerSwitch : GeneralInputManagerBase
    {
    }

}
