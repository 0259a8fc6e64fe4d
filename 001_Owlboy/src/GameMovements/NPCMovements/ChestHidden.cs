/*
 * Implements a treasure chest that starts invisible and inert. Once Appear is called it fades in
 * with shaking and dust, pops and falls, and it is opened by the hero or a gunner standing on its
 * lid. Opening saves the coin value and sets the chest's save flag; if that flag is already set,
 * the constructor builds the chest directly in its landed, opened state. After opening, the chest
 * waits for whoever stood on it to step off, then plays its turn animation, drops its obstacle and
 * spawns money. Land turns the chest into a two-box obstacle and shifts things out of the column
 * beneath it.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;
using System.Linq;

namespace Owlboy.GameMovements.NPCMovements
{
    public class ChestHidden : ChestBase
    {
        #region Fields
        /// <summary>
        /// Set once the chest is opened, either during play or from the save flag.
        /// </summary>
        protected bool isOpen;
        /// <summary>
        /// Gates all of this class's Update logic; nothing runs until Appear, a constructor or a
        /// subclass sets it.
        /// </summary>
        protected bool isAppear;
        /// <summary>
        /// The hero or gunner that opened the chest; the turn animation waits until it leaves the
        /// lid box.
        /// </summary>
        TextureSprite sprOnTop;
        #endregion

        #region Constructor
        public ChestHidden(Level level, TextureSprite self) : base(level, self)
        {
            self.Visible = false;
            self.Alpha = 0;

            grav.active = false;
            grav.ShadowOffsetY = -2;
            IsInteractable = false;
            IsFlyingInteraction = false;

            anim.setAnimationDetails(1, 3, 0, 0, .12f, 2);
            anim.setAnimationDetails(2, 4, -1, 0, .12f, -1);

            anim.setAnimation(6);

            // A set flag means the chest was opened earlier, so it skips the hidden phase and
            // starts visible, grounded and open on animation 5.
            if (level.Flags[FlagId] > 0)
            {
                self.UpdateOffscreen = true;

                self.Visible = true;
                self.Alpha = 1;

                grav.active = true;
                grav.force = 0;
                grav.ActiveOffScreen = true;

                landed = true;
                isAppear = true;
                isOpen = true;
                anim.setAnimation(5);
            }
        }
        #endregion

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
        }

        public override void Update(Sprite parent)
        {
            if (isAppear)
            {
                // Fade-in: alpha climbs by 0.015 per update, so from 0 it takes about 67 updates
                // to reach 1, where it is clamped and Pop fires.
                if (self.Alpha < 1)
                {
                    // On every seventh tick the chest shakes and kicks up dust, and the sound is
                    // played pitched by the current alpha.
                    if (level.ticks % 7 == 0)
                    {
                        ShakeMove.SetShake(3, 3);
                        AudioManager.PlaySoundPitched("ChestHiddenShake",
                            "kickoff",
                            self.Alpha, 4);

                        TextureSprite effect = level.effects.CreateDustEffect(
                            self.X + 16 - Utility.Randomize(32),
                            self.CenterY + 16 - Utility.Randomize(32), 
                            0, 
                            (NonNull<SpriteList>)self.Layer,
                            1, 0, -1, 0);

                        if (effect != null)
                            effect.zOrder = int.MaxValue; 
                    }
                
                    self.Alpha += 0.015f;
                    if (self.Alpha >= 1)
                    {
                        self.Alpha = 1;
                        Pop();
                    }
                }

                if (landed)
                {
                    if (!isOpen)
                    {
                        // A 16x16 box centred on X, from 52 to 36 pixels above the origin, which
                        // is where the lid sits.
                        Rectangle openBox = new Rectangle(self.X - 8, self.Y - 52, 16, 16);

                        if (level.hero.Intersects(openBox))
                        {
                            // The hero has to be standing on something, not just passing through
                            // the box, for the chest to open.
                            if (level.heroMove.gravity.BottomCollision)
                            {
                                isOpen = true;
                                // Silver counts as 2 and blue as 5, so 3 copper, 1 silver and 0
                                // blue saves a value of 5.
                                level.CoinMaker.SaveCoinValue(NumCopper + NumSilver * 2 + NumBlue * 5);
                                level.Flags[FlagId] = 1;
                                anim.setAnimation(1, true);
                                anim.active = true;

                                AudioManager.PlaySoundPitched("ChestHiddenOpen",
                                    "click",
                                    .5f);

                                ShakeMove.SetShakeAmount(0, 3, true);

                                level.heroMove.SetShake(0, 3);
                                sprOnTop = level.hero;
                            }
                        }
                        else
                        {
                            // Gunners are only checked when the hero is not in the box, and each
                            // one needs a Gravity animator that reports ground contact.
                            foreach (Sprite gunner in level.gunnerList)
                            {
                                if (gunner.Intersects(openBox))
                                {
                                    var m = gunner.TryGetAnimator<Gravity>();
                                    if (m.HasValue && m.Value.BottomCollision)
                                    {
                                        isOpen = true;
                                        level.CoinMaker.SaveCoinValue(NumCopper + NumSilver * 2 + NumBlue * 5);
                                        level.Flags[FlagId] = 1;
                                        anim.setAnimation(1, true);
                                        anim.active = true;

                                        AudioManager.PlaySoundPitched("ChestHiddenOpen",
                                            "click",
                                            .5f);

                                        ShakeMove.SetShakeAmount(0, 3, true);
                                        var gunnerShaker = gunner.TryGetAnimator<ShakerMovement>();
                                        
                                        if (gunnerShaker != null)
                                            gunnerShaker.Value.SetShake(0, 3);

                                        sprOnTop = gunner as TextureSprite;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Animations 1 and 2 are the opening sequence; the chest holds there until
                        // the sprite that opened it leaves the lid box.
                        if (anim.CurrentAnimation == 1 || anim.CurrentAnimation == 2)
                        {
                            Rectangle openBox = new Rectangle(self.X - 8, self.Y - 52, 16, 16);

                            if (!sprOnTop.Intersects(openBox))
                            {
                                self.UpdateOffscreen = true;

                                moneyTimer = 45;
                                anim.setAnimation(3);
                                AudioManager.PlaySound("ChestHiddenOpen", "turn1", 4);
                                ShakeMove.SetShake(0, 2);
                                // With the obstacle switched off, the open chest no longer blocks
                                // movement.
                                self.ObstacleEnabled = false;
                            }
                        }

                        if (anim.CurrentAnimation == 4)
                            UpdateMoneySpawn();
                    }

                }

                // Offscreen updating stays on only until the chest rests on the ground, so a chest
                // that falls out of view still settles.
                if (grav.ActiveOffScreen || self.UpdateOffscreen)
                {
                    if (grav.BottomCollision)
                    {
                        self.UpdateOffscreen = false;
                        grav.ActiveOffScreen = false;
                    }
                }
            }

            base.Update(parent);
        }

        public override void Pop()
        {
            base.Pop();

            AudioManager.PlaySoundPitched("ChestHiddenPop", 
                "happy",
                .5f, 2);

            flashShader.SetColor(Color.Gold);
            flashDelay = 12;

            // Ten glow particles land 8 to 56 pixels from the centre and 25 dust puffs 40 to 64
            // pixels away, each at a random angle.
            for (int i = 0; i < 10; i++)
            {
                Vector2 pos = self.CenterPos + Geometry.ToVector(8 + Utility.Randomize(48), Geometry.Rad(Utility.Randomize(360)));
                level.CoinMaker.glowParticles.PlaceParticle(pos.X, pos.Y, self.Layer);
            }

            for (int i = 0; i < 25; i++)
            {
                Vector2 pos = self.CenterPos + Geometry.ToVector(40 + Utility.Randomize(24), Geometry.Rad(Utility.Randomize(360)));
                TextureSprite effect =  level.effects.CreateDustEffect((int)pos.X, (int)pos.Y, 0, (NonNull<SpriteList>)self.Layer, 1, 0, -1, 0);

                if (effect != null)
                    effect.zOrder = int.MaxValue;
            }
        }

        protected override void Land()
        {
            // Sound and shake play only when the landing is in view; the obstacle setup below runs
            // either way.
            if (self.IsInsideView(level))
            {
                AudioManager.PlaySound("ChestHiddenLand", "click");
                ShakeMove.SetShakeAmount(0, 3, true);
            }

           
            flashDelay = 7;
            self.Layer = level.spriteLayer;
            self.zOrder = int.MinValue;

            self.AddOriginY(3);
            
            level.effects.CreateLandingDust(self.X, self.Y + 12, self.Layer);

            // Two obstacle boxes relative to the origin: a 32x36 body directly above it, and a
            // 16x12 lid from 46 to 34 pixels up.
            self.ObstacleCollisionList = new Rectangle[2];
            self.ObstacleCollisionList[0] = new Rectangle(-16, -36, 32, 36);
            self.ObstacleCollisionList[1] = new Rectangle(-8, -46, 16, 12);
            self.ObstacleEnabled = true;

            level.AddToObstacleList(self);

            // World-space bounding box of both boxes, reaching 46 pixels up from the origin.
            Rectangle[] rs = self.ObstacleCollisionList.Select(r => r.WithOffset(self.Pos)).ToArray();
            Rectangle boundBox = Geometry.BoundingBox(rs);

            int colBottom = boundBox.Bottom;

            // Steps down in 16-pixel increments from the box bottom at the chest's X until it hits
            // a collision tile. For example, if the first obstacle is 32 pixels below, the box
            // grows from 46 to 78 pixels tall, so the shift also covers the gap under the chest.
            for (; !level.col.IsObstacle(self.X, colBottom); colBottom += 16) ;

            boundBox = boundBox.WithHeight(colBottom - boundBox.Y);

            level.col.ShiftTheUsualSuspects(boundBox, Shift.Horizontal);
        
            base.Land();
        }

        /// <summary>
        /// Only starts the reveal; the fade-in, pop and fall happen in Update and Pop.
        /// </summary>
        public void Appear()
        {
            isAppear = true;
            self.Visible = true;
        }
    }
}
