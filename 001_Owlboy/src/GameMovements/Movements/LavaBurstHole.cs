/*
 * Watches a screw sprite and bursts the hole once, when the screw's top has reached a given Y: it
 * scatters rubble, plays sounds, flashes and shakes the screen, shows a numbered set of backdrop
 * sprites and, if one was given, starts an event. The constructor only reads ids and limits from
 * its arguments. LoadAdditionalContent then looks up the screw and the backdrops by those ids and
 * hides the backdrops, so it has to run before Update. Update reads the screw's Y every frame
 * until Burst sets isBurst.
 */
using System.Collections.Generic;
using GamedevUtility;
using Owlboy.ScreenManagement;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements.EnemyMovements;

namespace Owlboy.GameMovements.Movements {
    public class LavaBurstHole : SpriteAnimator {
        List<TextureSprite> backdropList;
        string backdropId;
        int maxBackdropId, screwY;
        bool isBurst;
        string screwId;
        TextureSprite sprScrewTop;

        /// <summary>
        /// Can also take an optional 5th argument: An event to start when the lava hole has burst.
        /// </summary>
        public LavaBurstHole(Level level, TextureSprite self, string[] args) : base(level, self) {
            // Arguments in order: 0 is the backdrop id prefix, 1 the number of backdrops, 2 the
            // screw sprite id (with "Top" appended), 3 the Y the screw top must reach, and the
            // optional 4 is the burst event.
            backdropId = args[0];
            maxBackdropId = args[1].AsInt();
            screwId = args[2] + "Top";
            screwY = args[3].AsInt();
            if(args.Length > 4) {
                eventOnBurst = args[4];
                // The event is registered here so that Burst can later start it by name.
                AddEvent(eventOnBurst);
            }
        }

        string eventOnBurst;

        public override void LoadAdditionalContent() {
            sprScrewTop = level.npcList[screwId] as TextureSprite;
            backdropList = new List<TextureSprite>();
            // Backdrops are numbered from 1, so a prefix "wall" with maxBackdropId 3 gives
            // "wall_1", "wall_2" and "wall_3". They stay hidden until Burst shows them.
            for (int i = 0; i < maxBackdropId; i++) {
                var backdrop = level.storedSprites[backdropId + "_" + (i + 1)];
                backdropList.Add(backdrop as TextureSprite);
                backdrop.Visible = false;
            }
            base.LoadAdditionalContent();
        }

        public override void Update(Sprite parent) {
            if (!isBurst) {
                // Fires on the first frame the screw top's Y is at or past screwY. Burst sets
                // isBurst, so the check and the burst never repeat.
                if (sprScrewTop.Y >= screwY) {
                    Burst();
                }
            }
            base.Update(parent);
        }

        public void Burst() {
            AudioManager.PlayRandomSound("vapour1", "vapour2");
            isBurst = true;
            for (int i = 0; i < 20; i++) {
                // Each rubble piece starts 4 to 12 px from the hole in a random direction. Its
                // start speed of about 2 to 3 uses that same direction, so the pieces fly outward.
                float distance = 4 + Utility.Randomize(8f);          // 4-12
                float direction = Geometry.Rad(Utility.Randomize(360));
                var dest = self.Pos + Geometry.ToVector(distance, direction);
                int particleNumber = 1 + Utility.Randomize(4);                         // 1-5
                TextureSprite particle = TextureSprite.CreateSprite(level, "Levels\\Dungeon2\\LavaRubble\\" + particleNumber.ToString(), 6, 5, dest, self.Layer);
                particle.setOriginMiddle();
                particle.SetCollisionDefinition(-4, -4, 8, 8);
                Vector2 bounce = Geometry.ToVector(2 + Utility.Randomize(1f), direction);
                ParticleMovement pm = new ParticleMovement(level, particle, true, bounce.X, bounce.Y, Utility.Randomize(0.5f), 0.12f);
                pm.bounceFromGround = true;
                pm.grav.active = true;  // add some more gravity bounces
                pm.grav.PullDelay = pm.grav.MaxPull = 0.2f;
                // The gravity pull starts from the particle's current vertical speed, and bouncing
                // is on, so the pieces hop along the ground.
                pm.grav.force = pm.vspeed;
                pm.grav.FloatingPointPrecision = true;
                pm.grav.Bounce = true;
                pm.grav.RecalculateDetectors(particle);
                pm.IgnoreObstacles = true;
                pm.rotateSpeed = -10 + Utility.Randomize(20f);
                pm.frictionX = 0.02f;
                pm.PlaySound = false;
                particle.AddAnimator(pm);
                // The fade starts only after 30 steps, so the rubble stays fully visible for a
                // moment first.
                particle.AddAnimator(new FadeOutAndDestroy(level, particle, 0.05f, 0, false) { delaySteps = 30 });
            }
            level.effects.CreateSmallExplosion(self.Pos, self.Layer);

            AudioManager.PlaySound("LavaBurstHoleBurst", "sndCrack");
            AudioManager.PlaySound("LavaBurstHoleBurst2", "explode");
            level.MainGameFrame.SetScreenFlashEffect(Color.White, 0.75f, 0.1f);
            level.cam.SetWildShake(12, 0.5f, 3);
            foreach (var item in backdropList)
                item.Visible = true;

            // Only set when a fifth constructor argument was given.
            if (eventOnBurst.IsNotNull()) {
                StartEvent(eventOnBurst);
            }
        }
    }
}
