using System;
using UnityEngine;

namespace Toolbox
{
	/// <summary>
	/// Malkov tools. Useful for continuously defining the next output in a non-predictable sequence.
	/// </summary>
	public class MalkovTools
	{
		/// <summary>
		/// Generates the chain.
		/// </summary>
		/// <param name="chain">Chain.</param>
		public static void GenerateChain(float[,] chain)
		{
			GenerateChain(chain, RandomFunction);
		}

        /// <summary>
        /// Generates the chain.
        /// </summary>
        /// <param name="chain">Chain.</param>
        /// <param name="randomFunction">Random function, replacing the default function with whatever you want.</param>
        public static void GenerateChain(float[,] chain, Func<float> randomFunction)
        {
			if (chain.GetLength(0) != chain.GetLength(1))
				throw new Exception("Invalid dimensions!");

            // Each row is filled with random weights and divided by its sum, so it sums to 1 and
            // row r gives the chances of moving on from state r.
            int dimensions = chain.GetLength(0);
            for (var row = 0; row < dimensions; row++)
            {
                var sum = 0f;
                for (var col = 0; col < dimensions; col++)
                {
					var result = randomFunction();
                    chain[row, col] = result;
                    sum += result;
                }
                

                // A row summing to zero is left unnormalized, avoiding a division by zero.
                if (sum == 0f) continue;

                for (var col = 0; col < dimensions; col++)
                    chain[row, col] /= sum;
            }
        }

		/// <summary>
		/// Next the specified chain in the specified column (where the result is to be used to look up the next number in the chain).
		/// </summary>
		/// <param name="chain">Chain.</param>
		/// <param name="column">Column.</param>
		public static int Next(float[,] chain, int column)
		{
			return Next(chain, column, RandomFunction);
		}

        /// <summary>
        /// Next using the specified random function.
        /// </summary>
        /// <param name="chain">Chain.</param>
        /// <param name="column">Column.</param>
        /// <param name="randomFunction">Random function.</param>
        public static int Next(float[,] chain, int column, Func<float> randomFunction)
        {
            float randVal = randomFunction();
            // Walks the running total of row column until it exceeds randVal: for [0.2, 0.5, 0.3]
            // and 0.6 the result is 1. The last index is returned if rounding leaves the total
            // short.
            float value = chain[column, 0];
            int output = 0;
            while (randVal >= value && output < chain.GetLength(1) - 1)
                value += chain[column, ++output];

            return output;

        }

		private static float RandomFunction()
		{
			return UnityEngine.Random.value;
		}
	}
}
