/*
 * Draws darkness over one rectangular room, lit only by torches that are visible. The constructor
 * collects torches from NPC animators and from gnome enemies, links each gnome back to this room,
 * and keeps the gnome door. Every update tracks whether the hero overlaps the room, setting the
 * hero's nervous flag, even while inactive. While active, it hands the renderer the torches inside
 * the camera view sorted by height, hides the overlay once a gnome has spotted the hero, and fades
 * it in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.Screens;
using Owlboy.GameMovements.EnemyMovements;

namespace Owlboy.GameMovements.Movements
{
    public class DarkRoomMovement : SpriteAnimator
    {
        List<LitTorchMovement> lights;
        List<LitTorchMovement> activeLights;
        Rectangle overlapHero;
        Sprite hero;
        Rectangle currentOverlap;
        bool gnomeSpottedHero;
        /// <summary>
        /// If more than one GnomeDoorMovement is found, the last one in key order of npcList is
        /// kept.
        /// </summary>
        public GnomeDoorMovement gnomeDoor;
        public bool heroIsInside;

        public DarkRoomMovement(SpriteHandler sprites, Sprite hero,
                                    int x, int y, int w, int h,
                                    SortedList<String, Sprite> npcList,
                                    SortedList<String, Sprite> enemyList) : base (sprites)
        {
            this.movementType = "DarkRoom";
            this.hero = hero;
            this.overlapHero = new Rectangle(x, y, w, h);
            this.gnomeSpottedHero = false;
            this.heroIsInside = false;
            this.lights = new List<LitTorchMovement>();

            for (int i = 0; i < npcList.Values.Count; i++)
            {
                foreach (SpriteAnimator m in npcList.Values[i].SpriteAnimators)
                {
                    LitTorchMovement litTorch = m as LitTorchMovement;
                    if (litTorch != null)
                    {
                        lights.Add(litTorch);
                    }
                    else
                    {
                        GnomeDoorMovement gnomeDoor = m as GnomeDoorMovement;
                        if (gnomeDoor != null)
                        {
                            this.gnomeDoor = gnomeDoor;
                        }
                    }
                }
            }

            for (int i = 0; i < enemyList.Values.Count; i++)
            {
                foreach (SpriteAnimator m in enemyList.Values[i].SpriteAnimators)
                {
                    GnomeEnemyMovement gMovement = m as GnomeEnemyMovement;
                    if (gMovement != null)
                    {
                        // Gnome torches join the same light list, so a moving gnome lights the
                        // room like a fixed torch.
                        lights.Add(gMovement.gnomeTorch);
                        gMovement.darkroom = this;
                    }
                }
            }

            activeLights = new List<LitTorchMovement>(lights.Count);
            this.active = false;
        }

        /// <summary>
        /// Nothing in this class resets the spotted flag, so the overlay stays hidden from then on.
        /// </summary>
        public void setSpotted()
        {
            this.gnomeSpottedHero = true;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (hero.collisionRect.Intersects(overlapHero))
            {
                this.heroIsInside = true;
                // Nervousness needs the gnome_intro game flag, but leaving the room always clears
                // it.
                if(!MainGameFrame.heroMovement.isNervous && MainGameFrame.CurrentPlayerInfo.gameFlags.ContainsKey("gnome_intro"))
                {
                    MainGameFrame.heroMovement.isNervous = true;
                }
            }
            else
            {
                this.heroIsInside = false;
                MainGameFrame.heroMovement.isNervous = false;
            }

            if (this.active)
            {
                // The parent's renderer must be a DarkRoomRenderer, otherwise the cast yields null
                // and the next call fails.
                DarkRoomRenderer renderer = parent.SpriteRenderer as DarkRoomRenderer;

                // The same list object is given to the renderer every update and then cleared and
                // rebuilt below.
                renderer.SetLights(activeLights);
                activeLights.Clear();

                if (!gnomeSpottedHero)
                {
                    if (heroIsInside)
                    {
                        // Light culling uses the camera's screen rectangle, so torches off screen
                        // are left out even when inside the room.
                        this.currentOverlap = new Rectangle(_spriteHandler.Camera.getLeftScreenX(), 
                                                            _spriteHandler.Camera.getTopScreenY(),
                                                            _spriteHandler.Camera.getRealScreenWidth(),
                                                            _spriteHandler.Camera.getRealScreenHeight());
                        renderer.OuterBoundary = this.currentOverlap;

                        foreach (LitTorchMovement torch in lights)
                        {
                            if (torch.active && torch.Overlap.Intersects(currentOverlap))
                            {
                                activeLights.Add(torch);
                            }
                        }

                        // Ordered by torch centre Y, from top to bottom.
                        activeLights.Sort(delegate(LitTorchMovement torch1, LitTorchMovement torch2)
                        {
                            return torch1.Center.Y.CompareTo(torch2.Center.Y);
                        });

                        parent.Visible = true;
                        parent.zOrder = Int32.MinValue;
                    }
                    else
                    {
                        parent.Visible = false;
                    }
                }
                else
                {
                    parent.Visible = false;
                }

                // Alpha rises 0.02 per update, so a fade from 0 to 1 takes 50 updates.
                if (parent.Alpha < 1f)
                {
                    parent.Alpha += 0.02f;
                    if (parent.Alpha >= 1f)
                    {
                        parent.Alpha = 1f;
                    }
                }
            }
            else
            {
                parent.Visible = false;
                // Resetting alpha while inactive makes every activation fade in from zero.
                parent.Alpha = 0f;
            }
        }
    }
}
