/*
 * Destructible pile of set-dressing sprites that acts as an invisible enemy and obstacle and
 * breaks on a single bullet hit. The constructor takes sprite ids from the arguments and sizes
 * collision to the sprite's first defined rectangle. LoadAdditionalContent resolves those ids to
 * stored sprites and centers their origins. bulletDamage then sends every tile flying as bouncing,
 * fading pieces (wooden-frame tiles are first split into debris), bursts every web into pixel
 * particles and destroys the pile. LoadAdditionalContent must run before bulletDamage, because the
 * tiles and webs lists only exist after it.
 */
using System.Collections.Generic;
using System.Linq;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.Movements;
using BulletMovement = Owlboy.GameMovements.BulletMovements.BulletMovement;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class GarbagePile : BaseEnemyMovement
    {
        private readonly string[] webIds;
        private readonly string[] ids;
        private List<TextureSprite> tiles;
        private List<TextureSprite> webs;

        public GarbagePile(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            // Some lists have webs interspersed
            args.UnnamedArgs.Partition(str => str == "webs", out var idList, out var webIdList);
            webIds = webIdList.ToArray();
            ids = idList.ToArray();
            var rect = self.definedRectangles[0];
            // The defined rectangle is in level coordinates; subtracting the sprite position makes
            // it relative to the sprite, which is the form used for both the collision and
            // obstacle definitions below.
            rect.X -= self.X;
            rect.Y -= self.Y;
            self.SetCollisionDefinition(rect);
            self.SetObstacleRect(rect);
            self.ObstacleEnabled = true;
            self.Visible = true;
            // Visible but fully transparent, so the pile shows nothing while it is still
            // registered as an enemy (to receive bullet hits) and as an obstacle.
            self.Alpha = 0f;
            level.AddToEnemyList(self);
            level.AddToObstacleList(self);
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            tiles = new List<TextureSprite>(ids.Length);
            webs = new List<TextureSprite>(webIds.Length);
            foreach (var id in ids)
            {
                var t = (TextureSprite) level.storedSprites[id];
                tiles.Add(t);
            }
            foreach (var id in webIds)
            {
                var t = (TextureSprite) level.storedSprites[id];
                webs.Add(t);
            }
            // Centered origins let the rotation from rotateSpeed in bulletDamage spin each piece
            // about its middle.
            foreach (var tile in tiles)
            {
                MoveHelper.SafeChangeOrigin(tile, tile.Width / 2, tile.Height / 2);
            }
            foreach (var web in webs)
            {
                MoveHelper.SafeChangeOrigin(web, web.Width / 2, web.Height / 2);
            }
        }

        public override void bulletDamage(BulletMovement bullet, Sprite parent, int damage, bool isProjectile,
            LightweightBullet newBullet = null)
        {
            base.bulletDamage(bullet, parent, damage, isProjectile, newBullet);
            // TryToSplit is lazy: a wooden-frame tile is only destroyed once this loop has pulled
            // all of its debris, while any other tile is yielded as itself and gets the animators
            // directly, so it fades out instead of vanishing at once.
            foreach (var sprite in tiles)
            {
                var splits = TryToSplit(sprite);
                foreach (var split in splits)
                {
                    // Debris and kept tiles alike get a 20x20 collision box centered on their
                    // origin, whatever their texture size.
                    split.SetCollisionDefinition(-10, -10, 20, 20);
                    Deg angle;
                    // The launch angle mirrors with the hero's side: 135 degrees when the hero is
                    // at or right of the pile, 45 degrees otherwise, then negated and offset by
                    // Rad.Between(-0.4f, 0.4f) radians.
                    if (hero.X >= self.X)
                    {
                        angle = 135f.AsDeg();
                    }
                    else
                    {
                        angle = 45f.AsDeg();
                    }
                    var fAngle = -(float) angle.Rad;
                    fAngle += (float) Rad.Between(-0.4f, 0.4f);
                    var vel = Geometry.ToVector(1 + 2f.Randomize(),fAngle);
                    var move = ParticleMovement.BouncerWithSpeed(level, split, vel);
                    // Pieces get no obstacle list, and gravity's PullDelay and MaxPull are both
                    // 0.16f; the FadeOutAndDestroy added next fades each piece and removes it.
                    move.grav.ObstacleList = null;
                    move.grav.PullDelay = move.grav.MaxPull = 0.16f;
                    move.rotateSpeed = 0.1f + 0.2f.Randomize();
                    split.AddAnimator(move);
                    split.AddAnimator(new FadeOutAndDestroy(level, split, 0.02f, 120, false));
                }
            }
            foreach (var web in webs)
            {
                level.effects.CreatePixelParticleEffect(web.X, web.Y, 2 + 3.Randomize(), 0, 360, 10, Color.White, 0f,
                    1f, 0.02f, 0.025f, 0.05f, 0);
                web.destroy();
            }
            // One hit is enough: once the pieces and webs are handled, the pile's own sprite is
            // destroyed whatever the damage.
            self.destroy();
        }

        private IEnumerable<TextureSprite> TryToSplit(TextureSprite parent)
        {
            // Only the first texture name is checked. An exact match on the wooden frame bottom
            // turns the tile into three debris pieces of one randomly picked kind (debrisNames and
            // sizes share the index); any other tile passes through unchanged.
            var texName = parent.TexRenderer.textureName[0];
            if (texName == "levels\\dungeon3\\brickwoodenframebottom")
            {
                const string root = "Destructables\\Debris\\";
                var debrisNames = new string[]
                {
                    root + "wood_11x14",
                    root + "wood_19x22"
                };
                var sizes = new Point[]
                {
                    new Point(11, 14),
                    new Point(19, 22)
                };
                var i = 2.Randomize();
                const int count = 3;
                var remaining = count;
                // remaining-- > 0 compares before decrementing, so with count 3 the body runs at
                // 3, 2 and 1 and yields three pieces, all from the same index i.
                while (remaining --> 0)
                {
                    var fileName = debrisNames[i];
                    var size = sizes[i];
                    var debris = CreateDebris(parent, fileName, size);
                    yield return debris;
                }
                // This runs only after the caller has enumerated all three pieces, so the tile is
                // removed once debris has replaced it.
                parent.destroy();
            }
            else
            {
                yield return parent;
            }
        }

        private TextureSprite CreateDebris(TextureSprite parent, string tex, Point size)
        {
            // Each piece appears at a random point inside the parent's collision rectangle, on the
            // parent's layer.
            var pos = parent.collisionRect.RandomPosition();
            var debris = TextureSprite.CreateSprite(level, tex, size.X, size.Y, pos.X, pos.Y, parent.Layer, true);
            debris.setOriginMiddle();
            return debris;
        }
    }
}
