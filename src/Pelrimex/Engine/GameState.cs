/*
 * Game outcome; Playing is 0, so a default GameState reads as Playing.
 */
namespace Pelrimex.Engine;

public enum GameState
{
    Playing,
    Won,
    Lost
}
