/*
 * Runs the battle backdrop of a level. On load it either builds three turret flashes and their
 * gunners, or, once both pirate-ship flags are set, only retargets a door and stays idle. Each
 * update, driven by a frame counter, it flashes the enabled turrets and spawns their bullets,
 * rains random pirate bullets from above the view, plays timed explosion and impact sounds with
 * camera shake, and every 500 frames flashes the layer tints to white. The layerTints array
 * carries the saved colors from that flash step in Update to FadeToNight, which restores them and
 * then clears the array.
 */
using System;
using System.Linq;
using Owlboy.ScreenManagement.Animators;
using GamedevUtility;
using Owlboy.ScreenManagement;
using Owlboy.GameMovements.ParticleMovements;
using Owlboy.GameMovements.EnemyMovements;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Owlboy.GameMovements.Movements
{
    public class AdventAttackManager : SpriteAnimator
    {
        /// <summary>
        /// Set from the save flags in LoadAdditionalContent; when true no sprites are created, and
        /// Update checks it so the unset fields are never touched.
        /// </summary>
        bool piratesBeaten;

        /// <summary>
        /// Index 0 is the top gunner, 1 the left and 2 the background one, matching the turret
        /// numbers used by the turret methods and Update.
        /// </summary>
        readonly TextureSprite[] gunners = new TextureSprite[3];
        readonly bool[] activeTurrets = new bool[3] { true, true, true };

        SpriteList lightLayer, backdropLayer, explosionLayer, paraBackLightLayer, para1LightLayer;
        TextureSprite topTurretFlash, leftTurretFlash, backgroundTurretFlash;
        TextureSprite gunnerTop, gunnerLeft, gunnerBack;

        bool fadeToNight = false;
        float percent;
        /// <summary>
        /// Saved colors while a flash is in progress: slot 1 holds the backdrop color and slot i+1
        /// the tint of layer i; a null slot means nothing was flashed.
        /// </summary>
        Color?[] layerTints;

        /// <summary>
        /// Frame counter that every firing, sound, shake and flash schedule is taken modulo.
        /// </summary>
        int timer;
        public bool PiratesFiring { get; set; }

        public AdventAttackManager(Level level)
            : base(level)
        {
            PiratesFiring = true;
            level.AddToInteractors(this);
        }

        public override void LoadAdditionalContent()
        {
            // Both ships must be flagged dead; one alone keeps the battle running.
            piratesBeaten = level.CurrentPlayerInfo.gameFlags.ContainsKey("pirateShip1Dead") && level.CurrentPlayerInfo.gameFlags.ContainsKey("pirateShip2Dead");
            if (!piratesBeaten)
            {
                // One slot more than the layer count, because of the +1 offset used when indexing
                // it.
                layerTints = new Color?[level.listOfLayers.Count+1];
                lightLayer = level.layerDictionary["lightLayer"];
                backdropLayer = level.layerDictionary["backspriteLayer"];
                explosionLayer = level.layerDictionary["aboveLayer"];
                paraBackLightLayer = level.layerDictionary["paraBackLight"];
                para1LightLayer = level.layerDictionary["para1LightLayer"];

                SpriteList backgroundLayer = level.layerDictionary["backlayer"];
                SpriteList para1Layer = level.layerDictionary["para1"];

                // Flashes start invisible at fixed level coordinates; Update shows each one only
                // on its firing frames.
                topTurretFlash = addFlash("Levels\\Advent\\sprTurretFlash_111x103", 111, 103, 377, 185, lightLayer);
                leftTurretFlash = addFlash("Levels\\Advent\\sprTurretFlash_111x103", 111, 103, 155, 630, lightLayer);
                leftTurretFlash.flipped = SpriteEffects.FlipHorizontally;
                backgroundTurretFlash = addFlash("Levels\\Advent\\sprSmallTurretFlash_36x48", 36, 48, 576, 742, backgroundLayer);

                gunnerTop = new TextureSprite(level.sprites, "Levels\\Advent\\sprAdventGunner_39x40", 39, 40);
                gunnerTop.SpriteRenderer.loadTexture();
                // Gunners are placed relative to their flash, so moving a flash position moves its
                // gunner too.
                gunnerTop.X = topTurretFlash.X + 80;
                gunnerTop.Y = topTurretFlash.Y + 62;
                backdropLayer.AddSprite(gunnerTop);

                gunnerLeft = new TextureSprite(level.sprites, "Levels\\Advent\\sprAdventGunner_39x40", 39, 40);
                gunnerLeft.SpriteRenderer.loadTexture();
                // For a width of 39 this puts the flipped left gunner at 155 - 78 - 3 = 74, to the
                // left of its flash.
                gunnerLeft.X = leftTurretFlash.X - 2 * gunnerLeft.Width - 3;
                gunnerLeft.Y = leftTurretFlash.Y + 62;
                gunnerLeft.flipped = SpriteEffects.FlipHorizontally;
                backdropLayer.AddSprite(gunnerLeft);

                gunnerBack = new TextureSprite(level.sprites, "Levels\\Advent\\sprAdventGunnerSmall_19x30", 19, 30);
                gunnerBack.SpriteRenderer.loadTexture();
                gunnerBack.X = backgroundTurretFlash.X + 19;
                gunnerBack.Y = backgroundTurretFlash.Y + 23;
                para1Layer.AddSprite(gunnerBack);

                gunners[0] = gunnerTop;
                gunners[1] = gunnerLeft;
                gunners[2] = gunnerBack;

                percent = 1;
            }
            else
            {
                // Once the pirates are beaten, the door leads to the aboveAdvent map at 412, 490.
                Sprite door = level.allDoors["DoorToAboveAdvent"];
                door.AlterableValues["newX"] = 412;
                door.AlterableValues["newY"] = 490;
                door.AlterableStrings["mapFileName"] = "aboveAdvent";
            }
            base.LoadAdditionalContent();
        }

        /// <summary>
        /// turretNumber must be 0 to 2; other values throw IndexOutOfRangeException.
        /// </summary>
        public void SetTurretActive(int turretNumber, bool value)
        {
            activeTurrets[turretNumber] = value;
        }

        public bool IsTurretActive(int turretNumber)
        {
            return activeTurrets[turretNumber];
        }

        /// <summary>
        /// Only destroys the sprite; the turret keeps firing until SetTurretActive turns it off.
        /// </summary>
        public void HideGunner(int turretNumber)
        {
            gunners[turretNumber].destroy();
        }

        public override void Update(Sprite parent)
        {

            if (active && !piratesBeaten)
            {
                // All flashes are hidden each frame and re-shown below only inside their firing
                // windows, so a flash lasts exactly those frames.
                topTurretFlash.Alpha = 0;
                leftTurretFlash.Alpha = 0;
                backgroundTurretFlash.Alpha = 0;
                #region Fire Player Turrets
                // The top turret fires in a 60-frame window of every 190 frames; inside it the
                // flash shows on frames 0 to 3 of each 30 and a bullet spawns on frame 1, so the
                // window starting at timer 190 fires at 211 and 241.
                if (IsTurretActive(0) && timer % 190 < 60)
                {
                    if (timer % 30 < 4)
                    {
                        topTurretFlash.Alpha = 1;
                        if (timer % 30 == 1)
                        {
                            TextureSprite red = new TextureSprite(level.sprites, "Levels\\Advent\\sprAdventBullet_37x57", 37, 57);
                            red.SpriteRenderer.loadTexture();
                            red.X = topTurretFlash.X - red.Width / 2;
                            red.Y = topTurretFlash.Y - red.Height / 2;
                            lightLayer.AddSprite(red);
                            red.AddAnimator(new AdventBattleBullet(level, red, explosionLayer, true, false) { Speed = 9 });
                            // The sound plays only when the new bullet is inside the view.
                            if (red.IsInsideView(level))
                                AudioManager.PlaySoundPitched("adventTopTurret", "impact", Utility.Randomize(0.5f));
                        }
                    }
                }
                // Same pattern as the top turret with a 230-frame cycle and a shot every 20
                // frames, spawning to the right of its flash.
                if (IsTurretActive(1) && timer % 230 < 60)
                {
                    if (timer % 20 < 4)
                    {
                        leftTurretFlash.Alpha = 1;
                        if (timer % 20 == 1)
                        {
                            TextureSprite right = new TextureSprite(level.sprites, "Levels\\Advent\\sprAdventBullet_37x57", 37, 57);
                            right.SpriteRenderer.loadTexture();
                            right.X = leftTurretFlash.X + right.Width / 2;
                            right.Y = leftTurretFlash.Y - right.Height / 2;
                            lightLayer.AddSprite(right);
                            right.AddAnimator(new AdventBattleBullet(level, right, explosionLayer, false, false) { Speed = 9 });
                            if (right.IsInsideView(level))
                                AudioManager.PlaySoundPitched("adventLeftTurret", "impact", Utility.Randomize(0.5f));
                        }
                    }
                }
                // Background turret: a 150-frame cycle and a shot every 24 frames, using the
                // medium bullet on the para1 light layer.
                if (IsTurretActive(2) && timer % 150 < 60)
                {
                    if (timer % 24 < 4)
                    {
                        backgroundTurretFlash.Alpha = 1;
                        if (timer % 24 == 1)
                        {
                            SpriteList para1FightingList = level.layerDictionary["para1LightLayer"];
                            TextureSprite small = new TextureSprite(level.sprites, "Levels\\Advent\\sprAdventBulletMedium_12x24", 12, 24);
                            small.SpriteRenderer.loadTexture();
                            small.X = backgroundTurretFlash.X - small.Width / 2 - 2;
                            small.Y = backgroundTurretFlash.Y - small.Height / 2 - 8;
                            para1FightingList.AddSprite(small);
                            small.AddAnimator(new AdventBattleBullet(level, small, explosionLayer, true, false) { Speed = 7 });
                            if (small.IsInsideView(level))
                                AudioManager.PlaySoundPitched("adventbullet", "impact", Utility.Randomize(0.5f), -3);
                        }
                    }
                }
                #endregion

                #region Fire Pirate Weaponry
                if (PiratesFiring)
                {
                    // Large bullets every 20 frames; the two smaller sizes every 5 frames on the
                    // parallax light layers.
                    if (timer % 20 == 0)
                    {
                        FirePirateBullet("Levels\\Advent\\sprAdventBullet_37x57", 37, 57, lightLayer, 9, false);

                    }
                    if (timer % 5 == 0)
                    {
                        FirePirateBullet("Levels\\Advent\\sprAdventBulletMedium_12x24", 12, 24, para1LightLayer, 5, true);
                        FirePirateBullet("Levels\\Advent\\sprAdventBulletSmallest_6x12", 6, 12, paraBackLightLayer, 3, true);
                    }


                    // The sky flash starts after 450 frames and acts at timer 500, 1000 and so on:
                    // at offset 0 it whitens every tinted layer and the backdrop, and at offset 6
                    // it plays an explosion and, finding the saved colors, starts the fade.
                    if (timer > 450)
                    {
                        if (timer % 500 <= 10)
                        {
                            if (timer % 500 == 0 || timer % 500 == 6)
                            {
                                if (timer % 500 == 6)
                                {
                                    // Picks one of the numbered distantExplosion sounds.
                                    int randomSound = 1 + Utility.Randomize(5);
                                    string choice = "distantExplosion" + randomSound.ToString();
                                    AudioManager.PlaySoundPitched("adventDistantExplosion", choice, Utility.Randomize(0.5f), 6);
                                }
                                // Starts at 1, so the tint of layer 0 is never flashed; the
                                // backdrop uses slot 1 instead.
                                for (int i = 1; i < level.listOfLayers.Count; i++)
                                {
                                    if (layerTints[i + 1] != null && level.listOfLayers[i].LayerTint == Color.White)
                                    {//Any Layer that has already been flashed this cycle will now need to start the fade to night
                                        fadeToNight = true;
                                        continue;
                                    }
                                    if (level.listOfLayers[i].LayerTint != null && level.listOfLayers[i].LayerTint != Color.White)
                                    {//Otherwise, if the layer's tint is NOT white, flash it
                                        // Null tints are skipped and their slots stay null, so
                                        // FadeToNight leaves those layers alone.
                                        layerTints[i + 1] = level.listOfLayers[i].LayerTint.Value;
                                        level.listOfLayers[i].LayerTint = Color.White;
                                    }
                                }
                                if (layerTints[1] != null)
                                {//And if the backdrop was flashed this cycle, do the fade to night
                                    fadeToNight = true;
                                }
                                else
                                {//Otherwise, flash it.
                                    layerTints[1] = level.backdropColor;
                                    level.backdropColor = Color.White;
                                }
                            }
                        }
                    }
                    if (timer % 395 == 0)//Do this sound at a specific time within the cycle
                    {
                        if (level.hero.Y > 846)//846 is where the top of the asteroids touches the ground
                        {//less of an echo if we're farther down
                            AudioManager.PlaySoundPitched("adventBattleSmashLow", "rock_smash", Utility.Randomize(0.5f), 3);
                        }
                        else
                            AudioManager.PlaySoundPitched("adventBattleSmashHigh", "rock_smash", Utility.Randomize(0.5f), 6);
                    }
                    if (timer % 400 == 0)
                    {
                        int shakeAmount = 5;
                        if (level.hero.Y > 846)//846 is where the top of the asteroids touches the ground
                        {//the closer we are, the bigger the shake
                            // Integer division: at hero.Y 900 the distance is raised to 150 and
                            // gives 846 / 150 = 5, while at 1269 it gives 846 / 423 = 2, so the
                            // shake falls off with depth.
                            shakeAmount = 846 / Math.Max(150, Math.Abs(846 - level.hero.Y));
                        }
                        level.cam.SetShakeAmount(shakeAmount, 0.1f);
                    }
                }
                #endregion
                // Runs once per frame from offset 6 until FadeToNight clears the flag.
                if (fadeToNight)
                {
                    FadeToNight();
                }
                timer++;
            }
        }

        /// <summary>
        /// Lowers percent by 0.01 per call, about a hundred frames from 1 to 0, and blends each
        /// saved color from white back to itself; when done it resets percent to 1 and empties
        /// layerTints for the next cycle.
        /// </summary>
        void FadeToNight()
        {
            if (percent + 0.01f > 0)
            {
                percent -= 0.01f;
            }
            else
            {
                fadeToNight = false;
                percent = 0;
            }

            for (int layer = 0; layer < level.listOfLayers.Count; layer++)
            {
                // Layer 0 stands for the backdrop and reads slot 1, which offset 0 of the flash
                // fills.
                if (layer == 0 || layerTints[layer+1] != null)
                {
                    int difRed, difGreen, difBlue;
                    Color currentColor = layerTints[layer+1].Value;
                    // Blends from white toward the saved color: with a saved red of 55 and percent
                    // 0.5, difRed is (55 - 255) * 0.5 = -100 and the new red is 155; percent 1
                    // gives white and percent 0 the saved color.
                    difRed = (int)((currentColor.R - Color.White.R) * percent);
                    difGreen = (int)((currentColor.G - Color.White.G) * percent);
                    difBlue = (int)((currentColor.B - Color.White.B) * percent);
                    if (layer != 0)
                    {
                        level.listOfLayers[layer].LayerTint = new Color(currentColor.R - difRed, currentColor.G - difGreen, currentColor.B - difBlue);
                    }
                    else
                        level.backdropColor = new Color(currentColor.R - difRed, currentColor.G - difGreen, currentColor.B - difBlue);
                }
            }
            if (!fadeToNight)
            {
                percent = 1;
                for (int clear = 0; clear < layerTints.Length; clear++)
                { //When this fade is done, we clear this list to leave it in a state ready for the next tint cycle.
                    layerTints[clear] = null;
                }
            }
        }

        /// <summary>
        /// Creates an invisible flash sprite at a fixed spot on the given layer and returns it for
        /// Update to toggle.
        /// </summary>
        TextureSprite addFlash(string path, int width, int height, int x, int y, SpriteList layer)
        {
            TextureSprite flash = new TextureSprite(level.sprites, path, width, height);
            flash.SpriteRenderer.loadTexture();
            flash.Alpha = 0;
            flash.X = x;
            flash.Y = y;
            layer.AddSprite(flash);
            return flash;
        }

        private void FirePirateBullet(string path, int width, int height, SpriteList layer, int speed, bool autoCollide)
        {
            TextureSprite pirateBullet = new TextureSprite(level.sprites, path, width, height);
            pirateBullet.SpriteRenderer.loadTexture();
            // Spawns across x from -400 to 799 and y from -100 to -61; Next(n) returns 0 to n-1.
            pirateBullet.X = -400 + GameInfo.random.Next(1200);
            pirateBullet.Y = -100 + GameInfo.random.Next(40);
            layer.AddSprite(pirateBullet);
            pirateBullet.UpdateOffscreen = true;
            // Collision waits 100 to 299 frames; this is passed to the bullet animator along with
            // its speed and AutoCollide flag.
            int waitBeforeCollision = 100 + GameInfo.random.Next(200);
            pirateBullet.AddAnimator(new AdventBattleBullet(level, pirateBullet, explosionLayer, false, true) { Speed = speed, CollisionDelay = waitBeforeCollision, AutoCollide = autoCollide });
        }
    }
}
