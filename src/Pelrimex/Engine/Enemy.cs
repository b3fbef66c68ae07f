/*
 * Holds one enemy's live board state and decides its reaction to a hit. OnHit chooses the reaction
 * from the TileId, reports it through AnimationEvents and appends any explosion to the caller's
 * list. When the tile has a nonzero death velocity, OnHit also adds the enemy to deathMovers. The
 * caller then asks AfterDeathMove about each mover, supplying a lookup for enemies at given cells.
 */
namespace Pelrimex.Engine
{
  using System;
  using System.Collections.Generic;

  public class Enemy
  {
    public readonly TileInfo Info;
    public bool FacingLeft;
    public int X;
    public int Y;
    public int MovementIndex;
    public bool WasHit;
    public int IndexInEnemyArray;
    public int ConnectedToIndex;
    public bool SpawnAnimation;

    /// <summary>
    /// Info is copied as a reference, so the copy shares one TileInfo with the source.
    /// SpawnAnimation is reset to false instead of copied.
    /// </summary>
    public Enemy(Enemy enemy)
    {
      Info = enemy.Info;
      FacingLeft = enemy.FacingLeft;
      X = enemy.X;
      Y = enemy.Y;
      MovementIndex = enemy.MovementIndex;
      WasHit = enemy.WasHit;
      IndexInEnemyArray = enemy.IndexInEnemyArray;
      ConnectedToIndex = enemy.ConnectedToIndex;
      SpawnAnimation = false;
    }

    public Enemy(int index, TileInfo info, int x, int y, bool facingLeft)
    {
      Info = info;
      X = x;
      Y = y;
      FacingLeft = facingLeft;
            // A ShieldMouse facing right starts at MovementIndex 2; every other enemy starts at 0.
            MovementIndex = info.Id == TileId.ShieldMouse && !facingLeft ? 2 : 0;
      WasHit = false;
      IndexInEnemyArray = index;
      ConnectedToIndex = -1;
      SpawnAnimation = false;
    }

    /// <summary>
    /// Balloner and BallonerTop return early, so they never join deathMovers, even when their tile
    /// has a death velocity.
    /// </summary>
    public void OnHit(AnimationEvents anim, List<Enemy> deathMovers, List<Explosion> explosions)
    {
      switch(Info.Id)
      {
        case TileId.Starfish:
        case TileId.PropellerStarfish:
          anim.DestroyEnemy(IndexInEnemyArray);
          explosions.Add(new Explosion() { ExplosionType = ExplosionType.X, X = X, Y = Y });
          WasHit = true;
          break;
        case TileId.Crossfish:
          anim.DestroyEnemy(IndexInEnemyArray);
          explosions.Add(new Explosion() { ExplosionType = ExplosionType.Plus, X = X, Y = Y });
          WasHit = true;
          break;
        case TileId.DeepOne:
        case TileId.Gargoyle:
          anim.SpecialHitAnimation(IndexInEnemyArray);
          WasHit = true;
          break;
        case TileId.Balloner: // balloners explode on impact
        case TileId.BallonerTop:
          anim.DestroyEnemy(IndexInEnemyArray);
          WasHit = true;
          return;
        case TileId.Crab1:
        case TileId.Crab2:
          // Only an even MovementIndex counts as a hit. At index 1 the crab gets no animation and
          // WasHit stays false.
          if(MovementIndex % 2 == 0)
          {
            anim.SpecialHitAnimation(IndexInEnemyArray);
            WasHit = true;
          }
          break;
        case TileId.BeholderEye:
          anim.SpecialHitAnimation(IndexInEnemyArray);
          WasHit = true;
          break;
        case TileId.Beholder:
          break;
        case TileId.DragonDrop:
        case TileId.DragonLink:
          anim.SpecialHitAnimation(IndexInEnemyArray);
          WasHit = true;
          break;
        default:
          anim.DestroyEnemy(IndexInEnemyArray);
          WasHit = true;
          break;
      }
      // Also reached by a missed crab or a Beholder, which can become death movers without WasHit
      // being set.
      if(Info.DeathVx != 0 || Info.DeathVy != 0)
      {
        deathMovers.Add(this);
      }
    }

    /// <summary>
    /// Returns true once the flight is over and does not change X or Y itself. For example, Y = 21
    /// or Y = -6 ends it at once.
    /// </summary>
    public bool AfterDeathMove(AnimationEvents anim, List<Explosion> explosions, Func<HashSet<(int x, int y)>, bool, List<Enemy>> getEnemiesAt)
    {
      if(Y < -5 || Y > 20)
      {
        return true;
      }
      switch(Info.Id)
      {
        case TileId.Balloner: // balloners explode immediately on low kick.
          if(Y <= 0)
          {
            return true;
          }
          goto case TileId.DeepOne;
        case TileId.DeepOne:
        case TileId.BallonerTop:
          // tiny explosion if hits something.
          if(getEnemiesAt(new HashSet<(int x, int y)> { (X, Y) }, false).Count > 0)
          {
            explosions.Add(new Explosion() { ExplosionType = ExplosionType.Tiny, X = X, Y = Y });
            return true;
          }
          break;
      }
      return false;
    }
  }
}
