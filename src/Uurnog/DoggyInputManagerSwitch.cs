/*
 * Declares only a stick response curve and overrides no query, so every dog input returns the base
 * class's neutral value.
 */
using UnityEngine;
using DravaVia;

namespace Uurnog
{
	public class DoggyInputManagerSwitch : DoggyInputManagerBase
    {
		public AnimationCurve axisCurve = AnimationCurve.Linear(0.2f, 0f, 1f, 1f);

    }

}
