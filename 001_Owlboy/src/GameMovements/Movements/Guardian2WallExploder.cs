/*
 * Waits for the Guardian NPC's collision rectangle to meet any of its own defined rectangles, then
 * runs a single explosion. The explosion plays a sound, starts the backdrop-hiding event, and
 * spawns sixty particles of three kinds plus a dust effect. It also drives a white overlay through
 * a fade-in, a hold and a fade-out. The event is registered with the level in the constructor but
 * only started by Explode. The Guardian is looked up in LoadAdditionalContent, which must run
 * before the first Update.
 */
using System.Linq;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.GameMovements.Movements
{
    /// <summary>
    /// Explodes the wall once the Guardian touches it: starts the event that hides the rock backdrops,
    /// throws out rock and smoke particles and flashes the screen white.
    /// </summary>
    public class Guardian2WallExploder : SpriteAnimator
    {
        /// <summary>
        /// This is the flash overlay, created at alpha 0 on the last layer of level.listOfLayers.
        /// Update repositions and resizes it every frame.
        /// </summary>
        readonly TextureSprite white;
        bool fadeIn;
        /// <summary>
        /// This counter is shared by the Rock and FlameParticle sprite IDs. One explosion yields
        /// Rock0 to Rock9, then FlameParticle10 to FlameParticle39.
        /// </summary>
        int numSplosions;
        /// <summary>
        /// Counts the flash down: it runs from 20 while brightening, then holds 1 for the single
        /// update that hands the overlay to the fade-out.
        /// </summary>
        int timer;
        TextureSprite guardian;
        bool exploded;

        private string HideBackdropsEvent = "Dungeon2/guardianBreakThroughRocks";
        public Guardian2WallExploder(Level level, TextureSprite self)
            : base(level, self)
        {
            self.UpdateOffscreen = true;
            white = TextureSprite.CreateSprite(level, "white", 32, 32, 0, 0, level.listOfLayers[level.listOfLayers.Count - 1], true);
            white.origin = new Vector2(0, 0);
            white.Alpha = 0;
            LevelCreator.AddEvent(level,HideBackdropsEvent);
        }

        public void Explode()
        {
            // Every call after the first returns here, so the Guardian staying in contact on later
            // frames does not repeat the effects.
            if(exploded) return;
            if (!AudioManager.isSoundPlaying("sndExplosionSmall"))
                AudioManager.PlaySound("Guardian2WallExploderExplode", "sndExplosionSmall");
            StartEvent(HideBackdropsEvent);

            exploded = true;
            for (int i = 0; i < 10; i++) CreateRockDebris();
            for (int i = 0; i < 20; i++) CreateHurtlingRock();
            for (int i = 0; i < 30; i++) CreateSmokeParticle();
            level.effects.CreateDustEffect(self.X, self.Y, 60, level.spriteLayer, 10, -6, 0, -6);

            timer = 20;
            fadeIn = true;
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            
            // First throws if no NPC has spriteID "Guardian", so the level must contain one.
            // Update depends on this field being set.
            guardian = this.level.npcList.Values.OfType<TextureSprite>().First(ts => ts.spriteID == "Guardian");
        }


        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active) return;
            //check if guardian collides with self, if yes, explode
            foreach (var rect in self.definedRectangles)
            {
                if (rect.Intersects(this.guardian.collisionRect))
                {
                    Explode();
                    break;
                }
            }

            // The overlay is placed 100 pixels above and left of the camera's top-left corner and
            // stretched to 1000 by 1000, so it follows the camera.
            white.X = level.cam.getLeftScreenX() - 100;
            white.Y = level.cam.getTopScreenY() - 100;
            white.SetDestinationRectWidth(1000);
            white.SetDestinationRectHeight(1000);

            // After Explode, alpha rises by 0.2 per update and reaches full in about five updates,
            // while timer runs from 20 to 0. At 0, fadeIn ends and timer becomes 1. The next
            // update drops timer to 0 and attaches FadeOutAndDestroy. Later updates skip both
            // branches because timer stays 0.
            if (fadeIn)
            {
                if (timer > 0 && white.Alpha < 1.0f)
                {
                    white.Alpha += 0.2f;
                }

                timer--;
                if (timer == 0)
                {
                    fadeIn = false;
                    timer = 1;
                }
            } else if (timer == 1)
            {
                timer--;
                if (timer == 0)
                {
                    white.AddAnimator(new FadeOutAndDestroy(level.sprites,0.2f,white,true));
                }
            }
        }


        TextureSprite CreateHurtlingRock()
        {
            var particle = new TextureSprite(_spriteHandler, "Levels\\Strato\\fallingRock_54x41_strip12", 54, 41);
            particle.X = self.X;
            particle.Y = self.Y;
            (particle.SpriteRenderer).loadTexture();
            particle.setOriginMiddle();

            int speed = 5 + Utility.Randomize(5);
            // The launch angle is 230 plus 22.5 degrees, minus a random amount from
            // Utility.Randomize bounded by 45 degrees. All three particle kinds use this same
            // formula.
            var angle = Geometry.Rad(230) + Geometry.Rad(22.5f) - Utility.Randomize(Geometry.Rad(45));
            var vec = Geometry.ToVector(speed, angle);

            var pMovement = new ParticleMovement(level, particle, false, 0, 0, 0, 0.12f)
            {
                gravity = 0.04f,
                hspeed = vec.X,
                vspeed = vec.Y,
                frictionX = 0.02f
            };
            particle.AddAnimator(pMovement);
            // This ID comes from the global unique ID rather than numSplosions, so hurtling rocks
            // take no numbers from the Rock and FlameParticle sequence.
            particle.spriteID = "Rubble" + GameInfo.UniqueSpriteId;

            // Uses twelve frames to match the 12-frame strip, starting on a random frame without
            // looping.
            particle.AddAnimator(new LightweightAnimator(this.level, particle, 12, 0.09f, false)
            {
                CurrentFrame = Utility.Randomize(12)
            });
            particle.AddAnimator(new DeleteOffScreen(this.level, particle));
            particle.AddToLayer(level);
            return particle;
        }

        TextureSprite CreateRockDebris()
        {
            var particle = new TextureSprite(_spriteHandler, "Levels\\Strato\\fallingRockBig_46x41_strip4", 46, 41);
            particle.X = self.X;
            particle.Y = self.Y;
            particle.LoadTexture();

            particle.spriteID = "Rock" + numSplosions.ToString();
            numSplosions++;
            particle.setOriginMiddle();
            particle.Alpha = 1;
            particle.UpdateOffscreen = true;
            // Only rock debris gets this zOrder; the other two kinds keep their default.
            particle.zOrder = 5000;
            //create a lightweight movement for it
            int speed = 4 + Utility.Randomize(5);
            var angle = Geometry.Rad(230) + Geometry.Rad(22.5f) - Utility.Randomize(Geometry.Rad(45));
            var vec = Geometry.ToVector(speed, angle);

            var pMovement = new ParticleMovement(level, particle, false, 0, 0, 0, 0.12f)
            {
                gravity = 0.03f,
                hspeed = vec.X,
                vspeed = vec.Y,
                frictionX = 0.02f
            };
            particle.AddAnimator(pMovement);
            particle.AddAnimator(
                new LightweightAnimator(this.level, particle, 4, 0.09f, loops: false)
                {
                    CurrentFrame = Utility.Randomize(4)
                });
            particle.AddAnimator(new DeleteOffScreen(this.level, particle));
            particle.AddToLayer(level);
            return particle;
        }


        TextureSprite CreateSmokeParticle()
        {
            var particle = new TextureSprite(_spriteHandler, "Levels\\Strato\\fallingRockSmall_28x22_strip6", 28, 22);
            particle.X = self.X;
            particle.Y = self.Y;
            particle.LoadTexture();

            particle.spriteID = "FlameParticle" + numSplosions.ToString();
            numSplosions++;
            particle.setOriginMiddle();
            particle.Alpha = 1;
            particle.UpdateOffscreen = true;
            //create a lightweight movement for it
            int speed = 4 + Utility.Randomize(4);
            var angle = Geometry.Rad(230) + Geometry.Rad(22.5f) - Utility.Randomize(Geometry.Rad(45));
            var vec = Geometry.ToVector(speed, angle);

            var pMovement = new ParticleMovement(level, particle, false, 0, 0, 0, 0.12f)
            {
                gravity = 0.02f,
                hspeed = vec.X,
                vspeed = vec.Y,
                frictionX = 0.02f
            };
            particle.AddAnimator(pMovement);
            particle.AddAnimator(
                new LightweightAnimator(this.level, particle, 6, 0.09f, loops: false)
                {
                    CurrentFrame = Utility.Randomize(6)
                });
            particle.AddAnimator(new DeleteOffScreen(this.level, particle));
            particle.AddToLayer(level);
            return particle;
        }
    }
}
