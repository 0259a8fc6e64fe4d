/*
 * Drives a pillar that drops on the hero, together with a separate spike sprite that carries the
 * damage. With script arguments, a ScriptedMovement moves the pillar and the spikes become lethal
 * (damage 10000) on any tick the pillar moved a pixel or more. Without a script, an integer state
 * machine runs: state 0 waits and watches a zone below the pillar and wobbles before the drop,
 * state 1 falls until bottom collision, and state 2 shakes the camera, then climbs back to
 * originalY and rearms. Both constructors build the spikes, register them as an enemy and add them
 * to the sprite layer.
 */
using System;
using System.Collections.Generic;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;
using Microsoft.Xna.Framework;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class SpikePillarMovement : SpriteAnimator
    {
        /// <summary>
        /// Extra frames between camera shake steps, so each step lasts DELAY + 1 = 4 updates.
        /// </summary>
        private const int DELAY = 3;

        private TextureSprite spikes;
        private BaseEnemyMovement spikeMove;
        private Sprite hero;
        private int state;
        private int originalY;
        private Gravity gravity;
        private int foundTimer;
        private int waitTimer;
        private BulletParticles barbRocks;
        private float shakeDuration;
        private float maxDuration;
        private float strength;
        /// <summary>
        /// Sign that flips between +1 and -1, shared by the pre-drop wobble and the camera shake.
        /// </summary>
        private int offset;
        private int currentDelay;
        private int normalDamage;
        private ScriptedMovement script;

        #region COLLECTION input
        /// <summary>
        /// Builds the unscripted pillar. Gravity is switched off because the pillar moves itself,
        /// and its bottom detector is moved 20 pixels lower. originalY is the rest height the
        /// pillar climbs back to.
        /// </summary>
        public SpikePillarMovement(SpriteHandler sprites, Sprite hero, Gravity gravity,
        Sprite parent, SortedList<string, Sprite> obstacleList,
            SortedList<string, Sprite> enemList, SpriteList currentLayer, BulletParticles barbRocks) : base(sprites)
        {
            this.barbRocks = barbRocks;
            currentDelay = 0;
            shakeDuration = 0;
            maxDuration = 15;
            strength = 6;
            state = 0;
            this.hero = hero;
            this.gravity = gravity;
            gravity.active = false;
            gravity.detectorBottom.Y += 20;
            originalY = parent.Y;
            active = true;
            foundTimer = 12;
            waitTimer = 0;
            offset = 1;

            spikes = new TextureSprite(_spriteHandler, "levels\\level2\\spikes", 58, 42);
            spikes.setOriginBottom();
            AnimationCreator.CreateSpikeAnims(sprites, spikes);
            MovementCreator.CreateSpikeMovement(sprites, spikes, new string[] { "1" });
            spikes.spriteID = parent.spriteID + "-spikes";
            enemList.Add(spikes.spriteID, spikes);
            spikes.addListSubscription(enemList);
            // Widened by 10 pixels on each side, so the hit area is 20 pixels wider than the
            // sprite.
            spikes.collisionRect.Inflate(10, 0);

            // spikeMove is overwritten on every pass and ends as the last animator's cast. The
            // spike movement must therefore be the last animator for normalDamage to be read from
            // it.
            foreach (SpriteAnimator anim in spikes.SpriteAnimators)
            {
                spikeMove = anim as BaseEnemyMovement;
                if (spikeMove != null)
                    spikeMove.AlwaysPush = false;
            }

            // Normal damage is kept here and restored once the pillar has landed or stopped
            // moving. 10000 replaces it while the pillar is armed or moving under the script.
            normalDamage = spikeMove.EnemyDamage;

            currentLayer.AddSprite(spikes);
        }
        #endregion

        public SpikePillarMovement(Level level, TextureSprite self, string[] scriptArgs)
            : base(level, self)
        {
            // An empty first argument counts as no script, which leaves the state machine in
            // charge.
            if (scriptArgs != null && scriptArgs.Length > 0 && scriptArgs[0] != "")
                script = new ScriptedMovement(_spriteHandler, self, null, scriptArgs, null);

            spikes = new TextureSprite(_spriteHandler, "levels\\level2\\spikes", 58, 42);
            spikes.setOriginBottom();
            AnimationCreator.CreateSpikeAnims(_spriteHandler, spikes);
            MovementCreator.CreateSpikeMovement(_spriteHandler, spikes, new string[] { "1" });
            spikes.spriteID = self.spriteID + "-spikes";
            level.AddToEnemyList(spikes);
            hero = level.hero;
            spikes.collisionRect.Inflate(10, 0);

            foreach (SpriteAnimator anim in spikes.SpriteAnimators)
            {
                spikeMove = anim as BaseEnemyMovement;
                if (spikeMove != null)
                    spikeMove.AlwaysPush = false;
            }

            normalDamage = spikeMove.EnemyDamage;

            level.spriteLayer.AddSprite(spikes);
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active)
                return;

            if (script != null)
            {
                var oldY = self.Y; // Save old position before 
                var oldX = self.X; // executing script.

                script.Tick();

                // A move of one pixel or more on either axis this tick makes the spikes lethal; a
                // still pillar deals normal damage.
                if ((Math.Abs(self.X - oldX) >= 1) || Math.Abs(self.Y - oldY) >= 1)
                    spikeMove.EnemyDamage = 10000;
                else
                    spikeMove.EnemyDamage = normalDamage;
            }
            else
            {
                switch (state)
                {
                    case 0:
                        // waitTimer is the 30-frame cooldown set after the pillar climbs back,
                        // before it arms again.
                        if (waitTimer > 0)
                            waitTimer--;
                        else
                        {
                            spikeMove.EnemyDamage = 10000;
                            // Detection zone: the pillar's rect widened by 50 pixels on each side
                            // and extended 160 pixels downward.
                            Rectangle detectionRect = parent.collisionRect;
                            detectionRect.Inflate(50, 0);
                            detectionRect.Height += 160;

                            // The foundTimer < 12 test keeps the countdown going after the hero
                            // leaves. Trace from 12: Y moves +2 at 12, -2 at 8, +2 at 4 and -2 at
                            // 0. The wobble nets zero, offset ends at 1, and state 1 starts on the
                            // 13th frame.
                            if (hero.collisionRect.Intersects(detectionRect) || foundTimer < 12)
                            {
                                if ((foundTimer % 4) == 0)
                                {
                                    parent.Y += offset * 2;
                                    offset *= -1;
                                }

                                if (foundTimer > 0)
                                    foundTimer--;
                                else
                                    state = 1;
                            }
                        }
                        break;
                    case 1:
                        // Falls up to 8 pixels per update, one pixel at a time with a bottom check
                        // after each, so it stops on the first pixel that reports ground.
                        for (int i = 0; ((!gravity.collision[3])) && (i < 8); i++)
                        {
                            parent.Y++;
                            level.col.CheckBottom(parent, gravity, null);
                        }
                        if (gravity.collision[3])
                        {
                            shakeDuration = maxDuration;
                            state = 2;
                            AudioManager.PlaySound("SpikePillarMovementCreateParticles", "sndBoulderLand");
                            // Ten pairs of rocks fly from both spike edges. The angle -PI/2 +
                            // (rand*PI - PI/2) spans [-PI, 0), the half-turn with negative Y, at
                            // speeds from 0.5 to 1.0.
                            for (int i = 0; i < 10; i++)
                            {
                                barbRocks.CreateNewParticle(spikes.collisionRect.Left + 5, parent.Y + 25, -MathHelper.PiOver2 + (((float)_spriteHandler.RandomGenerator.NextDouble() * MathHelper.Pi) - MathHelper.PiOver2), (0.5f + (float)_spriteHandler.RandomGenerator.NextDouble() * 0.5f));
                                barbRocks.CreateNewParticle(spikes.collisionRect.Right - 5, parent.Y + 25, -MathHelper.PiOver2 + (((float)_spriteHandler.RandomGenerator.NextDouble() * MathHelper.Pi) - MathHelper.PiOver2), (0.5f + (float)_spriteHandler.RandomGenerator.NextDouble() * 0.5f));
                            }
                        }
                        break;

                    case 2:
                        spikeMove.EnemyDamage = normalDamage;
                        if (shakeDuration > 0)
                        {
                            if (currentDelay > 0)
                                currentDelay--;
                            else
                            {
                                // A shake step every 4 updates with size percent * strength: 6 at
                                // the first step (15/15), 5.6 at the second, down to 0.4 at the
                                // fifteenth, with the sign alternating each step.
                                currentDelay = DELAY;
                                var percent = shakeDuration / maxDuration;
                                _spriteHandler.Camera.offsetY = offset * (percent * strength);
                                shakeDuration--;
                                offset *= -1;
                            }
                        }
                        else
                        {
                            // Climbs back one pixel per update.
                            if (parent.Y > originalY)
                                parent.Y -= 1;

                            if (parent.Y <= originalY)
                            {
                                state = 0;
                                waitTimer = 30;
                                foundTimer = 12;
                                parent.Y = originalY;
                                // Checking collision at the rest height refreshes the flags, so
                                // the next drop in state 1 does not begin with the landing flag
                                // still set.
                                level.col.CheckBottom(parent, gravity, null);
                            }
                        }
                        break;
                }

                // The spikes follow 10 pixels below the pillar's origin, and zOrder int.MinValue
                // puts the pillar at the back of the draw order.
                spikes.X = parent.X;
                spikes.Y = parent.Y + 10;
                parent.zOrder = int.MinValue;
            }
        }
    }
}
