/*
 * Scripts the mentor's opening scene as a sequence driven by the step counter, which advances once
 * per update. When the scene is active and no game event is running, it places the mentor, starts
 * "mentor_start" and points the camera at a helper sprite. Later updates zoom the camera out,
 * raise the helper, walk the mentor left and make it jump repeatedly. Once it lands with the
 * camera in place, the scene starts "test" and turns itself off. An "intro" flag of 1 keeps it
 * off.
 */
using System;
using System.Collections.Generic;
using Owlboy.GameMovements.Movements;
using Owlboy.Screens;
using Owlboy.ScreenManagement.Animators;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Owlboy.GameEvents;

namespace Owlboy.GameMovements.NPCMovements
{
    public class MentorIntroScene : SpriteAnimator
    {
        Gravity mentorGravity;
        LookAtHero mentorLook;
        /// <summary>
        /// ranOnce marks that the one-time setup has run. step counts the updates after it.
        /// </summary>
        bool ranOnce;

        GameEventHandler gameEvents;
        Dictionary<String, EventQueue> availableEvents;

        CameraMovement camera;

        int step;

        Sprite hero, cameraFollower;
        TextureSpriteAnimator anims;
        SpriteList currentLayer;

        public MentorIntroScene(SpriteHandler spriteHandler,
            Gravity mentorGravity,
            LookAtHero mentorLook,
            GameEventHandler gameEvents,
            Dictionary<String, EventQueue> events,
            CameraMovement camera,
            SpriteList currentLayer,
            Sprite hero,
            TextureSpriteAnimator anims)
            : base(spriteHandler)
        {
            // Nothing in this class sets active to true, so the scene does nothing until its owner
            // turns it on.
            active = false;
            availableEvents = events;
            this.mentorGravity = mentorGravity;
            this.mentorLook = mentorLook;
            this.gameEvents = gameEvents;
            this.camera = camera;
            this.hero = hero;
            this.currentLayer = currentLayer;
            this.anims = anims;
            // Registers both event names with the sprite handler. Update indexes availableEvents
            // by the same keys, so the dictionary must contain both.
            _spriteHandler.AddCustomEvent("mentor_start");
            _spriteHandler.AddCustomEvent("test");
        }
        public override void Update(Sprite parent)
        {
            TextureSprite mentor = parent as TextureSprite;

            // This check comes before everything else in each update, so an intro flag of 1
            // switches the scene off even partway through.
            if (level.CurrentPlayerInfo.gameFlags.ContainsKey("intro") &&
                level.CurrentPlayerInfo.gameFlags["intro"] == 1) active = false;

            if (mentor != null)
            {
                if (active)
                {
                    // Setup waits until no game event is running, and runs only once.
                    if (!ranOnce && gameEvents.isEmpty())
                    {
                        hero.flipped = SpriteEffects.FlipHorizontally;
                        ranOnce = true;
                        parent.X = 450;
                        parent.Y = 3785;
                        availableEvents["mentor_start"].AddNextEvent(null, null);

                        // A plain Sprite placed 30 left of the mentor becomes the camera target,
                        // so the script can move the view independently of any character.
                        cameraFollower = new Sprite();
                        cameraFollower.X = parent.X - 30;
                        cameraFollower.Y = parent.Y;

                        currentLayer.Add(cameraFollower);
                        camera.setTarget(cameraFollower);
                    }
                    else if (ranOnce)
                    {
                        // After 60 updates the camera zooms out by 0.003 per update until
                        // LayerScale is 0.55. The helper climbs one unit per update until its Y
                        // reaches 2790, which takes 995 updates from the starting 3785.
                        if (step > 60)
                        {
                            if (camera.LayerScale > 0.55f)
                            {
                                camera.LayerScale -= 0.003f;
                            }
                            else if (camera.LayerScale < 0.55f)
                            {
                                camera.LayerScale = 0.55f;
                            }

                            if (cameraFollower.Y > 2790)
                            {
                                cameraFollower.Y -= 1;
                            }
                        }

                        // Updates 176 to 238 walk the mentor left one unit each, 63 units in
                        // total, on animation 7.
                        if (step > 175 && step < 239)
                        {
                            mentor.flipped = SpriteEffects.FlipHorizontally;
                            mentor.X -= 1;
                            anims.setAnimation(7, false);
                        }

                        // At update 239 the mentor turns back and a jump starts, with
                        // mentorGravity.force set to -6 and animation 1.
                        if (step == 239)
                        {
                            mentor.flipped = SpriteEffects.None;
                            anims.setAnimation(1, true);
                            mentorGravity.force = -6;
                        }

                        if (step > 240)
                        {
                            // While mentorGravity.collision[3] is clear or the helper is still
                            // below Y 2790 (numerically greater), looking at the hero is
                            // suspended. If the force is positive and the mentor's Y is past 3658,
                            // the mentor gets another push of -4. It keeps hopping until the
                            // camera finishes.
                            if (!mentorGravity.collision[3] || cameraFollower.Y > 2790)
                            {
                                mentorLook.active = false;

                                if (mentorGravity.force > 0 && mentor.Y > 3658)
                                {
                                    anims.setAnimation(1, true);
                                    mentorGravity.force = -4;
                                }

                                mentor.flipped = SpriteEffects.None;
                            }
                            else
                            {
                                // After landing with the camera in place, and once no event is
                                // running, the helper is destroyed, "test" is queued, looking at
                                // the hero resumes, and the scene turns itself off.
                                if (gameEvents.isEmpty())
                                {
                                    cameraFollower.destroy();
                                    availableEvents["test"].AddNextEvent(null, null);
                                    mentorLook.active = true;
                                    active = false;
                                }
                            }
                        }

                        step++;
                    }
                }
            }
        }   
    }
}
