namespace LibTessDotNet
{
    /// <summary>
    /// Element type
    /// </summary>
    public enum ElementType
    {
        /// <summary>
        /// A mesh containing triangles
        /// </summary>
        Polygons,

        /// <summary>
        /// A mesh containing polygon of 'PolySize' vertices
        /// Uses 'PolySize + PolySize + 2' ints per vertex. First 'PolySize' ints contains indices to the contour vertices. Second 'PolySize' int contains index of the first neighbour. Last 2 ints contains VertexIndex and ContourIndex.
        /// </summary>
        ConnectedPolygons,

        /// <summary>
        /// Boundary contours
        /// Each vertex contains 4 ints. First 2 int contains VertexIndex and ContourIndex, second 2 ints contains vertices. Besure to 'Preprocess' the tessellation for 'ForceOrientation' to work properly
        /// </summary>
        BoundaryContours
    }
}
