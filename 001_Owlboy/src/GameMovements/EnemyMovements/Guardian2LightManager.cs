/*
 * Drives the lighting for one encounter. Each neck part gets a circular DestructibleLight. A large
 * overlay and four plain rectangles become DarknessSource animators on the last neck part, so they
 * follow it. The lights start switched off, and ActivateLights and DeactivateLights flip them as a
 * group. Every Update dims level.darknessControl to one of two values, chosen by a countdown that
 * SetLightDuration arms.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.LightSystem.LightSources;
using Owlboy.LightMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class Guardian2LightManager : SpriteAnimator
    {
        private readonly List<TextureSprite> neckParts;
        private readonly List<DestructibleLight> lights;
        /// <summary>
        /// Number of remaining updates that use the lower dim value; zero or below means the
        /// default value applies.
        /// </summary>
        private int lightTime;

        public Guardian2LightManager(Level level, List<TextureSprite> neckParts) : base(level)
        {
            this.neckParts = neckParts;
            
            lights = new List<DestructibleLight>(neckParts.Count);
            
            foreach (var neckPart in neckParts)
            {
                var light = new TextureSprite(_spriteHandler, "spr_light_circle", 256, 256);
                light.LoadTexture();
                light.setOriginMiddle();
                
                var lightSource = new DestructibleLight(level, light, level.darknessControl);
                neckPart.AddAnimator(lightSource);
                lightSource.SetTargetRadius(100f);
                lights.Add(lightSource);
            }

            var darknessOverlay = new TextureSprite(_spriteHandler, @"Levels\Dungeon2\lightOverlay_789x483", 789, 483);
            darknessOverlay.LoadTexture();
            darknessOverlay.X = 42905;
            darknessOverlay.Y = 753;
            
            var darknessSource = new DarknessSource(level, darknessOverlay, true);
            // Indexes the last element, so neckParts must not be empty; an empty list throws
            // ArgumentOutOfRangeException here.
            neckParts[neckParts.Count-1].AddAnimator(darknessSource);

            AddDarknessRect(42816, 600, 1200, 160);
            AddDarknessRect(42816, 726, 100, 500);
            AddDarknessRect(42816, 1210, 1200, 200);
            AddDarknessRect(43675, 726, 300, 500);
            
            // The lights start off, so nothing is lit until ActivateLights is called.
            DeactivateLights();
        }

        public void ActivateLights()
        {
            foreach (var light in lights)
            {
                light.active = true;
            }
        }
        
        public void DeactivateLights()
        {
            foreach (var light in lights)
            {
                light.active = false;
            }
        }

        private void AddDarknessRect(int x, int y, int width, int height)
        {
            var darknessOverlay = new TextureSprite(_spriteHandler, "white", width, height);
            darknessOverlay.LoadTexture();
            darknessOverlay.X = x;
            darknessOverlay.Y = y;
            
            var darknessSource = new DarknessSource(level, darknessOverlay, true);
            neckParts[neckParts.Count-1].AddAnimator(darknessSource);
        }
        
        public override void Update(Sprite parent)
        {
            var controlMovement = level.darknessControl;

            // Example: SetLightDuration(3) makes the next three updates call SetDimValue(1, 50),
            // and from the fourth update on it is SetDimValue(1, 70) again; the value is set every
            // frame, not only when it changes.
            if (lightTime > 0)
            {
                controlMovement.SetDimValue(1, 50);
                lightTime--;
            }
            else
            {
                controlMovement.SetDimValue(1, 70);
            }
        }

        /// <summary>
        /// Overwrites rather than adds, so a new call restarts the countdown.
        /// </summary>
        public void SetLightDuration(int duration)
        {
            lightTime = duration;
        }
    }
}
