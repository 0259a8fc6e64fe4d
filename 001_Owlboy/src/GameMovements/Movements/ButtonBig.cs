/*
 * Runs a large floor button. It is pressed by the hero, or by an NPC that has a PickUpNPC animator
 * and is not being carried, when either touches it with collision[3] of its gravity set. Until
 * pressed the button is an obstacle. A press plays a 28-frame animation that sinks the sprite; at
 * frame 22 it spawns particles and removes the obstacle. A non-instant button runs as a small
 * cutscene: the camera goes to the button, and hero input and enemy movement stay off until the
 * animation ends, when the event starts. An instant button starts its event right away. A button
 * whose flag is already set starts pressed and inactive.
 */
using System;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    /// <summary>
    /// Movement for a large button. Requires GameFlag and FlagListener.
    /// 
    /// Parameters:
    /// 1) Put in a GameFlag, it will pick that up from the event. Set the flag with inEventProgress. example: "testButtonBigEvent"
    /// </summary>
    public class ButtonBig : SpriteAnimator
    {
        /// <summary>
        /// Required. The name is registered as a level event and also checked as a level flag.
        /// </summary>
        string eventOnPush;

        /// <summary>
        /// Y at construction; the sunk position is rebuilt from it each frame.
        /// </summary>
        int origY;
        /// <summary>
        /// How many pixels the button has sunk; self.offsetY gets the negated value.
        /// </summary>
        int offsetY;

        /// <summary>
        /// Last animation frame handled, so each frame's step runs only once.
        /// </summary>
        int oldFrame;

        int obstOrgY;

        bool isInstantEvent;

		public ButtonBig(Level level, TextureSprite self, string[] args)
            : base(level, self)
		{
			// A missing argument throws, so every ButtonBig needs an event name. A second argument
			// of "true" makes the event instant.
			if (args != null && args.Length > 0)
			{
				eventOnPush = args[0];
				LevelCreator.AddEvent (level, eventOnPush);

				if (args.Length > 1)
				{
					isInstantEvent = args [1] == "true";
				}
			}
			else
			{
				throw new ArgumentException("No push event defined for ButtonBig: " + self.spriteID);
			}

			self.SetCollisionDefinition(-15, -24, 30, 24);

			self.CreateAnimations(level, 1, false);
			// One 28-frame animation; the 27 passed to setAnimation elsewhere is its last frame.
			self.DefineAnimation(28, 0, 0, 0.06f, -1);

			// A set flag means the button was pressed before, so it shows its last frame and never
			// becomes an obstacle.
			if (level.Flags.ContainsKey(eventOnPush))
			{
				self.Animator.setAnimation(0, true, 27);
				active = false;
			}
			else
			{
                self.ObstacleEnabled = true;
                self.ObstacleCollisionList = new Rectangle[] { self.collisionDefinition };
                level.AddToObstacleList(self);
			}
			
			// This moves the box up 6 only after the obstacle rectangle, a struct copy, has been
			// taken, so the obstacle keeps the box as it was before.
			self.collisionDefinition.Y -= 6;
			origY = self.Y;
		}

        public ButtonBig(Level level, TextureSprite self)
            : this(level, self, null)
        {

        }

        /// <summary>
        /// Puts the button straight into its pressed end state: last frame shown, obstacle removed,
        /// Update stopped and enemy movement turned back on.
        /// </summary>
        public void SetPressed()
        {
            active = false;
            level.enemyMovementEnabled = true;
            
            level.RemoveFromObstacleList(self);
            self.Animator.setAnimation(0, true, 27);

            active = false;
        }

        public override void Update(Sprite parent)
        {
            if (active)
            {
                // Presses are only checked while the animation is idle; once it starts, the else
                // branch plays it out.
                if (!self.Animator.active)
                {
                    //1. Check if button is pressed by hero
                    PlatformMovement heroMovement = level.heroMove;
                    // The hero must not be flying, must overlap the button and must have
                    // collision[3] set. It is then snapped to the button's X, and its horizontal
                    // speed and gravity force are set to zero.
                    if (!heroMovement.m_isFlying
                        && heroMovement.self.collisionRect.Intersects(self.collisionRect)
                        && heroMovement.gravity.collision[3])
                    {
                        AudioManager.PlaySound("buttonBitSwitch", "dungeonDoorSwitch");
                        obstOrgY = self.ObstacleCollisionList[0].Y;
                        self.Animator.active = true;
                        heroMovement.self.X = self.X;

                        heroMovement.horizontalSpeed = 0;
						heroMovement.gravity.force = 0;

						if (isInstantEvent) 
						{
							StartEvent (eventOnPush);
						}
						else
						{
	                        level.cam.setTarget(self);
							heroMovement.InputDisabled.AddRequest("cutscene");
							level.CutsceneManager.RequestCutsceneBars("cutscene");

	                        level.enemyMovementEnabled = false;
						}
                    }

                    //Checks for NPCs
                    foreach (Sprite npcSprite in level.npcList.Values)
                    {
                        PickUpNPC pickupNPC = npcSprite.GetAnimator<PickUpNPC>();

                        if (pickupNPC != null && npcSprite != heroMovement.CarryingSprite && npcSprite.collisionRect.Intersects(self.collisionRect) && pickupNPC.Gravity.collision[3])
                        {
                            AudioManager.PlaySound("buttonBigPress", "dungeonDoorSwitch");
                            obstOrgY = self.ObstacleCollisionList[0].Y;
                            self.Animator.active = true;
                            npcSprite.X = self.X;

                            heroMovement.horizontalSpeed = 0;
                            heroMovement.gravity.force = 0;

                            if (isInstantEvent)
                            {
                                StartEvent(eventOnPush);
                            }
                            else
                            {
                                level.cam.setTarget(self);
                                heroMovement.InputDisabled.AddRequest("cutscene");
                                level.CutsceneManager.RequestCutsceneBars("cutscene");

                                level.enemyMovementEnabled = false;
                            }
                            break;
                        }
                    }
                }
                else
                {
                    // Sinking by frame: 2 at frame 1, 1 at frame 2, then one more pixel per frame
                    // through frame 21, reaching 20. Frame 22 spawns the particles and drops the
                    // obstacle.
                    if (oldFrame != self.Animator.CurrentFrame)
                    {
                        oldFrame = self.Animator.CurrentFrame;

                        if (self.Animator.CurrentFrame == 1)
                        {
                            offsetY = 2;
                        }
                        else if (self.Animator.CurrentFrame == 2)
                        {
                            offsetY = 1;
                        }
                        else if (self.Animator.CurrentFrame < 22)
                        {
                            offsetY++;
                        }
                        else if (self.Animator.CurrentFrame == 22)
                        {
							CreatePressedEffect ();
                            level.RemoveFromObstacleList(self);
                        }


                    }
                    self.Y = origY + offsetY;
                    self.offsetY = -offsetY;



                    // For non-instant buttons the event starts only here, after the whole
                    // animation. Input and the cutscene bars are given back directly only when the
                    // event name is empty.
                    if (self.Animator.AnimationFinished)
                    {
                        active = false;

                        if (!isInstantEvent)
                        {
                            level.enemyMovementEnabled = true;

                            if (!string.IsNullOrEmpty(eventOnPush))
                            {
                                StartEvent(eventOnPush);
                            }
                            else
                            {
                                level.heroMove.InputDisabled.CancelRequest("cutscene");
                                level.CutsceneManager.CancelCutsceneBarRequest("cutscene");
                            }
                        }
                    }
                }
            }

            base.Update(parent);
        }

		/// <summary>
		/// Spawns 20 small particles around the button's top edge. Each one is pushed sideways away
		/// from the button's X, given friction and a small negative gravity, and faded out and
		/// destroyed.
		/// </summary>
		private void CreatePressedEffect()
		{

			for (int j = 0; j < 20; j++)
			{
				TextureSprite effectParticle = TextureSprite.CreateSprite(level, "Effects\\sprParticle1_2x2_strip13", 2, 2, self.X + 12 - Utility.Randomize(24), self.Y + self.offsetY - Utility.Randomize(8), self.Layer);
				effectParticle.AddAnimator(new LightweightAnimator(level, effectParticle, 13, 0.18f, false));
				effectParticle.SetScale(1 + Utility.Randomize(1));

				ParticleMovement particleMovement = new ParticleMovement(level, effectParticle);
				particleMovement.vspeed = 0;
				particleMovement.frictionX = 0.05f;
				particleMovement.hspeed = Utility.Randomize(2);
				particleMovement.gravity = -(0.005f + Utility.Randomize(0.005f));

				if (particleMovement.self.X < self.X)
				{
					particleMovement.hspeed = -particleMovement.hspeed;
				}

				effectParticle.AddAnimator(particleMovement);

				effectParticle.AddAnimator(new FadeOutAndDestroy(_spriteHandler, 0.01f + Utility.Randomize(0.01f), effectParticle));
			}
		}
    }
}
