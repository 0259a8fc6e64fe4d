/*
 * Coordinates gnome enemies inside an area given by the sprite's first defined rectangle. Gnomes
 * register through AddToGnomeList and are switched on when the hero enters the area or when
 * ActivateGnomes is called. On load, if flag "gnomeSectionD1" is 1, the gnome chase resumes: area
 * music plays, Gnome1 is placed and shown, the area is dimmed, and ActivateGnomes runs with a
 * 120-frame timer that stops the music. While active, Update tracks whether the hero is inside and
 * shows a landing tooltip while the hero flies before the chase music starts.
 */
using System;
using System.Collections.Generic;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;
using Owlboy.LightMovements;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.ScreenManagement;
using Microsoft.Xna.Framework.Audio;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class GnomeManager : SpriteAnimator
    {
        /// <summary>
        /// Leaving the area clears this but does not deactivate gnomes. Only DeactivateGnomes does
        /// that.
        /// </summary>
        public bool HeroIsInside { get; private set; }
        private List<GnomeEnemyMovement> gnomeList;
        private bool chaseMusicStarted;
        /// <summary>
        /// Frames until the music is stopped. It is 0, and so idle, unless the resumed chase sets
        /// it to 120.
        /// </summary>
        private int musicStopTimer;

        public GnomeManager(Level level, TextureSprite self) : base(level, self)
        {
            // Keeps area tracking running while the manager's sprite is off screen, and it fails
            // at construction without a rectangle.
            self.UpdateOffscreen = true;
            gnomeList = new List<GnomeEnemyMovement>();
            if (self.definedRectangles == null)
                throw new ArgumentException("Define a rect for GnomeManager so it can activate gnomes within an area");
        }

        public override void LoadAdditionalContent()
        {
            //Check if the gnome chase is activated
            if(level.Flags["gnomeSectionD1"] == 1)
            {
                AudioManager.PlaySound("musicGnomeArea", "musicGnome");
                //Place the gnome
                Sprite gnome = level.enemyList["Gnome1"];
                gnome.SetPosition(9330, 3780);
                gnome.Visible = true;

                //Dim the area
                DarknessControlMovement dark = level.npcList["DarknessControl"].MustGetAnimator<DarknessControlMovement>();
                dark.SetDimValue(7, 75);

                musicStopTimer = 120;
                //Activate the gnome chase
                ActivateGnomes();
            }
            base.LoadAdditionalContent();
        }

        public void AddToGnomeList(GnomeEnemyMovement gnome)
        {
            gnomeList.Add(gnome);
        }

        public override void Update(Sprite parent)
        {
            // Tracking runs only while active, but base.Update runs every frame regardless.
            if(active)
            {
                //Stop the music after a certain time
                if(musicStopTimer > 0)
                {
                    musicStopTimer--;
                    if(musicStopTimer <= 0)
                    {
                        AudioManager.StopMusic();
                    }
                }

                if (HeroIsInside)
                {
                    //Check if we are flying and not in the gnome chase yet
                    if (!chaseMusicStarted && level.heroMove.IsFlying)
                    {
                        //Tooltip for land
                        if (Input.mouseControl)
                        {
                            level.guiUpdater.SetTooltipRight("land", "mouseRight", "");
                        }
                        else
                        {
                            level.guiUpdater.SetTooltipRight("land", "A", "");
                        }
                    }

                    //Check if Hero left the area
                    if (!level.hero.collisionRect.Intersects(self.definedRectangles[0]))
                    {
                        HeroIsInside = false;
                    }
                }
                else
                {
                    if (level.hero.collisionRect.Intersects(self.definedRectangles[0]))
                    {
                        HeroIsInside = true;

                        //Make sure the gnomes are activated
                        foreach(var gnome in gnomeList)
                        {
                            gnome.active = true;
                        }
                    }
                }
            }

            base.Update(parent);
        }


        /// <summary>
        /// Guarded by chaseMusicStarted, so repeated calls switch from the area music to the chase
        /// loop only once. The same flag ends the landing tooltip.
        /// </summary>
        public void StartChaseMusic()
        {
            if(!chaseMusicStarted)
            {
                chaseMusicStarted = true;
                AudioManager.stopSound("musicGnome");
                AudioManager.PlaySound("GnomeManagerStartChase", "musicDramaticLoop");
            }
        }

        /// <summary>
        /// Also marks the hero inside so Update does not immediately treat an entry as new.
        /// </summary>
        public void ActivateGnomes()
        {
            HeroIsInside = true;
            active = true;
            foreach (var gnome in gnomeList)
            {
                gnome.active = true;
            }
        }

        /// <summary>
        /// Turns the manager off too, so Update stops tracking the area until reactivated.
        /// </summary>
        public void DeactivateGnomes()
        {
            HeroIsInside = false;
            active = false;
            foreach (var gnome in gnomeList)
            {
                gnome.active = false;
            }
        }
    }
}
