/*
 * Stages a mountain breaking apart: the mountain sprite sinks a little more each frame, and
 * scripted calls move it through phases. StartSpawningParticles starts a stream of rising rubble
 * from a pooled set of debris. StartSheen fades in a glimmer with drifting white pixels, and
 * StartExplode shows the sheen that LoadAdditionalContent looked up. Break swaps the mountain for
 * separate top, bottom, background and foreground pieces that the constructor built hidden.
 * MountainSheen supplies the glimmer fade and MountainSheenParticle the short-lived rising pixels.
 */
namespace Owlboy.GameMovements.EnemyMovements
{
    using System.Collections.Generic;
    using Owlboy.GameMovements.EnvironmentMovements;
    using Owlboy.GameMovements.Movements;
    using Owlboy.ScreenManagement;
    using Owlboy.ScreenManagement.Animators;

    using GamedevUtility;

    using Microsoft.Xna.Framework;

    public class BreakingMountain : SpriteAnimator
    {
        private readonly Pool<AutoParticle> debris;
        private readonly AutoBaseParticle top;
        private readonly AutoBaseParticle bot;
        private readonly TextureSprite back;
        private readonly TextureSprite fore;

        private int spawnDelay;
        private float delayPerStep;
        private Vector2 pos;
        private float ySpeed;
        private float accel = 0.0001f;
        private float maxSpeed = 0.1f;
        private MountainSheen sheenMove;
        private AdventDestructionSheen adventSheenMove;
        private Vector2 sheenRelPos;

        public bool Broken;
        public BreakingMountain(Level level, TextureSprite self, Arguments args)
            : base(level, self)
        {
            // Sorting the layer lets the zOrder values given to the debris and to the background
            // and foreground pieces decide draw order.
            self.Layer.sortList = true;

            // These replace the field defaults. ySpeed climbs by accel each frame until it reaches
            // maxSpeed, so 0.0001 and 0.1 would take 1000 frames.
            accel = Parse.AsFloat(args[0]);
            maxSpeed = Parse.AsFloat(args[1]);

            //init debris
            debris = Pool.CreateAnims<AutoParticle>(level, 300, Sprites.GreyRubble);
            foreach (var chunk in debris)
            {
                chunk.friction = 0.95f;
                chunk.rotation = (float)Rad.Between(-0.02f, 0.02f);
                chunk.self.zOrder = Utility.Randomize(100000);
                // The random zOrder also sets apparent depth: chunks drawn further forward get a
                // whiter tint, a larger scale and a stronger upward pull. For example, zOrder
                // 60000 gives ratio 0.3, scale 0.55 and accel -0.024.
                float ratio = chunk.self.zOrder / 100000f;

                ratio *= 0.5f;

                chunk.self.Tint = Tween.ByFunction(Color.DarkBlue, Color.White, ratio, Tween.LinearTween);
                chunk.accel = new Vector2(0, -0.08f * ratio);
                chunk.self.SetScale(0.1f + (ratio * 1.5f));
                chunk.self.UpdateOffscreen = true;
            }

            // The broken pieces are created now but kept at alpha 0, with top and bot inactive,
            // until Break shows and releases them.
            var bottom = TextureSprite.CreateSprite(level, "Levels\\Mesos\\_Destruction\\mountainBottom", 722, 269, self.X, self.Y, self.Layer);
            var takeOff = TextureSprite.CreateSprite(level, "Levels\\Mesos\\_Destruction\\mountainTop_198x168", 198, 168, this.self.X, self.Y, self.Layer);

            fore = TextureSprite.CreateSprite(level, "Levels\\Mesos\\_Destruction\\mountainChunk_60x64", 60, 64,
                                              this.self.X + 250 + 90, self.Y + 30 - 64 + 163 + 80, self.Layer);
            fore.Alpha = 0;
            fore.UpdateOffscreen = true;
            fore.AddAnimator(new SimpleParticle(level, fore));

            back = TextureSprite.CreateSprite(level, "Levels\\Mesos\\_Destruction\\mountainBackground_96x66", 96, 66,
                                              this.self.X, this.self.Y, this.self.Layer);
            back.Alpha = 0;

            // back copies the position and angle of the takeOff piece, so the background fragment
            // follows the top piece once it moves.
            var followMove = new FollowTarget(level, back, takeOff, 0, 0);
            followMove.FollowAngle = true;
            back.AddAnimator(followMove);

            // The two adjustments add up to +74, -10 on the top piece before its particle is
            // built; Break later sets its position outright.
            takeOff.X -= 25;
            takeOff.Y -= 60;

            takeOff.X += 99;
            takeOff.Y += 50;
            top = new AutoBaseParticle(level, takeOff, new Vector2(0, -0.002f), 0.95f, 0, 1);
             

            bot = new AutoBaseParticle(level, bottom, Vector2.Zero, 0, 0, 1);
            bottom.origin = Vector2.Zero;

            // Places the pivot of the top piece 99 pixels in (half its 198 width) and 50 down, so
            // the tilt Break gives it turns about that point.
            takeOff.origin = new Vector2(99, 50);


            top.active = false;
            bot.active = false;

            takeOff.AddAnimator(top);
            bottom.AddAnimator(bot);

            takeOff.Alpha = 0;
            bottom.Alpha = 0;

            pos = self.Pos;
            ySpeed = 0;

            var sheenSprite = TextureSprite.CreateSprite(level, "levels\\mesos\\_destruction\\mountainSheen_192x218", 192, 218,
                                                         self.X + 245, self.Y - 54 - 133, self.Layer);
            sheenMove = new MountainSheen(level, sheenSprite);
            sheenSprite.AddAnimator(sheenMove);

            // Registering in the NPC list lets other code look the mountain up there.
            level.AddToNpcList(self);
        }

        public override void LoadAdditionalContent()
        {
            // Requires an NPC entry named MountainSheen that carries an AdventDestructionSheen
            // animator. StartExplode uses this reference, so it works only after content loading.
            this.adventSheenMove = level.npcList["MountainSheen"].MustGetAnimator<AdventDestructionSheen>();
            base.LoadAdditionalContent();
        }

        public void StartSpawningParticles()
        {
            // A spawnDelay of 1 makes the first piece appear on the next Update; delayPerStep sets
            // the gaps after that.
            delayPerStep = 12;
            spawnDelay = 1;
        }

        public void StartSheen()
        {
            sheenMove.Appear();

            // Two bands of white pixels rise over the sheen area, 10 in a narrower band and 20 in
            // a wider one. A zOrder of int.MaxValue draws them over the other sprites on the
            // sorted layer.
            for(int i = 0; i < 10; i++)
            {
                var x = self.X + 250 + Utility.Randomize(50);
                var y = self.Y + 120 + Utility.Randomize(32);
                var particle = TextureSprite.CreateSprite(level, "whitePixel", 1, 1, x, y, self.Layer);
                particle.AddAnimator(new MountainSheenParticle(level, particle));
                particle.zOrder = int.MaxValue;
            }

            for (int i = 0; i < 20; i++)
            {
                var x = self.X + 350 + Utility.Randomize(100);
                var y = self.Y + 90 + Utility.Randomize(32);
                var particle = TextureSprite.CreateSprite(level, "whitePixel", 1, 1, x, y, self.Layer);
                particle.AddAnimator(new MountainSheenParticle(level, particle));
                particle.zOrder = int.MaxValue;
            }
        }

        public void StartExplode()
        {
            adventSheenMove.Show();
        }

        public void Break()
        {
            this.Broken = true;
            level.MainGameFrame.SetScreenFlashEffect(Color.White, 1, 0.005f);

            // The background piece goes behind the rest of the sorted layer (-1000) and the
            // foreground chunk in front of it (1000). The whole mountain sprite is hidden and the
            // pieces take its place.
            back.Layer.sortList = true;
            back.zOrder = -1000;
            back.origin = top.self.origin + new Vector2(-92, -84);
            back.Alpha = 1;
            fore.Alpha = 1;
            fore.zOrder = 1_000;
            fore.MustGetAnimator<SimpleParticle>().SetVelocity(0.2f, (float)Rad.FromDeg(-90f));
            self.Alpha = 0;
            top.self.X = self.X + 332;
            top.self.Y = self.Y + 170 - 64 - 153;
            top.self.angle = 0;

            top.self.Alpha = 1;

            // The top piece is placed, tilted by 2 degrees, and given a tiny velocity at 225
            // degrees. SetPos hands the particle the sprite's current position, so its motion
            // starts from there.
            top.self.angle = -Geometry.Rad(2);
            top.active = true;
            top.Velocity = Geometry.ToVector(0.0001f, Geometry.Rad(225));
            top.SetPos(top.self.Pos);

            bot.self.Alpha = 1;

            // The glimmer sprite is removed at the break, and 30 more white pixels rise from 500
            // pixels below the mountain's position.
            sheenMove.self.destroy();

            for (int i = 0; i < 30; i++)
            {
                var x = self.X + 200 + Utility.Randomize(100);
                var y = self.Y + 500;
                var particle = TextureSprite.CreateSprite(level, "whitePixel", 1, 1, x, y, self.Layer);
                particle.AddAnimator(new MountainSheenParticle(level, particle));
            }
        }
        public override void Update(Sprite parent)
        {
            base.Update(parent);


            // The mountain sinks at a rate that accelerates up to maxSpeed. bot is pinned to it,
            // so the bottom piece keeps sinking after the break.
            ySpeed = Utility.StepTowards(ySpeed, accel, maxSpeed);
            pos.Y += ySpeed;
            self.PreciseY = pos.Y;
            bot.self.SetPosition(self.Pos);

            if (delayPerStep > 0)
            {
                spawnDelay--;
                if (spawnDelay <= 0)
                {
                    delayPerStep -= 0.25f;
                    // Utility.Min sets a floor of 3, so the interval shrinks by 0.25 a spawn and then
                    // stays 3.
                    delayPerStep = Utility.Min(delayPerStep, 3);
                    // The cast drops the fraction of the interval, so an interval of 5.75 waits 5
                    // frames.
                    spawnDelay = (int)delayPerStep;

                    // Each piece starts at a random X across the visible camera width for this
                    // layer's scrolling, at the bottom edge of the mountain's drawn rectangle. Its
                    // upward accel then carries it up.
                    var pos = Vector2.Zero;
                    var left = level.cam.Left(self.Layer.scrollingCoeff.X);
                    var width = level.cam.getRealScreenWidth();
                    pos.X = left + Utility.Randomize(width);

                    var destR = self.RealDestRect;
                    pos.Y = destR.Bottom;
                    debris.PlaceParticle(pos, self.Layer);
                }
            }

            // The local top here is the camera's top edge and hides the top field. Debris whose
            // drawn rectangle has risen above that edge is collected first and destroyed only
            // after the loop over ActiveParticles ends.
            var killList = new List<AutoParticle>();
            var top = level.cam.Top(self.Layer.scrollingCoeff.Y);
            foreach (var part in debris.ActiveParticles)
            {
                if(part.self.RealDestRect.Y < top)
                    killList.Add(part);
            }

            // The glimmer sprite is re-pinned each frame so it sinks with the mountain.
            sheenMove.self.SetPosition(self.X + 245, self.Y - 54);

            foreach (var item in killList)
                item.self.destroy();
        }
    }

    /// <summary>
    /// Keeps its sprite invisible until Appear. After that, appearFactor rises by 0.0075 a frame
    /// and reaches 1 after about 134 frames on an ease-in curve. That value is multiplied by a
    /// second tween driven by glimmerFactor, which grows by 0.5 a frame with no limit.
    /// </summary>
    public class MountainSheen : SpriteAnimator
    {
        private bool isAppear;
        private float appearFactor;
        private float glimmerFactor;

        public MountainSheen(Level level, TextureSprite self) : base(level, self)
        {
            self.Alpha = 0;
        }

        public override void Update(Sprite parent)
        {
            if(isAppear)
            {
                appearFactor = Utility.StepTowards(appearFactor, 0.0075f, 1);
                glimmerFactor += 0.5f;
                var appearRatio = Tween.ByFunction(0, 1, appearFactor, Tween.EaseInSine);
                self.Alpha = appearRatio * Tween.ByFunction(0, 1, glimmerFactor, Tween.EaseInOutSine);
            }

            base.Update(parent);
        }

        public void Appear()
        {
            isAppear = true;
        }
    }

    /// <summary>
    /// A pixel that drifts upward at 0.25 plus a random amount, with faint random alpha. It waits
    /// 60 frames plus a random number, then loses 0.005 alpha a frame. Starting at 0.15 alpha, for
    /// example, it fades out and is destroyed after 30 frames of fading.
    /// </summary>
    public class MountainSheenParticle : VelocityMovement
    {
        int fadeDelay;
        public MountainSheenParticle(Level level, TextureSprite self) : base(level, self, 0, 0)
        {
            this.velocity = new Vector2(0, -(0.25f + Utility.Randomize(0.25f)));
            this.friction = new Vector2(0, 0.01f);
            self.Alpha = 0.1f + Utility.Randomize(0.1f);
            fadeDelay = 60 + Utility.Randomize(60);
        }

        public override void Update(Sprite parent)
        {
            fadeDelay--;
            if(fadeDelay <= 0)
            {
                self.Alpha -= 0.005f;
                if (self.Alpha <= 0)
                    self.destroy();
            }
            base.Update(parent);
        }
    }
}
