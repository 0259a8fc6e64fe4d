/*
 * Links a group of webbed objects named in level data so that they act as one.
 * LoadAdditionalContent resolves the names to their WebbedObjectMovement animators and gives each
 * one a back-reference to this manager. Hit arms a 60-update countdown and flashes and shakes
 * every object. When the countdown runs out, Update flings each object as a fading particle,
 * shakes the camera and destroys the manager. ReflectBullet only tints and shakes the objects
 * while the manager still has its single hit point.
 */
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.GameMovements.Movements
{
    public class WebbedObjectManagerMovement : SpriteAnimator
    {
        public List<WebbedObjectMovement> connectedWebbedObjects;

        private string[] webObjectNames;

        /// <summary>
        /// Counts down after Hit; zero means no destruction is pending.
        /// </summary>
        private int deathTimer;

        /// <summary>
        /// One hit point, so only the first Hit does anything.
        /// </summary>
        private int hp = 1;

        public WebbedObjectManagerMovement(Level level, TextureSprite self, string[] connectedObjectNames) : base(level,
            self)
        {
            connectedWebbedObjects = new List<WebbedObjectMovement>();
            webObjectNames = connectedObjectNames;
        }

        public override void LoadAdditionalContent()
        {
            for (var i = 0; i < webObjectNames.Length; i++)
            {
                // Each name must be present in level.storedSprites, and its sprite must carry a
                // WebbedObjectMovement, since MustGetAnimator is used.
                var sprite = level.storedSprites[webObjectNames[i]];
                // Every object takes the manager's Y as its zOrder. Web textures get 1000 added on
                // top, while non-web objects get health 1.
                sprite.zOrder = self.Y;
                var textureSpriteRenderer = sprite.SpriteRenderer as TextureSpriteRenderer;
                if (textureSpriteRenderer.textureName[0].StartsWith("levels\\level1\\web"))
                {
                    sprite.zOrder += 1000;
                }
                else
                {
                    var webbedObjectMovement = sprite.MustGetAnimator<WebbedObjectMovement>();
                    webbedObjectMovement.health = 1;
                }

                var connectedMovement = sprite.MustGetAnimator<WebbedObjectMovement>();
                connectedWebbedObjects.Add(connectedMovement);
                connectedMovement.SetWebbedObjectManager(this);
            }

            // If this flag is already set for WebManager_1, the whole group is destroyed as soon
            // as content loads.
            if (self.spriteID == "WebManager_1" &&
                level.CurrentPlayerInfo.gameFlags.ContainsKey("DungeonVellie\\scareOffTwig2"))
            {
                foreach (var webbedObjectMovement in connectedWebbedObjects)
                {
                    webbedObjectMovement.self.destroy();
                }

                self.destroy();
            }

            base.LoadAdditionalContent();
        }

        public override void Update(Sprite parent)
        {
            if (active && deathTimer > 0)
            {
                deathTimer--;
                if (deathTimer <= 0)
                {
                    foreach (var webbedObjectMovement in connectedWebbedObjects)
                    {
                        // Inside this loop, self is the webbed object's sprite; the self.destroy()
                        // after the loop refers to the manager's own field.
                        var self = webbedObjectMovement.self;
                        webbedObjectMovement.CreateWhiteCircleEffect(self.X, self.Y - 16, 1f);
                        webbedObjectMovement.active = false;
                        var particleMovement = new ParticleMovement(level, self, false, 0f, 0f, 0f, 0.12f);
                        // hspeed is 6 minus a random value up to 12. vspeed is negative, so
                        // gravity 0.2 first slows it and then reverses it.
                        particleMovement.hspeed = 6f - Utility.Random(12f);
                        particleMovement.rotateSpeed = 3 - Utility.Randomize(6);
                        webbedObjectMovement.self.ObstacleEnabled = false;
                        particleMovement.vspeed = -(2 + Utility.Randomize(2));
                        particleMovement.gravity = 0.2f;
                        particleMovement.frictionX = 0.1f;
                        self.AddAnimator(particleMovement);
                        var fadeOutAndDestroy = new FadeOutAndDestroy(level, self, 0.01f, 120, false);
                        self.AddAnimator(fadeOutAndDestroy);
                    }

                    AudioManager.PlaySound("WebbedObjectManagerExplode", "sndExplosionSmall2");
                    level.cam.SetShakeAmount(3f, 0.5f);
                    self.destroy();
                }
            }

            base.Update(parent);
        }

        public void Hit()
        {
            if (hp > 0)
            {
                hp = 0;
                // The group breaks apart 60 updates after this, when Update's countdown reaches
                // zero.
                deathTimer = 60;
                foreach (var webbedObjectMovement in connectedWebbedObjects)
                {
                    var self = webbedObjectMovement.self;
                    webbedObjectMovement.health = 0;
                    webbedObjectMovement.SetShakeAmount(2 + Utility.Randomize(3), 0);
                    webbedObjectMovement.flashDelay = 7;
                    // The sound and steam effect are issued once for each connected object.
                    AudioManager.PlaySound("WebbedObjectManagerDestroy", "sndEnemyDeath");
                    webbedObjectMovement.CreateHitSteamEffect(self.X, self.Y - 16, Utility.ToRadians(Utility.Randomize(360)), 0f, 1, 0);
                    // Each object's EventOnDestroy is started only if its game flag is not already
                    // set, so finished events don't replay.
                    if (webbedObjectMovement.EventOnDestroy != null &&
                        !level.CurrentPlayerInfo.gameFlags.ContainsKey(webbedObjectMovement.EventOnDestroy))
                    {
                        StartEvent(webbedObjectMovement.EventOnDestroy);
                    }
                }
            }
        }

        public void ReflectBullet()
        {
            // After Hit, hp is 0 and reflected bullets no longer tint the objects.
            if (hp > 0)
            {
                foreach (var webbedObjectMovement in connectedWebbedObjects)
                {
                    webbedObjectMovement.SetShakeAmount(1 + Utility.Randomize(1), 0);
                    webbedObjectMovement.tintTimer = 7;
                    webbedObjectMovement.self.Tint = new Color(173, 230, 255);
                }
            }
        }
    }
}
