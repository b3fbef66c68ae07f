/*
 * Bumper is a mutable grid entry with an id, a cell and a Disabled flag. BumperData is an internal
 * value type that ties a bumper tile to an int back reference and a break flag.
 */
namespace Pelrimex.Engine
{
  public class Bumper
  {
    public BumperId Id;
    public int X;
    public int Y;
    public bool Disabled;
    public Bumper() { }

    /// <summary>
    /// Copies every field, so the Disabled flag of a duplicate can change without touching the
    /// source.
    /// </summary>
    public Bumper(Bumper bumper)
    {
      this.Id = bumper.Id;
      this.X = bumper.X;
      this.Y = bumper.Y;
      this.Disabled = bumper.Disabled;
    }
  }

  internal struct BumperData
  {
    public BumperTile Tile;
    public int BackRef;
    public bool BreakIfBounced;

    public BumperData(BumperTile tile, int backRef, bool breakIfBounced)
    {
      Tile = tile;
      BackRef = backRef;
      BreakIfBounced = breakIfBounced;
    }
  }
}
