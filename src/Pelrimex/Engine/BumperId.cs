/*
 * Four bumper variant identifiers, numbered 0 to 3.
 */
namespace Pelrimex.Engine;

public enum BumperId
{
    White = 0,
    Blue = 1,
    Red = 2,
    Dragon = 3
}
