/*
 * A sauna pool and its steam. SaunaMist sways a mist sprite sideways on a sine wave.
 * SaunaWaterMovement builds the pool's top layer and five mist sprites. Each update it tracks
 * which sprites overlap the water, keeps a puddle sprite at the same index in a parallel list, and
 * splashes sprites in and out. It also releases a steam puff every 60 ticks, swaps the hero's
 * footstep sounds, heals and tints the hero the longer they soak, and can start Toby's babble
 * event. TobyLesson finds it through the level's interactors and asks ContainsSprite about the
 * hero.
 */
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;

using GamedevUtility;

using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.EnvironmentMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.SavedGames;

using Option = GamedevUtility.Option;

namespace Owlboy.GameMovements.Movements
{
    public class SaunaMist : SpriteAnimator
    {
        /// <summary>
        /// Sway amplitude; the constructor sets it to 50 + Randomize(10) - 20, which is roughly 30
        /// to 40 units.
        /// </summary>
        private int driftRange;
        private float driftStep;

        /// <summary>
        /// Centre of the sway, captured at construction; any other change to X is overwritten on
        /// the next active update.
        /// </summary>
        private readonly int origX;

        public SaunaMist ( Level level, TextureSprite self )
            : base ( level, self )
        {
            origX = self.X;
            driftRange = 50 + Utility.Randomize ( 10 ) - 20;
            self.Alpha = 0.4f;
            // Random starting phase of up to a quarter turn, so the mist sprites don't sway in
            // step.
            driftStep = Utility.Randomize ( MathHelper.PiOver2 );
        }

        public int Range
        {
            get { return driftRange; }
            set { driftRange = value; }
        }

        public override void Update ( Sprite parent )
        {
            base.Update ( parent );

            if ( !active )
                return;

            // The step grows by about 0.01 per tick, so one full sway takes roughly 628 ticks.
            // Example: range 35 at step π/2 puts X at origX + 35.
            self.X = (int) ( origX + System.Math.Sin ( driftStep ) * driftRange );
            driftStep += 0.01f + Utility.Randomize ( 0.001f );
        }
    }

    public class SaunaWaterMovement : SpriteAnimator
    {
        /// <summary>
        /// Index i here matches the puddle at index i in puddlesInWater, so the two lists must
        /// always be added to and removed from together.
        /// </summary>
        private readonly List<Sprite> spritesInWater;
        private readonly List<Sprite> puddlesInWater;

        private readonly TextureSprite topLayer;

        /// <summary>
        /// Counts active updates; every 60th one spawns a steam puff, starting with the first.
        /// </summary>
        private uint timer = 0;
        /// <summary>
        /// Consecutive updates the hero has overlapped the water; it drops to 0 on the first update
        /// outside.
        /// </summary>
        private uint stayedInPoolTimer;

        /// <summary>
        /// Toby's Saunaman animator if one exists; filled during content loading.
        /// </summary>
        private Option<Saunaman> tobyMove;

        /// <summary>
        /// Checked against the hero's current step sounds by reference, so this must stay the same
        /// array instance.
        /// </summary>
        private readonly string[] waterSteps = new string[] { "waterStep" };

        public SaunaWaterMovement ( Level level, TextureSprite self )
            : base ( level, self )
        {
            spritesInWater = new List<Sprite> ();
            puddlesInWater = new List<Sprite> ();

            _spriteHandler.AddCustomTexture ( "Levels\\Level2\\waterclouds-puddle" );
            _spriteHandler.AddCustomTexture ( "Levels\\Level2\\waterclouds-splash" );
            _spriteHandler.AddCustomTexture ( "Levels\\Level2\\wind-clouds" );

            LevelCreator.AddEvent ( level, "Vellie/saunaBabble" );

            // Surface overlay at the highest z order, so it is drawn over anything sitting in the
            // water.
            this.topLayer = new TextureSprite(_spriteHandler, "Levels\\Vellie\\sprSaunaWaterTopLayer_204x35", 204, 35);
            this.topLayer.setOriginBottom();
            this.topLayer.LoadTexture();
            this.topLayer.X = self.X;
            this.topLayer.Y = self.Y;
            this.topLayer.zOrder = int.MaxValue;
            this.topLayer.AddToLayer(level);

            // The water is pushed far back and cut to a 4-row strip, and the source rect is
            // matched to the destination size.
            self.zOrder = -10000;
            self.SetDestinationRectHeight ( 4 );
            self.SetSourceRect ( 0, 0, self.DestinationRect.Width, self.DestinationRect.Height );

            // Five mist sprites are placed around the pool. Their z orders are int.MaxValue with
            // low bits cleared, which gives MaxValue-1 through MaxValue-5, all just under the top
            // layer. Two of them go on the "above1" layer.
            TextureSprite sp = new TextureSprite(_spriteHandler, "Levels\\Vellie\\saunaMist_133x35", 133, 35);
            sp.LoadTexture();
            sp.X = self.X - 20;
            sp.Y = self.Y - 100;
            sp.AddAnimator(new SaunaMist(level, sp));
            sp.zOrder = int.MaxValue & (~1);
            sp.AddToLayer(level);

            sp = new TextureSprite(_spriteHandler, "Levels\\Vellie\\saunaMist_133x35", 133, 35);
            sp.LoadTexture();
            sp.X = self.X - 110;
            sp.Y = self.Y - 20;
            sp.AddAnimator(new SaunaMist(level, sp));
            sp.zOrder = int.MaxValue & (~2);
            sp.AddToLayer(level, "above1");

            sp = new TextureSprite(_spriteHandler, "Levels\\Vellie\\saunaMist_133x35", 133, 35);
            sp.LoadTexture();
            sp.X = self.X - 30;
            sp.Y = self.Y - 150;
            sp.AddAnimator(new SaunaMist(level, sp));
            sp.zOrder = int.MaxValue & (~3);
            sp.AddToLayer(level);

            sp = new TextureSprite(_spriteHandler, "Levels\\Vellie\\saunaMist_133x35", 133, 35);
            sp.LoadTexture();
            sp.X = self.X - 60;
            sp.Y = self.Y - 125;
            sp.AddAnimator(new SaunaMist(level, sp));
            sp.zOrder = int.MaxValue & (~4);
            sp.AddToLayer(level);

            sp = new TextureSprite(_spriteHandler, "Levels\\Vellie\\saunaMist_133x35", 133, 35);
            sp.LoadTexture();
            sp.X = self.X + 90;
            sp.Y = self.Y - 40;
            sp.AddAnimator(new SaunaMist(level, sp));
            sp.zOrder = int.MaxValue & (~5);
            sp.AddToLayer(level, "above1");

            // The collision box spans the sprite's width centred on its X and rises its full
            // height above its Y.
            self.SetCollisionDefinition(-self.Width / 2, -self.Height, self.Width, self.Height);

            // Registered as an interactor so other animators, such as TobyLesson, can look this
            // one up.
            level.AddToInteractors ( this );
        }

        public override void LoadAdditionalContent ()
        {
            // Stays empty when no "Toby" sprite is stored or that sprite has no Saunaman animator;
            // Flatten collapses the nested option into one.
            tobyMove = level.storedSprites.GetMaybe ( "Toby" )
                                          .Map ( spr => spr.TryGetAnimator<Saunaman> () )
                                          .Flatten ();
            base.LoadAdditionalContent ();
        }

        /// <summary>
        /// Linear search; true while the sprite is tracked as being in the water.
        /// </summary>
        public bool ContainsSprite ( Sprite sprite )
        {
            return spritesInWater.Contains ( sprite );
        }

        public override void Update ( Sprite parent )
        {
            if ( !active )
                return;

            //Check if intersects hero
            if ( level.hero.collisionRect.Intersects ( self.collisionRect ) ) {
                CheckIntersection ( level.hero );
                stayedInPoolTimer++;

                // Step sounds are swapped only when the reference differs, so SetStepSounds runs
                // once on entry and once on exit rather than every tick.
                if ( level.heroMove.stepSounds != waterSteps ) {
                    level.heroMove.SetStepSounds ( waterSteps, "sndOtusLand", "kickoff", "sndOtusJump", "sndSpinAttack" );
                }
            }
            else {
                stayedInPoolTimer = 0;

                if ( level.heroMove.stepSounds == waterSteps ) {
                    level.heroMove.SetStepSounds ( FootstepChecker.origStepSounds, "sndOtusLand", "kickoff", "sndOtusJump", "sndSpinAttack" );
                }
            }

            // NPCs are tested except this sprite, unnamed sprites, "CameraMain" and the hero's
            // focus point. Pickups, enemies and bullets are tested without filters.
            foreach ( Sprite sprite in level.npcList.Values ) {
                if ( sprite != self && !string.IsNullOrEmpty ( sprite.spriteID ) && sprite.spriteID != "CameraMain" && sprite != level.heroMove.focusPoint.self && sprite.collisionRect.Intersects ( self.collisionRect ) )
                    CheckIntersection ( sprite );
            }

            foreach ( Sprite sprite in level.pickUpObjectList.Values ) {
                if ( sprite.collisionRect.Intersects ( self.collisionRect ) )
                    CheckIntersection ( sprite );
            }

            foreach ( Sprite sprite in level.enemyList.Values ) {
                if ( sprite.collisionRect.Intersects ( self.collisionRect ) )
                    CheckIntersection ( sprite );
            }

            foreach ( Sprite sprite in level.bulletList.Values ) {
                if ( sprite.collisionRect.Intersects ( self.collisionRect ) )
                    CheckIntersection ( sprite );
            }

            // Walks both lists in step. When a sprite leaves the water its entry is removed and i
            // steps back, so the entry that moved into slot i isn't skipped.
            for ( int i = 0; i < spritesInWater.Count; i++ ) {
                Sprite sprite = spritesInWater[i];
                Sprite puddle = puddlesInWater[i];
                bool removed = false;

                // The puddle follows the sprite horizontally; its Y stays at the water line.
                puddle.X = sprite.X;

                if ( !sprite.collisionRect.Intersects ( self.collisionRect ) ) {

                    removed = true;
                    RemoveFromWater ( i );
                    i--;
                }

                // The "Mechanic" sprite also splashes when its animation 52 changes to frame 2. It
                // plays the splash sound if on screen and throws ten drops at 270 minus 35 to 50
                // degrees, with speeds of 4 to 6.
                if ( sprite.spriteID == "Mechanic" ) {
                    TextureSpriteAnimator sprAnim = sprite.MustGetAnimator<TextureSpriteAnimator>();
                    if ( sprAnim.CurrentAnimation == 52 && sprAnim.ChangedFrameTo ( 2 ) ) {
                        CreateSplash ( sprite );
                        if ( level.cam.IsInCurrentView ( sprite.X, sprite.Y ) ) {
                            AudioManager.stopSound ( "splash" );
                            AudioManager.PlaySound ( "CloudWaterSplash", "splash" );
                        }

                        for ( int j = 0; j < 10; j++ ) {
                            float angle = Geometry.Rad ( 270 - ( 35 + Utility.Randomize ( 15 ) ) );
                            float speed = 4 + Utility.Randomize ( 2f );
                            Vector2 direction = Geometry.ToVector ( speed, angle );
                            TextureSprite dropParticle = TextureSprite.CreateSprite ( level, "effects\\waterDrop_12x12_strip3", 12, 12, sprite.X, sprite.Y - 32, level.spriteLayer, true );
                            dropParticle.AddAnimator ( new CutsceneWaterParticle ( level, dropParticle, direction ) );
                        }
                    }
                }

                // Sprites that should be deleted are dropped without a splash. This is skipped
                // when the entry was already removed above, because i no longer points at it.
                if ( !removed && ( sprite.ShouldDelete () ) ) {
                    puddle.destroy ();
                    spritesInWater.RemoveAt ( i );
                    puddlesInWater.RemoveAt ( i );
                    i--;
                }
            }

            // The puff's X is self.X plus one random half-width minus another, so it lands within
            // half the width on either side, more often near the centre. Its texture row is chosen
            // at random and it starts fully transparent.
            if ( timer % 60 == 0) {

                TextureSprite splash = new TextureSprite(_spriteHandler, "Levels\\Level2\\wind-clouds", 32, 32);
                TextureSpriteRenderer ren = (TextureSpriteRenderer) splash.SpriteRenderer;
                ren.SetSourceRectY ( splash.Height * Utility.Randomize ( 2 ) );
                splash.LoadTexture();
                splash.setOriginMiddle();
                splash.X = self.X + Utility.Randomize ( self.Width / 2 ) - Utility.Randomize ( self.Width / 2 );
                splash.Y = self.Y - 45;
                splash.Alpha = 0;

                WindParticleMovement anim = new WindParticleMovement ( level.sprites, level.obstacleList, 0, 1 )
                {
                    DeleteWhenDone = true,
                    MaxDistance = 60,
                    Alpha = 0.4f,
                    RotateSpeed = 0.01f,
                    FadeIn = true,
                    FadeOutSpeed = 0.01f
                };

                anim.Reset ( 0f, -0.2f, self.X + Utility.Randomize ( self.Width / 2 ) - Utility.Randomize ( self.Width / 2 ), self.Y - 45 );
                anim.Update ( splash );

                splash.AddAnimator ( anim );
                splash.AddToLayer ( level, "above1" );
            }

            // Toby counts as idle in the "idle", "scared" or "turnedLoop" animations; with no Toby
            // it is false.
            bool tobyIsIdle = tobyMove.HasValue? tobyMove.Value.anim.AnimationPlaying == "idle" || tobyMove.Value.anim.AnimationPlaying == "scared" || tobyMove.Value.anim.AnimationPlaying == "turnedLoop" : false;
            // While the hero soaks, the babble can first start at tick 260 and again every 260
            // ticks after (520, 780, ...).
            if ( stayedInPoolTimer > 180 && stayedInPoolTimer % ( 260 ) == 0 && tobyIsIdle && tobyMove.HasValue && !tobyMove.Value.self.ShouldDelete() ) {
                StartEvent ( "Vellie/saunaBabble" );
            }

            // After 40 ticks of soaking, health steps 10 toward the maximum every 120 ticks, first
            // at tick 120.
            if ( stayedInPoolTimer > 40 ) {
                if ( stayedInPoolTimer % 120 == 0 ) {
                    SaveGameStructure save = level.CurrentPlayerInfo;

                    save.heroHealth = Utility.StepTowards ( save.heroHealth, 10, save.MaxHealth );
                }

                // Without the "OtusIsSaunaEfficient" flag, G and B drop by 1 per tick down to 100
                // while R is 255, so the hero reddens; from white it bottoms out after 155 ticks.
                // With the flag, the tint climbs back toward white by 1 per tick instead. Each new
                // Color also sets alpha to full.
                if ( level.Flags["OtusIsSaunaEfficient"] != 1 ) {
                    Color heroTint = level.hero.Tint;

                    int g = heroTint.G - 1;
                    int b = heroTint.B - 1;
                    if ( g < 100 )
                        g = 100;
                    if ( b < 100 )
                        b = 100;

                    Color newTint = new Color ( 255, g, b );
                    level.hero.Tint = newTint;
                }
                else {
                    Color tint = level.hero.Tint;

                    if ( tint.B < 255 ) {
                        byte b = (byte) System.Math.Min ( tint.B + 1, 255 );
                        byte g = (byte) System.Math.Min ( tint.G + 1, 255 );

                        Color newTint = new Color ( 255, g, b );
                        level.hero.Tint = newTint;
                    }
                }
            }
            else if ( stayedInPoolTimer == 0 ) {
                Color tint = level.hero.Tint;

                if ( tint.B < 255 ) {
                    byte b = (byte) System.Math.Min ( tint.B + 5, 255 );
                    byte g = (byte) System.Math.Min ( tint.G + 5, 255 );

                    Color newTint = new Color ( 255, g, b );
                    level.hero.Tint = newTint;
                }
            }

            timer++;
        }

        /// <summary>
        /// Greys the surface overlay while keeping its current alpha.
        /// </summary>
        public void TintWater ()
        {
            Color newColor = new Color ( 120, 120, 130,  topLayer.AlphaAsByte );
            topLayer.Tint = newColor;
        }

        /// <summary>
        /// Sprites already tracked are skipped, so each entry into the water gets exactly one
        /// splash and one puddle.
        /// </summary>
        private void CheckIntersection ( Sprite obj )
        {
            if ( !spritesInWater.Contains ( obj ) ) {
                AddObjectInWater ( obj );
            }
        }

        /// <summary>
        /// Appends the sprite and its puddle at the same index of the two parallel lists.
        /// </summary>
        private void AddObjectInWater ( Sprite obj )
        {
            spritesInWater.Add ( obj );
            CreateSplash ( obj );

            //Create puddle under sprite
            TextureSprite puddle = new TextureSprite(_spriteHandler, "Levels\\Level2\\waterclouds-puddle", 42, 5);
            puddle.LoadTexture();
            puddle.setOriginBottom();
            puddle.X = obj.X;
            // The puddle and splash both sit at self.Y - 33, the same fixed line relative to the
            // pool.
            puddle.Y = self.Y - 33;
            puddle.zOrder = int.MaxValue;

            TextureSpriteAnimator puddleAnim = new TextureSpriteAnimator ( level, puddle, 2 );
            puddleAnim.Reversed = true;
            puddleAnim.setAnimationDetails ( 0, 4, -1, 3, 0.12f, -1, "", 0, null );
            puddleAnim.active = true;
            puddleAnim.PlayAnimation ( 0 );
            puddle.AddAnimator ( puddleAnim );

            level.spriteLayer.Add ( puddle );
            puddlesInWater.Add ( puddle );

            // The sound needs level.ticks above 1, so sprites placed in the water at load stay
            // silent. It also plays only for sprites in view, and only when no splash sound is
            // already playing.
            if ( level.ticks > 1 && obj.IsInsideView ( level ) && !AudioManager.isSoundPlaying("splash" ) ) {
                AudioManager.PlaySound ( "CloudWaterSplash", "splash" );
            }
        }

        /// <summary>
        /// Removes the entry at index from both lists together, destroys its puddle and splashes
        /// where the sprite left. The sound is stopped first so it restarts.
        /// </summary>
        private void RemoveFromWater ( int index )
        {
            Sprite sprite = spritesInWater[index];
            Sprite puddle = puddlesInWater[index];
            spritesInWater.RemoveAt ( index );
            puddlesInWater.RemoveAt ( index );

            puddle.destroy ();

            CreateSplash ( sprite );

            if ( level.cam.IsInCurrentView ( sprite.X, sprite.Y ) ) {
                AudioManager.stopSound ( "splash" );
                AudioManager.PlaySound ( "CloudWaterSplash", "splash" );
            }
        }

        /// <summary>
        /// One-shot splash effect; DestroyAfterAnimation removes the sprite when its animation
        /// ends, so callers keep no reference to it.
        /// </summary>
        private void CreateSplash ( Sprite obj )
        {
            TextureSprite splash = new TextureSprite(_spriteHandler, "Levels\\Level2\\waterclouds-splash", 102, 51);
            splash.SpriteRenderer.loadTexture ();
            splash.setOriginBottom ();
            splash.X = obj.X;
            splash.Y = self.Y - 33;
            splash.zOrder = 100000;
            splash.SendToFront = true;
            splash.Alpha = 0.6f;

            TextureSpriteAnimator anim = new TextureSpriteAnimator ( level, splash, 1 );
            anim.setAnimationDetails ( 0, 6, 0, 0, 0.12f, -1, "", 0, null );
            anim.active = true;
            anim.PlayAnimation ( 0 );

            DestroyAfterAnimation destroyer = new DestroyAfterAnimation ( level.sprites, anim );

            splash.AddAnimator ( anim );
            splash.AddAnimator ( destroyer );

            level.spriteLayer.AddSprite ( splash );
        }
    }
}
