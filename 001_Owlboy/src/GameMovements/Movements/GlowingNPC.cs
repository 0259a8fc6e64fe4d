/*
 * Makes an NPC glow. A custom renderer draws the sprite under a white full-colour shader, adds
 * three enlarged, pulsing, translucent copies and draws the glow particles in the same pass.
 * Update runs and prunes the NPC's private list of glow particles, spawns new ones at random
 * intervals and whenever its movement changes sharply, and stops spawning once Poof has faded the
 * NPC out. The glows come from a pool under "npcGlow"; they speed up toward negative Y while being
 * slowed, then shrink away.
 */
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.ScreenManagement.SpriteClasses;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.Movements
{
    class GlowingNPC : SpriteAnimator
    {
        /// <summary>
        /// Deletions are collected here during the loop and removed afterwards, so spriteList is
        /// not changed while it is being enumerated.
        /// </summary>
        readonly FastClearList<Sprite> toDelete = new FastClearList<Sprite>();
        readonly Pool<Glow> glow;
        readonly SpriteList spriteList;

        Vector2 lastPosition;
        Vector2 lastMove;
        int glowSpawnDelay;
        int shakeOffParticlesDelay;
        float sinstep;
        float alpha = 1;

        public GlowingNPC(Level level, TextureSprite self)
            : base(level, self)
        {
            // A pool of 200 under the key "npcGlow"; the renderer set next replaces normal drawing
            // with Draw.
            glow = Owlboy.ScreenManagement.Pool.SharedAnims<Glow>("npcGlow", level, 200, "Effects\\bushLeaf_9x4_strip12", 9, 4);
            self.SpriteRenderer = new GenericRenderer(self, Draw);

            self.Shader = new FullColorShader(_spriteHandler, Color.White) { Active = true };
            // Glows live only in this list, not in a level layer, so this class has to update and
            // draw them itself.
            spriteList = new SpriteList(_spriteHandler);

        }

        public override void Update( Sprite parent )
        {
            base.Update( parent );

            toDelete.Clear();
            foreach ( Sprite s in spriteList )
            {
                s.Update( _spriteHandler.CurrentElapsedTime );
                if ( s.ShouldDelete() )
                {
                    toDelete.Add( s );
                }
            }

            foreach ( Sprite s in toDelete )
            {
                spriteList.Remove( s );
            }

            // After Poof sets alpha to 0, no new glows spawn, but the existing ones keep updating
            // above until they shrink away.
            if (alpha <= 0.1)
                return;

            // move is this update's displacement. If it differs from lastMove by more than 1
            // pixel, such as on a sudden stop or jolt, two glows are shed and spawning then waits
            // 30 updates.
            var move = self.Pos - lastPosition;
            shakeOffParticlesDelay--;
            if ( shakeOffParticlesDelay <= 0 )
            {
                if ( (move - lastMove).Length() > 1 )
                {
                    for ( int i = 0; i < 2; i++ )
                    {
                        // Glows spawn inside the collision rect minus its bottom 10 pixels; an NPC
                        // whose rect has zero width or is shorter than 10 pixels spawns none.
                        if ( self.collisionRect.Width > 0 && self.collisionRect.Height >= 10 )
                        {
                            Rectangle biggerRect = new Rectangle(self.collisionRect.X,
                                                                 self.collisionRect.Y,
                                                                 self.collisionRect.Width,
                                                                 self.collisionRect.Height - 10);
                            SpawnGlow( biggerRect, move * 0.5f );
                        }
                        shakeOffParticlesDelay = 30;
                    }
                }
            }

            glowSpawnDelay--;
            if ( glowSpawnDelay <= 0 )
            {
                if ( self.collisionRect.Width > 0 && self.collisionRect.Height >= 10 )
                {
                    Rectangle biggerRect = new Rectangle(self.collisionRect.X,
                                                         self.collisionRect.Y,
                                                         self.collisionRect.Width,
                                                         self.collisionRect.Height - 10);
                    SpawnGlow( biggerRect, move * 0.5f );
                }

                // The next regular glow comes after 30 plus Randomize(30) updates.
                glowSpawnDelay = 30 + Utility.Randomize( 30 );
            }

            sinstep += 0.02f;

            lastMove = move;
            lastPosition = self.Pos;
        }

        /// <summary>
        /// Bursts ten glows outward at 36-degree steps (TwoPi / 10), each with speed 2 plus
        /// Randomize(1f). It then hides the NPC, which also stops further spawning, and clears its
        /// eventOnCheck string.
        /// </summary>
        public void Poof()
        {
            float angle = 0f;
            Rad drot = Rad.TwoPi/10;
            for ( int i = 0; i < 10; i++ )
            {
                angle += drot;

                SpawnGlow( self.CenterPos, Geometry.ToVector( 2 + Utility.Randomize( 1f ), angle ) );
            }

            self.Alpha = 0;
            alpha = 0;
            self.AlterableStrings["eventOnCheck"] = "";
            AudioManager.PlaySound( "GlowingNPCPoof", "vanish" );
        }

        void SpawnGlow( Rectangle rectangle, Vector2 vel )
        {
            var pos = Utility.RandomPos( rectangle );
            SpawnGlow(pos, vel);
        }

        /// <summary>
        /// PlaceParticle returns no value when the pool has nothing free, and the glow is then
        /// skipped.
        /// </summary>
        void SpawnGlow( Vector2 pos, Vector2 velocity )
        {
            var nextGlow = glow.PlaceParticle(pos, spriteList);
            if (nextGlow.HasValue)
            {
                nextGlow.Value.Velocity = velocity;
            }
        }

        void Draw( ScaledSpriteBatch sb, Sprite parent, TextureSpriteRenderer render )
        {
            self.Shader.Active = true;
            self.Shader.BeginEffect( sb, null );

            render.DrawSpriteAtPosition( sb, parent, self.X, self.Y );

            // Halo copies: for i = 3, scaleStep is 0.105, so the scale pulses between 1.0525 and
            // 1.1575 with sin(sinstep), and each copy gets alpha 0.8/3 times alpha. Scale and
            // alpha are restored afterwards so other code sees the normal values.
            int count = 3;
            float baseAlpha = 0.8f / count;
            for ( int i = 1; i <= count; i++ )
            {
                float scaleStep = 0.035f * i;
                float scaleInside = scaleStep * 0.5f;

                float scale = 1 + scaleStep;
                self.SetScale( scale + scaleInside * Geometry.Sin( sinstep ) );
                self.Alpha =  baseAlpha * alpha;

                render.DrawSpriteAtPosition( sb, parent, self.X, self.Y );
            }
            self.SetScale(1f);
            self.Alpha = alpha;

            // Glows are drawn between the same shader begin and end calls, so they get the same
            // white fill.
            foreach ( var s in spriteList )
            {
                var r = (TextureSpriteRenderer) s.SpriteRenderer;
                r.DrawSpriteAtPosition( sb, s, s.X, s.Y );
            }


            self.Shader.EndEffect( sb );
        }

        /// <summary>
        /// Pooled glow particle. Each update it damps velocity by 10% and subtracts its own accel
        /// (0.01 plus Randomize(0.01f)) from the Y velocity. After 90 plus Randomize(50) updates it
        /// shrinks by 0.01 per update and destroys itself at zero, 100 updates later.
        /// </summary>
        public class Glow : Particle
        {
            readonly Pool<Glow> glow;
            readonly float accel;
            float scale;
            int fadeDelay;

            public Glow( Level level, TextureSprite self, Pool<Glow> glow )
                : base( level, self )
            {
                this.glow = glow;
                accel = 0.01f + Utility.Randomize( 0.01f );
                self.AddAnimator( new LightweightAnimator( level, self, 12, 0.1f + Utility.Randomize(0.2f), false, true ) );
                self.setOriginMiddle();
            }

            public override void Update( Sprite parent )
            {
                base.Update( parent );

                velocity *= 0.9f;
                velocity.Y -= accel;
                pos += velocity;
                self.SetPosition( pos );

                fadeDelay--;
                if ( fadeDelay <= 0 )
                {
                    scale -= 0.01f;
                    self.SetScale( scale );
                    if ( scale <= 0 )
                    {
                        self.destroy();
                    }
                }
            }

            /// <summary>
            /// Restores per-use state: full scale, zero velocity, a fresh fade delay and a random
            /// starting frame of the 12-frame animation.
            /// </summary>
            public override void Reset()
            {
                base.Reset();
                scale = 1;
                self.SetScale( scale );
                velocity = Vector2.Zero;
                fadeDelay = 90 + Utility.Randomize( 50 );
                self.MustGetAnimator<LightweightAnimator>().CurrentFrame = Utility.Randomize(12);
            }

            public override void Requeue()
            {
                glow.Requeue( this );
            }
        }
    }
}
