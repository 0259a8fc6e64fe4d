/*
 * A ring that belongs to a combo set. Rings whose ids share the text before the first underscore
 * form a group: the first of them to load becomes the master holding the list, and the others
 * point at it. Touching a ring highlights it (animation frame 1) and makes the master check the
 * set. Once every ring in the list is highlighted, all of them are gathered together. Update
 * dispatches on the status to the highlight, fail or gather effect, then lets RingBase handle
 * flashing and scale easing.
 */
using System;
using System.Collections.Generic;
using GamedevUtility;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Microsoft.Xna.Framework;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.Movements
{
    public class RingCombo : RingBase
    {
        /// <summary>
        /// Null on the master itself; followers keep a reference to their master here.
        /// </summary>
        protected RingCombo masterRing;
        /// <summary>
        /// Only filled on the master. It holds every ring of the combo, with the master added last.
        /// </summary>
        protected List<RingCombo> ringList;
        protected Floaty floaty;

        /// <summary>
        /// Delay counter that follower rings read from their master; RingCombo itself only sets it.
        /// </summary>
        public int masterDelay { get; protected set; }

        public RingCombo(Level level, TextureSprite self) : base(level, self)
        {
            // Registered by id so that the first ring of the combo to load can find the rest.
            level.ringList.Add(self.spriteID, self);
            self.addListSubscription(level.ringList);

            floaty = new Floaty(level, self);
            floaty.SetRotate(false);
            self.AddAnimator(floaty);
        }

        public override void LoadAdditionalContent()
        {
            // A ring that no other ring has claimed yet becomes master. Its followers get
            // masterRing set here before their own LoadAdditionalContent runs, so they skip this
            // block.
            if(masterRing == null) 
            {
                ringList = new List<RingCombo>();
                // The combo id is the part before the first underscore; for example, "cave_3"
                // gives "cave". The match below uses Contains, so any registered ring whose id
                // holds that text anywhere joins the set.
                string comboId = self.spriteID.Split('_')[0];
                masterDelay = 0;

                foreach(Sprite spr in level.ringList.Values) 
                {
                    if(spr.spriteID.Contains(comboId) && spr != self) 
                    {
                        var ring = spr.MustGetAnimator<RingCombo>();
                        if(ring != null) 
                        {
                            ring.SetMasterRing(this);
                            ringList.Add(ring);
                        }
                    }
                }

                // The master keeps updating off screen because it holds the combo state for the
                // whole set.
                self.UpdateOffscreen = true;
                ringList.Add(this);
            }            
            base.LoadAdditionalContent();
        }

        public void SetMasterRingDelay(int rDelay)
        {
            masterDelay = rDelay;
        }

        public virtual void SetMasterRing(RingCombo newMasterRing)
        {
            masterRing = newMasterRing;
        }

        /// <summary>
        /// HighlightRing routes this call to the master, since a follower's ringList is null. The
        /// set counts as complete only when no ring in the list still shows animation frame 0.
        /// </summary>
        public void CheckRingSet()
        {
            bool full = true;
            foreach(RingCombo ring in ringList) 
            {
                if(ring.self.Animator.CurrentFrame == 0)                
                    full = false;            
            }

            // On completion the combo sound plays once and every ring starts its own gather
            // effect.
            if(full) 
            {
                AudioManager.PlaySound("RingComboGathered", "ring_combo");
                foreach(RingCombo ring in ringList) 
                {
                    ring.GatherRing();
                }
            }
        }

        protected void HighlightRing()
        {
            // Frame 1 on both sprites is the highlighted look that CheckRingSet counts. The white
            // flash lasts seven updates through flashDelay.
            self.Animator.CurrentFrame = 1;
            sprOverlay.Animator.CurrentFrame = 1;
            AudioManager.PlaySound("RingComboHighlightRing", "ring_get");
            shader.SetColor(Color.White);
            flashDelay = 7;

            // Restarting the counter at 0 with status Highlighted makes Update run
            // UpdateHighlightEffect from its first step.
            currentEffectFrame = 0;
            status = Status.Highlighted;

            if(masterRing != null) 
            {
                masterRing.CheckRingSet();
            } 
            else 
            {
                CheckRingSet();
            }
        }

        /// <summary>
        /// Puts the ring into the fail effect, which ends by returning it to frame 0 and status
        /// None.
        /// </summary>
        public void FailRing()
        {
            status = Status.Fail;
            currentEffectFrame = 0;
        }

        /// <summary>
        /// These hooks are empty here; RingTargetCombo overrides them to tween the ring in and out.
        /// </summary>
        public virtual void Hide()
        {

        }

        public virtual void Show()
        {

        }    

        /// <summary>
        /// Only rings still at frame 0 react, so standing in a highlighted ring does not trigger it
        /// again.
        /// </summary>
        protected virtual void CheckHighlight()
        {
            if(self.Animator.CurrentFrame == 0) 
            {
                var heroRect = level.hero.collisionRect;
                
                if(heroRect.Intersects(colRect)) 
                {
                    HighlightRing();
                }
            }
        }

        /// <summary>
        /// Status effects run before base.Update, so a scale target set here starts easing in the
        /// same update.
        /// </summary>
        public override void Update(Sprite parent)
        {
            if(active) {
                switch(status) 
                {
                    case Status.None: 
                    {
                        CheckHighlight();
                    }
                    break;
                    case Status.Highlighted: 
                    {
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
            }
            base.Update(parent);
        }

        protected void UpdateHighlightEffect()
        {
            // Steps every five updates: scale 1, then 0.9, then 1.1 with a yellow tint, then 1.05.
            // At step 4, after 20 updates, the scale is back to 1 and the counter goes to -1; the
            // effect stops while the status stays Highlighted.
            if(currentEffectFrame != -1) 
            {
                currentEffectFrame += 0.2f;

                int floatVal = Utility.Floor(currentEffectFrame);
                if(floatVal != oldEffectFrame) 
                {
                    switch(floatVal) 
                    {
                        case 0:
                        {
                            targetScale = 1;
                            self.Tint = Color.White;
                        }
                        break;
                        case 1:
                        {
                            targetScale = 0.9f;    
                            self.Tint = Color.White;
                        }
                        break;
                        case 2:
                        {
                            targetScale = 1.1f;    
                            self.Tint = Color.Yellow;   
                            self.Animator.CurrentFrame = 1;
                        }
                        break;
                        case 3:
                        {
                            targetScale = 1.05f;
                            self.Tint = Color.White;
                        }
                        break;
                        case 4:
                        {
                            targetScale = 1;            
                            self.Tint = Color.White;     
                            currentEffectFrame = -1;
                        }
                        break;

                    }
                    oldEffectFrame = floatVal;
                }
            }
        }

        protected void UpdateFailEffect()
        {
            if(currentEffectFrame != -1) 
            {
                currentEffectFrame += 0.2f;

                int floatVal = Utility.Floor(currentEffectFrame);
                if(floatVal != oldEffectFrame) 
                {
                    switch(floatVal) 
                    {
                        // Snaps the scale to 0.8 and flashes red for three updates; Update then
                        // eases the scale back toward targetScale.
                        case 0:
                        {
                            currentScale = 0.8f;
                            FullColorShader shader = self.TexRenderer.shader as FullColorShader;
                            shader.SetColor(Color.Red);   
                            flashDelay = 3;                        
                        }
                        break;
                        case 1:
                        {
                            // Undoes the highlight so the ring can be touched again.
                            self.Animator.CurrentFrame = 0;
                        }
                        break;
                        case 2:
                        {
                            // After ten updates the ring is back in None, where CheckHighlight
                            // runs again.
                            currentScale = 1.0f;            
                            currentEffectFrame = -1;
                            status = Status.None;
                        }
                        break;
                    }
                    oldEffectFrame = floatVal;
                }
            }
        }
    }
}
