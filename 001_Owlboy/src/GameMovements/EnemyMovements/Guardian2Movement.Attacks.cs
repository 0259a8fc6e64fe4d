/*
 * Runs the Guardian2 boss's fireball attack, its final slam and the level change that follows, and
 * spawns its burrow holes, debris, fireballs and flame particles. ShootProjectiles and
 * SlamAndCheckPickedUp are stepped once per call, and they drive two animators, anims for the head
 * and snakeAnims for the neck. They pass state between calls through fields such as timer,
 * projectileAim, projectileSeed, baseScreenFade and loadingNextLevel. The slam ends by hooking
 * LoadChase onto the screen's OnClose, and LoadChase then loads the chase map through
 * LoadNextScreen. The remaining static and instance helpers build sprites, attach their animators
 * and add them to level layers.
 */
using System;
using System.Linq;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.ParticleMovements;
using Owlboy.SavedGames;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

#pragma warning disable

namespace Owlboy.GameMovements.EnemyMovements
{
    public partial class Guardian2Movement : BaseEnemyMovement, IActivatable
    {
        /// <summary>
        /// Focus target passed to ChangeCameraFocus; SlamAndCheckPickedUp passes Room once the slam
        /// animation ends.
        /// </summary>
        private enum CameraFocus
        {
            Room,
            Guardian
        }

        private enum FireBreathState
        {
            None,
            Charge,
            Breathe,
            Retract
        }

        /// <summary>
        /// Fireball attack step: counts down the fade delays, cycles the head between animation 0
        /// and the volley animation 7, fires fireballs while the head sits on frame 5, and hands
        /// control back to Idle once neck animation 4 has finished.
        /// </summary>
        private void ShootProjectiles()
        {
            // The floor fires get their 320 fade delay only on the call where floorFireDelay drops
            // to zero, so the fade is scheduled once and not every call.
            if (floorFireDelay > 0)
            {
                floorFireDelay--;
                if (floorFireDelay <= 0)
                {
                    foreach (var fire in fireListFloor)
                    {
                        fire.SetFadeDelay(320);
                    }
                }
            }

            if (smokeDelay > 0)
            {
                smokeDelay--;
                if (smokeDelay <= 0)
                {
                    foreach (var smoke in smokeList)
                    {
                        // 4 * 4 * 15 gives a fade delay of 240, set once, like the floor fires
                        // above.
                        smoke.SetFadeDelay(4 * 4 * 15);
                    }
                }
            }

            const int correctAnim = 7;
            // A finished volley puts the head back to animation 0 and stops it. The tumour is
            // shown again only if it has not exploded.
            if (anims.CurrentAnimation == correctAnim && anims.AnimationFinished)
            {
                anims.setAnimation(0, true);
                anims.active = false;
                if (!tumour.Exploded)
                {
                    tumour.Hide = false;
                }
            }

            // While timer is positive and the head is not in the volley animation, a new volley
            // starts. projectileAim becomes 2 or 4 with even odds, and new spread seeds are drawn.
            if (timer > 0 && anims.CurrentAnimation != correctAnim)
            {
                double seed = GameInfo.random.NextDouble();
                projectileAim = (seed > 0.5f) ? 2 : 4;
                projectileSeed = GetFireballSeeds();
                anims.setAnimation(correctAnim, true);
                tumour.Hide = true;
                anims.active = true;

                if (tumour.Exploded)
                {
                    tumour.Hide = true;
                }
            }

            const int neckAnim = 3;
            // With timer at 0 and neck animation 3 finished, projectileAim acts as a toggle. A
            // value of 0 starts a 180-count volley and sets it to 2. When timer is back at 0, the
            // else branch ends the attack with neck animation 4 and sets aim to 0. A dead tumour
            // forces aim to 2, so the attack always ends here.
            if (timer == 0 && snakeAnims.CurrentAnimation == neckAnim && snakeAnims.AnimationFinished)
            {
                if (tumour.health <= 0)
                {
                    projectileAim = 2.0f;
                }

                if (projectileAim == 0f)
                {
                    anims.setAnimation(correctAnim, true);
                    anims.active = true;
                    timer = 180;
                    projectileAim = 2.0f;
                    foreach (var neckPart in neckParts)
                    {
                        // Only neck parts whose first texture name contains "parts", compared
                        // case-insensitively, play animation 3.
                        if (neckPart.TexRenderer.textureName[0].ToUpperInvariant().Contains("parts".ToUpperInvariant()))
                        {
                            neckPart.Animator.PlayAnimation(3);
                        }
                    }
                }
                else
                {
                    anims.setAnimation(0, true);
                    anims.active = false;
                    snakeAnims.setAnimation(4, true);
                    projectileAim = 0.0f;
                }
            }

            const int baseFade = 50;
            // For every call spent on head frame 5 during a volley, the screen fade climbs by 10
            // until it reaches at least 50 (0, 10 … 50), the camera shakes, and one fireball is
            // fired per head shot point. The sounds are gated by ChangedFrameTo(5), unlike the
            // shake and the fireballs.
            if (anims.CurrentAnimation == correctAnim && anims.CurrentFrame == 5 && timer > 0)
            {
                if (baseScreenFade < baseFade)
                    baseScreenFade += 2 * 5;

                level.cam.SetWildShake(12, .5f, 3);
                const int correctFrame = 5;
                if (anims.ChangedFrameTo(correctFrame))
                {
                    AudioManager.PlaySound("BossFireball", "flameSpark");
                    AudioManager.PlaySound("Guardian2FireBalls", "sndDashAttack");
                }

                for (var i = 0; i < headShotPoints.Length; i++)
                {
                    var headShotPoint = headShotPoints[i];

                    // All shot points share the same three seeds, so each volley keeps its three
                    // lanes spread in a consistent way. The null check draws seeds if none were
                    // set.
                    if (projectileSeed == null)
                    {
                        projectileSeed = GetFireballSeeds();
                    }

                    FireHeadShot(i, projectileSeed[0], projectileSeed[1], projectileSeed[2]);

                    // Steam is mirrored about self.X with OnLeftSide, the same way as the fireball
                    // spawn points.
                    level.effects.CreateSteamSpreadingEffect(OnLeftSide ? self.X - headShotPoint.X : self.X + headShotPoint.X, self.Y + headShotPoint.Y, level.layerDictionary["aboveLayer"], 0.75f, 1f, 10);
                }
            }

            // During neck animation 4 the fade takes the value returned by StepTowards(1) on the
            // current fade, and baseScreenFade follows it. At other times it flickers around
            // baseScreenFade by adding 15.Randomize().
            if (baseScreenFade > 0)
            {
                if (snakeAnims.CurrentAnimation == 4)
                {
                    baseScreenFade = level.MainGameFrame.ScreenFade.StepTowards(1);
                    level.MainGameFrame.ScreenFade = baseScreenFade;
                }
                else
                {
                    level.MainGameFrame.ScreenFade = baseScreenFade + 15.Randomize();
                }
            }

            // The attack ends only after neck animation 4 finishes. lastAction records that it was
            // the last attack.
            if (snakeAnims.CurrentAnimation == 4 && snakeAnims.AnimationFinished)
            {
                State = Action.Idle;
                lastAction = Action.ShootProjectiles;
            }
        }

        /// <summary>
        /// Returns three independent values from 1f.Randomize(). FireHeadShot uses one of them for
        /// each of lane indexes 0, 1 and 2.
        /// </summary>
        private float[] GetFireballSeeds()
        {
            return new float[] {1f.Randomize(), 1f.Randomize(), 1f.Randomize()};
        }


        /// <summary>
        /// Final slam: the effects fire when frame 8 of neck animation 5 is reached. The hero is
        /// pinned to the guardian from the late frames of the slam onward, and when animation 6
        /// ends the screen exits toward the chase level.
        /// </summary>
        private void SlamAndCheckPickedUp()
        {
            int finalAnim = 6;
            int farAim = 5;
            const int slamFrame = 8;
            if (snakeAnims.CurrentAnimation == farAim)
            {
                // The LastFrame check limits the smoke, tremor, shake and sounds to the call on
                // which frame 8 is entered, even if the frame lasts several calls.
                if (snakeAnims.CurrentFrame == slamFrame && snakeAnims.LastFrame != slamFrame)
                {
                    level.effects.CreateSmokeEffect(self.X, self.Y + 10, 5, 40, "aboveLayer");
                    MakeTremor(60);
                    level.cam.SetShakeAmount(4f, .2f);
                    AudioManager.PlaySound("Guardian2SmashGround", "distantExplosion5");
                    AudioManager.PlaySound("Guardian2SmashGround2", "sndRockSmash3");
                }

                // When timer is 0 and the slam has finished, animation 6 starts. timer becomes -1,
                // and the camera focus is switched to Room.
                if (timer == 0 && snakeAnims.AnimationFinished)
                {
                    snakeAnims.setAnimation(finalAnim, true);
                    timer = -1;
                    ChangeCameraFocus(CameraFocus.Room);
                }
            }

            // slamFrame - 3 is 5, so the carry starts on frame 6 of animation 5 and continues
            // through all of animation 6. Each call re-attaches the hero, turns it to face the
            // other way and sets its angle and layer to match the guardian.
            if ((snakeAnims.CurrentAnimation == farAim && snakeAnims.CurrentFrame > slamFrame - 3) ||
                snakeAnims.CurrentAnimation == finalAnim)
            {
                // From frame 3 of animation 6 the camera target is fixed at the camera's current
                // position.
                if (snakeAnims.CurrentAnimation == finalAnim && snakeAnims.CurrentFrame >= 3)
                {
                    level.cam.setTarget(level.cam.Pos);
                }

                // PickUpByHero is called only when the hero is not already carrying this sprite,
                // so repeated calls do not pick it up again.
                if (level.heroMove.CarryingSprite != self)
                {
                    pickup.PickUpByHero();
                }

                pickup.active = true;
                pickup.MoveWithHero = false;
                level.heroMove.active = true;
                level.hero.IsFlipped = true;
                level.hero.angle = self.angle;
                level.hero.Layer = self.Layer;
            }

            // loadingNextLevel is set as soon as this branch runs, so exit is requested and
            // LoadChase is added to OnClose only once.
            if (snakeAnims.CurrentAnimation == finalAnim && snakeAnims.AnimationFinished && !loadingNextLevel)
            {
                level.MainGameFrame.ExitScreen();
                level.MainGameFrame.OnClose += LoadChase;
                loadingNextLevel = true;
            }
        }

        /// <summary>
        /// Runs when the main frame closes. It shows a loading screen that calls LoadNextScreen,
        /// and it sets loadingNextLevel again.
        /// </summary>
        private void LoadChase()
        {
            LoadingScreen.Load(GameInfo.ScreenManager, LoadNextScreen, true);
            loadingNextLevel = true;
        }

        private void LoadNextScreen(object useless, EventArgs alsoUseless)
        {
            // Both event arguments are ignored. The player moves to map "dungeon2_chase" at the
            // given x and y, carrying over the current player info.
            LevelCreator.MoveToMap("dungeon2_chase", level.CurrentPlayerInfo, x: 73309, y: 996);
        }

        /// <summary>
        /// Toggles the vertical flip and keeps the horizontal one. For example, FlipHorizontally
        /// becomes both flags, and both flags become FlipHorizontally. Any value outside the four
        /// listed is left as it is.
        /// </summary>
        private void FlipVertical(Sprite sprite)
        {
            switch (sprite.flipped)
            {
                case SpriteEffects.None:
                    sprite.flipped = SpriteEffects.FlipVertically;
                    break;
                case SpriteEffects.FlipHorizontally | SpriteEffects.FlipVertically:
                    sprite.flipped = SpriteEffects.FlipHorizontally;
                    break;
                case SpriteEffects.FlipVertically:
                    sprite.flipped = SpriteEffects.None;
                    break;
                case SpriteEffects.FlipHorizontally:
                    sprite.flipped = SpriteEffects.FlipVertically | SpriteEffects.FlipHorizontally;
                    break;
            }
        }

        /// <summary>
        /// Does nothing while level.gameEvents has entries. Otherwise both focus values call
        /// DeactivateFocusPoints.
        /// </summary>
        private void ChangeCameraFocus(CameraFocus focus)
        {
            if (!level.gameEvents.isEmpty())
            {
                return;
            }

            switch (focus)
            {
                case CameraFocus.Room:
                    DeactivateFocusPoints();
                    break;
                case CameraFocus.Guardian:
                    DeactivateFocusPoints();
                    break;
            }
        }

        /// <summary>
        /// With either cheat flag on, holding P sets the tumour's health to 0 on every call while
        /// the key is down.
        /// </summary>
        private void UseDebugTools()
        {
            if (level.heroMove.cheats || GameInfo.CheatsEnabled)
            {
                if (Keyboard.GetState().IsKeyDown(Keys.P))
                {
                    tumour.health = 0;
                }
            }
        }

        /// <summary>
        /// Keeps the exit hole at x, y with angle given in degrees and converted to radians. Each
        /// call shows it, grows it, holds its animation on frame 4 and resets holeFadeDelay to 30.
        /// </summary>
        private void MaintainBurrowHole(int x, int y, float angle)
        {
            var sprite = guardianExitHole.self;
            sprite.X = x;
            sprite.Y = y;
            // A hole that was hidden starts again at scale 0.05. Each call grows scaleIn by 0.08
            // toward 1. The scale that is applied is rounded down to steps of 0.2, so the hole
            // shows from 0.2 up to its full size.
            if (!sprite.Visible)
            {
                sprite.SetScale(0.05f);
                scaleIn = 0.05f;
            }

            sprite.angle = angle.ToRadians();
            sprite.Visible = true;
            scaleIn = scaleIn.StepTowards(0.08f, 1);
            // Scales are cut down to multiples of 0.2. Starting from 0.05, the first call gives
            // 0.13, and 0.13 * 5 = 0.65 truncates to 0, so the scale is 0. The next call gives
            // 0.21, which becomes 1.05 → 1 → 0.2.
            float finalScale = (int) (scaleIn * 5) / 5f;
            sprite.SetScale(finalScale);

            guardianExitHole.PlayAnimation(0);
            guardianExitHole.CurrentFrame = 4;
            holeFadeDelay = 30;
        }

        /// <summary>
        /// Places the entry hole at x, y with angle in degrees. Unlike the exit hole it is shown at
        /// once, with no scale-in, and its animation 0 restarts.
        /// </summary>
        private void PlaceGuardianHole(int x, int y, float angle)
        {
            var sprite = guardianHole.self;
            sprite.X = x;
            sprite.Y = y;
            sprite.angle = angle.ToRadians();
            sprite.Visible = true;

            guardianHole.PlayAnimation(0);
        }

        /// <summary>
        /// The pull-away sound starts only when it is not already playing, and rockGate is stopped
        /// first. Rubble appears on even ticks and rocks on ticks divisible by 5, so tick 10 gives
        /// both. Both are spread within 25 degrees either side of angle.
        /// </summary>
        private void CreateHoleDebris(int x, int y, float angle)
        {
            if (!AudioManager.isSoundPlaying("guardianPullAway"))
            {
                AudioManager.stopSound("rockGate");
                AudioManager.PlaySound("Guardian2CreateHoleDebris", "guardianPullAway");
            }

            if (level.ticks % 2 == 0)
            {
                CreateRubbleEffect(x, y, 16, 12, 16, angle - 25f, angle + 25f);
            }

            if (level.ticks % 5 == 0)
            {
                CreateRockEffect(x, y, 16, 12, 16, angle - 25f, angle + 25f);
            }
        }

        /// <summary>
        /// Spawns one fireball at head shot point index, mirrored on x by onLeftSide. The fireball
        /// starts on a random frame and is given a target x for Guardian2Fireballs. It is added to
        /// the enemy list and the above layer under a unique "fireball" id.
        /// </summary>
        private void FireHeadShot(int index, float seed1, float seed2, float seed3)
        {
            var headShotPoint = headShotPoints[index];

            var sprite = new TextureSprite(_spriteHandler, "levels\\dungeon2\\sprGuardianFireball_26x28_strip5", 26, 28);
            sprite.SpriteRenderer.loadTexture();
            sprite.SendToFront = true;

            var selfX = self.X;
            var xOffset = onLeftSide ? -headShotPoint.X : headShotPoint.X;
            sprite.X = selfX + xOffset;
            sprite.Y = self.Y + headShotPoint.Y;

            sprite.setOriginMiddle();
            var spriteAnimator = new TextureSpriteAnimator(level, sprite, 1);

            spriteAnimator.setAnimationDetails(0, 5, -1, 0, (0.06f + 0.03f.Randomize()));
            spriteAnimator.active = true;
            sprite.AddAnimator(spriteAnimator);

            // Target x starts from the fixed 43295 and is shifted per lane. Index 0 uses base 400,
            // index 1 uses 120 and index 2 uses -250, and each is adjusted by a random value and
            // its seed. The offset is added on the left side and subtracted otherwise. For index 0
            // with seed1 = 0.5, the offset is 400 - 50 minus the random value. Any other index
            // keeps 43295.
            var targetX = 43295;
            
            switch (index)
            {
                case 0:
                    var yOffset = 400 - 100.Randomize() - (100 * seed1).Floor();
                    targetX = OnLeftSide ? targetX + yOffset : targetX - yOffset;
                    break;
                case 1:
                    yOffset = 120 + 100.Randomize() - (200 * seed2).Floor();
                    targetX = OnLeftSide ? targetX + yOffset : targetX - yOffset;
                    break;
                case 2:
                    yOffset = -250 - 100.Randomize() + (200 * seed3).Floor();
                    targetX = OnLeftSide ? targetX + yOffset : targetX - yOffset;
                    break;

            }

            spriteAnimator.CurrentFrame = spriteAnimator.CurrentMaxFrame.Randomize();
            
            sprite.AddAnimator(new Guardian2Fireballs(level, sprite, targetX));
            sprite.spriteID = "fireball" + GameInfo.UniqueSpriteId;
            sprite.AddToEnemyList(level);
            level.layerDictionary["aboveLayer"].AddSprite(sprite);
        }

        /// <summary>
        /// Builds a roam movement that starts inactive, with acceleration and turn speed both 0.02.
        /// </summary>
        private static RoamMovement CreateRoamMovement(Level level, TextureSprite self)
        {
            return new RoamMovement(level, self)
            {
                Acceleration = .02f,
                active = false,
                TurnSpeed = .02f
            };
        }

        /// <summary>
        /// Resets an animator to animation 0 and stops it.
        /// </summary>
        private static void DeactivateAnim(TextureSpriteAnimator anims)
        {
            anims.setAnimation(0, true);
            anims.active = false;
        }

        /// <summary>
        /// Spawns one flame particle at spawnPos. It is drawn at shotAngle but moves along
        /// shotAngle + angleOffset at a speed between 6 and 6.5. Its collision box is 32 by 32,
        /// centred on the sprite.
        /// </summary>
        private static TextureSprite CreateFlameParticle(Level level, TextureSprite parent, Point spawnPos, float shotAngle, float angleOffset, float seed)
        {
            TextureSprite sprite;
            TextureSpriteAnimator spriteAnimator;
            const int startFrame = 3;
            const int lastFrame = 5;
            const float animSpeed = .1f;

            // Seeds whose magnitude is under 0.06 use the larger 39x53 strip with 8 frames. Others
            // use the 30x31 strip with 9 frames, passing lastFrame 5. Both start on frame 3.
            if (seed.Abs() < .06f)
            {
                sprite = new TextureSprite(level.sprites, 39, 53, "levels\\Dungeon2\\sprFireBreath_39x53_strip8");
                sprite.SpriteRenderer.loadTexture();
                spriteAnimator = new TextureSpriteAnimator(level.sprites, 1);
                spriteAnimator.setAnimationDetails(0, 8, -1, startFrame, animSpeed);
                spriteAnimator.active = true;
                sprite.AddAnimator(spriteAnimator);
            }
            else
            {
                sprite = new TextureSprite(level.sprites, 30, 31, "levels\\Dungeon2\\sprFireBreath_30x31_strip9");
                sprite.SpriteRenderer.loadTexture();
                spriteAnimator = new TextureSpriteAnimator(level.sprites, 1);
                spriteAnimator.setAnimationDetails(0, 9, lastFrame, startFrame, animSpeed);
                spriteAnimator.active = true;
                sprite.AddAnimator(spriteAnimator);
            }

            sprite.SetPosition(spawnPos);
            sprite.setOriginMiddle();
            sprite.SetCollisionDefinition(new Rectangle(-16, -16, 32, 32));
            sprite.angle = shotAngle;
            sprite.SendToFront = true;

            // When the parent is flipped horizontally, the particle is given a vertical flip
            // instead.
            if (parent.flipped.HasFlag(SpriteEffects.FlipHorizontally))
            {
                sprite.flipped = SpriteEffects.FlipVertically;
            }

            float speed = (float) GameInfo.random.NextDouble() * 0.5f + 6;

            var flyMovement = new Guardian2FireBreath(level, 600, 5, speed, shotAngle + angleOffset, sprite);
            sprite.AddAnimator(flyMovement);

            FlameParticleMovement flameParticleMovement = new FlameParticleMovement(level.sprites, spriteAnimator, flyMovement);
            sprite.AddAnimator(flameParticleMovement);

            level.spriteLayer.AddSprite(sprite);

            return sprite;
        }
    }
}
