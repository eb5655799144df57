using UnityEngine;

namespace Toolbox
{
	/// <summary>
	/// Tools for performing inverse kinelogical calculations.
	/// </summary>
	public class IKTools
	{
        /// <summary>
        /// Solve for angle0 and angle1 to make an object at a target X, Y position, given lengths of two segments (bones)
        /// Whether or not it can be done successfully is returned in a boolean, an angle calculation is still made
        /// </summary>
        /// <returns>
        /// Whether the target was successfully reached (IKTools will still do its best to reach the target)
        /// </returns>
        /// <param name="angle0">
        /// The angle moving from the root joint (shoulder) and the first bone (bicep)
        /// </param>
        /// <param name="angle1">
        /// The angle moving from the first bone to the second bone (bicep to forearm)
        /// </param>
        /// <param name="solvePosAngle2">
        /// If set to <c>true</c> solve for the positive angle that arises from the negative forward direction of the X axis.
        /// For a 2D character hand matching with the ground, this would mean the character's elbow faces downwards
        /// (this is the most commonly used solution)
        /// </param>
        /// <param name="length0">
        /// Length of the first bone
        /// </param>
        /// <param name="length1">
        /// Length of the second bone
        /// </param>
        /// <param name="targetX">
        /// The X coordinate to reach (joint1)
        /// </param>
        /// <param name="targetY">
        /// The Y coordinate to reach (joint1)
        /// </param>
        public static bool Solve2Bone2D(out float angle0, out float angle1, bool solvePosAngle2, float length0, float length1, float targetX, float targetY)
        {
            // Angles are in radians. With lengths 1 and 1 and target (1, 1), cos2 is 0, angle1 is
            // π/2 and angle0 is 0, which puts the elbow at (1, 0).
            bool solved = true;

            float sqrMag = targetX * targetX + targetY * targetY;

            float sin2;
            float cos2;
            float denom = 2f * length0 * length1;

            if (denom > Mathf.Epsilon)
            {
                // Law of cosines for the elbow: the squared target distance equals l0² + l1² +
                // 2·l0·l1·cos(angle1).
                cos2 = (sqrMag - length0 * length0 - length1 * length1) / denom;

                if (cos2 < -1.0 || cos2 > 1.0)
                    solved = false;

                // A target out of reach is clamped to a fully straight or fully folded arm aimed
                // at it, and is still reported as unsolved.
                cos2 = Mathf.Max(-1f, Mathf.Min(1f, cos2));

                angle1 = Mathf.Acos(cos2);

                // Negating angle1 gives the mirror-image elbow.
                if (solvePosAngle2 == false)
                    angle1 = -angle1;

                sin2 = Mathf.Sin(angle1);
            }
            else
            {
                // The joints are in the same position, can't determine angle1
                // Due to float precision, it we can't cast the radius of the
                // sum of the two lengths as a float, cast it as a double, then
                // cast the bounds as floats is one such failure. Don't ask my
                // why, but this fixes it.
                double sumLength = (length0 + length1) * (length0 + length1);
                // Reached only when a bone length is about zero; the target counts as reached only
                // at a squared distance of (l0 + l1)².
                if (sqrMag < sumLength - Mathf.Epsilon || sqrMag > sumLength + Mathf.Epsilon)
                    solved = false;

                angle1 = 0f;
                cos2 = 1f;
                sin2 = 0f;
            }

            float cos1 = length0 + length1 * cos2;
            float sin1 = length1 * sin2;

            // Rotates the target back by the elbow's contribution, so atan2 gives the shoulder
            // angle.
            float tan1Y = targetY * cos1 - targetX * sin1;
            float tan1X = targetX * cos1 + targetY * sin1;

            angle0 = Mathf.Atan2(tan1Y, tan1X);

            // Hopefully solved = true, but it may not be depending on the target: http://mathworld.wolfram.com/ProjectivePoint.html
            return solved;
        }
	}
}
