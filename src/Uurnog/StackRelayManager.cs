/*
 * Keeps a stack of Configuration values with a separate length counter and converts it to and from
 * strings. Push and Pop schedule a delayed save through the SaveManager fetched in OnAwake.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Uurnog
{
    public class StackRelayManager : DravaVia.OctopusManagerBase
    {
        public int maxStackSize = 9;
        private Stack<Configuration> stack = new Stack<Configuration>();
        private int length;
        private SaveManager saveManager;
        public override void OnAwake()
        {
            saveManager = DravaVia.Octopus.GetManager<SaveManager>();
        }
        public void Clear()
        {
            stack.Clear();
            length = 0;
        }
        public int GetLength()
        {
            return length;
        }
        public void Push(Configuration configuration)
        {
            stack.Push(configuration);
            length++;
            saveManager.SaveProgressDelayed(false, false, $"Configuration pushed into the stack relay.");
        }
        /// <summary>
        /// Call only when the stack holds an entry.
        /// </summary>
        public Configuration Pop()
        {
            length--;
            saveManager.SaveProgressDelayed(false, false, $"Configuration popped from the stack relay.");
            return stack.Pop();
        }
        public string[] GetStackAsConfigurationStrings()
        {
            // ToArray lists the top first, and SetStackFromConfigurationStrings pushes in reverse,
            // so this order round-trips: ["a","b","c"] is restored with "a" on top.
            var stackArray = stack.ToArray();
            return stackArray.Select(c => c.ToString()).ToArray();
        }
        public void SetStackFromConfigurationStrings(string[] newStack)
        {
            stack.Clear();
            length = newStack.Length;

            for(int i = newStack.Length - 1; i >= 0; i--)
            {
                stack.Push(Configuration.StringToConfiguration(newStack[i]));
            }
        }
        /// <summary>
        /// Changes made through the returned stack do not update length or trigger a save.
        /// </summary>
        public Stack<Configuration> GetRawStack()
        {
            return stack;
        }
    }
}
