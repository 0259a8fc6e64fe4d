/*
 * Builds a lava pool from a sprite's first defined rectangle. Corner, animated surface and
 * repeating bottom pieces are created as separate sprites on the same layer, and the base sprite
 * becomes the hazard, obstacle and non-webbable area. While active, each update of LavaMovement
 * hits the hero on contact, splashes away bullets, sends the gunner out of danger and spawns
 * rising sparks. It can also drain the pool downward, or slide it to a new Y one pixel per update.
 * GrowableLava raises or lowers the top pieces and stretches the rectangle by a float offset from
 * positions saved after the base constructor. LavaInRectangle is a plain fill whose top strip and
 * middle block follow the sprite.
 */
using System.Collections.Generic;
using System.Linq;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;
using static GamedevUtility.Utility;
using static GamedevUtility.PositionStructExtensions;
using static GamedevUtility.Geometry;
using Color = Microsoft.Xna.Framework.Color;

namespace Owlboy.GameMovements.Movements
{
    /// <summary>
    /// The three lists share pieces. lavaList holds every extra sprite so they can be moved and
    /// destroyed together. topLavaList holds the top corners and surface tiles that GrowableLava
    /// shifts. botLavaList holds the bottom corners and the bottom strip.
    /// </summary>
    public class LavaMovement : SpriteAnimator, ITwigWebbableExcluder
    {
        protected readonly List<TextureSprite> topLavaList;
        protected readonly List<TextureSprite> botLavaList;
        protected readonly List<TextureSprite> lavaList;
        /// <summary>
        /// Spark tints; CreateLavaParticle picks one of these at random for each spark.
        /// </summary>
        private readonly List<Color> lavaColors;
        private readonly Sprite hero;
        /// <summary>
        /// Mirrors definedRectangles[0]. Update copies that rectangle's values into it on every
        /// active update, so GetExcludedRects follows the pool when MoveToY shifts it.
        /// </summary>
        private readonly Area nonWebbableRect;
        public bool drain;
        private bool moving;
        private int drainY;
        private int targetY;

        public LavaMovement(Level level, TextureSprite self) : base(level, self)
        {
            lavaColors = new List<Color>
            {
                new Color(255, 186, 38),
                new Color(251, 111, 18),
                new Color(214, 48, 28)
            };
            // The pool's top-left comes from definedRectangles[0] with a zero origin, so every
            // piece position below is a plain offset from self.X and self.Y.
            self.origin = Vector2.Zero;
            self.SetPosition(self.definedRectangles[0].X, self.definedRectangles[0].Y);
            hero = level.hero;
            lavaList = new List<TextureSprite>();
            topLavaList = new List<TextureSprite>();
            botLavaList = new List<TextureSprite>();
            self.DestinationRect = self.definedRectangles[0];
            // The base sprite sorts behind everything and the visible lava comes from the pieces;
            // UpdateOffscreen is set so Update keeps running when the pool is off screen.
            self.zOrder = int.MinValue;
            self.UpdateOffscreen = true;
            var layer = self.Layer;
            // Four corner pieces are created. The 10x14 top corners sit on the top edge and the
            // 9x9 bottom corners on the bottom edge; the right-hand ones are flipped and placed at
            // X plus the rectangle width.
            var spr = new TextureSprite(_spriteHandler, "levels\\dungeon2\\lavaCornerTop", 10, 14);
            spr.SpriteRenderer.loadTexture();
            spr.zOrder = int.MaxValue;
            spr.X = self.X;
            spr.Y = self.Y;
            layer.AddSprite(spr);
            lavaList.Add(spr);
            topLavaList.Add(spr);
            spr = new TextureSprite(_spriteHandler, "levels\\dungeon2\\lavaCornerTop", 10, 14);
            spr.SpriteRenderer.loadTexture();
            spr.zOrder = int.MaxValue;
            spr.X = self.X + self.DestinationRect.Width;
            spr.Y = self.Y;
            spr.flipped = SpriteEffects.FlipHorizontally;
            layer.AddSprite(spr);
            lavaList.Add(spr);
            topLavaList.Add(spr);
            spr = new TextureSprite(_spriteHandler, "levels\\dungeon2\\lavaCornerBottom", 9, 9);
            spr.SpriteRenderer.loadTexture();
            spr.zOrder = int.MaxValue;
            spr.X = self.X;
            spr.Y = self.Y + self.DestinationRect.Height;
            layer.AddSprite(spr);
            lavaList.Add(spr);
            botLavaList.Add(spr);
            spr = new TextureSprite(_spriteHandler, "levels\\dungeon2\\lavaCornerBottom", 9, 9);
            spr.SpriteRenderer.loadTexture();
            spr.zOrder = int.MaxValue;
            spr.X = self.X + self.DestinationRect.Width;
            spr.Y = self.Y + self.DestinationRect.Height;
            spr.flipped = SpriteEffects.FlipHorizontally;
            layer.AddSprite(spr);
            lavaList.Add(spr);
            botLavaList.Add(spr);
            TextureSprite texSprTop = new TextureSprite(_spriteHandler, "levels\\dungeon2\\sprLavaBottom_128x16", 128, 16);
            // Surface tiles, 102 pixels wide with 18 animation frames, are laid every 102 pixels
            // from the rectangle's left edge. Each is drawn 8 pixels to the right and 1 pixel
            // above the top.
            int xAcc = self.definedRectangles[0].X;
            while (xAcc < self.definedRectangles[0].Right)
            {
                spr = new TextureSprite(_spriteHandler, "levels\\dungeon2\\sprLavaSurface_102x15_strip18", 102, 15);
                spr.LoadTexture();
                spr.X = 8 + xAcc;
                spr.Y = self.Y - 1;
                spr.origin = Vector2.Zero;
                spr.zOrder = 30000;
                spr.CreateAnimations(level, 1, true);
                spr.DefineAnimation(18, -1, 0, 0.12f, -1, "");
                // A random start frame keeps neighbouring tiles from animating in step.
                spr.Animator.CurrentFrame = Utility.Randomize(18);

                // The last tile is cut to fit. With X 0 and Right 250, tiles start at 0, 102 and
                // 204; since 204 > 148, the third is narrowed to 250 - 204 - 18 = 28 pixels, and
                // its source rect is cut to the same width.
                if (xAcc > self.definedRectangles[0].Right - 102)
                {
                    spr.SetDestinationRectWidth(self.definedRectangles[0].Right - xAcc-18);
                    spr.SetSourceRect(0, 0, spr.DestinationRect.Width, 15);
                }
                lavaList.Add(spr);
                topLavaList.Add(spr);
                layer.AddSprite(spr);
                xAcc += 102;
            }

            // texSprTop is drawn along the bottom edge, 8 pixels in. Its destination width is the
            // rectangle width and its repeating source width is 16 less, for example 200 and 184.
            texSprTop.origin = Vector2.Zero;
            texSprTop.SpriteRenderer.loadTexture();
            texSprTop.zOrder = int.MaxValue;
            texSprTop.X = self.X + 8;
            texSprTop.Y = self.Y + self.DestinationRect.Height;
            texSprTop.SetDestinationRectWidth(self.DestinationRect.Width);
            var extSprRendTop = texSprTop.SpriteRenderer as TextureSpriteRenderer;
            extSprRendTop.Repeat = true;
            extSprRendTop.SetSourceRectWidth(self.DestinationRect.Width - 16);

            layer.AddSprite(texSprTop);
            botLavaList.Add(texSprTop);
            lavaList.Add(texSprTop);
            // Only after all pieces are placed does the base sprite drop 14 pixels and lose 9 in
            // height; the collision definition is then taken from that trimmed size.
            // definedRectangles[0] keeps the full rectangle, and Update tests contact against it.
            self.Y += 14;
            self.AddDestinationRectHeight(-9);
            self.SetCollisionDefinition(0, 0, self.DestinationRect.Width, self.DestinationRect.Height);
            nonWebbableRect = new Area(self.definedRectangles[0]);
            active = true;
            // The obstacle rect is the collision definition pushed 50 pixels down, and Update
            // rebuilds it the same way on every active update.
            self.SetObstacleRect(CreateObstacleRect());
            self.ObstacleEnabled = true;
            level.AddToObstacleList(self);
            level.AddToInteractors(this);
        }

        public IEnumerable<Area> GetExcludedRects()
        {
            yield return nonWebbableRect;
        }

        /// <summary>
        /// This only records the request. Update then lowers the pool one pixel per update until
        /// self.Y passes drainY, and then destroys it.
        /// </summary>
        public void Drain(int drainY)
        {
            drain = true;
            this.drainY = drainY;
        }

        /// <summary>
        /// This only records the target. Update steps self.Y toward it, carries the pieces and
        /// definedRectangles[0] along by the same amount, and clears moving on arrival.
        /// </summary>
        public void MoveToY(int y)
        {
            moving = true;
            this.targetY = y;
        }

        /// <summary>
        /// Destroys every piece sprite along with the pool and empties lavaList, so a second call
        /// finds nothing left to destroy.
        /// </summary>
        public override void OnDestroy(Sprite parent)
        {
            foreach (var spr in lavaList)
                spr.destroy();
            lavaList.Clear();
            base.OnDestroy(parent);
        }

        /// <summary>
        /// Derived from collisionDefinition, so it follows the collision size set in the
        /// constructor.
        /// </summary>
        private Rectangle CreateObstacleRect() => self.collisionDefinition.WithOffset(0, 50);

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (active)
            {
                // Contact tests use definedRectangles[0], which MoveToY shifts.
                Rectangle rect = self.definedRectangles[0];
                nonWebbableRect.X = rect.X;
                nonWebbableRect.Y = rect.Y;
                nonWebbableRect.Width = rect.Width;
                nonWebbableRect.Height = rect.Height;
                self.ObstacleCollisionList[0] = CreateObstacleRect();
                // The health check keeps the splash and the hit from repeating once the hero's
                // health is at zero or below.
                if (hero.collisionRect.Intersects(rect) && level.CurrentPlayerInfo.currentHealth > 0)
                {
                    AudioManager.PlaySound("LavaSplash", "splash");
                    level.effects.CreateLavaSplash(new Vector2(hero.X, self.Y - 2), self.Layer);
                    level.heroMove.HurtPlayer(10000, true, true, true, 30, null, 30, 0, 0, 0, false, "sndHit");
                }

                // Bullets are scanned by index. A bullet is splashed and destroyed only if it is
                // visible, not already marked for deletion and its ID does not start with
                // fireSpreadBullet, so those bullets pass through.
                for (int i = 0; i < level.bulletList.Values.Count; i++)
                {
                    Sprite spr = level.bulletList.Values[i];
                    if (spr.collisionRect.Intersects(rect) 
                        && spr.Visible
                        && !spr.ShouldDelete()
                        && !spr.spriteID.StartsWith("fireSpreadBullet"))
                    {
                        AudioManager.PlaySound("LavaSplash", "splash");
                        level.effects.CreateLavaSplash(new Vector2(spr.X, self.Y - 2), self.Layer);
                        spr.destroy();
                    }
                }

                // The gunner is not hurt; it gets a splash and is teleported out.
                TextureSprite gunner = level.sprGunner;
                if (gunner != null && gunner.collisionRect.Intersects(rect))
                {
                    AudioManager.PlaySound("LavaSplash", "splash");
                    level.effects.CreateLavaSplash(new Vector2(gunner.X, self.Y - 2), self.Layer);
                    level.CurrentGunnerMovement.TeleportOutOfDanger();
                }

                // Spawns one spark per update, and only while the pool is in view.
                if (self.IsInsideView(level))
                {
                    CreateLavaParticle();
                }
            }

            // The comparison is <=, so with self.Y 100 and drainY 102 the pool moves on three
            // updates (to 103), and the following update destroys it.
            if (drain)
            {
                if (self.Y <= drainY)
                {
                    self.Y += 1;
                    foreach (var spr in lavaList) spr.Y += 1;
                }
                else
                {
                    self.destroy();
                }
            }

            if (moving)
            {
                // dist is the change StepTowards actually made, so the pieces and the rectangle
                // always move by exactly as much as self.
                int diffY = self.Y;
                self.Y = Utility.StepTowards(self.Y, 1, targetY);
                int dist = self.Y - diffY;
                foreach (var spr in lavaList) spr.Y += dist;
                Rectangle rect = self.definedRectangles[0];
                rect = rect.WithOffset(0, dist);
                self.definedRectangles[0] = rect;
                if (self.Y == targetY)
                    moving = false;
            }
        }

        /// <summary>
        /// Spawns one tinted 2x2 spark at a random point in an 8-pixel band that starts 12 pixels
        /// above the collision rect's top.
        /// </summary>
        private void CreateLavaParticle()
        {
            Rectangle hitRect = self.collisionRect;
            Rectangle rect = new Rectangle(hitRect.X, hitRect.Y - 12, hitRect.Width, 8);
            int x = rect.X + Utility.Randomize(rect.Width);
            int y = rect.Y + Utility.Randomize(rect.Height);
            var spr = TextureSprite.CreateSprite(level, "Effects\\sprParticle1_2x2_strip13", 2, 2, x, y, self.Layer);
            // The 13-frame looping animation begins on a random frame.
            var anm = new LightweightAnimator(level, spr, 13, 0.12f, false, true);
            anm.CurrentFrame = Utility.Randomize(13);
            spr.AddAnimator(anm);
            spr.setOriginMiddle();
            var randomColorIndex = Utility.Randomize(lavaColors.Count);
            spr.Tint = lavaColors[randomColorIndex];
            // Fade-out, upward motion under gravity and off-screen deletion are separate animators
            // added to the same sprite.
            var delAnm = new FadeOutAndDestroy(level.sprites, 0.05f, spr, false);
            spr.AddAnimator(delAnm);
            spr.zOrder = 300001;
            ParticleMovement movement = new ParticleMovement(level.sprites, spr);
            // A negative vspeed moves the spark up (toward smaller Y), and gravity 0.05 with
            // friction slows that rise.
            movement.vspeed = -1;
            movement.gravity = 0.05f;
            movement.frictionY = 0.025f;
            spr.AddAnimator(movement);
            spr.AddAnimator(new DeleteOffScreen(level, spr));
        }
    }

    

    /// <summary>
    /// Adds growth on top of LavaMovement. A float y moves toward targetY at growSpeed per update,
    /// and its offset from origy is applied to the top pieces and to definedRectangles[0].
    /// </summary>
    class GrowableLava : LavaMovement
    {
        /// <summary>
        /// Holds the Y of each topLavaList piece after the base constructor, in the same order, so
        /// Update can put each piece at its saved Y plus the offset.
        /// </summary>
        protected readonly int[] topOrigYs;
        /// <summary>
        /// origy already includes the base constructor's 14-pixel drop.
        /// </summary>
        protected readonly float origy;
        protected readonly float origRectY;
        protected readonly float origHeight;
        public float y;
        public float growSpeed;
        protected bool growing;

        private float m_targetY;
        /// <summary>
        /// Setting targetY also sets growing, and nothing in the class clears it. From construction
        /// on, Update therefore reapplies the offset on every update; while targetY equals y, that
        /// changes nothing.
        /// </summary>
        public float targetY
        {
            get => m_targetY;
            set
            {
                m_targetY = value;
                growing = true;
            }
        }

        public GrowableLava(Level level, TextureSprite self) : base(level, self)
        {
            origy = self.Y;
            origRectY = self.definedRectangles[0].Y;
            origHeight = self.definedRectangles[0].Height;
            topOrigYs = this.topLavaList.Select(s => s.Y).ToArray();
            this.targetY = y = self.Y;
            growSpeed = 0.1f;
        }

        /// <summary>
        /// Restarts y from the current self.Y, so a grow begins where the sprite is now.
        /// </summary>
        public void GrowTo(float target, float speed)
        {
            growSpeed = speed;
            this.targetY = target;
            y = self.Y;
            growing = true;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (growing)
            {
                // The offset is cast to int, truncating toward zero. Example: origRectY 200,
                // origHeight 60 and y reaching origy - 30 give offset -30, rect Y 170 and height
                // 90, so the bottom stays at 260 while the top rises. A positive offset of +30
                // gives Y 230 and height 90.
                y = Utility.StepTowards(y, growSpeed, targetY);
                float offset = y - origy;
                for (int i = 0; i < topLavaList.Count; i++)
                {
                    TextureSprite spr = topLavaList[i];
                    int topOrigY = topOrigYs[i];
                    spr.Y = (int) (topOrigY + offset);
                }

                Rectangle rect = self.definedRectangles[0];
                int newRectY = (int) (origRectY + offset);
                int newRectHeight = (int) (origHeight + Utility.Abs(offset));
                rect = new Rectangle(rect.X, newRectY, rect.Width, newRectHeight);
                self.definedRectangles[0] = rect;
                self.Y = (int) (origy + offset);
                // The botLavaList pieces are not moved here.
                self.SetDestinationRectHeight(rect.Height);
            }
        }
    }

    /// <summary>
    /// Fills definedRectangles[0] with a 16-pixel repeating top strip and a middle block sized to
    /// the rest of the height; it has no contact checks.
    /// </summary>
    class LavaInRectangle : SpriteAnimator
    {
        private readonly TextureSprite lavaTop;
        private readonly TextureSprite lavaMiddle;
        public LavaInRectangle(Level level, TextureSprite self) : base(level, self)
        {
            Rectangle rect = self.definedRectangles[0];
            self.X = rect.X;
            self.Y = rect.Y;
            var layer = self.Layer;
            lavaTop = TextureSprite.CreateSprite(level, "levels\\dungeon2\\sprLavaTopRepeat_128x16", 128, 16, self.X, self.Y, layer);
            lavaTop.SetDestinationRectWidth(rect.Width);
            lavaTop.TexRenderer.Repeat = true;
            lavaTop.TexRenderer.SetSourceRectWidth(rect.Width);
            lavaMiddle = TextureSprite.CreateSprite(level, "levels\\dungeon2\\lavacenter", 26, 26, self.X, self.Y + 16, layer);
            lavaMiddle.SetDestinationRectBounds(rect.Width, rect.Height - 16);

        }

        /// <summary>
        /// Re-pins both pieces to self on every update, so moving self moves the fill.
        /// </summary>
        public override void Update(Sprite parent)
        {
            base.Update(parent);
            lavaTop.X = self.X;
            lavaTop.Y = self.Y;
            lavaMiddle.X = self.X;
            lavaMiddle.Y = self.Y + 16;
        }
    }
}
