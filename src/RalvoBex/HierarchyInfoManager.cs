/*
 * Holds hierarchy symbols. Each symbol has a colour, indicator text and conditions that reference
 * filter components, with a checkFor choice of True or False and a checkParents flag. OnAwake does
 * nothing.
 */
using UnityEngine;

using DravaVia;


namespace RalvoBex
{
	public class HierarchyInfoManager : OctopusManagerBase
	{
		[HideInInspector]
		public Symbol[] symbols = new Symbol[0];

		[System.Serializable]
		public class Symbol
		{
			public Color color = Color.white;
			public string indicator = "?";
			public Condition[] conditions = new Condition[0];
		}
		
		[System.Serializable]
		public class Condition
		{
			public CheckFor checkFor = CheckFor.True;
			public bool checkParents = false;
			public HierarchyInfoFilterBase filter;

			public enum CheckFor
			{
				True,
				False
			}
		}


		public override void OnAwake()
		{
		}
	}
}
