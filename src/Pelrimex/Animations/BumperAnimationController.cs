/*
 * Builds and drives the bumper and wall visuals for a game. UpdateBumpers destroys the previous
 * set and creates one animator per playfield bumper and wall. Bumpers are kept in playfield order
 * and walls by field index. The other methods look them up by those keys and animate them either
 * at once or as queued steps on the AnimationSequencer.
 */
using System.Collections.Generic;
using Pelrimex.Data;
using Pelrimex.Engine;
using UnityEngine;

namespace Pelrimex.Animations
{
    public class BumperAnimationController : MonoBehaviour
    {
        private readonly List<BumperAnimator> _bumpers = new();
        private readonly Dictionary<int, BumperAnimator> _walls = new();

        [SerializeField] private AnimationSequencer _sequencer;
        [SerializeField] private AnimateOneShotController _oneShotController;
        
        [SerializeField] private BumperAnimator _bumperPrefab;
        [SerializeField] private BumperAnimator _redBumperPrefab;
        [SerializeField] private BumperAnimator _blueBumperPrefab;
        [SerializeField] private BumperAnimator _dragonBumperPrefab;
        [SerializeField] private BumperAnimator _wallPrefab;
        

        private RuntimeData _runtimeData = null!;

        public void Initialize(RuntimeData runtimeData)
        {
            _runtimeData = runtimeData;
        }

        public void UpdateBumpers(Game game)
        {
            // Unity destroys these objects at the end of the frame, and the collections are
            // cleared at once so that lookups reach only the new set.
            foreach (var bumper in _bumpers)
            {
                Destroy(bumper.gameObject);
            }

            foreach (var wall in _walls.Values)
            {
                Destroy(wall.gameObject);
            }

            _bumpers.Clear();
            _walls.Clear();

            // List order matches Playfield.Bumpers, so an engine bumper index also picks its
            // animator. Blue, red and dragon ids get their own prefab and any other id gets the
            // plain one. Adding 0.5 centres each bumper in its tile.
            for (int index = 0; index < game.Playfield.Bumpers.Length; index++)
            {
                var bumperData = game.Playfield.Bumpers[index];
                BumperAnimator bumper;
                if (bumperData.Id == BumperId.Blue)
                {
                    bumper = Instantiate(_blueBumperPrefab, transform);
                }
                else if (bumperData.Id == BumperId.Red)
                {
                    bumper = Instantiate(_redBumperPrefab, transform);
                }
                else if (bumperData.Id == BumperId.Dragon)
                {
                    bumper = Instantiate(_dragonBumperPrefab, transform);
                }
                else
                {
                    bumper = Instantiate(_bumperPrefab, transform);
                }

                bumper.transform.position = new Vector3(
                    bumperData.X + 0.5f,
                    bumperData.Y + 0.5f, 0);
                _bumpers.Add(bumper);
                bumper.Idle(bumperData.Disabled);
            }

            // Dictionary.Add throws if Walls lists an index twice. Walls are not parented to this
            // object, and they sit 0.5 below the position that IndexToPos returns.
            foreach (var wallIndex in game.Walls)
            {
                var wall = Instantiate(_wallPrefab);
                _walls.Add(wallIndex, wall);
                var pos = game.Playfield.IndexToPos(wallIndex);
                wall.transform.position = new Vector3(pos.X, pos.Y - 0.5f);
            }
        }

        /// <summary>
        /// Queues the idle change and a ting effect in the sequencer's current segment. The
        /// position is read now, at registration, not when the step plays.
        /// </summary>
        public void DisableBumper(int index, bool disabled)
        {
            var bumper = _bumpers[index];
            _sequencer.RegisterCoroutine(() =>
            {
                bumper.Idle(disabled);
                return null!;
            });
            var pos = (Vector2)bumper.transform.position;
            _sequencer.RegisterCoroutine(() => _oneShotController.PlayOneShot(AnimateOneShotController.AnimationType.Ting, pos));
        }

        /// <summary>
        /// These play at once instead of through the sequencer; an index that UpdateBumpers did not
        /// build throws.
        /// </summary>
        public void BumpBumperInstant(int index)
        {
            _bumpers[index].Bumped(_runtimeData);
        }
        public void BumpWallInstant(int fieldIndex)
        {
            _walls[fieldIndex].Bumped(_runtimeData);
        }
    }
}
