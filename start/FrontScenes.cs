namespace Start
{
    /// <summary>
    /// Builders of the boot scene, the launcher and the main menu.
    /// </summary>
    public static class FrontScenes
    {
        public static void BuildBoot()
        {
        }

        public static void BuildLauncher()
        {
        }

        public static void BuildMainMenu()
        {
        }
    }
}
