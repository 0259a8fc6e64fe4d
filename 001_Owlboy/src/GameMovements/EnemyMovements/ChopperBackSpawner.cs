/*
 * Spawns waves of pooled background choppers once a trigger area is reached. While idle, Update
 * waits for the hero to overlap the check rectangle, or the camera view when checkCamera is set,
 * and counts spawnDelay down only on such frames. At zero it picks a spawn point and starts a
 * wave. During a wave one chopper is placed every 30 frames and aimed at the check rectangle's top
 * centre, the first one is made dominant for sound, and after the last one spawnDelay is set to
 * 600 frames. SpawnChoppers starts a wave directly at the last chosen spawn point.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class ChopperBackSpawner : SpriteAnimator
    {
        private Point totalChoppersRange;
        private Point spawnTimeRange;

        // Basic attributes
        private int spawnDelay = 0;
        private int spawnIntervalDelay = 0;
        private int maxChoppers = 0;
        private int choppersToSpawn = 0;
        private bool checkCamera;

        private Vector2 spawnPos;

        // Bounding boxes
        private Rectangle checkRect;
        private Rectangle spawnRect;

        // Reuse galore
        private Pool<ReuseSprite> chopperPool;

        public ChopperBackSpawner(Level level, TextureSprite self, Arguments args)
            : base(level, self)
        {
            //Set from the Defined Rectangles
            checkRect = self.definedRectangles[0];
            spawnRect = self.definedRectangles[1];

            //Set from the designer arguments
            maxChoppers = Parse.AsInt(args[0]);
            // The optional second and third designer arguments give the first trigger delay in
            // frames and whether the camera view replaces the hero as the trigger.
            if (args.Count > 1) spawnDelay = Parse.AsInt(args[1]);
            if(args.Count > 2) checkCamera = Parse.AsBool(args[2]);

            // The pool holds maxChoppers sprites, one for each chopper in a wave.
            chopperPool = Pool.SharedSprites<ChopperBack>("chopperBack", level, maxChoppers, @"Levels\AdventAttack\spr_Chopper50_57x50", 57, 50);
        }

        public void SpawnChoppers()
        {
            choppersToSpawn = maxChoppers;
        }

        public override void Update(Sprite parent)
        {
            if (!active) return;
            if (choppersToSpawn <= 0)
            {
                bool triggered = level.hero.Intersects(checkRect);
                // When checkCamera is set, the camera result replaces the hero result rather than
                // being combined with it.
                if (checkCamera) triggered = level.cam.ViewRect.Intersects(checkRect);
                if (triggered)
                {
                    //Particular executions when you get close to the area

                    if (spawnDelay > 0) { spawnDelay--; }
                    else
                    {
                        choppersToSpawn = maxChoppers;

                        int randX = spawnRect.X + Utility.Randomize(spawnRect.Width);
                        int midCamY = level.cam.ViewRect.Center.Y;
                        // The spawn height follows the camera centre, clamped into the spawn
                        // rectangle. A rectangle spanning 100 to 400 with the camera centre at 600
                        // gives 400.
                        int randY = Utility.Clamp(midCamY, spawnRect.Top, spawnRect.Bottom);

                        spawnPos = new Vector2(randX, randY);
                    }
                }
            } else
            {
                // This starts at zero, so the first wave places its first chopper on its first
                // frame. A finished wave leaves it at 30, so later waves begin 30 frames in.
                spawnIntervalDelay--;
                if (spawnIntervalDelay <= 0)
                {
                    spawnIntervalDelay = 30;
                    
                    //Generate the chopper in the place
                    Option<ReuseSprite> OpC = chopperPool.PlaceParticle(spawnPos.X, spawnPos.Y + 48 - Utility.Randomize(96), self.Layer);
                    if(OpC.HasValue)
                    {
                        ChopperBack curChopper = OpC.Value.MustGetAnimator<ChopperBack>();
                        Vector2 pPoint = new Vector2(checkRect.Center.X, checkRect.Y);
                        curChopper.SetPivotPoint(pPoint);
                        // choppersToSpawn still equals maxChoppers only for the first chopper of a
                        // wave.
                        if (choppersToSpawn == maxChoppers) curChopper.SetDominant();

                    }

                    // Decremented even when the pool was empty, so a wave always lasts maxChoppers
                    // intervals.
                    choppersToSpawn--;
                    if (choppersToSpawn <= 0)
                    {
                        // Waits 10 * 60 = 600 frames, counted only while triggered, before another
                        // wave can start.
                        spawnDelay = 10 * 60;
                    }
                }
            }


            base.Update(parent);
        }

    }
}
