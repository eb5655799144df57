/*
 * Runs an enumerator as a coroutine on the given MonoBehaviour and keeps each yielded value in
 * result, which holds the final yield once it ends.
 */
using System.Collections;
using UnityEngine;

namespace Gadgets
{
	public class CoroutineWithData
	{
		private IEnumerator target;
		public object result;

		public Coroutine coroutine { get; private set; }

		public CoroutineWithData(MonoBehaviour owner, IEnumerator target)
		{
			this.target = target;
			this.coroutine = owner.StartCoroutine(Run());
		}

		private IEnumerator Run()
		{
			while(target.MoveNext())
			{
				result = target.Current;
				yield return result;
			}
		}
	}
}
