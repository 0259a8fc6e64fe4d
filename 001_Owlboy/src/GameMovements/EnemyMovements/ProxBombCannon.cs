/*
 * Runs a pirate cannon that, once Alert is called, flashes for 30 ticks and then fires one pooled
 * proximity bomb per rectangle defined on its sprite, 10 ticks apart. After the last shot it waits
 * out a 240-tick countdown, stops updating offscreen and sends the search light back to searching.
 * The search light id from the arguments must name an existing NPC. LoadAdditionalContent must run
 * first so that searchLight is set.
 */
using Microsoft.Xna.Framework;
using GamedevUtility;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class ProxBombCannon : PirateCannonBase
    {
        readonly string searchLightId;
        int flashDelay;
        int bombDelay;
        int searchDelay;
        int currentBomb;
        float bombSpeedY;
        
        SearchLightProxCannon searchLight;
        Pool<ReuseSprite> bombPool;
        
        
        public ProxBombCannon(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            bombPool = Pool.SharedSprites<ProxBomb>("proxybomb", level, 15, @"Levels\Hazards\sprPirateSmallBomb_43x55", 43, 55);
            searchLightId = args[0];
            bombSpeedY = -9;
            if (args.Count > 1)
            {
                bombSpeedY = args[1].AsFloat();
            }
            
            
            self.Animator.setAnimationSpeed(1, 0);
        }

        public override void LoadAdditionalContent()
        {
            searchLight = level.npcList[searchLightId].MustGetAnimator<SearchLightProxCannon>();
            searchLight.AddCannon(this);
            base.LoadAdditionalContent();
        }

        /// <summary>
        /// With three rectangles, the timeline after Alert is: ticks 1–30 flash, bombs fire on
        /// ticks 31, 41 and 51, and searching resumes on tick 290.
        /// </summary>
        public override void Alert()
        {
            flashDelay = 30;
            bombDelay = 1;
            currentBomb = 0;
            self.Animator.setAnimation("flash", false, 0);
            self.Animator.setAnimLoops(1, -1);
            self.UpdateOffscreen = true;
        }

        public override void Update(Sprite parent)
        {
            if (flashDelay > 0)
            {
                flashDelay--;
                if (flashDelay <= 0)
                {
                    self.Animator.setAnimation("idle", false, 0);
                }
            }
            else if (bombDelay > 0)
            {
                bombDelay--;
                if (bombDelay <= 0)
                {
                    // If the pool is empty no bomb appears, but currentBomb still advances, so
                    // that target is skipped.
                    var bOpt = bombPool.PlaceParticle(self.X, self.Y, self.Layer);
                    if (bOpt.HasValue)
                    {
                        var bomb = bOpt.Value.MustGetAnimator<ProxBomb>();
                        var targetX = self.definedRectangles[currentBomb].X;
                        var target = self.definedRectangles[currentBomb];
                        // Vertical speed scales with the target's height relative to rectangle 0,
                        // so rectangle 0 itself gets exactly bombSpeedY.
                        var heightDistance = (float)(self.definedRectangles[0].Y - self.Y);
                        var heightDifference = target.Y - self.Y;
                        var heightAdjust = heightDifference / heightDistance;
                        bomb.ShootTowardsTarget(targetX, bombSpeedY * heightAdjust);
                        // The barrel follows the bomb's actual launch velocity.
                        self.angle = Geometry.GetAngle(bomb.GetVelocity());
                        level.cam.SetWildShake(6, 0.5f, 3);
                        AudioManager.PlaySound("ProxBombCannonBurst", "sndHeavyShot2", 10);
                        shakeMove.SetShake(6f, 6f);
                        Vector2 firePos = self.Pos + Geometry.ToVector(24, self.angle);
                        level.effects.CreateSmallExplosion(firePos, self.Layer);
                    }                   
                    currentBomb++;
                    if (currentBomb < self.definedRectangles.Count)
                    {
                        bombDelay = 10;
                    }
                    else
                    {
                        // The countdown is set on the last shot and decremented in the same tick,
                        // so the return comes 239 ticks later.
                        searchDelay = 240;
                    }
                }
            }

            if (searchDelay > 0)
            {
                searchDelay--;
                if (searchDelay <= 0)
                {
                    // Turning off offscreen updates undoes the setting made in Alert.
                    self.UpdateOffscreen = false;
                    searchLight.ReturnToSearch();
                }
            }
            
        }
    }
}
