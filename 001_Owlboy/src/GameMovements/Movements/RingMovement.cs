/*
 * Runs one collectible ring. Each frame it checks whether the hero, a carried sprite, the gunner,
 * gunner-list sprites or (in GDC mode) the Mechanic touch the ring's two edge points or its axis.
 * When one does, it plays a shrinking, colour-shifting finish, bursts particles, awards a copper
 * coin and records the ring, so a recorded ring is destroyed when it is constructed again. The
 * ring is drawn in two parts: the ring sprite, held at the lowest z-order, and an overlay sent to
 * the front that copies its frame, scale, tint, position and removal through this watcher. The
 * static CurrentSet and CurrentIndex are shared by every ring, and one timer drives whichever of
 * the selected, unselected or finished sequences is running.
 */
using System;
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.ScreenManagement.SpriteClasses;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.Movements
{
    public class RingMovement  : SpriteAnimator, ICoinSpawner, ISpriteWatcher
    {
        /// <summary>
        /// Coin values as CoinMaker counts them: copper is worth 1.
        /// </summary>
        static class CoinType
        {
            public const int Copper = 1;
        }

        /// <summary>
        /// Static, so every ring reads and writes the same CurrentSet and CurrentIndex; a
        /// collection stores this ring's setIndex into CurrentIndex, and -100 is the starting
        /// value.
        /// </summary>
        public static string CurrentSet = "";
        public static int CurrentIndex = -100;
        /// <summary>
        /// The ring's own animator: its CurrentAnimation picks the balloon layout, and its
        /// CurrentFrame is copied to the overlay at the end of every Update.
        /// </summary>
        readonly TextureSpriteAnimator anims;
        readonly TextureSpriteAnimator aboveAnims;
        /// <summary>
        /// Front overlay sprite whose texture is the ring's texture name plus "_a"; it shares the
        /// ring's shader, so solid-colour flashes tint both halves.
        /// </summary>
        readonly TextureSprite aboveRing;
        /// <summary>
        /// Every ring sprite keyed by name, so rings can be searched for by their Selected state
        /// and set.
        /// </summary>
        readonly SortedList<string, Sprite> ringList;
        readonly FullColorShader shader;
        readonly BulletParticles ringParticles;
        /// <summary>
        /// Ring rotation in radians, used to rotate the edge points, the balloon points, the axis
        /// scan and the burst particles.
        /// </summary>
        float angle;
        /// <summary>
        /// Two 4x4 rectangles stored as offsets from the ring's position, not as world coordinates;
        /// Update adds parent.X and parent.Y before testing them.
        /// </summary>
        readonly Rectangle[] collisionRects;
        Rectangle checkRect;
        int setIndex;
        public string setName;
        public Vector2 balloonPositionLeft;
        public Vector2 balloonPositionRight;
        public bool balloonLeftToFront;
        public bool balloonRightToFront;
        public bool Selected;
        /// <summary>
        /// One frame counter reused by the selected, unselected and finished sequences; each
        /// sequence zeroes it whenever it advances a step.
        /// </summary>
        int timer;
        int selectedStep;
        int finishedStep;
        int unselectedStep;
        /// <summary>
        /// Scale the ring eases toward by 0.01 per frame at the end of Update.
        /// </summary>
        float currentScale;
        /// <summary>
        /// 0 while the ring can still be touched; a touch sets it to 1, after which Update runs
        /// only the finished sequence.
        /// </summary>
        public int Finished;
        public int Countdown;
        Floaty floaty;

        /// <summary>
        /// Returns the offset array itself, so callers must add the ring's position to get world
        /// rectangles.
        /// </summary>
        public Rectangle[] GetCollisionRects() => collisionRects;
        
        public RingMovement(Level level, Sprite hero, TextureSpriteAnimator anims, float angle, TextureSprite thisRing, SpriteList currentLayer, SortedList<string, Sprite> ringList, BulletParticles ringParticles) : base(level, thisRing)
        {
            // A ring whose sprite ID plus level name is already in the player's currentRings was
            // collected earlier. Its sprite is destroyed and the constructor returns before the
            // shader, the overlay or any field is set up.
            foreach (string t in level.CurrentPlayerInfo.currentRings)
            {
                if (t == thisRing.spriteID + GameInfo.levelName)
                {
                    thisRing.destroy();
                    return;
                }
            }
            this.ringParticles = ringParticles;
            this.anims = anims;
            this.angle = angle;
            Finished = 0;
            Selected = false;
            this.ringList = ringList;
            timer = 0;
            finishedStep = 0;
            selectedStep = 0;
            unselectedStep = 0;
            // Created inactive; the unselected and finished sequences switch it on to paint the
            // ring in one solid colour.
            shader = new FullColorShader(_spriteHandler, "solidColor", Color.White) {Active = false};
            TextureSpriteRenderer shaderRenderer = thisRing.TexRenderer;
            shaderRenderer.shader = shader;
            // The overlay matches the ring's size, flip, angle and position and takes its origin
            // from the middle, so it lies exactly over the ring.
            aboveRing = new TextureSprite(_spriteHandler, 
                shaderRenderer.textureName[0] + "_a",
                thisRing.DestinationRect.Width, 
                thisRing.DestinationRect.Height)
                {
                    SpriteRenderer = { shader = shader }
                };
            aboveRing.setOriginMiddle();
            aboveRing.flipped = thisRing.flipped;
            aboveRing.angle = thisRing.angle;
            aboveRing.X = thisRing.X;
            aboveRing.Y = thisRing.Y;
            _spriteHandler.AddCustomTexture("Levels\\Rings\\particle");
            // The overlay animator is inactive and set to the ring's current animation; its frame
            // is never advanced on its own and only follows anims.CurrentFrame each Update.
            aboveAnims = new TextureSpriteAnimator(_spriteHandler, 3);
            aboveAnims.setAnimationDetails(0, 2, -1, 0, 0.15f, -1);
            aboveAnims.setAnimationDetails(1, 2, -1, 0, 0.15f, -1);
            aboveAnims.setAnimationDetails(2, 2, -1, 0, 0.15f, -1);
            aboveAnims.active = false;
            aboveAnims.setAnimation(anims.CurrentAnimation, false, 0);
            aboveRing.AddAnimator(aboveAnims);
            aboveRing.SendToFront = true;
            // Registering as a watcher makes RegisterMovement and DeleteSprite tie the overlay's
            // position and lifetime to the ring.
            thisRing.AddWatcher(this);
            currentLayer.AddSprite(aboveRing);
            active = true;
            collisionRects = new Rectangle[2];
            Vector2[] bottomCollisions = new Vector2[2];
            bottomCollisions[0].X = 46;
            bottomCollisions[0].Y = 0;
            bottomCollisions[1].X = -46;
            bottomCollisions[1].Y = 0;
            // Rotates the edge points (46, 0) and (-46, 0) by angle. For angle = π/2 the point
            // (46, 0) becomes (0, 46), so its rectangle is (-2, 44, 4, 4).
            for (int i = 0; i < bottomCollisions.Length; i++)
            {
                Vector2 vector = new Vector2(0, 0);
                vector.X += (float)Math.Cos(angle) * bottomCollisions[i].X - (float)Math.Sin(angle) * 0;
                vector.Y += (float)Math.Sin(angle) * bottomCollisions[i].X + (float)Math.Cos(angle) * 0;
                collisionRects[i] = new Rectangle((int)vector.X - 2, (int)vector.Y - 2, 4, 4);
            }
            checkRect = new Rectangle(thisRing.X - 8, thisRing.Y - 8, 16, 16);
            // Balloon points lie on an ellipse 46 wide and 15 high around the ring; the animation
            // chooses the angle on that ellipse for each balloon.
            float[] balloonAngles = new float[2];
            switch (anims.CurrentAnimation)
            {
                case 0:
                    balloonAngles[0] = MathHelper.Pi / 16;
                    balloonLeftToFront = true;
                    balloonRightToFront = true;
                    balloonAngles[1] = -MathHelper.Pi / 16;
                    break;
                // Animation 1 leaves balloonAngles[1] at 0, so at angle 0 the left balloon lands
                // at (-46, 0) and the right balloon at (46, 0).
                case 1:
                    balloonAngles[0] = MathHelper.Pi;
                    balloonLeftToFront = true;
                    balloonRightToFront = true;
                    break;
                // Animation 2 depends on flipping: unflipped uses π and π/4, while flipped uses
                // 3π/4 and 0 and swaps the two front flags.
                case 2:
                    if (thisRing.flipped == SpriteEffects.None)
                    {
                        balloonAngles[0]   = MathHelper.Pi;
                        balloonAngles[1]   = MathHelper.PiOver4;
                        balloonLeftToFront = true;
                        balloonRightToFront = false;
                    }
                    else
                    {
                        balloonAngles[1] = 0;
                        balloonAngles[0] = MathHelper.Pi * 0.75f;
                        balloonRightToFront = true;
                        balloonLeftToFront = false;
                    }
                    break;
            }
            Vector2[] balloonCollisions = new Vector2[2];
            for (int i = 0; i < balloonCollisions.Length; i++)
            {
                Vector2 vector = Vector2.Zero;
                float x = (float)Math.Cos(balloonAngles[i]) * 46;
                float y = (float)Math.Sin(balloonAngles[i]) * 15;
                // Rotates the ellipse point by the ring's angle and truncates each coordinate to a
                // whole pixel.
                vector.X = (int)((float)Math.Cos(angle) * x - (float)Math.Sin(angle) * y);
                vector.Y = (int)((float)Math.Sin(angle) * x + (float)Math.Cos(angle) * y);
                    
                balloonCollisions[i] = vector;
            }
            balloonPositionLeft = balloonCollisions[0];
            balloonPositionRight = balloonCollisions[1];
            // Floaty moves the ring with rotation turned off; the overlay is repositioned through
            // the watcher's RegisterMovement.
            floaty = new Floaty(level, self);
            floaty.SetRotate(false);
            self.AddAnimator(floaty);
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active)
                return;
            // Set back to the lowest z-order on every frame, the opposite of the overlay, which is
            // sent to the front.
            parent.zOrder = int.MinValue;
            if (Finished == 0)
            {
                bool playerIntersected = false;
                TextureSprite gunner = level.sprGunner;
                foreach (Rectangle collision in collisionRects)
                {
                    // Moves the offset rectangle into world space and grows it by 3 px per side
                    // horizontally and 6 vertically, so the 4x4 box becomes 10x16.
                    Rectangle check = new Rectangle(collision.X + parent.X, collision.Y + parent.Y, collision.Width, collision.Height);
                    check.Inflate(3, 6);
                    // A carried sprite counts only while isCarrying is set and CarryingSprite is
                    // not null.
                    if (level.hero.collisionRect.Intersects(check) || (level.heroMove.isCarrying && level.heroMove.CarryingSprite != null && level.heroMove.CarryingSprite.collisionRect.Intersects(check)))
                    {
                        playerIntersected = true;
                    }
                    if (gunner != null && gunner.collisionRect.Intersects(check))
                    {
                        playerIntersected = true;
                    }
                    foreach (Sprite o in level.gunnerList)
                    {
                        if (o.Intersects(check))
                        {
                            playerIntersected = true;
                        }
                    }
                    // In GDC mode the npc keyed "Mechanic" also counts; the lookup result is
                    // null-checked before it is used.
                    if (GameInfo.Options.GDCMode)
                    {
                        Sprite npc = level.npcList["Mechanic"];
                        if (npc != null && npc.Intersects(check))
                        {
                            playerIntersected = true;
                        }
                    }
                }
                // An 8x8 box at the hero's centre is first tested against the ring's unrotated
                // bounds (position minus origin, destination size), so the axis scan runs only
                // when the hero is close.
                Rectangle heroTarget = new Rectangle(level.hero.collisionRect.Center.X - 4, level.hero.collisionRect.Center.Y - 4, 8, 8);
                if (heroTarget.Intersects(new Rectangle(parent.X - (int)parent.origin.X, parent.Y - (int)parent.origin.Y, parent.DestinationRect.Width, parent.DestinationRect.Height)))
                {
                    int maxCheck = 40;
                    // parent.X + i - parent.X reduces to i, so the loop samples 4x4 boxes at
                    // offsets -40 to 39 along the ring's axis. At angle 0 that is a line from X-40
                    // to X+39 at the ring's Y; the first hit sets the flag and ends the scan.
                    for (int i = -maxCheck; i < maxCheck; i++)
                    {
                        Vector2 remappedPosition = new Vector2(parent.X, parent.Y);
                        remappedPosition.X += (float)Math.Cos(angle) * (parent.X + i - parent.X);
                        remappedPosition.Y += (float)Math.Sin(angle) * (parent.X + i - parent.X);

                        if (heroTarget.Intersects(new Rectangle((int)remappedPosition.X - 2, (int)remappedPosition.Y - 2, 4, 4)))
                        {
                            playerIntersected = true;
                            break;
                        }
                    }
                }
                // The gunner's centre gets the same bounds check and axis scan, which are skipped
                // once anything has already touched the ring.
                if (gunner != null && !playerIntersected)
                {
                    Rectangle gunnerTarget = new Rectangle(gunner.collisionRect.Center.X - 4, gunner.collisionRect.Center.Y - 4, 8, 8);
                    if (gunnerTarget.Intersects(new Rectangle(parent.X - (int)parent.origin.X, parent.Y - (int)parent.origin.Y, parent.DestinationRect.Width, parent.DestinationRect.Height)))
                    {
                        int maxCheck = 40;
                        for (int i = -maxCheck; i < maxCheck; i++)
                        {
                            Vector2 remappedPosition = new Vector2(parent.X, parent.Y);
                            remappedPosition.X += (float)Math.Cos(angle) * (parent.X + i - parent.X);
                            remappedPosition.Y += (float)Math.Sin(angle) * (parent.X + i - parent.X);
                            if (gunnerTarget.Intersects(new Rectangle((int)remappedPosition.X - 2, (int)remappedPosition.Y - 2, 4, 4)))
                            {
                                playerIntersected = true;
                                break;
                            }
                        }
                    }
                }
                // A touch collects the ring unless it is Selected and both CurrentSet and
                // CurrentIndex match this ring's setName and setIndex. Stopping ring_get first
                // cuts off any earlier play of the sound before it starts again.
                if (playerIntersected && (!Selected || CurrentSet != setName || setIndex != CurrentIndex))
                {
                    AudioManager.stopSound("ring_get");
                    AudioManager.PlaySound("RingGathered", "ring_get");
                    CurrentIndex = setIndex;
                    Finished = 1;
                }
                // Selected pulse: the shader is turned off, and every fourth frame selectedStep
                // rises through scale 0.9, then 1.1 with a yellow tint and frame 1, then 1.05,
                // then 1. Steps after 4 match no case and keep the last values.
                if (Selected)
                {
                    shader.Active = false;
                    timer++;
                    if (timer > 3)
                    {
                        selectedStep++;
                        timer = 0;
                        switch (selectedStep)
                        {
                            case 0:
                                currentScale = 1f;
                                parent.Tint = Color.White;
                                break;
                            case 1:
                                currentScale = 0.9f;
                                parent.Tint = Color.White;
                                break;
                            case 2:
                                currentScale = 1.1f;
                                parent.Tint = Color.Yellow;
                                anims.CurrentFrame = 1;
                                break;
                            case 3:
                                currentScale = 1.05f;
                                parent.Tint = Color.White;
                                break;
                            case 4:
                                currentScale = 1f;
                                parent.Tint = Color.White;
                                break;
                        }
                    }
                    // Primes the unselected sequence so that deselecting plays its steps from 3
                    // down to 0.
                    unselectedStep = 4;
                }
                else
                {
                    // Unselected fade: every fourth frame unselectedStep counts down, giving a red
                    // solid flash at scale 0.8, then frame 0, then scale 1 with the shader off.
                    timer++;
                    if (timer > 3)
                    {
                        if (unselectedStep > 0)
                        {
                            unselectedStep--;
                        }
                        timer = 0;
                        switch (unselectedStep)
                        {
                            case 3:
                                currentScale = 0.8f;
                                shader.Active = true;
                                shader.color = Color.Red;
                                break;
                            case 2:
                                anims.CurrentFrame = 0;
                                break;
                            case 1:
                                currentScale = 1f;
                                shader.Active = false;
                                break;
                        }
                    }
                    // Restarts the selected pulse from its first step the next time the ring is
                    // selected.
                    selectedStep = 0;
                    // At step 0 the frame, scale and shader are reset on every frame, which also
                    // sets the starting scale target of 1.
                    if (unselectedStep == 0)
                    {
                        anims.CurrentFrame = 0;
                        currentScale = 1f;
                        shader.Active = false;
                    }
                    parent.Tint = Color.White;
                }
            }
            else
            {
                // Finished sequence: while finishedStep is 0 the ring shows frame 1 in solid
                // white, and every fifth frame it advances a step.
                if (finishedStep == 0)
                {
                    anims.CurrentFrame = 1;
                    currentScale = 1f;
                    parent.Tint = Color.White;
                    shader.Active = true;
                    shader.color = Color.White;
                }
                timer++;
                if (timer > 4)
                {
                    finishedStep++;
                    timer = 0;
                    // Steps 1 to 4 target half scale, and steps 1 to 3 also recolour the solid
                    // shader. At 0.01 per frame the scale only falls from 1 to about 0.8 before
                    // step 5 removes the ring.
                    switch (finishedStep)
                    {
                        case 1:
                            currentScale = 0.5f;
                            shader.color = new Color(230, 222, 0);
                            break;
                        case 2:
                            currentScale = 0.5f;
                            shader.color = new Color(25, 178, 0);
                            break;
                        case 3:
                            currentScale = 0.5f;
                            shader.color = new Color(0, 123, 75);
                            break;
                        case 4:
                            currentScale = 0.5f;
                            break;
                        case 5:
                            // Spawns particles on an ellipse 43 wide and 12 high, rotated by
                            // angle. Each particle is passed angle plus its position on the
                            // ellipse, along with a randomized final argument.
                            for (float x = 0; x <= MathHelper.TwoPi; x += 0.27318197f)
                            {
                                float startX = parent.X + (float)Math.Cos(x) * 43;
                                float startY = parent.Y + (float)Math.Sin(x) * 12;
                                int newX = parent.X + (int)((float)Math.Cos(angle) * (startX - parent.X) - (float)Math.Sin(angle) * (startY - parent.Y));
                                int newY = parent.Y + (int)((float)Math.Sin(angle) * (startX - parent.X) + (float)Math.Cos(angle) * (startY - parent.Y));
                                ringParticles.CreateNewParticle(newX, newY, angle + x, 1f, 0.04f + GamedevUtility.Utility.Randomize(0.05f));
                            }
                            // Destroys both halves, adds and saves one copper coin, and stores the
                            // sprite ID plus level name, which is the key the constructor checks
                            // to skip this ring later.
                            parent.destroy();
                            aboveRing.destroy();
                            level.CoinMaker.GetCoin(CoinType.Copper);
                            level.CoinMaker.SaveCoinValue(CoinType.Copper);
                            level.CurrentPlayerInfo.currentRings.Add(parent.spriteID + GameInfo.levelName);
                            break;
                    }
                }
            }
            // Eases the scale 0.01 per frame toward currentScale and clamps any overshoot; going
            // from 1 to 0.9 takes ten frames.
            if (parent.GetScale() < currentScale)
            {
                parent.SetScale(parent.GetScale() + 0.01f);
                if (parent.GetScale() > currentScale)
                {
                    parent.SetScale(currentScale);
                }
            }
            if (parent.GetScale() > currentScale)
            {
                parent.SetScale(parent.GetScale() - 0.01f);
                if (parent.GetScale() < currentScale)
                {
                    parent.SetScale(currentScale);
                }
            }
            // Copies frame, scale and tint to the overlay so both halves match; the position
            // arrives through RegisterMovement instead.
            aboveAnims.CurrentFrame = anims.CurrentFrame;
            aboveRing.SetScale(parent.GetScale());
            aboveRing.Tint = parent.Tint;
        }

        void unselectAllRings()
        {
            for (int j = 0; j < ringList.Values.Count; j++)
            {
                Sprite sprRing = ringList.Values[j];
                foreach (SpriteAnimator anims in sprRing.SpriteAnimators)
                {
                    if (anims is RingMovement {Selected: true} ring && ring.setName == CurrentSet)
                    {
                        AudioManager.stopSound("ring_miss");
                        AudioManager.PlaySound("RingMissed", "ring_miss");
                        ring.Selected = false;
                    }
                }
            }
            CurrentIndex = -100;
        }

        public int NumCopper => 3;
        public int NumSilver => 0;
        public int NumBlue => 0;
        /// <summary>
        /// Uses the ring sprite's ID, the same ID that, joined with the level name, marks the ring
        /// as collected in currentRings.
        /// </summary>
        public string FlagId => self.spriteID;
        
        /// <summary>
        /// Watcher callback registered in the constructor; it places the overlay at the ring's
        /// precise position so both halves stay together.
        /// </summary>
        public void RegisterMovement(Sprite spr) => aboveRing.SetPosition(spr.PrecisePos);

        public void DeleteSprite(Sprite spr) => aboveRing.destroy();
    }
}
