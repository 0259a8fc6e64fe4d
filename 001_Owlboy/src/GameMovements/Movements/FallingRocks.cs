/*
 * Fills a named layer with pooled boulder particles that drift vertically and wrap around the
 * view. The "num" argument sets the pool size (default 40), "scale" sets the rock scale and
 * "layer" names the target layer. LoadAdditionalContent scatters the rocks over an enlarged view.
 * Each Update hands every active rock the current and previous view rectangles plus a shared
 * acceleration, which the rock uses to move and to respawn past the opposite edge once it leaves.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;


namespace Owlboy.GameMovements.Movements
{
    class FallingRocks : SpriteAnimator
    {
        readonly Pool<Rock> rocks;
        readonly string layerName;

        /// <summary>
        /// RockAccel eases toward RockTargetAccel by 0.001 per update, so changing the target
        /// changes speed gradually; moving from -0.16 to 0 takes 160 updates.
        /// </summary>
        public float RockAccel = -0.16f;
        public float RockTargetAccel = -0.16f;

        SpriteList layer;
        /// <summary>
        /// On the first Update this is still the default empty rectangle.
        /// </summary>
        Rectangle lastScreenRect;

        public FallingRocks( Level level, TextureSprite self, Arguments args )
            : base( level, self )
        {
            var numOption = args.GetMaybe<int>("num");
            int rockCount = numOption.OrElse( 40 );

            var scaleOption = args.GetMaybe<float>("scale");
            float scale = scaleOption.OrElse( 1 );

            layerName = args.Get<string>("layer");

            self.UpdateOffscreen = true;
            rocks = Pool.CreateAnims<Rock>( level, rockCount, Sprites.FarMiniBoulders );
            foreach ( Rock r in rocks )
            {
                r.self.SetScale( scale );
            }
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            layer = level.layerDictionary[layerName];

            // The first placement covers the view plus 200 pixels on each side, so rocks already
            // exist just outside the screen.
            var rect = CreateScreenRect().WithInflate( 200, 200 );
            for ( int i = 0; i < rocks.Count; i++ )
            {
                rocks.PlaceParticle( rect, layer );
            }
        }

        public override void Update( Sprite parent )
        {
            base.Update( parent );

            RockAccel = Utility.StepTowards( RockAccel, 0.001f, RockTargetAccel );
            var screenRect = CreateScreenRect();
            foreach ( var rock in rocks.ActiveParticles )
            {
                rock.ScreenRect = screenRect;
                rock.LastRect = lastScreenRect;
                rock.Accel = RockAccel;
            }

            lastScreenRect = screenRect;
        }

        /// <summary>
        /// Returns the view rectangle in the layer's own space, using its scrolling coefficients.
        /// It reads layer, so it works only after LoadAdditionalContent.
        /// </summary>
        Rectangle CreateScreenRect()
        {
            Vector2 coeff = layer.scrollingCoeff;
            var left = level.cam.Left( coeff.X );
            var right = level.cam.Right( coeff.X );
            var top = level.cam.Top( coeff.Y );
            var bottom = level.cam.Bottom( coeff.Y );

            return new Rectangle( left, top, right - left, bottom - top );
        }

        /// <summary>
        /// One boulder. Its vertical speed is Accel scaled by a per-rock coefficient, and it gets a
        /// random start angle and spin direction.
        /// </summary>
        class Rock : Particle
        {
            public Rectangle ScreenRect;
            public Rectangle LastRect;
            public float Accel;

            readonly Pool<Rock> pool;
            float speedCoefficient;
            float rotateSpeed;

            public Rock( Level level, TextureSprite self, Pool<Rock> pool )
                : base( level, self )
            {
                this.pool = pool;
                self.UpdateOffscreen = true;

                int colors;
                ColorSwap swap = level.GetColorSwap( out colors, "DarkFarBackRocks" );
                self.Recolor( swap );

                // If Randomize(0.2f) yields 0.1, the coefficient is 1 - 0.2 = 0.8.
                speedCoefficient = 1 - (0.1f + Utility.Randomize(0.2f));
                self.angle = Geometry.Rad(Utility.Randomize(360));

                rotateSpeed = Geometry.Rad( 0.01f +  Utility.Randomize(0.01f) );
                // About half the rocks spin the opposite way.
                if ( Utility.Randomize( 100 ) < 50 )
                {
                    rotateSpeed = -rotateSpeed;
                }
            }

            public override void Update( Sprite parent )
            {
                base.Update( parent );

                if(!active)
                    return;

                // With the default accel of -0.16, pos.Y shrinks each update.
                velocity.Y = Accel* speedCoefficient;
                pos.Y += velocity.Y;

                // Each of the four checks waits until the rock is more than its own size beyond
                // one view edge, then respawns it just past the opposite edge at a random spot
                // along the other axis. The respawn band's depth is how far that edge moved since
                // the last update, but never less than the view width or height; with a 640-wide
                // view and a 10-pixel move, the band is 640.
                if ( self.RealDestRect.Left - self.Width > ScreenRect.Right )
                {
                    int distMoved = ScreenRect.Left - LastRect.Left;
                    distMoved = Utility.Max( Utility.Abs( distMoved ), ScreenRect.Width );
                    pos.X = ScreenRect.Left + Utility.Randomize( distMoved ) - self.Width*0.5f;
                    pos.Y = ScreenRect.Top + Utility.Randomize( ScreenRect.Height );
                }
                if(self.RealDestRect.Right  + self.Width < ScreenRect.Left )
                {
                    int distMoved = ScreenRect.Right - LastRect.Right;
                    distMoved = Utility.Max( Utility.Abs( distMoved ), ScreenRect.Width );
                    pos.X = ScreenRect.Right - Utility.Randomize( distMoved ) + self.Width*0.5f;
                    pos.Y = ScreenRect.Top + Utility.Randomize( ScreenRect.Height );
                }
                if ( self.RealDestRect.Bottom + self.Height < ScreenRect.Top )
                {
                    int distMoved = ScreenRect.Top - LastRect.Top;
                    distMoved = Utility.Max( Utility.Abs( distMoved ), ScreenRect.Height );
                    pos.X = ScreenRect.Left + Utility.Randomize( ScreenRect.Width );
                    pos.Y = ScreenRect.Bottom - Utility.Randomize( distMoved ) + self.Height*0.5f;
                }
                if(self.RealDestRect.Top - self.Height > ScreenRect.Bottom)
                {
                    int distMoved = ScreenRect.Bottom - LastRect.Bottom;
                    distMoved = Utility.Max( Utility.Abs( distMoved ), ScreenRect.Height );
                    pos.X = ScreenRect.Left + Utility.Randomize( ScreenRect.Width );
                    pos.Y = ScreenRect.Top + Utility.Randomize( distMoved ) - self.Height*0.5f;
                }

                self.SetPosition( pos );

                self.angle += rotateSpeed;
            }

            /// <summary>
            /// Hands the rock back to the pool it came from.
            /// </summary>
            public override void Requeue()
            {
                pool.Requeue( this );
            }
        }

    }
}
