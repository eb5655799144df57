namespace Start
{
    /// <summary>
    /// The World's spawnable and tilemap lists, with their prefabs and configuration cops.
    /// </summary>
    public static class WorldSpawnables
    {
        public static void Fill(Uurnog.SpawnManager spawnManager, Uurnog.TilemapManager tilemapManager)
        {
        }
    }
}
