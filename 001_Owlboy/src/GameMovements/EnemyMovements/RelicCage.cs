/*
 * Drives a relic cage that slides vertically between MinY (raised) and MaxY (lowered). It works
 * with a glass back sprite, a chain sprite and a separate front piece that reacts to hits.
 * SetState receives a state name; the CurrentState setter runs the one-time effects of entering a
 * state. Update advances Lowering or Raising until the end position switches to Lowered or Raised.
 * Each update also moves the chain by how far the cage is from its start Y, and keeps the glass
 * back attached. RelicCageFront forwards hits from Twig, Alphonse and Otus to the level's
 * CageManager when one exists.
 */
using GamedevUtility;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Microsoft.Xna.Framework;
using Owlboy.Screens;
using Owlboy.Shaders;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.Movements;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class RelicCage : BaseEnemyMovement
    {
        enum State { Lowering, Lowered, Raising, Raised }

        /// <summary>
        /// The two stops are 45 apart; Lowered uses the larger Y, MaxY, and Raised uses MinY.
        /// </summary>
        const int MaxY = 10593;  //The max and min Y values the cage can be at
        const int MinY = 10548;

        State m_state;
        readonly TextureSprite glassBack;
        readonly string chainId;
        RelicChain chainLoop;
        readonly Vector2 glassBackOffset;

        /// <summary>
        /// y keeps the fractional position while self.Y holds it truncated to an int.
        /// </summary>
        float y, velY;  //Raising&Lowering
        readonly int origY;
        int timer;

        State CurrentState
        {
            get { return m_state; }
            set 
            {
                m_state = value;
                switch (m_state)
                {
                    case State.Raising:
                        // Raising first waits 40 updates while the cage shakes, before it starts
                        // to move.
                        timer = 40;
                        SetShakeAmount(0.0f, 2.0f, true);
                        AudioManager.PlaySound("relicCageRaise", "bleep");
                        break;
                    case State.Raised:
                        velY = 0.0f;
                        
                        // When level.ticks is 1 or less, entering Raised or Lowered only snaps the
                        // position, with no sound or shakes.
                        if (level.ticks > 1)
                        {
                            AudioManager.PlayRandomSound("relicCageRaised", "crush", "crush2");
                            SetShakeAmount(0.0f, 2.0f, true);
                            level.cam.SetWildShake(3, 0.2f, 3);
                        }
                        
                        y = MinY;
                        self.Y = MinY;
                        break;
                    case State.Lowered:
                        velY = 0.0f;

                        if (level.ticks > 1)
                        {
                            SetShakeAmount(0.0f, 2.0f, true);
                            level.cam.SetWildShake(3, 0.2f, 3);
                        }

                        y = MaxY;
                        self.Y = MaxY;
                        break;
                }
            }
        }

        public RelicCage(Level level, TextureSprite self, Arguments args)
            : base(level, self)
        {
            chainId = args[0];
            bool centered = args.GetMaybe<bool>("centered").OrElse(false);

            // Offsetting definedRectangles[0] by -self.Pos makes the collision rectangle relative
            // to the sprite.
            self.SetCollisionDefinition(self.definedRectangles[0].WithOffset(-self.Pos));

            // The centered argument, false when absent, selects the source rectangle at x 40
            // instead of 0.
            self.SetSourceRectX(centered ? 40 : 0);

            self.zOrder = 1000;

            glassBack = TextureSprite.CreateSprite(_spriteHandler, "Levels\\DungeonPirate\\_RelicRoom\\glassBack_34x40", 34, 40, self.Pos,
                                               level.layerDictionary["cageBack"]);
            // The glass back sits 213 below the cage and 4 to the side, mirrored with the cage's
            // flip.
            int offsetx = self.IsFlipped ? -4 : 4;
            glassBackOffset = new Vector2(offsetx, 213);
            glassBack.SetPosition(self.Pos + glassBackOffset);
            glassBack.zOrder = -1000;
            glassBack.IsFlipped = self.IsFlipped;

            self.Layer.sortList = true;

            // origY stays fixed at the starting Y; the chain is measured from it.
            y = origY = self.Y;
            velY = 0.0f;
            
            level.AddToEnemyList(self);
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            // The chain sprite is looked up by the id from args[0] and must carry a RelicChain
            // animator.
            chainLoop = level.storedSprites[chainId].MustGetAnimator<RelicChain>();
        }

        /// <summary>
        /// Enum.Parse needs an exact, case-sensitive member name such as "Raising" and throws for
        /// any other string.
        /// </summary>
        public void SetState(string state) => CurrentState = (State) System.Enum.Parse(typeof(State), state);

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            //Update state
            switch (this.CurrentState)
            {
                case State.Lowering:
                    // velY grows by 0.02 each update and is passed to Utility.StepTowards as the
                    // step toward MaxY, so the lowering speeds up as it goes.
                    velY += 0.02f;
                    y = Utility.StepTowards(y, velY, MaxY);

                    self.Y = (int)y;

                    // The truncated int must equal MaxY exactly before the state changes to
                    // Lowered.
                    if (self.Y == MaxY)
                        CurrentState = State.Lowered;
                    break;
                case State.Raising:
                    timer--;
                    if (timer <= 0)
                    {
                        velY += 0.02f;
                        // After the wait, the step toward MinY is a constant 1, so a cage at MaxY
                        // needs 45 updates to reach MinY.
                        y = Utility.StepTowards(y, 1, MinY);
                        self.Y = (int)y;

                        if (self.Y == MinY)
                            CurrentState = State.Raised;
                    }
                    break;
                default:
                    break;
            }

            // Example: a cage that starts at MaxY and is raised to MinY gives chainy 10593 - 10548
            // = 45, and the chain is set 45 below its own start Y.
            int chainy = (int)(origY - y);
            chainLoop.SetWithdrawnBy(Utility.Abs(chainy));

            glassBack.SetPosition(self.Pos + glassBackOffset);
            // Copying offsetY makes the glass back shake along with the cage.
            glassBack.offsetY = self.offsetY;

            this.UpdateFlashEffect();
        }
    }

    public class RelicCageFront : BaseEnemyMovement
    {
        public RelicCageFront(Level level, TextureSprite self, Arguments args)
            : base(level, self)
        {
            self.SetCollisionDefinition(self.definedRectangles[0].WithOffset(-self.Pos));
            self.zOrder = 10000;
            reflectShader = new ReflectShader(_spriteHandler, self, 0.02f, -0.4f);
            level.AddToEnemyList(self);
        }

        Option<CageManager> mCageManager;
        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();

            // With no animator named "CageManager", a twigWeb hit still plays its effects, while
            // bulletDamage adds nothing beyond the base call.
            mCageManager = level.TryGetAnimator<CageManager>("CageManager");
        }

        public override bool HurtEnemy(int damage, string action, SpriteAnimator otherMovement)
        {
            if (action == "twigWeb")
            {
                // Only a TwigWebBullet under the "twigWeb" action is handled here, returning true
                // without the base method; every other hit falls through to base.HurtEnemy.
                if (otherMovement is TwigWebBullet bullet)
                {
                    if (mCageManager.HasValue)
                    {
                        var mgr = mCageManager.Value;
                        mgr.ShotByTwig();
                    }
                    reflectShader.Offset = 0f;
                    // reflectDelay is the truncated reciprocal of the shader speed; a speed of
                    // 0.02 gives 50.
                    reflectDelay = (int)(1f / reflectShader.Speed.Value);
                    level.effects.CreateHitSteamEffect(bullet.self.X, bullet.self.Y, (float)bullet.Angle,
                          45f);
                    SetShakeAmount(2.0f, 0.0f);
                    AudioManager.PlaySound("CageHit", "relicCageHit");
                    return true;  
                }
            }

            return base.HurtEnemy(damage, action, otherMovement);
        }

        public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage,
        bool isProjectile, LightweightBullet newBullet = null)
        {
            base.bulletDamage(bullet, parent, damage, isProjectile, newBullet);

            if (mCageManager.HasValue)
            {
                var mgr = mCageManager.Value;
                // One random point inside the collision rectangle is chosen per hit as the spot
                // for the steam effect.
                Point destPoint = Utility.RandomPosition(self.collisionRect);
                // Each of the three bullet types calls its own CageManager method, which counts
                // only the first such hit while the manager is active. Other bullet types get only
                // the base handling.
                switch (bullet.bulletType)
                {
                    case BulletType.HeroSpinAttack:
                        reflectShader.Offset = 0f;
                        reflectDelay = (int)(1f / reflectShader.Speed.Value);
                        level.effects.CreateHitSteamEffect(destPoint.X, destPoint.Y, bullet.Angle,
                              45f);
                        SetShakeAmount(2.0f, 0.0f);
                        mgr.SpunOnByOtus();
                        AudioManager.PlaySound("CageHit", "relicCageHit");
                        break;
                    case BulletType.AlphonseShotgunBlast:
                        reflectShader.Offset = 0f;
                        mgr.ShotByAlphonse();
                        reflectDelay = (int)(1f / reflectShader.Speed.Value);
                        level.effects.CreateHitSteamEffect(destPoint.X, destPoint.Y, bullet.Angle,
                              45f);
                        SetShakeAmount(2.0f, 0.0f);
                        AudioManager.PlaySound("AlphonseCageHit", "relicCageHitAlphonse");
                        break;
                    case BulletType.TwigBullet:
                        reflectShader.Offset = 0f;
                        mgr.ShotByTwig();
                        reflectDelay = (int)(1f / reflectShader.Speed.Value);
                        level.effects.CreateHitSteamEffect(destPoint.X, destPoint.Y, bullet.Angle,
                              45f);
                        SetShakeAmount(2.0f, 0.0f);
                        AudioManager.PlaySound("CageHit", "relicCageHit");
                        break;
                    default:
                        break;
                }
            }
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            this.UpdateFlashEffect();
        }
    }

    public class RelicChain : SpriteAnimator
    {
        private readonly int origY;
        public RelicChain(Level level, TextureSprite self) : base(level, self)
        {
            origY = self.Y;
            self.zOrder = 2000;
        }

        /// <summary>
        /// origY is fixed at construction, so the position is absolute rather than cumulative:
        /// calling this with 45 twice leaves the chain 45 below its start.
        /// </summary>
        public void SetWithdrawnBy(int y) { self.Y = origY + y; }
    }
}
