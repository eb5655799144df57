namespace Start
{
    /// <summary>
    /// Builder of the World scene.
    /// </summary>
    public static class WorldScene
    {
        public static void Build()
        {
        }
    }
}
