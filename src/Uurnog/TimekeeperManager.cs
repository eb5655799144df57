/*
 * Times nested blocks of code: creating a Timekeeper starts a named timer and disposing it stops
 * it, so using-blocks nest into a tree of nodes held by TimekeeperManager. When the outermost
 * timer stops, the whole tree is written out as one log entry per node or one combined entry, as
 * the preferences select. Timers must stop in the reverse order of starting, or StopTimekeeper
 * throws.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using DravaVia;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Uurnog
{
	public sealed class Timekeeper : IDisposable
	{
		TimekeeperManager.LogAs logAs;
		TimekeeperManager manager;
		string description;

		public Timekeeper(string description)
		{
			// Fallback in case manager is missing.
			manager = Octopus.GetManager<TimekeeperManager>();
			logAs = manager.preferenceSelector.GetPreferences().logTimekeeperAs;

			// The setting is read once and kept, so Dispose skips or stops exactly as the
			// constructor did, even if the preferences change in between.
			if (logAs == TimekeeperManager.LogAs.Disabled)
				return;

			manager.StartTimekeeper(description);
			this.description = description;
		}

		public void Dispose()
		{
			if (logAs == TimekeeperManager.LogAs.Disabled)
				return;

			manager.StopTimekeeper(description);
		}
	}

	public class TimekeeperManager : OctopusManagerBase
	{
		public enum LogAs
		{
			Disabled,
			Log,
			Warning,
			Error,
			Special,
		}

		public bool indentBefore = true;
		public bool indentAfter;
		public int indentSpaces = 4;
		public bool useSingleLog = true;

		Node current;

		DebugFeedManager _debugFeedManager;
		DebugFeedManager debugFeedManager
		{
			get
			{
				if (_debugFeedManager == null)
				{
					_debugFeedManager = Octopus.GetManager<DebugFeedManager>();
				}
				return _debugFeedManager;
			}
		}

		public PreferenceSelector preferenceSelector;

		public void StartTimekeeper(string description)
		{
			if (current == null)
			{
				Node node = new Node();
				node.description = description;
				node.stopwatch.Start();
				current = node;
			}
			else
			{
				// A repeated description under the same parent resumes that child's stopwatch,
				// which accumulates. Timing "Load" three times in one loop gives one "Load" line
				// with the summed time.
				int i = current.children.FindIndex(c => c.description == description);
				if (i >= 0)
				{
					current = current.children[i];
					current.stopwatch.Start();
				}
				else
				{
					Node node = new Node();
					node.description = description;
					node.stopwatch.Start();
					node.parent = current;
					current.children.Add(node);
					current = node;
				}
			}
		}

		public void StopTimekeeper(string description)
		{
			if (current == null)
				throw new InvalidOperationException("There is no time keeper to stop!");

			if (description != current.description)
				throw new InvalidOperationException("Description mismatch!");

			current.stopwatch.Stop();

			if (current.parent != null)
				current = current.parent;
			else
			{
				// We likely started and then stopped the root.
				// Let's print out the results.
				PrintResults(current, 0, new StringBuilder());
				// Clearing current lets the next start create a fresh root.
				current = null;
			}
		}

		/// <summary>
		/// Each line carries indentSpaces times depth spaces before or after it. At depth 2 with 4
		/// spaces and 1.234 seconds elapsed, the line is eight spaces then "Load: 1.23s". Children
		/// print depth-first below their parent.
		/// </summary>
		private void PrintResults(Node node, int indentLevel, StringBuilder sb)
		{
			string indentBeforeString = indentBefore ? new string(' ', indentSpaces * indentLevel) : string.Empty;
			string indentAfterString = indentAfter ? new string(' ', indentSpaces * indentLevel) : string.Empty;
			string text = indentBeforeString + node.description + ": " + node.stopwatch.Elapsed.TotalSeconds.ToString("N2") + "s" + indentAfterString;
			if (useSingleLog)
			{
				sb.AppendLine(text);
			}
			else
			{
				Log(text);
			}

			foreach (Node child in node.children)
			{
				PrintResults(child, indentLevel + 1, sb);
			}

			if (useSingleLog && node.parent == null)
			{
				// Cut off last ending line break to prevent an empty line at the end.
				sb.Length -= Environment.NewLine.Length;
				Log(sb.ToString());
			}
		}

		private void Log(string text)
		{
			// Disabled matches no case, so nothing is logged.
			switch (preferenceSelector.GetPreferences().logTimekeeperAs)
			{
				case TimekeeperManager.LogAs.Log:
					Debug.Log(text);
					break;
				case TimekeeperManager.LogAs.Warning:
					Debug.LogWarning(text);
					break;
				case TimekeeperManager.LogAs.Error:
					Debug.LogError(text);
					break;
				case TimekeeperManager.LogAs.Special:
					debugFeedManager.LogSpecial(text);
					break;
			}
		}

		class Node
		{
			public Node parent;
			public string description;
			public Stopwatch stopwatch = new Stopwatch();
			public List<Node> children = new List<Node>();
		}
	}
}
