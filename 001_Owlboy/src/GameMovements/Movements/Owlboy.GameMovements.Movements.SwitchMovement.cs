/*
 * A floor switch that fires an on event when pressed and an off event when released. Each Update
 * builds a collision flag from the hero, the other NPCs and the pick-up objects, counting each
 * only if it overlaps the switch and has a Gravity animator with willAffectSwitches set and
 * collision[3] true. Sprites registered through AddSpriteThatCanPressButton also count. A change
 * of state is accepted only while the game event queue is empty; a press also spawns landing dust
 * and a sound. The pressed state then picks the animation and decides whether the switch keeps
 * updating offscreen.
 */
using Microsoft.Xna.Framework;
using Owlboy.GameEvents;
using Owlboy.GameMovements.EnemyMovements;
using GamedevUtility;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using System.Collections.Generic;

namespace Owlboy.GameMovements.Movements
{
    public class SwitchMovement : SpriteAnimator
    {
        private TextureSpriteAnimator anims;
        private GameEventHandler gameEvents;
        private bool isPressed;
        private string onEventName;
        private string offEventName;
		private readonly List<Sprite> additionalButtonPressers;

        public SwitchMovement(SpriteHandler sprites, TextureSprite ts, TextureSpriteAnimator anims, GameEventHandler gameEvents,
            Dictionary<string, EventQueue> availableEvents, Sprite hero, SortedList<string, Sprite> npcList,
            string onEventName, string offEventName) : base(sprites.level, ts)
        {
            // Narrows the collision box to 20 pixels wide, starting 10 left of the origin, and
            // keeps its vertical extent.
            ts.SetCollisionDefinition(-10, ts.collisionDefinition.Y, 20, ts.collisionDefinition.Height);
            this.anims = anims;
            this.gameEvents = gameEvents;
            this.onEventName = onEventName;
            this.offEventName = offEventName;
            // An empty event name disables that edge; only non-empty names are registered on the
            // level.
            if (onEventName != "")
            {
                LevelCreator.AddEvent(level, onEventName);
            }
            if (offEventName != "")
            {
                LevelCreator.AddEvent(level, offEventName);
            }
            this.isPressed = false;
            this.active = true;
            ts.zOrder = -10000;

			additionalButtonPressers = new List<Sprite>();
            level.AddToInteractors(this);
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (active)
            {
                bool collision = false;

                // Overlap alone is not enough; the sprite must also have a qualifying Gravity
                // animator.
                if (level.hero.collisionRect.Intersects(parent.collisionRect))
                {
                    foreach (SpriteAnimator sa in level.hero.SpriteAnimators)
                    {
                        Gravity g = sa as Gravity;
                        if (g != null)
                        {
                            if (g.willAffectSwitches == true)
                            {
                                if (g.collision[3] == true)
                                {
                                    collision = true;
                                }
                            }
                        }
                    }
                }

                for (int i = 0; i < level.npcList.Count; i++)
                {
                    // The switch's own sprite is excluded so it cannot press itself if it sits in
                    // npcList.
                    if (level.npcList.Values[i].collisionRect.Intersects(parent.collisionRect)
                        && level.npcList.Values[i] != parent)
                    {
                        foreach (SpriteAnimator sa in level.npcList.Values[i].SpriteAnimators)
                        {
                            Gravity g = sa as Gravity;
                            if (g != null)
                            {
                                if (g.willAffectSwitches == true)
                                {
                                    if (g.collision[3] == true)
                                    {
                                        collision = true;
                                    }
                                }
                            }
                        }
                    }
                }

                for (int i = 0; i < level.pickUpObjectList.Count; i++)
                {
                    if (level.pickUpObjectList.Values[i].collisionRect.Intersects(parent.collisionRect))
                    {
                        foreach (SpriteAnimator sa in level.pickUpObjectList.Values[i].SpriteAnimators)
                        {
                            Gravity g = sa as Gravity;
                            if (g != null)
                            {
                                if (g.willAffectSwitches == true)
                                {
                                    if (g.collision[3] == true)
                                    {
                                        collision = true;
                                    }
                                }
                            }
                        }
                    }
                }

                // Extra pressers count through CollidesWith against the switch sprite, with no
                // Gravity requirement.
                foreach (var sx in additionalButtonPressers)
                {
                    if (sx.CollidesWith(self))
                    {
                        collision = true;
                    }
                }
                // The animation is set on every frame that collision differs from isPressed.
                // isPressed only changes when the event queue is empty, so dust and sound come
                // once, with the press that starts the event.
                if (collision != isPressed)
                {
                    if (collision)
                    {
                        // The on event starts through StartEvent, while the off event below is
                        // queued with AddNextEvent on the level's matching event queue. With an
                        // empty on name, the state never becomes pressed.
                        if (onEventName != "" && gameEvents.isEmpty())
                        {
                            StartEvent(onEventName);
                            isPressed = true;
                            CreateLandingDust(self.X, self.Y + 8, 0f);
                            AudioManager.PlaySound("SwitchPressed", "sndEquip");
                        }
                        anims.setAnimation(1);
                    }
                    else
                    {
                        if (offEventName != "" && gameEvents.isEmpty())
                        {
                            level.availableEvents[offEventName].AddNextEvent(this, new EventFinishedArgs());
                            isPressed = false;
                        }
                        anims.setAnimation(0);
                    }
                }

                // This overrides the animation set just above. While the event queue is busy, the
                // shown state follows isPressed rather than the current contact.
                if (isPressed)
                {
                    anims.setAnimation(1);
                }
                else
                {
                    anims.setAnimation(0);
                }
            }

            // This sits outside the active check. A pressed switch keeps updating offscreen, so it
            // can still detect release and queue its off event.
            self.UpdateOffscreen = isPressed;
        }

        /// <summary>
        /// The dust is an 8-frame strip with its origin at the bottom, placed at the given point
        /// and rotated by rotation through Geometry.Rad. A FadeOutAndDestroy animator with step
        /// 0.015 fades it out and removes it.
        /// </summary>
        public void CreateLandingDust(int x, int y, float rotation)
        {
            TextureSprite tex = new TextureSprite(_spriteHandler, "sprLandingDust_79x50_strip8", 79, 50);
            tex.SpriteRenderer.loadTexture();
            tex.setOriginBottom();
            level.spriteLayer.AddSprite(tex);
            tex.X = x;
            tex.Y = y;
            tex.angle = Geometry.Rad(rotation);
            TextureSpriteAnimator anim = new TextureSpriteAnimator(_spriteHandler, 1);
            anim.setAnimationDetails(0, 8, 0, 0, 0.12f, -1, "");
            anim.active = true;
            anim.setAnimation(0, true);
            tex.AddAnimator(anim);
            float spd = 0.015f;
            FadeOutAndDestroy fade = new FadeOutAndDestroy(_spriteHandler, spd, tex);
            tex.AddAnimator(fade);
        }

        /// <summary>
        /// Sprites added here press the switch by overlap alone. Nothing removes them from the
        /// list.
        /// </summary>
        public void AddSpriteThatCanPressButton(Sprite sprite)
        {
            additionalButtonPressers.Add(sprite);
        }
    }
}
