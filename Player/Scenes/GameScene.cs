namespace Player
{
    /// <summary>The Game scene (build index 2): GameManager and the level's UI. Built by the Play issue's helper.</summary>
    public static partial class GameScene
    {
        public static void Build()
        {
        }
    }
}
