/*
 * Builds a colored tutorial string for an instruction from the list a subclass returns. A single
 * entry that is exactly one gamepad tag is returned unchanged. Otherwise each entry is wrapped in
 * the main color and joined with a slash in the separator color, and a gamepad tag inside that
 * path yields an error string. A null list gives an empty string, and an empty list gives a
 * colored N/A.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using DravaVia;

namespace Uurnog
{
	public abstract class TutorialManagerBase : OctopusManagerBase
	{
		public enum Instruction
        {
			MoveHorizontally,
			Jump,
			PickUp,
			PutDown,
			Throw,
			Use,
			EnterDoor,
			Backpack,
			Menu,
			MoveVertically,
			DoggyJump,
			Bark,
			Ruff,
			Whine
        }

		public Mesh joystickBackgroundMesh;
		public Mesh joystickHighlightedBackgroundMesh;

		public Mesh[] joystickButtonMeshes;
		public Mesh[] joystickDirectionalMeshes;

		public Color32 color;
		public Color32 separatorColor;

		public System.Action onTutorialInstructionsChanged;

		/// <summary>
		/// The lazy groups capture the text before and after the first comma up to the first
		/// closing brace.
		/// </summary>
		Regex gamepadRegex = new Regex(@"\{gamepad\:(.*?),(.*?)\}");

		public string GetControllerTutorial(Instruction instruction)
		{
			List<string> instructions = GetInstructions(instruction);

			if (null == instructions)
			{
				return string.Empty;
			}
			else if (instructions.Count == 1 && gamepadRegex.IsMatch(instructions[0]))
			{
				Match match = gamepadRegex.Match(instructions[0]);
				// Match finds the first occurrence, so any text before or after the tag makes the
				// lengths differ.
				if (match.Length != instructions[0].Length)
				{
					return "[Parse Error]";
				}

				return instructions[0];
			}
			else if (instructions.Count >= 1)
			{
				string result = string.Empty;

				for (int i = 0; i < instructions.Count; i++)
				{
					// A gamepad tag is only valid when it is the sole entry; anywhere else it
					// aborts the whole string.
					if (gamepadRegex.IsMatch(instructions[i]))
					{
						return "[Invalid Use Of Gamepad Tag]";
					}

					result += "<color=" + ColorTools.Color32ToString(color) + ">" + instructions[i] + "</color>";

					// For entries A and B, the result is A in the main color, then " / " in the
					// separator color, then B. No separator follows the last entry.
					if (i != instructions.Count - 1)
					{
						result += " <color=" + ColorTools.Color32ToString(separatorColor) + ">/</color> ";
					}
				}

				return result;
			}
			else
			{
				return "<color=" + ColorTools.Color32ToString(color) + ">N/A</color>";
			}
		}

        /// <summary>
        /// Subclasses have to override this, because the base throws and would make
        /// GetControllerTutorial fail.
        /// </summary>
        protected virtual List<string> GetInstructions(Instruction instruction)
        {
			throw new System.NotImplementedException("No override found!");
		}
	}
}
