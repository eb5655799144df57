namespace LibTessDotNet
{
    /// <summary>
    /// The tessellator supports different ways of determining which areas of the polygon are inside the contours
    /// </summary>
    public enum WindingRule
    {
        /// <summary>
        /// Odd-numbered regions are classified as being inside the contour
        /// </summary>
        EvenOdd,

        /// <summary>
        /// All non-zero regions are classified as being inside the contour
        /// </summary>
        NonZero,

        /// <summary>
        /// Positive regions are classified as being inside the contour
        /// </summary>
        Positive,

        /// <summary>
        /// Negative regions are classified as being inside the contour
        /// </summary>
        Negative,

        /// <summary>
        /// Regions having absolute value greater than or equal to 2 are classified as being inside the contour
        /// </summary>
        AbsGeqTwo
    }
}
