/*
 * Drifting dust specks for a level area, created only once the "VellieProgress" flag reaches 15.
 * Each speck is a one-pixel sprite driven by the nested Dust animator. Every tick Dust adds random
 * jitter and the shared wind manager's wind vector to the speck's velocity. When a speck drifts
 * out of the camera view of its own parallax layer, Dust wraps it back in. The owner looks up the
 * wind manager while loading content, creates the specks on several layers, keeps them in a list
 * and destroys their sprites when it is destroyed itself.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;

using GamedevUtility;

using Owlboy.GameMovements.EffectCreators;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements.EnvironmentMovements;

namespace Owlboy.GameMovements.Movements
{
    public class GhostTownDebris : SpriteAnimator
    {
        /// <summary>
        /// Animator for one speck. It moves the inherited position and velocity, spins the sprite,
        /// and remembers the previous camera view so it can size the band a speck respawns in.
        /// </summary>
        private class Dust : BaseParticle
        {
            private readonly NewWindManager windManager;
            /// <summary>
            /// Camera view from the previous update. It starts as an empty rectangle at the origin,
            /// so the first wrap measures camera movement from zero.
            /// </summary>
            private Rectangle lastView = new Rectangle ();

            private float rotateSpeed;
            private int rotateDelay;

            public Dust ( Level level, TextureSprite self, NewWindManager windManager )
                : base ( level, self )
            {
                this.windManager = windManager;

                // Colour is a random blend from gray toward black, up to three quarters of the
                // way, so specks differ in shade.
                self.Tint = Tween.ByFunction ( Color.Gray, Color.Black, Utility.Randomize(0.75f), Tween.LinearTween );
                self.UpdateOffscreen = true;
                self.SetOrigin ( 1, 0 );
                self.SetDestinationRectWidth ( 2 );

                // Spin is 1 to 2 degrees per tick, converted to radians, with an even chance of
                // either direction.
                rotateSpeed = Geometry.Rad ( 1 + Utility.Randomize ( 1f ) );
                if ( Utility.Randomize ( 100 ) < 50 )
                    rotateSpeed = -rotateSpeed;

                // Ticks until the spin is re-rolled: 120 plus a random amount of up to 60.
                rotateDelay = 2 * 60 + Utility.Randomize ( 60 );

                // Specks on layers that scroll at or beyond camera speed are drawn 3 pixels wide
                // instead of 2.
                if ( self.Layer.scrollingCoeff.X >= 1 ) {
                    self.SetDestinationRectWidth ( 3 );
                }
            }

            public override void Update ( Sprite parent )
            {
                base.Update ( parent );

                // The velocity gets a jitter of length 0.2 in a random direction, then the wind,
                // then 2% damping. With a steady wind and no jitter, v = (v + w) * 0.98 settles
                // where 0.02v = 0.98w, which is 49 times the wind vector.
                velocity += Geometry.ToVectorFastWrapped ( 0.2f, Rad.WrappedRandom );

                velocity += windManager.WindVector;

                velocity *= 0.98f;

                // Rotation is scaled by the layer's horizontal scroll factor, so specks on distant
                // layers spin more slowly.
                self.angle += rotateSpeed * self.Layer.scrollingCoeff.X;

                if ( rotateDelay > 0 ) {
                    rotateDelay--;

                    // When the countdown runs out, the spin speed and direction are rolled again
                    // and a new countdown of 120 plus up to 60 ticks begins.
                    if ( rotateDelay <= 0 ) {
                        rotateDelay = 2 * 60 + Utility.Randomize ( 60 );

                        rotateSpeed = Geometry.Rad ( 1 + Utility.Randomize ( 1f ) );
                        if ( Utility.Randomize ( 100 ) < 50 )
                            rotateSpeed = -rotateSpeed;
                    }
                }

                // The camera edges use this layer's scroll factors, so the wrap works in the
                // layer's own coordinates.
                int cameraLeft = level.cam.Left ( self.Layer.scrollingCoeff.X );
                int cameraRight = level.cam.Right ( self.Layer.scrollingCoeff.X );

                int cameraTop = level.cam.Top ( self.Layer.scrollingCoeff.Y );
                int cameraBottom = level.cam.Bottom ( self.Layer.scrollingCoeff.Y );

                int andyCameraLeft = cameraLeft;
                int andyCameraRight = cameraRight;
                int andyCameraTop = cameraTop;
                int andyCameraBottom = cameraBottom;

                int viewWidth = andyCameraRight - andyCameraLeft;
                int viewHeight = andyCameraBottom - andyCameraTop;

                // A speck more than 10 units past one edge respawns from the opposite edge. The
                // band it lands in is the larger of the camera's movement since the last update
                // and the full view size. Example: the view is 320 wide, the camera moved 4 and a
                // speck exits right; distance = max(4, 320) = 320, so the new X is left to
                // left+320 and the new Y is anywhere in the view height.
                if ( ob.X - 10 > andyCameraRight ) {
                    int distance = andyCameraLeft - lastView.Left;
                    distance = Utility.Max ( Utility.Abs ( distance ), viewWidth );
                    ob = new Vector2 ( andyCameraLeft + Utility.Randomize ( distance ), andyCameraTop + Utility.Randomize ( viewHeight ) );
                }
                if ( ob.X + 10 < andyCameraLeft ) {
                    int distance = andyCameraRight - lastView.Right;
                    distance = Utility.Max ( Utility.Abs ( distance ), viewWidth );
                    ob = new Vector2 ( andyCameraRight - Utility.Randomize ( distance ), andyCameraTop + Utility.Randomize ( viewHeight ) );
                }
                // Vertical exits mirror this. A speck leaving above comes back measured up from
                // the bottom edge, and one leaving below comes back measured down from the top,
                // with X spread over the view width.
                if ( ob.Y + 10 < andyCameraTop ) {
                    int distance = andyCameraTop - lastView.Top;
                    distance = Utility.Max ( Utility.Abs ( distance ), viewHeight );
                    ob = new Vector2 ( andyCameraLeft + Utility.Randomize ( viewWidth ), andyCameraBottom - Utility.Randomize ( distance ) );
                }
                if ( ob.Y - 10 > andyCameraBottom ) {
                    int distance = andyCameraBottom - lastView.Bottom;
                    distance = Utility.Max ( Utility.Abs ( distance ), viewHeight );
                    ob = new Vector2 ( andyCameraLeft + Utility.Randomize ( viewWidth ), andyCameraTop + Utility.Randomize ( distance ) );
                }

                // Saved after the wrap checks, so the next update measures camera movement against
                // this frame's view.
                lastView = new Rectangle ( andyCameraLeft, andyCameraTop, viewWidth, viewHeight );

                // The step is scaled by the horizontal scroll factor, which matches the slower
                // apparent motion of far layers.
                ob += velocity * self.Layer.scrollingCoeff.X;

                self.SetPosition ( ob );
            }
        }

        /// <summary>
        /// Every speck animator created, kept so their sprites can be destroyed together with this
        /// animator.
        /// </summary>
        private readonly List<Dust> debris;
        private NewWindManager windManager;

        public GhostTownDebris ( Level level, TextureSprite self )
            : base ( level, self )
        {
            debris = new List<Dust> ();
        }

        public override void LoadAdditionalContent ()
        {
            // The "WindManager" NPC must carry a NewWindManager by the time this runs; that one
            // instance is shared by every speck.
            windManager = level.npcList["WindManager"].MustGetAnimator<NewWindManager> ();

            // 70 specks in total, 20 of them on "above1" and 10 on each of the other five layers.
            if ( level.Flags["VellieProgress"] >= 15 ) {
                AddDebris ( 10, level.layerDictionary["para05"], windManager );
                AddDebris ( 10, level.layerDictionary["para06"], windManager );
                AddDebris ( 10, level.layerDictionary["para08"], windManager );
                AddDebris ( 20, level.layerDictionary["above1"], windManager );
                AddDebris ( 10, level.layerDictionary["para11"], windManager );
                AddDebris ( 10, level.layerDictionary["para12"], windManager );
            }

            // The wind manager is also attached to this sprite, and this sprite is flagged to
            // update offscreen.
            self.AddAnimator ( windManager );
            self.UpdateOffscreen = true;

            base.LoadAdditionalContent ();
        }

        private void AddDebris ( int numberOfDebris, SpriteList layer, NewWindManager newWindManager )
        {
            // The camera edges are taken with the given layer's scroll factors, so start positions
            // are in that layer's coordinates.
            int cameraLeft = level.cam.Left ( layer.scrollingCoeff.X );
            int cameraTop = level.cam.Top ( layer.scrollingCoeff.Y );
            int cameraRight = cameraLeft + ( level.cam.Right ( layer.scrollingCoeff.X ) - cameraLeft );
            int cameraBottom = cameraTop + ( level.cam.Bottom ( layer.scrollingCoeff.Y ) - cameraTop );

            for ( int i = 0; i < numberOfDebris; i++ ) {
                TextureSprite tx = TextureSprite.CreateSprite ( level, "whitePixel", 1, 1, cameraLeft + Utility.Randomize ( cameraRight ), cameraTop + Utility.Randomize ( cameraBottom ), layer, true );
                // Each speck sprite gets its own Dust animator that shares the wind manager. The
                // animator is also listed for cleanup.
                Dust dustAnim = new Dust ( level, tx, newWindManager );
                tx.AddAnimator ( dustAnim );
                debris.Add ( dustAnim );
            }
        }

        public override void OnDestroy ( Sprite parent )
        {
            base.OnDestroy ( parent );

            // The speck sprites live on other layers, so they are destroyed explicitly when this
            // animator goes away.
            foreach ( Dust dust in debris ) {
                dust.self.destroy ();
            }
        }
    }
}
