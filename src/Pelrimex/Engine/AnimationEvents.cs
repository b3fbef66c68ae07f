/*
 * Separates the engine's simulation from its presentation. Engine code such as Enemy.OnHit calls a
 * plain method here, and that method raises the one matching public event for whatever animation
 * or logging layer has subscribed. Each of the 32 events has exactly one raising method. Each
 * raiser passes its arguments on unchanged through a null-conditional invoke, so a call with no
 * subscriber does nothing. The class keeps no state beyond its subscriber lists, so the order of
 * signals is set entirely by the callers.
 */
namespace Pelrimex.Engine
{
  using System;
  using System.Collections.Generic;
  public class AnimationEvents
  {
    public event Action OnNewSegment;
    public event Action OnStartRound;
    public event Action OnFinalSegment;
    public event Action<int, int, int, ActionType> OnSequenceIndex;
    /// <summary>
    /// Dictionaries and lists go out by reference, not as copies. Every subscriber sees the same
    /// instance, so a change one handler makes is visible to the handlers after it.
    /// </summary>
    public event Action<int, int, float, Dictionary<int, List<int>>> OnMoveTo;
    public event Action<float, int> OnRoundAim;
    /// <summary>
    /// Hit ghosts are passed as (enemy index, ghost y) pairs; the final float is a y value
    /// separate from the current y.
    /// </summary>
    public event Action<float, float, float, List<(int enemyIndex, int y)>, float> OnAimTo;
    public event Action<ActionType> OnFire;
    public event Action<Explosion> OnExplosion;
    /// <summary>
    /// Same signature as OnMovePinhead: an index, then the target cell as an (x, y) tuple, then the
    /// facing flag from MoveEnemy's facingLeft parameter.
    /// </summary>
    public event Action<int, (int, int), bool> OnMoveEnemy;
    public event Action<int, (int, int), bool> OnMovePinhead;
    public event Action<int> OnDestroyEnemy;
    public event Action<int> OnSpecialHitAnimation;
    public event Action<bool> OnSignalEnemyMove;
    public event Action<List<MovementSequence>> OnMoveEnemiesInOrder;
    public event Action<int, bool, bool> OnDropToGround;
    public event Action OnSignalGargoylesStartFalling;
    public event Action OnWinGame;
    public event Action<string> OnLog;
    public event Action<int, int, ActionType> OnStartBombTravel;
    public event Action<int, int, List<int>> OnDoBombTravel;
    public event Action<float, float, int> OnBombPoof;
    public event Action OnEndBombTravel;
    /// <summary>
    /// One entry per pulled enemy: index, new cell, facing, and whether it hit a ghost.
    /// </summary>
    public event Action<List<(int, (int, int), bool, bool)>> OnMagnetEnemies;
    public event Action<(int, int)> OnPlaceMine;
    public event Action<(int, int)> OnExplodeMine;
    public event Action<Dictionary<int, int>, int> OnRemapEnemies;
    public event Action<int> OnPausePoint;
    public event Action OnSignalEnd;
    public event Action<int, bool> OnDisableBumper;
    public event Action<int> OnHideItem;
    public event Action<int> OnRaiseLoop;

    /// <summary>
    /// The ?. reads the delegate once before calling it, so a subscriber removed at the same moment
    /// cannot cause a null dereference. Every raiser below uses the same pattern.
    /// </summary>
    public void NewSegment()
    {
      this.OnNewSegment?.Invoke();
    }

    public void Log(string message)
    {
      this.OnLog?.Invoke(message);
    }

    public void SequenceIndex(int index, int position, int total, ActionType type)
    {
      this.OnSequenceIndex?.Invoke(index, position, total, type);
    }

    public void MoveTo(int from, int to, float y, Dictionary<int, List<int>> ghostHit)
    {
      this.OnMoveTo?.Invoke(from, to, y, ghostHit);
    }

    /// <summary>
    /// Tuple element names exist only at compile time, so this unnamed (int, int) list matches the
    /// event's named element type with no conversion.
    /// </summary>
    public void AimTo(float from, float percent, float y, List<(int, int)> hitGhosts, float finalY)
    {
      this.OnAimTo?.Invoke(from, percent, y, hitGhosts, finalY);
    }

    public void RoundAim(float from, int to)
    {
      this.OnRoundAim?.Invoke(from, to);
    }

    public void Fire(ActionType actionType)
    {
      this.OnFire?.Invoke(actionType);
    }

    public void Explosion(Explosion explosion)
    {
      this.OnExplosion?.Invoke(explosion);
    }

    /// <summary>
    /// Sends one enemy per call, whereas MoveEnemiesInOrder and MagnetEnemies send a whole batch in
    /// a single event.
    /// </summary>
    public void MoveEnemy(int enemyIndex, (int x, int y) pos, bool facingLeft)
    {
      this.OnMoveEnemy?.Invoke(enemyIndex, pos, facingLeft);
    }

    /// <summary>
    /// For a single hit, Enemy.OnHit raises at most one of this or SpecialHitAnimation. Which one
    /// depends on the TileId, and some cases raise neither.
    /// </summary>
    public void DestroyEnemy(int enemyIndex)
    {
      this.OnDestroyEnemy?.Invoke(enemyIndex);
    }

    /// <summary>
    /// Internal, as are ExplodeMine and SignalGargoylesStartFalling. Code outside the assembly can
    /// subscribe to these events but cannot raise them.
    /// </summary>
    internal void SpecialHitAnimation(int enemyIndex)
    {
      this.OnSpecialHitAnimation?.Invoke(enemyIndex);
    }

    public void MoveEnemiesInOrder(List<MovementSequence> toMove)
    {
      this.OnMoveEnemiesInOrder?.Invoke(toMove);
    }

    public void SignalEnemyMove(bool hasted)
    {
      this.OnSignalEnemyMove?.Invoke(hasted);
    }

    /// <summary>
    /// faceLeftIfPossible defaults to false, so callers that omit it hand false to subscribers.
    /// </summary>
    public void DropToGround(int indexInEnemyArray, bool breaksCart, bool faceLeftIfPossible = false)
    {
      this.OnDropToGround?.Invoke(indexInEnemyArray, breaksCart, faceLeftIfPossible);
    }

    public void WinGame()
    {
      this.OnWinGame?.Invoke();
    }

    public void StartRound()
    {
      this.OnStartRound?.Invoke();
    }

    public void FinalSegment()
    {
      this.OnFinalSegment?.Invoke();
    }

    /// <summary>
    /// StartBombTravel, DoBombTravel and EndBombTravel are separate signals, and nothing here
    /// enforces that they arrive in that order or in pairs.
    /// </summary>
    public void StartBombTravel(int bombX, int bombY, ActionType bombType)
    {
      this.OnStartBombTravel?.Invoke(bombX, bombY, bombType);
    }

    public void DoBombTravel(int bombX, int bombY, List<int> hit)
    {
      this.OnDoBombTravel?.Invoke(bombX, bombY, hit);
    }

    public void EndBombTravel()
    {
      this.OnEndBombTravel?.Invoke();
    }

    public void BombPoof(float bombX, float bombY, int hitWall)
    {
      this.OnBombPoof?.Invoke(bombX, bombY, hitWall);
    }

    public void RemapEnemies(Dictionary<int, int> remap, int newSize)
    {
      this.OnRemapEnemies?.Invoke(remap, newSize);
    }

    public void PausePoint(int index)
    {
      this.OnPausePoint?.Invoke(index);
    }

    public void DisableBumper(int index, bool disabled)
    {
      this.OnDisableBumper?.Invoke(index, disabled);
    }

    public void SignalEnd()
    {
      this.OnSignalEnd?.Invoke();
    }

    public void MagnetEnemies(List<(int index, (int x, int y) pos, bool facingLeft, bool ghostHit)> magnetedEnemies)
    {
      this.OnMagnetEnemies?.Invoke(magnetedEnemies);
    }

    public void HideItem(int index)
    {
      this.OnHideItem?.Invoke(index);
    }

    public void RaiseLoop(int index)
    {
      this.OnRaiseLoop?.Invoke(index);
    }

    public void PlaceMine((int x, int y) pos)
    {
      this.OnPlaceMine?.Invoke(pos);
    }

    internal void ExplodeMine((int x, int y) pos)
    {
      this.OnExplodeMine?.Invoke(pos);
    }

    internal void SignalGargoylesStartFalling()
    {
      this.OnSignalGargoylesStartFalling?.Invoke();
    }

    public void MovePinhead(int index, (int x, int y) pos, bool facingLeftAtEnd)
    {
      this.OnMovePinhead?.Invoke(index, pos, facingLeftAtEnd);
    }
  }
}
