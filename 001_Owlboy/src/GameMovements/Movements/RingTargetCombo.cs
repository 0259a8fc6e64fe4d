/*
 * Combines the combo set with the target ring's show and hide tweens. While shown, the master
 * counts masterDelay up each update, and each ring starts appearing only once that counter reaches
 * its own maxDelay, so rings can pop in one after another. An optional hide timer hides a ring
 * again a fixed time after it is fully shown. Rings can be highlighted once partly shown, and
 * completing the set gathers them through CheckRingSet and the GatherRing override here. This
 * Update replaces the base updates and runs the flash and scale easing itself.
 */
using GamedevUtility;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Microsoft.Xna.Framework;

namespace Owlboy.GameMovements.Movements
{
    public class RingTargetCombo : RingCombo 
    {
        private float factor;
        private float initAngle;
        private bool show;

        /// <summary>
        /// Number of master updates after Show before this ring starts appearing; 0 or a missing
        /// argument means immediately.
        /// </summary>
        private int maxDelay;
        /// <summary>
        /// Counts down from maxHideTimer once the ring is fully shown, and Hide runs when it
        /// reaches zero.
        /// </summary>
        private int hideTimer;
        private int maxHideTimer;

        public RingTargetCombo(Level level, TextureSprite self, string[] args) : base(level, self) 
        {
            initAngle = Geometry.Rad(Parse.AsInt(args[0]));
            self.angle = initAngle;
            
            // The second and third arguments are an optional hide time and an optional appear
            // delay, both in updates.
            if(args.Length > 1) 
                maxHideTimer = Parse.AsInt(args[1]);
            if(args.Length > 2) 
                maxDelay = Parse.AsInt(args[2]);
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();

            if(!self.ShouldDelete()) 
            {
                sprOverlay.SetOrigin(self.origin);
                sprOverlay.angle = self.angle;
                self.Visible = false;
                sprOverlay.Visible = false;
                sprOverlay.Layer = self.Layer;
            }
        }

        public int GetHideDelayMax()
        {
            return maxHideTimer;
        }

        /// <summary>
        /// Followers take the master's hide time, overwriting their own second argument. The master
        /// must be a RingTargetCombo for the cast to yield a ring.
        /// </summary>
        public override void SetMasterRing(RingCombo newMasterRing)
        {
            var ring = newMasterRing as RingTargetCombo;
            maxHideTimer = ring.GetHideDelayMax();

            base.SetMasterRing(newMasterRing);
        }

        public override void Update(Sprite parent)
        {
            if(active) 
            {
                // While the hero is inside any of the master's defined rectangles, the counter
                // jumps to maxDelay-1, so the next shown update brings it to maxDelay. A counter
                // already at or past that value is left alone.
                if(masterRing == null && masterDelay < maxDelay-1) 
                {
                    if(self.definedRectangles != null) 
                    {
                        foreach(Rectangle rect in self.definedRectangles) 
                        {
                            if(rect.Intersects(level.hero.collisionRect)) 
                            {
                                SetMasterRingDelay(maxDelay-1);
                            }
                        }
                    }
                }

                switch(status) 
                {
                    case Status.None: 
                    case Status.Highlighted: 
                    {
                        if(show) 
                        {
                            // Only the master advances the counter, once per update while shown;
                            // followers read the master's value below.
                            if(masterRing == null) 
                            {
                                masterDelay++;
                                GameInfo.DebugStrings["Ring delay"] = masterDelay.ToString();
                            }
                            if(factor < 1) 
                            {
                                int currentMasterDelay = masterDelay;
                                if(masterRing != null) 
                                    currentMasterDelay = masterRing.masterDelay;
                                // For example, with maxDelay 30 a follower starts turning in on
                                // the update where the master's counter reaches 30; a ring with
                                // maxDelay 0 passes at once.
                                if(currentMasterDelay >= maxDelay) 
                                {
                                    if(!self.Visible) 
                                    {
                                        self.Visible = true;
                                        sprOverlay.Visible = true;
                                        if(self.IsInsideView(level))
                                            AudioManager.PlaySound("RingTargetComboTick", "crush2");
                                    }
                                    self.angle = Tween.ByFunction(initAngle, 0, factor, Tween.PopOut);
                                    // Alpha rises four times faster than factor, so the ring is
                                    // fully opaque from factor 0.25, about 17 updates in.
                                    self.Alpha = factor * 4;
                                    factor = Utility.StepTowards(factor, 0.015f, 1);
                                }
                                // This runs on the update factor reaches 1, when the ring stands
                                // upright and its hide timer starts.
                                if(factor >= 1) 
                                {
                                    self.angle = 0;
                                    self.Alpha = 1;
                                    sprOverlay.Layer = level.spriteLayer;

                                    if(maxHideTimer > 0) 
                                    {
                                        hideTimer = maxHideTimer;
                                    }
                                }
                                sprOverlay.angle = self.angle;
                            }
                            // For example, with maxHideTimer 120 the ring hides itself about 120
                            // updates after it became fully shown.
                            if(hideTimer > 0) 
                            {
                                hideTimer--;
                                if(hideTimer <= 0) 
                                {
                                    Hide();
                                }
                            }

                            // Highlighting is possible once the ring is a fifth of the way shown,
                            // before it is upright.
                            if(factor > 0.2f) 
                            {
                                CheckHighlight();                            
                            }
                        } 
                        else 
                        {
                            // In the hiding tween, alpha follows factor at 0.04 per update. At the
                            // end the ring is invisible and stops updating off screen.
                            if(factor > 0) 
                            {                            
                                self.angle = Tween.ByFunction(initAngle, 0, factor, Tween.EaseOutSine);
                                self.Alpha = factor;
                                factor = Utility.StepTowards(factor, 0.04f, 0);
                                if(factor <= 0) 
                                {
                                    self.angle = initAngle;
                                    self.Visible = false;
                                    sprOverlay.Visible = false;
                                    self.UpdateOffscreen = false;
                                }
                                sprOverlay.angle = self.angle;
                            }
                        }                

                        // The highlight effect runs inside the shared None/Highlighted case, so
                        // highlighted rings keep tweening and timing out like the others.
                        if(status == Status.Highlighted) 
                            UpdateHighlightEffect();
                    }
                    break;
                    case Status.Fail:
                    {
                        UpdateFailEffect();
                    }
                    break;
                    case Status.Gathered:
                    {
                        UpdateGatherEffect();
                    }
                    break;
                }

                // The overlay copies the ring's alpha and position on every active update.
                sprOverlay.Alpha = self.Alpha;
                sprOverlay.X = self.X;
                sprOverlay.Y = self.Y;
            } 

            // RingBase's flash countdown is repeated here because base.Update is not called.
            // During the gather effect it is frozen, so the shader stays on.
            if(flashDelay > 0 && status != Status.Gathered) 
            {
                flashDelay--;
                shader.Active = (flashDelay > 0);
            }

            // RingBase's scale easing is also repeated here; it runs even when the animator is
            // inactive.
            if(currentScale != targetScale) 
            {
                currentScale = Utility.StepTowards(currentScale, 0.01f, targetScale);
                self.SetScale(currentScale);
                sprOverlay.SetScale(currentScale);
            }
        }

        /// <summary>
        /// Clears any running hide timer. With a delay, the ring stays invisible until Update sees
        /// the master's counter reach maxDelay. Off-screen updating is switched on so the tween
        /// runs out of view too.
        /// </summary>
        public override void Show()
        {
            if(!self.ShouldDelete()) 
            {
                hideTimer = 0;

                show  = true;
                if(maxDelay <= 0) 
                {
                    if(self.IsInsideView(level))
                    AudioManager.PlaySound("RingTargetComboShow", "crush2");
                    self.Visible = true;
                    sprOverlay.Visible = true;
                }
                self.UpdateOffscreen = true;
            }
        }

        /// <summary>
        /// Call this on the master; its ringList is the whole set, master included.
        /// </summary>
        public void ShowAll()
        {
            foreach(RingCombo ring in ringList) 
            {
                ring.Show();
            }
        }

        /// <summary>
        /// Resets the highlight and the status to None, so any partial progress on the set is lost.
        /// The ring stays visible until the hide tween ends.
        /// </summary>
        public override void Hide()
        {
            if(!self.ShouldDelete()) 
            {
                if(self.IsInsideView(level))
                    AudioManager.PlaySound("RingTargetComboHide", "ring_miss");

                self.Animator.CurrentFrame = 0;
                sprOverlay.Animator.CurrentFrame = 0;
                show = false;
                sprOverlay.Layer = self.Layer;
                status = Status.None;
                self.UpdateOffscreen = true;
            }      
        }

        /// <summary>
        /// Resets the master's counter so a later ShowAll replays the delays from the start. On a
        /// follower, ringList is null and only its own counter is reset.
        /// </summary>
        public void HideAll()
        {
            if(masterDelay > 0) 
                masterDelay = 0;
            if(ringList != null) 
            {
                foreach(RingCombo ring in ringList) 
                {
                    ring.Hide();
                }
            }
        }

        /// <summary>
        /// The hit test uses the drawn rectangle moved back by the origin rather than colRect.
        /// </summary>
        protected override void CheckHighlight()
        {
            if(self.Animator.CurrentFrame == 0) 
            {
                var heroRect = level.hero.collisionRect;
                var selfRect = self.DestinationRect;
                var colRect = new Rectangle(selfRect.X-(int)self.origin.X, selfRect.Y-(int)self.origin.Y, selfRect.Width, selfRect.Height);
                
                if(heroRect.Intersects(colRect)) 
                {
                    HighlightRing();
                }
            }
        }

        private void CheckGather()
        {
            var heroRect = level.hero.collisionRect;
            var selfRect = self.DestinationRect;
            var colRect = new Rectangle(selfRect.X-(int)self.origin.X, selfRect.Y-(int)self.origin.Y, selfRect.Width, selfRect.Height);
            
            if(heroRect.Intersects(colRect)) 
            {
                AudioManager.PlaySound("RingTargetComboGathered", "ring_get");
                level.CoinMaker.GetCoin(3);
                level.CoinMaker.SaveCoinValue(3);
                level.CurrentPlayerInfo.currentRings.Add(self.spriteID);
                status = Status.Gathered;
                currentEffectFrame = 0;
                shader.Active = true;

                Vector2 offset = self.origin;
                
                self.setOriginMiddle();
                
                self.X += (int)(self.origin.X - offset.X);
                self.Y += (int)(self.origin.Y - offset.Y);
                
                sprOverlay.SetOrigin(self.origin);
                sprOverlay.SetPosition(self.Pos);
            }
        }

        /// <summary>
        /// After RingBase starts the gather effect, the origin moves to the middle and X and Y
        /// shift by the same amount, so the effect's shrink is centered. The Floaty animator is
        /// switched off, and the angle and scale are reset to upright and 1.
        /// </summary>
        public override void GatherRing()
        {
            base.GatherRing();
            
            shader.Active = true;

            Vector2 offset = self.origin;
            
            self.setOriginMiddle();

            self.X += (int)(self.origin.X - offset.X);
            self.Y += (int)(self.origin.Y - offset.Y);
                
            sprOverlay.SetOrigin(self.origin);
            sprOverlay.SetPosition(self.Pos);
            
            floaty.active = false;
            currentScale = 1.0f;
            self.angle = 0;
        }
    }
}
