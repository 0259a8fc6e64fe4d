/*
 * Runs the breakable overlay of a large ship sprite, held in self. The constructor builds five
 * railings, a hole opening and an open mouth as separate sprites that copy the ship's shader, and
 * Update puts them back on the ship's position and angle every frame. ExplodeMouth switches the
 * mouth to its open frame and fires one burst of fire, wood debris, smoke and a white screen
 * flash. It also starts a smoke trickle that Update advances each frame, along with a fire-spread
 * countdown and a delayed last smoke puff. The emitters place their particles several hundred
 * pixels to one side of the ship, mirrored when the ship is flipped.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class DreadnoughtDestructionManager : SpriteAnimator
    {
        /// <summary>
        /// Child sprites created once in the constructor; the mouth and hole each come as a back
        /// and a front copy of the same strip.
        /// </summary>
        TextureSprite railing1, railing2, railing3, railing4, railing5, holeFront, holeBack,
        mouthBack, mouthFront;
        /// <summary>
        /// fireDelay counts frames until the next fire spread; the countdown in Update only runs
        /// while fires is positive, and fires is reset to 0 once it reaches 5.
        /// </summary>
        int fireDelay, fires;
        /// <summary>
        /// Frames left in the smoke trickle; ExplodeMouth sets it large so the trickle is ended by
        /// the spawn-rate check in Update rather than by running out.
        /// </summary>
        int smokeTime;
        /// <summary>
        /// Divisor for the smoke trickle; a particle spawns when smokeTime is a multiple of its
        /// floor, so the spawns thin out as it grows.
        /// </summary>
        float smokeSpawnRate;
        /// <summary>
        /// Frames until the final 20-particle smoke puff; 0 means none is pending.
        /// </summary>
        int puffDelay;

        /// <summary>
        /// The mouth counts as open when the front copy shows frame 2; setting false puts it back
        /// on frame 0.
        /// </summary>
        public bool MouthOpen
        {
            get { return mouthFront.Animator.CurrentFrame == 2; }
            set
            {
                if (value)
                {
                    mouthFront.Animator.CurrentFrame = 2;
                }
                else
                {
                    mouthFront.Animator.CurrentFrame = 0;
                }
            }
        }

        /// <summary>
        /// Builds every overlay sprite at the ship's position and relies on each sprite's origin to
        /// offset it onto the right spot of the hull.
        /// </summary>
        public DreadnoughtDestructionManager(Level level, TextureSprite self) : base(level, self)
        {
            //railings
            railing1 = CreateRailing(level, self, "Levels\\DungeonPirate\\Dreadnought\\", 132, 120, -510, 243);
            railing2 = CreateRailing(level, self, "Levels\\DungeonPirate\\Dreadnought\\", 71, 101, -439, 224);
            railing3 = CreateRailing(level, self, "Levels\\DungeonPirate\\Dreadnought\\", 76, 54, -213, 178);
            railing4 = CreateRailing(level, self, "Levels\\DungeonPirate\\Dreadnought\\", 77, 58, -289, 182, 0, 4);
            railing5 = CreateRailing(level, self, "Levels\\DungeonPirate\\Dreadnought\\", 79, 85, -361, 210, 1, -6);

            //holeopening
            holeBack = TextureSprite.CreateSprite(level, "Levels\\DungeonPirate\\Dreadnought\\dreadnoughtOpening_183x208_strip5", 183, 208, self.X, self.Y, level.layerDictionary["backLayer"], true);
            // Same strip as holeBack, but on the ship's own layer instead of backLayer, so the two
            // copies are drawn at different depths.
            holeFront = TextureSprite.CreateSprite(level, "Levels\\DungeonPirate\\Dreadnought\\dreadnoughtOpening_183x208_strip5", 183, 208, self.X, self.Y, self.Layer, true);
            holeFront.origin = holeBack.origin = new Vector2(-44, 214);

            //openMouth
            mouthBack = TextureSprite.CreateSprite(level, "Levels\\DungeonPirate\\Dreadnought\\openMouth_441x220_strip3", 441, 220, self.X, self.Y, level.layerDictionary["backLayer"], true);
            mouthFront = TextureSprite.CreateSprite(level, "Levels\\DungeonPirate\\Dreadnought\\openMouth_441x220_strip3", 441, 220, self.X, self.Y, self.Layer, true);
            // A negative origin draws the sprite that many pixels right of and below the ship's
            // position; the front and back copies share it so they stay lined up.
            mouthFront.origin = mouthBack.origin = new Vector2(-169, 141);

            mouthBack.CreateAnimations(level, 1, false);
            mouthBack.DefineAnimation(3, -1, 0, 0.12f);
            // The back copy of the mouth rests on frame 1 and the front on frame 0; opening the
            // mouth changes only the front copy, to frame 2.
            mouthBack.Animator.CurrentFrame = 1;

            mouthFront.CreateAnimations(level, 1, false);
            mouthFront.DefineAnimation(3, -1, 0, 0.12f);
            mouthFront.Animator.CurrentFrame = 0;

            holeBack.CreateAnimations(level, 1, false);
            holeBack.DefineAnimation(5, -1, 0, 0.12f);
            // The back hole copy is set to frame 3, while the front copy keeps its starting frame
            // until its destructible part changes it.
            holeBack.Animator.CurrentFrame = 3;

            holeFront.CreateAnimations(level, 1, false);
            holeFront.DefineAnimation(5, -1, 0, 0.12f);

            holeBack.AddAnimator(new FollowTarget(level, holeBack, self, 0, 0));
            holeFront.AddAnimator(new FollowTarget(level, holeFront, self, 0, 0));
            // Only the front hole copy is destructible, so it is the one Parts returns.
            holeFront.AddAnimator(new DestructibleDreadnoughtPart(level, holeFront, 2));

            // Every child takes the ship's shader so that any shader effect on the hull also shows
            // on its parts.
            railing1.TexRenderer.shader = railing2.TexRenderer.shader = railing3.TexRenderer.shader = railing4.TexRenderer.shader = railing5.TexRenderer.shader = mouthBack.TexRenderer.shader = mouthFront.TexRenderer.shader = holeFront.TexRenderer.shader = holeBack.TexRenderer.shader = self.TexRenderer.shader;
        }

        /// <summary>
        /// Builds a new list on each read, with six entries: the five railings in order, then the
        /// front hole. The mouth sprites are not included.
        /// </summary>
        public System.Collections.Generic.List<DestructibleDreadnoughtPart> Parts
        {
            get
            {
                System.Collections.Generic.List<DestructibleDreadnoughtPart> result = new System.Collections.Generic.List<DestructibleDreadnoughtPart>();
                result.Add(railing1.GetAnimator<DestructibleDreadnoughtPart>());
                result.Add(railing2.GetAnimator<DestructibleDreadnoughtPart>());
                result.Add(railing3.GetAnimator<DestructibleDreadnoughtPart>());
                result.Add(railing4.GetAnimator<DestructibleDreadnoughtPart>());
                result.Add(railing5.GetAnimator<DestructibleDreadnoughtPart>());
                result.Add(holeFront.GetAnimator<DestructibleDreadnoughtPart>());
                return result;
            }
        }
        /// <summary>
        /// One-time burst: open frame, one fire spread, 60 debris bits, 20 smoke particles, a full
        /// white flash, then the trickle settings Update reads.
        /// </summary>
        public void ExplodeMouth()
        {
            MouthOpen = true;
            CreateFireSpread(1);
            CreateWoodDebris(60);
            CreateSmokeParticle(20);
            level.MainGameFrame.SetScreenFlashEffect(Color.White, 1.0f, 0.02f);
            smokeTime = 3456789;
            smokeSpawnRate = 1f;
        }
        /// <summary>
        /// Each spread sits 500 pixels left of the ship, or right when flipped, plus a random
        /// jitter, and plays its 8-frame strip once. It also resets fireDelay, which keeps the
        /// chain in Update going.
        /// </summary>
        void CreateFireSpread(int count)
        {
            for (int i = 0; i < count; i++)
            {
                int targetX = self.IsFlipped ? 500 : -500;
                int targetY = 0;
                int x = self.X + 10 + targetX + Utility.Randomize(10);
                int y = self.Y + targetY + Utility.Randomize(10);
                TextureSprite dirt = TextureSprite.CreateSprite(level, "Effects\\fireSpread_56x114_strip8", 56, 114, x, y, self.Layer, true);
                dirt.IsFlipped = true;
                dirt.setOriginMiddle();
                dirt.SetOriginX(dirt.Width);
                // Rad(20) minus Rad(10) is a 10 degree base tilt, plus a random extra up to the
                // Rad(20) argument.
                float rotation = Geometry.Rad(20) - Geometry.Rad(10) + Utility.Randomize(Geometry.Rad(20));
                dirt.angle = rotation;
                dirt.AddAnimator(new LightweightAnimator(level, dirt, 8, 0.12f, true));
                fireDelay = 10 + Utility.Randomize(10);
            }
        }
        /// <summary>
        /// Spawns rotten-wood bits that fly out from beside the ship, fall, spin and are removed
        /// once offscreen.
        /// </summary>
        void CreateWoodDebris(int count)
        {
            for (int i = 0; i < count; i++)
            {
                TextureSprite bit = new TextureSprite(_spriteHandler, "Levels\\DungeonVellie\\sprRottenTreeParts_15x16_strip3", 15, 16);
                // Distance is 350 plus a random extra, on the left, or on the right when flipped.
                int targetX = self.IsFlipped ? 350 + Utility.Randomize(200) : -350 - Utility.Randomize(200);
                bit.X = self.X + 10 + targetX;
                bit.Y = self.Y - 40 + Utility.Randomize(60);
                // Picks one of the three 15-pixel frames in the strip by multiplying a random
                // index by the sprite width.
                bit.SetSourceRect(Utility.Randomize(3) * bit.Width, 0, 15, 16);
                bit.LoadTexture();
                bit.spriteID = GameInfo.UniqueSpriteId;
                bit.setOriginMiddle();
                bit.angle = Geometry.Rad(Utility.Randomize(360));
                bit.Alpha = 1f;
                bit.UpdateOffscreen = true;
                bit.zOrder = 5000;
                // Launch speed is 2 plus a random extra; the angle starts at minus 60 degrees plus
                // a random part, and positive gravity later pulls the bit down.
                Vector2 movement = Geometry.ToVector(2 + Utility.Randomize(2), -Geometry.Rad(60) + Utility.Randomize(Geometry.Rad(60)));
                ParticleMovement move = new ParticleMovement(level, bit);
                move.gravity = 0.09f;
                move.hspeed = movement.X;
                move.vspeed = movement.Y;
                move.rotateSpeed = 0.02f;
                bit.AddAnimator(move);
                bit.AddAnimator(new DeleteOffScreen(level, bit));
                // Comparing a random value with 0.5 sends each bit either to the ship's layer or
                // to backLayer, so the debris spreads across both depths.
                SpriteList layer = Utility.Randomize(1) > 0.5f ? self.Layer : level.layerDictionary["backLayer"];
                bit.AddToLayer(layer);
            }
        }
        /// <summary>
        /// Smoke starts white and eases its tint toward dark grey (60,60,60), plays 7 frames at a
        /// slightly random speed and is removed offscreen.
        /// </summary>
        void CreateSmokeParticle(int count)
        {
            for (int i = 0; i < count; i++)
            {
                TextureSprite smoke = new TextureSprite(_spriteHandler, "sprSmoke_37x25", 37, 25);
                int targetX = self.IsFlipped ? 350 : -350;
                smoke.X = self.X + 10 + targetX;
                smoke.Y = self.Y - 40;
                smoke.LoadTexture();
                smoke.spriteID = GameInfo.UniqueSpriteId;
                smoke.setOriginMiddle();
                smoke.AddAnimator(new TintEaser(level, smoke, Color.White, new Color(60, 60, 60), Tween.EaseInSine, 0.02f));
                smoke.Alpha = 1f;
                smoke.UpdateOffscreen = true;
                smoke.SetScale(1 + Utility.Randomize(1));
                smoke.AddAnimator(new LightweightAnimator(level, smoke, 7, 0.12f - Utility.Randomize(0.05f), false, true));
                smoke.AddAnimator(new DeleteOffScreen(level, smoke));
                // Launched fast at a shallow angle; the negative gravity makes it rise and
                // frictionX slows its sideways drift.
                Vector2 movement = Geometry.ToVector(4.5f + Utility.Randomize(0.5f), -Geometry.Rad(5) + Utility.Randomize(Geometry.Rad(25)));
                ParticleMovement move = new ParticleMovement(level, smoke);
                move.gravity = -0.02f;
                move.frictionX = 0.02f;
                move.hspeed = movement.X;
                move.vspeed = movement.Y;
                smoke.AddAnimator(move);
                smoke.AddToLayer(level);
            }
        }
        /// <summary>
        /// Fireballs launch over a wider angle than debris, minus 60 degrees plus up to 120, fall
        /// under gravity and fade out at a random rate.
        /// </summary>
        void CreateFireball(int count)
        {
            for (int i = 0; i < count; i++)
            {
                TextureSprite fireball = new TextureSprite(_spriteHandler, "Levels\\Dungeon2\\sprGuardianFireball_26x28_strip5", 26, 28);
                int targetX = self.IsFlipped ? 430 - Utility.Randomize(30) : -430 + Utility.Randomize(30);
                fireball.X = self.X + 10 + targetX;
                fireball.Y = self.Y - 40;
                fireball.LoadTexture();
                fireball.spriteID = GameInfo.UniqueSpriteId;
                fireball.setOriginMiddle();
                fireball.Alpha = 1f;
                fireball.UpdateOffscreen = true;
                fireball.zOrder = 5000;
                FadeOutAndDestroy fade = new FadeOutAndDestroy(level.sprites, 0.02f + Utility.Randomize(0.02f), fireball);
                fireball.AddAnimator(fade);
                Vector2 movement = Geometry.ToVector(2 + Utility.Randomize(2), -Geometry.Rad(60) + Utility.Randomize(Geometry.Rad(120)));
                ParticleMovement move = new ParticleMovement(level, fireball);
                move.gravity = 0.06f;
                move.hspeed = movement.X;
                move.vspeed = movement.Y;
                move.rotateSpeed = 0.02f;
                fireball.AddAnimator(move);
                fireball.AddToLayer(level);
            }
        }
        /// <summary>
        /// base.Update runs first; the rest is skipped while the animator is inactive.
        /// </summary>
        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active)
                return;
            railing1.angle = self.angle;
            railing2.angle = self.angle;
            railing3.angle = self.angle;
            railing4.angle = self.angle;
            railing5.angle = self.angle;
            // When the delay hits 0, another spread spawns while fires is below 5, and that spawn
            // resets fireDelay; otherwise fires drops to 0 and the chain stops.
            if (fires > 0 && fireDelay > 0)
            {
                fireDelay--;
                if (fireDelay == 0)
                {
                    if (fires < 5)
                    {
                        CreateFireSpread(1);
                    }
                    else
                    {
                        fires = 0;
                    }
                }
            }

            if (smokeTime > 0)
            {
                smokeTime--;
                // Worked example: at a rate of 1 the floor is 1 and smoke spawns every frame. Each
                // spawn multiplies the rate by 61/60, so after about 42 spawns the floor is 2 and
                // only even smokeTime values spawn.
                if (smokeTime % Utility.Floor(smokeSpawnRate) == 0)
                {
                    CreateSmokeParticle(1);
                    smokeSpawnRate += smokeSpawnRate / 60f;
                    // After about 98 spawns the rate passes 5. The trickle stops there, and the
                    // final puff is scheduled 180 frames later.
                    if (smokeSpawnRate > 5)
                    {
                        puffDelay = 180;
                        smokeTime = 0;
                    }
                }
            }

            if (puffDelay > 0)
            {
                puffDelay--;
                if (puffDelay == 0)
                    CreateSmokeParticle(20);
            }

            // Copies the ship's angle and position to every child each frame; the offsets come
            // from their origins, not from these coordinates.
            railing1.angle = railing2.angle = railing3.angle = railing4.angle = railing5.angle = mouthBack.angle = mouthFront.angle = holeFront.angle = holeBack.angle = self.angle;
            railing1.X = railing2.X = railing3.X = railing4.X = railing5.X = mouthBack.X = mouthFront.X = holeFront.X = holeBack.X = self.X;
            railing1.Y = railing2.Y = railing3.Y = railing4.Y = railing5.Y = mouthBack.Y = mouthFront.Y = holeFront.Y = holeBack.Y = self.Y;
        }

        /// <summary>
        /// Loads the two-frame strip named from the size, for example 132 and 120 give
        /// "railing_132x120_strip2". It makes the railing destructible and has it follow the ship.
        /// </summary>
        static TextureSprite CreateRailing(Level level, TextureSprite self, string path,
            int width, int height, int originX, int originY, int widthDiff = 0, int heightDiff = 0)
        {
            TextureSprite railing = TextureSprite.CreateSprite(level, path + "railing_" + width + "x" + height + "_strip2", width, height, self.X, self.Y, self.Layer, true);
            railing.origin = new Vector2(originX, originY);
            railing.CreateAnimations(level, 1, false);
            railing.DefineAnimation(2, -1, 0, 0.12f);
            railing.AddAnimator(new DestructibleDreadnoughtPart(level, railing, 1));
            railing.AddAnimator(new FollowTarget(level, railing, self, 0, 0));
            return railing;
        }
    }
}
