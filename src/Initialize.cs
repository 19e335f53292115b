//Game settings and play flags, shared by the game's scripts
public static class Initialize {

    public static float px_scale = 100f; //Pixels for one metre
    /// <summary>
    /// Tests compare a landed hero's y with this value exactly.
    /// </summary>
    public static float floor_y = -343f; //Height of the floor, where the character stands
    public static float max_x = 580f; //Side walls at -max_x and max_x
    public static float max_y = 250f; //Highest point the character can reach
    public static float max_slide = 0.6f; //Duration (in seconds) of a slide
    public static int FX = 1; //1 if sound effects are on, 0 if off
    /// <summary>
    /// Bullet time sets it to 0.25 for 6 s, then it returns to 1.
    /// </summary>
    public static float t_factor = 1f; //Time factor of the coconuts, lowered during bullet time
    public static bool Playing = false; //Normal play is running
    public static bool PlayingBonus = false; //The bonus round is running
}
