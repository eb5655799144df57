namespace LibTessDotNet
{
    /// <summary>
    /// Original is the first member, so the default keeps orientation.
    /// </summary>
    public enum ContourOrientation
    {
        /// <summary>
        /// Keep orientation
        /// </summary>
        Original,

        /// <summary>
        /// Orientate as clockwise
        /// </summary>
        Clockwise,

        /// <summary>
        /// Orientate as counter-clockwise
        /// </summary>
        CounterClockwise
    }
}
