/*
 * Plays a sound cue whose volume fades with the hero's distance, measured either to the parent
 * sprite or to a rectangle when bounds are given. The constructor fetches a cue and registers it
 * in AudioManager.distantSounds. Each active Update computes the distance and then starts,
 * re-volumes or stops the cue. Quitting to title, zero health and the gameEnd or stopSounds flags
 * silence it, and Mute lowers the volume only until the next in-range Update.
 */
using System;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.Screens;
using Microsoft.Xna.Framework.Audio;
using Owlboy.ScreenManagement;
using Microsoft.Xna.Framework;

namespace Owlboy.GameMovements.Movements
{
    public class DistantSoundMovement : SpriteAnimator
    {
        /// <summary>
        /// World-space rectangle, read only when boundaries is true, which only the second
        /// constructor sets.
        /// </summary>
        int minX, maxX, minY, maxY;
        bool boundaries;
        /// <summary>
        /// Widens the audible range and raises the loudness together, as traced in Update.
        /// </summary>
        int volumeModifier;
        Sprite hero;
        Microsoft.Xna.Framework.Audio.Cue sound;
        string soundName;

        public DistantSoundMovement(String sound, int volumeModifier, TextureSprite parent)
            : base(MainGameFrame.sprites, parent)
        {
            hero = MainGameFrame.heroSprite;
            soundName = sound;
            this.sound = AudioManager.soundBank.GetCue(sound);
            active = true;
            this.volumeModifier = volumeModifier;
            AudioManager.distantSounds.Add(this.sound, this);
        }

        public DistantSoundMovement(String sound, int volumeModifier, int minX, int maxX, int minY, int maxY, TextureSprite parent) 
            : this(sound, volumeModifier, parent)
        {
            this.minX = minX;
            this.maxX = maxX;
            this.minY = minY;
            this.maxY = maxY;
            boundaries = true;
        }

        public override void Update(Sprite parent)
        {
            if (active == true)
            {
                // Each of these states stops a playing cue with its authored release rather than
                // cutting it off.
                if (MainGameFrame.quitBackToTitle || MainGameFrame.CurrentPlayerInfo.currentHealth <= 0 || MainGameFrame.CurrentPlayerInfo.gameFlags.ContainsKey("gameEnd") || MainGameFrame.CurrentPlayerInfo.gameFlags.ContainsKey("stopSounds"))
                {
                    if (sound.IsPlaying)
                    {
                        sound.Stop(AudioStopOptions.AsAuthored);
                    }
                }
                else
                {
                    Sprite source = parent;
                    int testX, testY;
                    // With bounds, the test point is the hero's position clamped into the
                    // rectangle. The distance is therefore zero while the hero is inside and runs
                    // to the nearest edge otherwise. Example: bounds X 100 to 300 and hero X 50
                    // give testX 100 and dx 50.
                    if (boundaries == false)
                    {
                        testX = source.X;
                        testY = source.Y;
                    }
                    else
                    {
                        if (hero.X < minX)
                        {
                            testX = minX;
                        }
                        else if (hero.X > maxX)
                        {
                            testX = maxX;
                        }
                        else
                        {
                            testX = hero.X;
                        }

                        if (hero.Y > maxY)
                        {
                            testY = maxY;
                        }
                        else if (hero.Y < minY)
                        {
                            testY = minY;
                        }
                        else
                        {
                            testY = hero.Y;
                        }
                        
                    }

                    float dx = testX - hero.X;
                    float dy = testY - hero.Y;
                    double dist = Math.Sqrt(dx * dx + dy * dy);

                    // Example: volumeModifier 10 gives maxDist 790. At dist 395, closeness is 0.5
                    // and the volume is 10 - 50 + 15.5 = -24.5, rising to -9 at the source. Any
                    // result above 6 is capped at 6.
                    int maxDist = volumeModifier * 15 + 640;

                    if (dist < maxDist)
                    {
                        // closeness is 1 at the source and 0 at the edge of the range.
                        float closeness = 1 - (float)dist / maxDist;

                        float volume = volumeModifier - 50 + closeness * 31;
                        if (volume > 6) volume = 6;
                        if (sound.IsPlaying == false)
                        {
                            // A stopped cue is replaced by a fresh one from the sound bank before
                            // playing, since an XNA Cue cannot be played again after stopping.
                            sound = AudioManager.soundBank.GetCue(soundName);
                            sound.Play();
                            sound.SetVariable("Volume", volume);
                        }
                        else
                        {
                            sound.SetVariable("Volume", volume);
                        }
                    }
                    else
                    {
                        if (sound.IsPlaying == true)
                        {
                            sound.Stop(AudioStopOptions.AsAuthored);
                        }
                    }
                }
            }
            else
            {
                // An inactive movement stops the cue immediately, with no release, on every
                // update.
                sound.Stop(AudioStopOptions.Immediate);
            }
        }

        public void Mute()
        {
            // Any later in-range Update overwrites this with the computed volume.
            sound.SetVariable("Volume", -96f);
        }
    }
}
