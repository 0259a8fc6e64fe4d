/*
 * Drives a scripted scene: once Grab is called, this sprite runs right, seizes the hero, leaps and
 * breaks through a window into a shower of glass shards. Update moves a private position three
 * pixels per frame and keys everything off its X value. Near jumpX it pins the hero beside itself
 * and pauses for thirty frames while shaking. Past jumpX it follows a gravity arc. Past glassX it
 * spawns the shards, hides both sprites and flashes the screen. LoadAdditionalContent must run
 * before the shards spawn, because it supplies the window rectangle they scatter over.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class GeddySavingOtus : SpriteAnimator
    {
        private static readonly SpriteCreateInfo particle1 = new SpriteCreateInfo("Effects\\sprParticle1_2x2_strip13", 2, 2);
        private static readonly SpriteCreateInfo particle2 = new SpriteCreateInfo("Effects\\sprParticle2_2x2_strip33", 2, 2);
        private static readonly SpriteCreateInfo particle3 = new SpriteCreateInfo("Effects\\sprParticle4_2x2_strip10", 2, 2);
        /// <summary>
        /// Sprite strips handed to the shard pool, which the constructor sizes to NumShards
        /// entries.
        /// </summary>
        private readonly SpriteCreateInfo[] particles = { particle1, particle2, particle3 };
        private const int NumShards = 30;
        
        private readonly ShakerMovement shake;
        private readonly Pool<WindowShard> windowShards;
        private readonly SpriteList aboveLayer;
        
        private readonly float jumpX;
        private readonly float glassX;
        private Rectangle windowArea;

        private Vector2 pos;
        private float velY;
        /// <summary>
        /// Frames left to hold still. It starts at 0, so the first active Update drops it to -1 and
        /// carries on; it only pauses the scene after the grab sets it to 30.
        /// </summary>
        private int delay;
       

        public GeddySavingOtus(Level level, TextureSprite self) 
            : base(level, self)
        {
            windowShards = Pool.CreateAnims<WindowShard>(level, NumShards, particles);
            aboveLayer = level.layerDictionary["topMostLayer"];
            
            jumpX = 587;
            glassX = 642;
            // Stays idle until Grab; Update returns at once while inactive.
            active = false;
            shake = new ShakerMovement(level, self);
            self.AddAnimator(shake);
        }

        public override void LoadAdditionalContent()
        {
            windowArea = level.storedSprites["WindowArea"].definedRectangles[0];
        }

        public void Grab()
        {
            active = true;
            // Motion accumulates in this float vector and is written to the sprite each frame, so
            // the starting point must be captured here.
            pos = self.Pos;
        }
        
        public override void Update(Sprite parent)
        {
            if (!active)
            {
                return;
            }

            delay--;
            if (delay >= 0)
            {
                return;
            }
            shake.active = false;
            pos.X += 3;
            
            MechanicMovement movAnim = self.GetAnimator<MechanicMovement>();
            // velY stays 0 until the leap, so the walking animation is only forced before the
            // jump.
            if (velY == 0 && movAnim != null)
            {
                movAnim.PlayWalkingAnimation();
                movAnim.running = true;
            }

            // From X > 547 on, the hero is pinned every frame. The inner test fires once: X rises
            // by 3, so if it starts left of 547, the first frame past 547 lands in (547, 550],
            // inside the window below 552. From then on the hero is already in hurtStand, so later
            // frames skip the test.
            if (pos.X > jumpX - 40)
            {
                TextureSprite hero = level.hero;
                TextureSpriteAnimator heroAnim = level.heroMove.Animator;
                if (pos.X < jumpX - 35 && heroAnim.AnimationPlaying != "hurtStand")
                {
                    // Holds the run for thirty frames while the sprite shakes (NumShards doubles
                    // as the frame count). Gravity is cut for both sprites, so the script alone
                    // sets their height.
                    delay = NumShards;
                    shake.SetShakeAmount(3, 3, true);
                    Gravity gr = self.MustGetAnimator<Gravity>();
                    gr.active = false;
                    gr.IgnoreCollisions = true;
                    level.heroMove.gravity.active = false;
                    movAnim?.RestoreAnimation();
                }
                heroAnim.PlayAnimation("hurtStand");
                heroAnim.CurrentFrame = 0;
                heroAnim.active = false;
                // Re-pinning the hero 20 pixels to the right and one step lower in zOrder every
                // frame makes it follow the leap.
                hero.SetPosition(self.Pos + new Vector2(20, 0));
                hero.zOrder = self.zOrder-1;
            }
            
            if (pos.X > jumpX) {
                // The first frame past jumpX launches at -6, then 0.16 is added per frame. The
                // glass, 55 pixels further, comes about 18 frames later, well before velY returns
                // to 0 at about 37 frames.
                if (velY == 0) {
                    self.Animator.PlayAnimation("fall");
                    velY = -6;
                }

                velY += 0.16f;
                pos.Y += velY;
            }
  
            self.SetPosition(pos);
            
            // Runs once: active is cleared below, so Update returns early from then on.
            if (pos.X > glassX)
            {
                // One counter runs through both loops: indices 0–14 go to this sprite's layer and
                // 15–29 to the layer stored as topMostLayer.
                int i = 0;
                for (; i < 15; i++)
                {
                    SpawnShardAt(self.Layer, i);
                }
                for (; i < NumShards; i++)
                {
                    SpawnShardAt(aboveLayer, i);
                }
                
                active = false;
                self.Alpha = 0;
                
                level.hero.Alpha = 0;
                level.hero.Visible = false;
                level.heroMove.active = false;
                // Fixes the camera target at its current coordinates so it no longer tracks the
                // hidden hero.
                level.cam.setTarget(level.cam.x, level.cam.y);
                
                level.MainGameFrame.SetScreenFlashEffect(Color.White, 1, 0.02f);
            }
        }
        
        private void SpawnShardAt(SpriteList layer, int spawnIndex)
        {
            Vector2 pos = Utility.RandomPos(windowArea);

            Option<WindowShard> optionalWindow = windowShards.PlaceParticle(pos, layer);
            // PlaceParticle may return an empty option; that shard is then skipped.
            if (optionalWindow.HasValue)
            {
                WindowShard window = optionalWindow.Value;
            
                int xVel = -Utility.Randomize(3) - 1;
                float yVel = -Utility.Randomize(2) + 0.5f;
                window.Velocity = new Vector2(xVel, yVel);

                // Earlier shards sit higher. Index 0 gives z = 10, index 15 gives 5, and index 29
                // gives 0.33, which truncates to 0; offsetY is the negation.
                float z = (NumShards - spawnIndex) * 1f / NumShards * 10;
                window.self.offsetY = -(int)z;
            }
        }
    }
}
