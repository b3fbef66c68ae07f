using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using Pelrimex.Animations;
using Pelrimex.Data;
using Pelrimex.Engine;
using UnityEngine;
using static Player.SceneKit;
using ParticleType = Pelrimex.Animations.ParticleEmitterController.ParticleType;
using OneShotType = Pelrimex.Animations.AnimateOneShotController.AnimationType;

namespace Player
{
    /// <summary>
    /// The Game scene's world: the AnimationSequencer with its controllers (enemies, bumpers, mines,
    /// one-shot effects, particles), the player's cart with its aim, and their prefabs. One enemy
    /// prefab per enemy type that a map or the engine puts on the field.
    /// </summary>
    public static partial class GameScene
    {
        static AnimationSequencer BuildAnimation(GameUi ui, StaticData staticData)
        {
            var root = new GameObject("AnimationSequencer");
            var sequencer = root.AddComponent<AnimationSequencer>();
            var enemies = Child("Enemies", root.transform).AddComponent<EnemyAnimationController>();
            var bumpers = Child("Bumpers", root.transform).AddComponent<BumperAnimationController>();
            var mines = Child("Mines", root.transform).AddComponent<MineAnimationController>();
            var oneShots = Child("OneShots", root.transform).AddComponent<AnimateOneShotController>();
            var particles = Child("Particles", root.transform).AddComponent<ParticleEmitterController>();
            var player = BuildPlayer(root.transform, oneShots, bumpers);

            Set(sequencer, "_enemyController", enemies);
            Set(sequencer, "_bumperController", bumpers);
            Set(sequencer, "_mineController", mines);
            Set(sequencer, "_playerMovement", player);
            Set(sequencer, "_oneShotController", oneShots);
            Set(sequencer, "_uiLog", ui.Log);
            Set(sequencer, "_uiManager", ui.Manager);
            Set(sequencer, "_particleEmitterController", particles);

            Set(enemies, "_sequencer", sequencer);
            Set(enemies, "_playerMovement", player);
            Set(enemies, "_oneShotController", oneShots);
            Set(enemies, "_particleEmitterController", particles);
            Set(enemies, "_bumperController", bumpers);
            Set(enemies, "_enemyPrefabs", EnemyPrefabs(staticData));
            Set(enemies, "_gargoyleWithLeftWing", SpritePrefab("GargoyleLeftWing"));
            Set(enemies, "_gargoyleWithRightWing", SpritePrefab("GargoyleRightWing"));

            Set(bumpers, "_sequencer", sequencer);
            Set(bumpers, "_oneShotController", oneShots);
            Set(bumpers, "_bumperPrefab", Bumper("Bumper"));
            Set(bumpers, "_redBumperPrefab", Bumper("RedBumper"));
            Set(bumpers, "_blueBumperPrefab", Bumper("BlueBumper"));
            Set(bumpers, "_dragonBumperPrefab", Bumper("DragonBumper"));
            Set(bumpers, "_wallPrefab", Bumper("Wall"));

            Set(mines, "_sequencer", sequencer);
            Set(mines, "_prefab", SpritePrefab("Mine"));

            Set(oneShots, "_prefabs", Enum.GetValues<OneShotType>().Where(t => t != OneShotType.None).Select(type =>
            {
                var oneShot = OneShot(Engine.CreatePrefab(type.ToString()));
                SetProperty(oneShot, "AnimationType", type);
                return oneShot;
            }).ToArray());

            Set(particles, "_prefabs", Enum.GetValues<ParticleType>().Where(t => t != ParticleType.None).Select(type =>
            {
                var prefab = Engine.CreatePrefab($"{type}Particles");
                var emitter = prefab.AddComponent<ParticleEmitter>();
                SetProperty(emitter, "ParticleType", type);
                Set(emitter, "_particles", prefab.AddComponent<ParticleSystem>());
                prefab.AddComponent<ParticleDuration>();
                return emitter;
            }).ToArray());

            return sequencer;
        }

        /// <summary>
        /// The cart (Cal, Bomba and the wagon on one Animator's layers) on the ground row, with its
        /// aim marker and aim line, the overlays AimToSlow draws, the thrown bomb and the magnet bomb.
        /// </summary>
        static PlayerMovement BuildPlayer(Transform parent, AnimateOneShotController oneShots, BumperAnimationController bumpers)
        {
            var player = Child("Player", parent);
            var movement = player.AddComponent<PlayerMovement>();
            Child("Wagon", player.transform).AddComponent<SpriteRenderer>().sprite = Sprite("Wagon");
            var cal = Child("Cal", player.transform, -0.2f, 0.4f).AddComponent<SpriteRenderer>();
            cal.sprite = Sprite("Cal");
            Child("Bomba", player.transform, 0.2f, 0.4f).AddComponent<SpriteRenderer>().sprite = Sprite("Bomba");
            var heldBomb = Child("HeldBomb", player.transform, 0.2f, 0.7f).AddComponent<SpriteRenderer>();

            var aimParent = Child("AimParent", player.transform);
            var aim = Child("Aim", aimParent.transform, 0, 1);
            aim.AddComponent<SpriteRenderer>().sprite = Sprite("Aim");
            var aimLine = Child("AimLine", aimParent.transform).AddComponent<LineRenderer>();
            aimLine.SetPosition(0, aim.transform.localPosition);
            aimLine.SetPosition(1, new Vector3(0, 0.5f, 0));
            var redOverlay = Child("RedOverlay", aimParent.transform).AddComponent<LineRenderer>();
            var greenOverlay = Child("GreenOverlay", aimParent.transform).AddComponent<LineRenderer>();
            var greenRect = Child("GreenRect", aimParent.transform).AddComponent<SpriteRenderer>();
            var verticalBottom = Child("VerticalBottom", aimParent.transform);
            verticalBottom.AddComponent<SpriteRenderer>();
            var verticalTop = Child("VerticalTop", aimParent.transform);
            verticalTop.AddComponent<SpriteRenderer>();
            foreach (var overlay in new Component[] { redOverlay, greenOverlay, greenRect, verticalBottom.transform, verticalTop.transform })
                overlay.gameObject.SetActive(false);

            var bomb = Child("Bomb", parent).AddComponent<BombVisual>();
            Set(bomb, "_framerate", 12f);
            Set(bomb, "_bomb", Child("BombSprite", bomb.transform).AddComponent<SpriteRenderer>());
            Set(bomb, "_trail", Child("Trail", bomb.transform, 0, -0.5f).AddComponent<SpriteRenderer>());
            Set(bomb, "_bombSprites", Frames("ThrownBomb", 4));
            Set(bomb, "_trailAnimationSprites", Frames("Trail", 4));
            bomb.gameObject.SetActive(false);

            var magnet = Child("MagnetBomb", parent).AddComponent<MagBombVisual>();
            var magnetSprites = Child("Sprites", magnet.transform);
            magnetSprites.AddComponent<SpriteRenderer>().sprite = Sprite("MagnetBomb");
            magnetSprites.SetActive(false);
            Set(magnet, "_spriteHolder", magnetSprites);
            Set(magnet, "_leftPs", Child("LeftParticles", magnet.transform, -0.5f).AddComponent<ParticleSystem>());
            Set(magnet, "_rightPs", Child("RightParticles", magnet.transform, 0.5f).AddComponent<ParticleSystem>());

            Set(movement, "_cal", new PlayerMovement.Hashes("Cal"));
            Set(movement, "_bomba", new PlayerMovement.Hashes("Bomba"));
            Set(movement, "_wagon", new PlayerMovement.Hashes("Wagon"));
            Set(movement, "_potionPlusHash", Animator.StringToHash("Cal_PotionPlus"));
            Set(movement, "_potionMinusHash", Animator.StringToHash("Cal_PotionMinus"));
            var animator = player.AddComponent<Animator>();
            Set(movement, "_animator", animator);
            Skin(animator);   // the cart in the kept skin
            Set(movement, "_calSprite", cal);
            Set(movement, "_aimParent", aimParent);
            Set(movement, "_aim", aim.transform);
            Set(movement, "_aimLine", aimLine);
            Set(movement, "_redOverlay", redOverlay);
            Set(movement, "_greenOverlay", greenOverlay);
            Set(movement, "_greenRect", greenRect);
            Set(movement, "_verticalBottom", verticalBottom.transform);
            Set(movement, "_verticalTop", verticalTop.transform);
            Set(movement, "_bombVisual", bomb);
            Set(movement, "_magBomb", magnet);
            Set(movement, "_oneShotController", oneShots);
            Set(movement, "_heldBomb", heldBomb);
            Set(movement, "_heldBombSprites", Frames("HeldBomb", 4));
            Set(movement, "_cauldronHeight", Child("CauldronHeight", player.transform, 0, 0.5f).transform);
            Set(movement, "_splashPosition", Child("SplashPosition", player.transform, 0, 0.5f).transform);
            Set(movement, "_bumperController", bumpers);
            return movement;
        }

        /// <summary>
        /// The enemy prefabs, one per enemy TileId that a map or the engine puts on the field (1-23 and
        /// the balloon top), each with the visual class that EnemyAnimationController's type checks
        /// expect for it. The rest take BaseEnemyVisual, or UpDownEnemyVisual where the tileset gives
        /// the enemy a MoveVy.
        /// </summary>
        static BaseEnemyVisual[] EnemyPrefabs(StaticData staticData)
        {
            var starfish = Enemy<StarfishVisual>(TileId.Starfish);
            Set(starfish, "_animator", starfish.gameObject.AddComponent<Animator>());
            Set(starfish, "_dieHash", Animator.StringToHash("Starfish_Death"));
            var deepOne = Enemy<DeepOneVisual>(TileId.DeepOne);
            Set(deepOne, "_animator", deepOne.gameObject.AddComponent<Animator>());
            Set(deepOne, "_fallingHash", Animator.StringToHash("DeepOne_Projectile"));
            var roc = Enemy<RocVisual>(TileId.Roc);
            Set(roc, "_rockPrefab", SpritePrefab("Rock"));
            Set(roc, "_dropFromLocation", Child("DropFrom", roc.transform, 0, -0.5f).transform);
            var gargoyle = UpDown<GargoyleVisual>(TileId.Gargoyle);
            Set(gargoyle, "_freezeHash", Animator.StringToHash("Gargoyle_Dead"));
            Set(gargoyle, "_startFallingHash", Animator.StringToHash("Gargoyle_StartFalling"));
            Set(gargoyle, "_endFallingHash", Animator.StringToHash("Gargoyle_EndFalling"));
            // The wing that comes back on landing (on the side it faces).
            foreach (var (field, wing) in new[] { ("_leftWing", "LeftWing"), ("_rightWing", "RightWing") })
            {
                var child = Child(wing, gargoyle.transform);
                child.AddComponent<SpriteRenderer>().sprite = Sprite($"Gargoyle{wing}");
                child.SetActive(false);
                Set(gargoyle, field, child);
            }
            var pinhead = Enemy<PinheadVisual>(TileId.Pinhead);
            Set(pinhead, "_animator", pinhead.gameObject.AddComponent<Animator>());
            Set(pinhead, "_fallingHash", Animator.StringToHash("Pinhead_Projectile"));
            var beholder = Enemy<BeholderVisual>(TileId.Beholder);
            Set(beholder, "_animator", beholder.gameObject.AddComponent<Animator>());
            Set(beholder, "_eye", Eye(beholder));
            var eye = Enemy<BeholderEyeVisual>(TileId.BeholderEye);
            Set(eye, "_animator", eye.gameObject.AddComponent<Animator>());
            Set(eye, "_eye", Eye(eye));
            Set(eye, "_beholderStalkIdleHash", Animator.StringToHash("BeholderStalkIdle"));
            var tear = Enemy<BeholderTearVisual>(TileId.BeholderTear);
            Set(tear, "_animator", tear.gameObject.AddComponent<Animator>());
            Set(tear, "_fallSpeed", 8f);
            Set(tear, "_fallHash", Animator.StringToHash("BeholderTearFall"));
            Set(tear, "_hitHash", Animator.StringToHash("BeholderTearHit"));

            var rock = SpritePrefab("Rock");
            var laser = SpritePrefab("DragonLaser");
            laser.AddComponent<Animator>();
            var made = new BaseEnemyVisual[]
            {
                starfish, deepOne, roc, gargoyle, pinhead, beholder, eye, tear, Enemy<BalloonerVisual>(TileId.Balloner),
                Crab(TileId.Crab1, -1, rock), Crab(TileId.Crab2, 1, rock), Dragon(TileId.DragonDrop, laser), Dragon(TileId.DragonLink, laser),
            };
            return made.Concat(Enum.GetValues<TileId>()
                .Where(id => id is > TileId.Empty and <= TileId.BeholderTear or TileId.BallonerTop)
                .Except(made.Select(visual => visual.TileId))
                .Select(id => id != TileId.BallonerTop && staticData.Tiles[(int)id - 1].MoveVy.Length > 0 ? UpDown<UpDownEnemyVisual>(id) : Enemy<BaseEnemyVisual>(id)))
                .ToArray();
        }

        /// <summary>
        /// A crab: its eye (which a hit breaks), and the two places its rock drops from by turns
        /// (MovementIndex even: below it, odd: the square to its side, where the engine lands it).
        /// </summary>
        static CrabVisual Crab(TileId id, int side, GameObject rock)
        {
            var crab = Enemy<CrabVisual>(id);
            Set(crab, "_animator", crab.gameObject.AddComponent<Animator>());
            var eye = Child("Eye", crab.transform, 0, 0.3f);
            eye.AddComponent<SpriteRenderer>().sprite = Sprite("CrabEye");
            Set(crab, "_eye", eye);
            Set(crab, "_rockPrefab", rock);
            Set(crab, "_dropFromLocations", new[] { Child("DropFrom", crab.transform, 0, -0.5f).transform, Child("DropFromSide", crab.transform, side, -0.5f).transform });
            return crab;
        }

        /// <summary>A dragon part: the laser it breathes down, and the steam that puffs from it now and then.</summary>
        static DragonVisual Dragon(TileId id, GameObject laser)
        {
            var dragon = Enemy<DragonVisual>(id);
            Set(dragon, "_animator", dragon.gameObject.AddComponent<Animator>());
            Set(dragon, "_laserPrefab", laser);
            Set(dragon, "_dropFromLocation", Child("DropFrom", dragon.transform, 0, -0.5f).transform);
            Set(dragon, "_steam", OneShot(Child("Steam", dragon.transform)));
            Set(dragon, "_steamMaxRotation", 30f);
            Set(dragon, "_steamMaxDelay", 2f);
            return dragon;
        }

        static SpriteRenderer Eye(BaseEnemyVisual visual)
        {
            var eye = Child("Eye", visual.transform).AddComponent<SpriteRenderer>();
            eye.sprite = Sprite($"{visual.TileId}Eye");
            return eye;
        }

        /// <summary>An enemy that faces up or down: the Animator's states &lt;name&gt;_Up and &lt;name&gt;_Down.</summary>
        static T UpDown<T>(TileId id) where T : UpDownEnemyVisual
        {
            var visual = Enemy<T>(id);
            Set(visual, "_animator", visual.gameObject.AddComponent<Animator>());
            Set(visual, "_moveUpHash", Animator.StringToHash($"{id}_Up"));
            Set(visual, "_moveDownHash", Animator.StringToHash($"{id}_Down"));
            return visual;
        }

        /// <summary>
        /// An enemy prefab: its visual on the root, its sprite on a child, its info (with its card) for
        /// the enemy bar, which a part shares with the enemy it belongs to, and its death particles.
        /// </summary>
        static T Enemy<T>(TileId id) where T : BaseEnemyVisual
        {
            var prefab = Engine.CreatePrefab(id.ToString());
            var visual = prefab.AddComponent<T>();
            var sprite = Child("Sprite", prefab.transform).AddComponent<SpriteRenderer>();
            sprite.sprite = Sprite(id.ToString());
            SetProperty(visual, "SpriteRenderer", sprite);
            SetProperty(visual, "TileId", id);
            var owner = id switch
            {
                TileId.BallonerTop => TileId.Balloner,
                TileId.BeholderEye or TileId.BeholderTear => TileId.Beholder,
                TileId.DragonLink => TileId.DragonDrop,
                _ => id,
            };
            SetProperty(visual, "InfoData", Cards.Enemies.First(info => info.NameLoc == $"Enemies/{owner}"));
            SetProperty(visual, "DeathParticles", id switch { TileId.Target => ParticleType.Target, TileId.Roc => ParticleType.Feathers, _ => ParticleType.None });
            return visual;
        }

        /// <summary>A one-shot effect on this object: its sprite, its Animator, and its clip.</summary>
        static AnimateOneShot OneShot(GameObject go)
        {
            go.AddComponent<SpriteRenderer>().sprite = Sprite(go.name);
            var oneShot = go.AddComponent<AnimateOneShot>();
            Set(oneShot, "_animator", go.AddComponent<Animator>());
            go.AddComponent<OneShotClip>();
            return oneShot;
        }

        static BumperAnimator Bumper(string name)
        {
            var prefab = SpritePrefab(name);
            var bumper = prefab.AddComponent<BumperAnimator>();
            Set(bumper, "_animator", prefab.AddComponent<Animator>());
            Set(bumper, "_bumpedHash", Animator.StringToHash("Bumped"));
            Set(bumper, "_deactivatedHash", Animator.StringToHash("Deactivated"));
            return bumper;
        }

        static GameObject SpritePrefab(string name)
        {
            var prefab = Engine.CreatePrefab(name);
            prefab.AddComponent<SpriteRenderer>().sprite = Sprite(name);
            return prefab;
        }
    }

    /// <summary>
    /// A one-shot effect's animation clip, which is art: here it has no frames, only its length
    /// and the animation events at its end that AnimateOneShot waits for (CanQueue, then
    /// FinishedAnimating, which returns the effect to its pool). It plays each time the pool hands
    /// the effect out (enables it), at the Animator's speed (which follows the game's time scale).
    /// </summary>
    public class OneShotClip : MonoBehaviour
    {
        public float Length = 0.5f;

        void OnEnable() => StartCoroutine(Play());

        IEnumerator Play()
        {
            var animator = GetComponent<Animator>();
            for (float t = 0; t < Length; t += Time.deltaTime * animator.speed) yield return null;
            var oneShot = GetComponent<AnimateOneShot>();
            oneShot.CanQueue();
            oneShot.FinishedAnimating();
        }
    }

    /// <summary>
    /// A burst of particles, which is art: here it has no particles, only its duration and its stop
    /// action (Callback): each time the pool hands the emitter out (enables it), once the duration
    /// has passed in game time the system stops and, as Unity does for that stop action, the
    /// OnParticleSystemStopped message goes to the script on its object, ParticleEmitter, which
    /// returns itself to its pool.
    /// </summary>
    public class ParticleDuration : MonoBehaviour
    {
        public float Duration = 1f;

        void OnEnable() => StartCoroutine(Play());

        IEnumerator Play()
        {
            yield return new WaitForSeconds(Duration);
            GetComponent<ParticleSystem>().Stop();
            typeof(ParticleEmitter).GetMethod("OnParticleSystemStopped", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(GetComponent<ParticleEmitter>(), null);
        }
    }
}
