/*
 * Four explosion shapes, numbered 0 to 3 in declaration order; Explosion stores one.
 */
namespace Pelrimex.Engine;

public enum ExplosionType
{
    Hit,
    Tiny,
    X,
    Plus
}
