/*
 * Subclasses TutorialManagerBase without adding or overriding any members.
 */
using Rewired;
using UnityEngine;

namespace Uurnog
{
	public class TutorialManagerSwitch : TutorialManagerBase
	{
	}
}
