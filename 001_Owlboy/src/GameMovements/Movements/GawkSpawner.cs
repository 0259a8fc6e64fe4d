/*
 * Keeps a target number of flying enemies inside checkRect by spawning one more at the spawner's
 * position on each Update where fewer are counted. Each new enemy copies the spawner's texture and
 * size, gets gravity with fixed detector boxes, and a FlyingEnemyMovement1 built from args and
 * originalPos.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using GamedevUtility;
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements.EnemyMovements;
using Point = Microsoft.Xna.Framework.Point;

namespace Owlboy.GameMovements.Movements
{
    public class GawkSpawner : SpriteAnimator
    {
        readonly Rectangle checkRect;
        int targetGawkAmount;
        int gawksSpawned = 0;
        Point originalPos;
        string[] args;

        public GawkSpawner(Level level, TextureSprite self, Rectangle checkRect, Point originalPosition, int targetGawkAmount, string[] args) : base(level, self)
        {
            this.checkRect = checkRect;
            this.targetGawkAmount = targetGawkAmount;
            this.args = args;
            originalPos = originalPosition;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active || !level.CheckEnemyEnabled(parent))
                return;

            var foundGawks = 0;
            // Counts enemy sprites carrying a FlyingEnemyMovement1 whose collision rectangle meets
            // checkRect; the break only leaves the inner loop, so the count can pass the target,
            // which the < test below still treats as enough.
            foreach (Sprite spr in level.enemyList.Values)
            {
                foreach (var matchingAnim in spr.SpriteAnimators.OfType<FlyingEnemyMovement1>().Where(sa => spr.collisionRect.Intersects(checkRect)))
                {
                    foundGawks++;
                    if (foundGawks == targetGawkAmount)
                        break;
                }
            }

            // At most one enemy is created per frame: with a target of 3 and 1 found, refilling
            // takes two frames, as long as the new ones are counted inside checkRect.
            if (foundGawks < targetGawkAmount)
            {
                var gawk = CreateGawk();
                gawk.X = self.X;
                gawk.Y = self.Y;
            }
        }


        public TextureSprite CreateGawk()
        {

            TextureSprite gawk = new TextureSprite(_spriteHandler, self.Texture, self.Width, self.Height);
            gawk.SpriteRenderer.loadTexture();
            // The counter makes each id unique per spawner: spriteID + "no0", "no1" and so on.
            gawk.spriteID = self.spriteID + "no" + gawksSpawned.ToString();

            gawksSpawned++;

            gawk.setOriginBottom();

            Gravity gravity = new Gravity(level.sprites, level.collisions);
            gravity.ShadowRender = level.shadowRender;
            gravity.DelaySeconds = 0;
            gravity.detectorBottom = new Rectangle(-7, -2, 1, 1);
            gravity.detectorTop = new Rectangle(-7, -45, 1, 1);
            gravity.detectorRight = new Rectangle(14, -43, 1, 1);
            gravity.detectorLeft = new Rectangle(-9, -43, 1, 1);
            gravity.IgnorePlatforms = true;
            gravity.ActiveOffScreen = false;
            gawk.AddAnimator(gravity);

            gravity.MaxPull = .16f;

            int boost = 2;
            bool moveInCircles = false;

            // args[0] sets boost (default 2) and args[1] equal to 1 turns on circling; empty
            // entries keep the defaults, and non-numeric ones make int.Parse throw.
            if (args.Length != 0 && args[0] != "")
                boost = int.Parse(args[0]);

            if (args.Length > 1 && args[1] != "")
                moveInCircles = int.Parse(args[1]) == 1;

            FlyingEnemyMovement1 fly = new FlyingEnemyMovement1(level.sprites, gravity, AnimationCreator.CreateGawkAnims(level.sprites, gawk), level.hero, level.cam, gawk, level.enemyList, level.spriteLayer, level.explosionType1, boost, moveInCircles) { originalY = originalPos.Y, originalX = originalPos.X };
            gawk.AddAnimator(fly);

            level.AddToEnemyList(gawk);
            level.spriteLayer.AddSprite(gawk);

            return gawk;
        }
    }
}
