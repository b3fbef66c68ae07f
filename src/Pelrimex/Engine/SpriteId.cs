/*
 * Sprite identifiers; None equals TileId.Empty, which is 0.
 */
namespace Pelrimex.Engine;

public enum SpriteId
{
    None = TileId.Empty,
    CalOgBomba = 1,
    Target = 2
}
