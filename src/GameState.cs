/*
 * Names the game's phases: attract, playing, level-up and game over.
 */
namespace PickupTheCrew
{
    public enum GameState
    {
        Attract,
        Playing,
        LevelUp,
        GameOver
    }
}
