/*
 * Runs Mandolyn's idle loop in the start area: after a cooldown she either plays her mandolin for
 * a while or walks to a random point in the other half of her first defined rectangle, then idles
 * again. It also owns a hidden second sprite driven by MandolynWithBallons. WieldBallons swaps to
 * that sprite, and HideBallons swaps back and stops this animator. Walk cooldowns only count down
 * while the level has no queued game events.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameEvents;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using System;


namespace Owlboy.GameMovements.NPCMovements
{
    public class MandolynVellieStart : SpriteAnimator
    {
        private TextureSpriteAnimator anims;
        /// <summary>
        /// Integer X at which the current walk ends.
        /// </summary>
        int targetX;
        /// <summary>
        /// Frames until the next play-or-walk decision.
        /// </summary>
        int walkCooldown;
        float velocityX;
        /// <summary>
        /// Frames of mandolin playing left; at zero she holsters the mandolin and a new walk
        /// cooldown starts.
        /// </summary>
        int playCooldown;
        /// <summary>
        /// Set after a play so the next decision is always a walk, which prevents two plays in a
        /// row.
        /// </summary>
        bool justPlayed;
        MandolynWithBallons mandolynWithBallons;
        /// <summary>
        /// Sub-pixel X accumulator; self.X is set to its floor.
        /// </summary>
        float posX;
        /// <summary>
        /// Gates mandolin playing; it is false when the "adventDestroyed" flag is anything other
        /// than -1.
        /// </summary>
        bool isHappy;
        public MandolynVellieStart(Level level, TextureSprite self, string[] args) : base(level, self)
        {
            anims = self.GetAnimator<TextureSpriteAnimator>();
            anims.setAnimation("idle", false);
            targetX = self.X;
            walkCooldown = 120 + Utility.Randomize(120);
            self.AddAnimator(MovementCreator.CreateGravityMovement(self, level));
            posX = self.X;
            // The balloon sprite starts at Mandolyn's position and layer, but stays invisible with
            // its animator inactive until WieldBallons.
            TextureSprite mandFlying = TextureSprite.CreateSprite(level, "Characters\\Mandolyn\\sprMandolynTakeOutBalloons_70x105_strip19", 70, 105, self.X, self.Y, self.Layer, true);
            mandFlying.AddTextures(level, "Characters\\Mandolyn\\", new string[]{
                "sprMandolynFlyingBalloon",
                "sprMandolynBalloonLand_strip5"});
            mandolynWithBallons = new MandolynWithBallons(level, mandFlying);
            mandolynWithBallons.active = false;
            mandFlying.AddAnimator(mandolynWithBallons);
            mandFlying.Visible = false;
            mandFlying.setOriginBottom();
            mandFlying.AddOriginXY(2, 2);
            isHappy = true;
            if (level.Flags["adventDestroyed"] != -1)
            {
                isHappy = false;
            }
        }

        public void SetTargetX(int x)
        {
            targetX = x;
        }

        /// <summary>
        /// y is the height the balloon sprite moves toward. Position and facing are copied first,
        /// so SetTargetY starts its vertical accumulator at the current Y.
        /// </summary>
        public void WieldBallons(int y)
        {
            self.Visible = false;
            mandolynWithBallons.active = true;
            mandolynWithBallons.self.Visible = true;
            mandolynWithBallons.self.SetPosition(self.Position);
            mandolynWithBallons.self.Animator.setAnimation("wieldBallons");
            mandolynWithBallons.SetTargetY(y);
            mandolynWithBallons.self.IsFlipped = self.IsFlipped;
        }

        public void HideBallons()
        {
            mandolynWithBallons.self.Visible = false;
            mandolynWithBallons.active = false;
            self.Visible = true;
            // Deactivating this animator ends the idle loop, so she stays put once the balloons
            // are hidden.
            active = false;
        }

        public override void Update(Sprite parent)
        {
            if (!active)
            {
                return;
            }
            // While the balloon sprite stands in, this sprite is hidden and the loop pauses.
            if (!self.Visible)
            {
                return;
            }
            // Playing time does not run down while DebugInfo.Filming is set.
            if (playCooldown > 0 && !DebugInfo.Filming)
            {
                playCooldown--;
                if (playCooldown <= 0)
                {
                    anims.setAnimation("holsterMandolyn");
                    walkCooldown = 120 + Utility.Randomize(60);
                }
            }
            if ((walkCooldown > 0) && (level.gameEvents.isEmpty()))
            {
                walkCooldown--;
                if (walkCooldown <= 0)
                {
                    // A play needs the random pick to be 0, no play just before, and isHappy.
                    if ((Utility.Randomize(1) == 0) && (!justPlayed) && (isHappy))
                    {
                        justPlayed = true;
                        anims.setAnimation("wieldMandolyn");
                        playCooldown = 300;
                    }
                    else
                    {
                        justPlayed = false;
                        Rectangle definedDefinedRect = self.definedRectangles[0];
                        int halfWidth = definedDefinedRect.Width / 2;
                        // Resyncing the accumulator makes the walk start from her current pixel.
                        posX = self.Position.X;
                        // The target goes to the opposite half: with rectangle X 100 and width
                        // 200, halfWidth is 100, so from X 150 the target is 200 plus a random
                        // offset.
                        if (self.X < definedDefinedRect.X + halfWidth)
                        {
                            targetX = definedDefinedRect.X + halfWidth + Utility.Randomize(halfWidth);
                        }
                        else
                        {
                            targetX = definedDefinedRect.X + Utility.Randomize(halfWidth);
                        }
                        anims.setAnimation("walk");
                        if (targetX < self.X)
                        {
                            // At 0.5 per frame she advances one pixel every two frames.
                            velocityX = -0.5f;
                            self.IsFlipped = true;
                        }
                        else
                        {
                            velocityX = 0.5f;
                            self.IsFlipped = false;
                        }
                    }
                }
            }
            if (anims.AnimationPlaying == "walk")
            {
                posX += velocityX;
                self.X = Utility.Floor(posX);
                // She stops on reaching or passing the target in her direction of travel, then
                // idles with a fresh cooldown.
                if (velocityX > 0.0f)
                {
                    if (self.X >= targetX)
                    {
                        velocityX = 0f;
                        anims.setAnimation("idle");
                        walkCooldown = 120 + Utility.Randomize(60);
                    }
                }
                else if (self.X <= targetX)
                {
                    velocityX = 0.0f;
                    anims.setAnimation("idle");
                    walkCooldown = 120 + Utility.Randomize(60);
                }
            }
            base.Update(parent);
        }
    }
}
