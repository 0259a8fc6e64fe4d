/*
 * Declares the constants and fields of one part of a partial enemy class that derives from
 * BaseEnemyMovement and implements IRastaDaggerHitable. It holds fixed tuning numbers, public
 * sprite and animator references, readonly helper objects and collections, and mutable timers,
 * counters, ratios and flags. Because the class is partial, every part of it shares these private
 * members and can read or change the mutable ones.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.ParticleMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using System.Collections.Generic;

namespace Owlboy.GameMovements.EnemyMovements
{
    public partial class MiniBossDungeon2 : BaseEnemyMovement, IRastaDaggerHitable
    {
        private const int MaxSpeed = 4;
        private const int MaxShocks = 9;
        private const float JumpHeight = 10f;
        private const float JumpHeightSecondStage = 13f;
        private const int HitsPerStage = 35;
        private const int ShockDelay = 120;
        private const int TopOfJump = 3300;
        private const int BaseDarkness = 90;
        /// <summary>
        /// Facing is stored as a SpriteEffects value: Left draws sprites unflipped, and Right
        /// mirrors them horizontally.
        /// </summary>
        private const SpriteEffects Left = SpriteEffects.None;
        private const SpriteEffects Right = SpriteEffects.FlipHorizontally;
        /// <summary>
        /// These fields are public, so code outside the class can assign or swap these animators
        /// and sprites at any time.
        /// </summary>
        public TextureSpriteAnimator HubAnims;
        public TextureSpriteAnimator BossAnims;
        public RoomPosition JumpTarget;
        private int jumpBottom;
        private int jumpTopDelay;
        private float jumpRatio;
        private float ratioSpeed;
        public TextureSprite Boss;
        public TextureSprite Hand;
        /// <summary>
        /// Being readonly fixes only the array reference after construction; its individual
        /// elements can still be replaced.
        /// </summary>
        private readonly TextureSprite[] armParts;
        private MiniBossDungeon2.ActionAfterIdle stepAfterIdle;
        /// <summary>
        /// The list objects cannot be swapped after construction, but their contents can still grow
        /// or shrink.
        /// </summary>
        private readonly List<Owlboy.GameMovements.ParticleMovements.MinibossSecondStageSpark> chaseSparks;
        private readonly List<Owlboy.GameMovements.ParticleMovements.OldZoomOutAndDestroy> armFadeOuts;
        private Owlboy.GameMovements.Movements.FadingLavaAreaEffectManager lavaAreaEffectManager;
        private readonly ComputerHatMovement hatMovement;
        private readonly ShockPlug[] plugs;
        private readonly Owlboy.GameMovements.ItemMovements.PickUpItem handPickup1;
        private readonly Owlboy.GameMovements.ItemMovements.PickUpItem handPickup2;
        private readonly MinibossHandMovement hand1Move;
        private readonly MinibossHandMovement hand2Move;
        private readonly TextureSprite anchor;
        private readonly MiniBossDungeon2.MinibossTakeDamageMovement damageMove;
        private readonly MiniBossDungeon2.CeilingDebrisManager ceilingDebris;
        public Owlboy.GameMovements.Movements.HealthBarBoss HPBar;
        /// <summary>
        /// Rectangle is a struct, so as a readonly field neither it nor its X, Y, Width or Height
        /// can change after construction.
        /// </summary>
        private readonly Microsoft.Xna.Framework.Rectangle hurtsHeroRect;
        private readonly Owlboy.ScreenManagement.Animators.KeyframeAnimator ArmAnims;
        private readonly MiniBossDungeon2.RageJump rageJump;
        /// <summary>
        /// Other classes can read this public field but cannot replace the Gravity instance.
        /// </summary>
        public readonly Owlboy.GameMovements.Movements.Gravity gravity;
        private bool diagonalPunchNext;
        private int remainingPunches;
        private TextureSprite lightningShield;
        private bool notAimedShocks;
        private int chaseSparkTimer;
        private bool flipShockPattern;
        private GamedevUtility.Rad aimAngle;
        private ShockPlug attachedPlug;
        private int plugAttachedTime;
        private int tugStartX;
        private int shoulderDistX;
        /// <summary>
        /// Nullable, so having no target is kept distinct from a target at point (0, 0).
        /// </summary>
        private Microsoft.Xna.Framework.Point? anchorTarget;
        private float anchorMoveRatio;
        private float tweenSpeed;
        private bool hasShocked;
        private int timer;
        private int lastAnim;
        private int jumpTimer;
        private int numJumps;
        private float xSpeed;
        private float cumulativeX;
        private bool secondStage;
        private bool startMoving;
        private bool lostHat;
        private bool killed;
        private int stunnedTimer;
        private int numberOfDefeatExplosions;
        private int defeatedCooldown;
        private int defeatedStepsToTake;
        private int disabledTimer;
        /// <summary>
        /// Because it is unsigned, it wraps to zero rather than going negative when an unchecked
        /// increment overflows.
        /// </summary>
        private uint animTimer;
        private int armAnimFrame;
        private float fadeInRatio;
        /// <summary>
        /// Unlike the collections above, the pool is not readonly and may be reassigned after
        /// construction.
        /// </summary>
        private Owlboy.ScreenManagement.Pool<ReuseSprite> poolSpark;
        private int currentChaseSpark;
    }
}
