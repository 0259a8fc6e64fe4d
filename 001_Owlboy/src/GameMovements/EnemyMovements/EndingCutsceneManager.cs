/*
 * Drives the ending cutscene as an enemy movement that registers itself as a level interactor.
 * Scripted events call its commands by sprite ID to throw, lift, blast, shake and blow up the
 * cast, to place and charge relics, and to knock down and then heal the hero.
 * LoadAdditionalContent has to run before most commands, because it fills the sprite list and the
 * throwables map and attaches the nested ThrownByMolstrom, ThrowToPosition and BlownAway animators
 * that those commands look up. Update then carries the state the commands leave behind: the health
 * refill started by PlaceRelicsForCharge, the x-syncing of locked pairs, and the growing camera
 * shake and screen fade that follow FadeOut. Pooled power globes fly from each relic to a matching
 * character and flash it.
 */
#region

using System;
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;
using static GamedevUtility.PositionStructExtensions;
using static GamedevUtility.Utility;
using static GamedevUtility.Geometry;
using static Owlboy.ScreenManagement.AudioManager;
using static Owlboy.ScreenManagement.Pool;
using static Owlboy.GameMovements.Movements.Tween;


#endregion

namespace Owlboy.GameMovements.EnemyMovements {
    public class EndingCutsceneManager : BaseEnemyMovement {
        /// <summary>
        /// Keyed by spriteID and filled in LoadAdditionalContent. Throw, ThrowTo, Launch and LiftTo
        /// index it directly, so an unknown name throws KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<string, TextureSprite> throwables;
        /// <summary>
        /// Taken from the owner's first defined rectangle. Only its X is exposed, through
        /// CrawlBoundary.
        /// </summary>
        private readonly Rectangle crawlBoundary;
        /// <summary>
        /// Pairs whose second sprite Update keeps at a fixed horizontal distance from the first.
        /// ThrowLockedCharacters empties it.
        /// </summary>
        private readonly HashSet<LockedPair> locked;
        /// <summary>
        /// Holds three PowerGlobe particles, one for each relic that SpawnPower launches.
        /// </summary>
        private readonly Pool<ReuseSprite> powerGlobes;
        private TextureSprite[] sprites;
        private TextureSprite geddy, alphonse, spiderguy, molstrom;
        private OBRelicManager relicManager;
        /// <summary>
        /// Set by FadeOut. From then on Update keeps increasing the camera shake and then fades the
        /// screen.
        /// </summary>
        private bool owlboyIsOver;
        /// <summary>
        /// Raised by a delayed action in PlaceRelicsForCharge. While it is true, Update refills the
        /// hero's health and clears it once healFactor reaches 1.
        /// </summary>
        private bool healing;
        private float shakeAmount;
        /// <summary>
        /// Progress of the health refill. Update's tween maps it from health 1 up to MaxHealth.
        /// </summary>
        private float healFactor;
        public bool ForceHealthbarVisible;
        public bool OtusLostHisHealth;

        /// <summary>
        /// Only builds the containers and the globe pool here. Sprite lookups are left to
        /// LoadAdditionalContent, which resolves the other stored sprites and the relic manager.
        /// </summary>
        public EndingCutsceneManager(Level level, TextureSprite self) : base(level, self) {
            crawlBoundary = self.definedRectangles[0];
            throwables = new Dictionary<string, TextureSprite>();
            locked = new HashSet<LockedPair>();
            powerGlobes = Populate<PowerGlobe>(level, 3, "sprWhiteCircle_64x64", 64, 64);
            level.AddToInteractors(this);
        }

        public override void LoadAdditionalContent() {
            // Cached for the relic commands (ShowRelics, SpawnPower, PlaceRelicsAt and others).
            // They dereference it without a null check.
            relicManager = level.Interactors.Is<OBRelicManager>();
            geddy = (TextureSprite) level.storedSprites["Mechanic"];
            alphonse = (TextureSprite) level.storedSprites["Alphonse"];
            spiderguy = (TextureSprite) level.storedSprites["Spiderguy"];
            molstrom = (TextureSprite) level.storedSprites["Molstrom"];
            var owlboy = (TextureSprite) level.storedSprites["Owlboy"];
            // The hero is listed first, so it also receives the throw, lift and blow-away
            // animators and can be addressed by its own spriteID.
            sprites = new[] {level.hero, geddy, alphonse, spiderguy, molstrom, owlboy};
            foreach (var spr in sprites) {
                throwables[spr.spriteID] = spr;
                // The ThrowToPosition constructor fetches Gravity with MustGetAnimator, so it is
                // only attached to sprites that already have Gravity.
                if (spr.HasAnimator<Gravity>()) {
                    spr.AddAnimator(new ThrowToPosition(level, spr));
                }

                spr.AddAnimator(new ThrownByMolstrom(level, spr));
                spr.AddAnimator(new BlownAway(level, spr));
            }

            // Only Spiderguy gets this animator. SkipMolstromCrash fetches it with
            // MustGetAnimator, so that call depends on this line having run.
            spiderguy.AddAnimator(new TwigHoldingMolstrom(level, spiderguy));
        }

        /// <summary>
        /// Knocks the hero down to exactly 1 health with no bonus max health and shows the health
        /// bar. This matches the start value of 1 that the heal tween in Update later counts up
        /// from. One tick later the main frame switches to events-only until RestartUpdating is
        /// called.
        /// </summary>
        public void OtusImpact() {
            level.heroMove.active = false;
            level.heroMove.animator.PlayAnimation("hurtFly");
            level.heroMove.ShaderFlashDelay = 2;
            level.heroMove.UpdateFlashing();
            level.CurrentPlayerInfo.heroHealth = 1;
            level.CurrentPlayerInfo.addedMaxHealth = 0;
            level.guiUpdater.healthBar.Hide = false;
            var p = level.hero.Center;
            level.effects.CreateHitLines(p.X, p.Y, 5);
            // The pause is deferred by one tick, so the hurt animation, the flash and the hit
            // lines set above get a frame before the frame stops updating.
            Delay(1, PauseScreen);
        }

        private void PauseScreen() {
            level.MainGameFrame.OnlyEvents = true;
        }

        /// <summary>
        /// Undoes OtusImpact: it gives back hero control, lifts the events-only pause and covers
        /// the resume with a short white flash.
        /// </summary>
        public void RestartUpdating() {
            level.heroMove.UpdateFlashing();
            level.heroMove.active = true;
            level.MainGameFrame.OnlyEvents = false;
            level.MainGameFrame.SetScreenFlashEffect(Color.White, 1, 0.2f);
        }

        public int CrawlBoundary => crawlBoundary.X;

        public void FadeOut() {
            owlboyIsOver = true;
        }

        /// <summary>
        /// Turns off the PickUpNPC animator on every cast sprite that has one, so the characters
        /// can no longer be carried during the scripted sequence.
        /// </summary>
        public void DeactivatePickups() {
            foreach (var spr in sprites) {
                var pickUpNpc = spr.TryGetAnimator<PickUpNPC>();
                if (pickUpNpc.HasValue) {
                    pickUpNpc.Value.active = false;
                }
            }
        }

        /// <summary>
        /// Starts the sprite's ThrownByMolstrom arc from its current position. If the sprite was
        /// struggling against Molstrom, its StrugglingGunner is deactivated and taken out of
        /// Molstrom's struggler list, so the thrown sprite is not pulled back.
        /// </summary>
        public void Throw(string name, float speed, float deg, float bounceCoeff = 0.4f, string animOnLand = null) {
            var spr = throwables[name];
            var thrown = spr.MustGetAnimator<ThrownByMolstrom>();
            thrown.Throw(speed, new Deg(deg), bounceCoeff);
            var gunner = spr.TryGetAnimator<StrugglingGunner>();
            if (gunner.HasValue) {
                var g = gunner.Value;
                g.active = false;
                var m = molstrom.MustGetAnimator<MolstromInAdvent>();
                m.RemoveStruggler(g);
            }
        }

        /// <summary>
        /// Hands the target to the sprite's ThrowToPosition animator, which follows a fixed-height
        /// arc. This throws for sprites without Gravity, since they never received that animator.
        /// </summary>
        public void ThrowTo(string name, float x, float y) {
            var spr = throwables[name];
            var throwTo = spr.MustGetAnimator<ThrowToPosition>();
            throwTo.ThrowTo(x, y);
        }

        /// <summary>
        /// Delegates to BlownAway.Launch. That method aims away from the epicenter stored by an
        /// earlier Rise or FadeAndBlowUp, so one of those should have run on this sprite first.
        /// </summary>
        public void Launch(string name, float force, float angleAsDeg) {
            var spr = throwables[name];
            var blownAway = spr.MustGetAnimator<BlownAway>();
            blownAway.Launch(force, angleAsDeg);
        }

        /// <summary>
        /// Adds a new BlastToWall animator on every call, then drops the sprite from the struggle.
        /// EndBlast later ends every BlastToWall it finds among the level's interactors.
        /// </summary>
        public void BlastToWall(string name, int x, float accel = 0.16f, bool smackIntoWall = true) {
            var spr = (TextureSprite) level.storedSprites[name];
            var blast = new BlastToWall(level, spr);
            blast.BlastTo(x, accel, smackIntoWall);
            spr.AddAnimator(blast);
            RemoveStruggler(spr);
        }

        /// <summary>
        /// Looks the sprite up in storedSprites rather than throwables, so it also works for
        /// sprites outside the cast array.
        /// </summary>
        public void RemoveStruggler(string spriteID) {
            var spr = level.storedSprites[spriteID];
            RemoveStruggler(spr);
        }

        /// <summary>
        /// Detaches Molstrom's link to the gunner before removing the animator. RemoveAnimator runs
        /// even when no StrugglingGunner was found.
        /// </summary>
        public void RemoveStruggler(Sprite spr) {
            var gunner = spr.TryGetAnimator<StrugglingGunner>();
            if (gunner.HasValue) {
                var g = gunner.Value;
                g.active = false;
                var m = molstrom.MustGetAnimator<MolstromInAdvent>();
                m.RemoveStruggler(g);
            }

            spr.RemoveAnimator<StrugglingGunner>();
        }

        public void EndBlast() {
            var blasts = level.Interactors.Are<BlastToWall>();
            foreach (var blast in blasts) {
                blast.EndBlast();
            }
        }

        /// <summary>
        /// Reuses the sprite's existing ShakerMovement when there is one. Otherwise it builds a
        /// fresh ShakerMovement for this call and sets its amount.
        /// </summary>
        public void Shake(string name, float x, float y, bool randomize = true) {
            var spr = (TextureSprite) level.storedSprites[name];
            var gunner = spr.TryGetAnimator<ShakerMovement>();
            var shake = gunner.OrElse(new ShakerMovement(level, spr));
            shake.SetShakeAmount(x, y, randomize);
        }

        /// <summary>
        /// Jumps straight to the state after the crash: the hero's wreath flares, Spiderguy webs
        /// Molstrom, and both gunners struggle. The background totem is optional and is destroyed
        /// only if it is stored, while RightWallCollapse must exist.
        /// </summary>
        public void SkipMolstromCrash() {
            level.hero.AddAnimator(new Wreath(level, level.hero, level.hero));
            level.hero.MustGetAnimator<Wreath>().FlareUpWreath(.035f);
            level.storedSprites["Spiderguy"].MustGetAnimator<TwigHoldingMolstrom>().WebMolstrom();
            StartStruggling();
            var totem = Option.GetMaybe<string, Sprite>(level.storedSprites, "backgroundTotem");
            if (totem.HasValue) {
                totem.Value.destroy();
            }

            var collapser = level.storedSprites["RightWallCollapse"].MustGetAnimator<OBLibCollapseRight>();
            collapser.DestroyParticles();
        }

        /// <summary>
        /// Angles are in degrees, one per relic in red, green, blue order. Each delayed Charge
        /// fires at chargeDelay and healing starts 30 ticks later. For example, chargeDelay 60
        /// charges at tick 60 and starts the refill at tick 90. Each of the three loop passes
        /// schedules the same flag.
        /// </summary>
        public void PlaceRelicsForCharge(float angle1, float angle2, float angle3, int chargeDelay) {
            string[] textures = {"Items\\Relics\\RedRelic_45x45_strip24",
                                 "Items\\Relics\\GreenRelic_45x45_strip24",
                                 "Items\\Relics\\BlueRelic_45x45_strip24"};
            float[] angles = {angle1, angle2, angle3};
            for (var i = 0; i < textures.Length; ++i) {
                var texture = textures[i];
                var angle = angles[i];
                var spr = TextureSprite.CreateSprite(level, texture, 45, 45, self.Layer, true);
                var anim = new RelicChargingOtus(level, spr);
                anim.AppearAbove(level.hero, Geometry.Rad(angle));
                spr.AddAnimator(anim);
                Delay(chargeDelay, anim.Charge);
                // Only sets the flag. The refill itself runs in Update, from health 1 up to
                // MaxHealth.
                Delay(chargeDelay + 30, () => healing = true);
            }

            level.hero.AddAnimator(new Wreath(level, level.hero, level.hero));
            PlaySound("PlaceRelicsForCharge", "otusSuperSaiyan");
        }

        /// <summary>
        /// Every cast sprite rises away from the camera's base point along the line from that point
        /// through the sprite. Each one is put into its falling pose.
        /// </summary>
        public void LiftAll() {
            var center = new Vector2(level.cam.BaseX, level.cam.BaseY);
            foreach (var spr in throwables.Values) {
                spr.MustGetAnimator<BlownAway>().Rise(center);
                SetFallAnim(spr);
            }
        }

        /// <summary>
        /// Deactivates every animator on the sprite and then turns BlownAway back on, so the rise
        /// is not fought by gravity or other movements. The angle is given in degrees and replaces
        /// the outward direction.
        /// </summary>
        public void LiftTo(string id, float angleDeg) {
            var center = new Vector2(level.cam.BaseX, level.cam.BaseY);
            var spr = throwables[id];
            SetFallAnim(spr);
            foreach (var animator in spr.SpriteAnimators) {
                animator.active = false;
            }

            var blownAway = spr.MustGetAnimator<BlownAway>();
            blownAway.active = true;
            blownAway.Rise(center, Geometry.Rad(angleDeg));
        }

        /// <summary>
        /// Sets a per-character pose for being lifted. Owlboy freezes on frame 2 of trip. The hero
        /// is turned upside down, with offsets that shift it by 30 and 70 pixels to compensate. IDs
        /// that match no case, such as Molstrom, keep their current animation.
        /// </summary>
        private void SetFallAnim(TextureSprite spr) {
            var animInstance = spr.Animator;
            switch (spr.spriteID) {
                case "Mechanic":
                case "Alphonse":
                    animInstance.PlayAnimation("fall");
                    break;
                case "Spiderguy":
                    animInstance.PlayAnimation("dejectedDown");
                    break;
                case "Owlboy":
                    animInstance.setAnimation("trip");
                    animInstance.active = false;
                    animInstance.CurrentFrame = 2;
                    break;
                case "hero":
                    animInstance.setAnimation("fall");
                    spr.angle = Geometry.Rad(180);
                    spr.offsetX = -30;
                    spr.offsetY = -70;
                    break;
            }
        }

        /// <summary>
        /// The kill animation centres on the camera's base point, the same centre that the lift
        /// commands use.
        /// </summary>
        public void BlowUp(string name) {
            var spr = (TextureSprite) level.storedSprites[name];
            var center = new Vector2(level.cam.BaseX, level.cam.BaseY);
            spr.AddAnimator(new KillMolstrom(level, spr, center));
        }

        /// <summary>
        /// Adding a second StrugglingGunner is avoided. An existing one is reactivated with its
        /// original offset and z-order, and the values passed in are ignored in that case.
        /// </summary>
        public void StartStruggling(string name, int offset, int targetZOrder) {
            var spr = (TextureSprite) level.storedSprites[name];
            if (!spr.HasAnimator<StrugglingGunner>()) {
                var strug = new StrugglingGunner(level, spr, molstrom, offset, targetZOrder);
                spr.AddAnimator(strug);
            }
            else {
                var strug = spr.MustGetAnimator<StrugglingGunner>();
                strug.Reactivate();
            }
        }

        /// <summary>
        /// Puts both gunners on Molstrom. The Mechanic gets offset -20 and z-order 400000, and
        /// Alphonse gets offset 40 and z-order 100.
        /// </summary>
        public void StartStruggling() {
            StartStruggling("Mechanic", -20, 400000);
            StartStruggling("Alphonse", 40, 100);
        }

        public bool HasLockedCharacters() {
            return locked.Count > 0;
        }

        public void ThrowToPositionIfLocked(string name, float x, float y) {
        }

        /// <summary>
        /// Throws both sprites of every pair the same way, then clears the set, which ends Update's
        /// x-syncing for them.
        /// </summary>
        public void ThrowLockedCharacters() {
            foreach (var pair in locked) {
                var a = pair.a;
                var b = pair.b;
                TryThrow(a);
                TryThrow(b);
            }

            locked.Clear();
        }

        /// <summary>
        /// Molstrom is never thrown. Other sprites go off at speed 5, 225 degrees, with bounce 0,
        /// so they do not rebound from the first wall. A sprite without ThrownByMolstrom is
        /// skipped.
        /// </summary>
        private void TryThrow(Sprite spr) {
            if (spr.spriteID == "Molstrom") {
                return;
            }

            var throwAnim = spr.TryGetAnimator<ThrownByMolstrom>();
            if (throwAnim.HasValue) {
                throwAnim.Value.Throw(5, new Deg(225), 0);
            }
        }

        /// <summary>
        /// Spawns the relics, splits them 30 ticks later, and 30 ticks after that floats them to
        /// (460, 300).
        /// </summary>
        public void ShowRelics() {
            relicManager.SpawnRelics();
            Delay(30, relicManager.SplitRelics);
            Delay(60, () => relicManager.FloatTo(460, 300));
        }

        public void MakeRelicsVisibleAt(int x, int y) {
            relicManager.SpawnRelicsAt(x, y);
        }

        public void FloatRelicTo(int index, int x, int y) {
            relicManager.FloatRelicTo(index, x, y);
        }

        public void RemoveRelics() {
            relicManager.RemoveRelics();
        }

        /// <summary>
        /// Launches one globe from each relic's drawn position, which is its centre plus its draw
        /// offset. The globe heads for the character matching the relic's colour: red to Alphonse,
        /// blue to Spiderguy, green to the Mechanic. If PlaceParticle yields nothing, that relic
        /// gets no globe. Any other colour throws.
        /// </summary>
        public void SpawnPower() {
            var relics = relicManager.relics;
            foreach (var relic in relics) {
                var spr = relic.self;
                var pos = spr.CenterPos + new Vector2(spr.offsetX, spr.offsetY);
                var particle = powerGlobes.PlaceParticle(pos, self.Layer);
                if (particle.HasValue) {
                    var orb = particle.Value.MustGetAnimator<PowerGlobe>();
                    var c = relic.RelicColor;
                    TextureSprite target;
                    switch (c) {
                        case RelicColor.Red:
                            target = alphonse;
                            break;
                        case RelicColor.Blue:
                            target = spiderguy;
                            break;
                        case RelicColor.Green:
                            target = geddy;
                            break;
                        default:
                            throw new Exception("Unhandled relic color.");
                    }

                    orb.SetTarget(target);
                }
            }
        }

        /// <summary>
        /// Relics take the three points in the manager's list order. More than three relics would
        /// index past positions and throw IndexOutOfRangeException.
        /// </summary>
        public void PlaceRelicsAt(int x1, int y1, int x2, int y2, int x3, int y3) {
            var positions = new[] {new Point(x1, y1), new Point(x2, y2), new Point(x3, y3)};
            var layer = level.layerDictionary["aboveLayer"];
            var relics = relicManager.relics;
            var i = 0;
            foreach (var relic in relics) {
                relic.self.Layer = layer;
                relic.self.SetPosition(positions[i]);
                // Each relic gets a random tilt between -20 and 20 degrees.
                relic.self.angle = (float) Rad.Between(-Geometry.Rad(20), Geometry.Rad(20));
                var grav = relic.self.MustGetAnimator<Gravity>();
                // Moves the relic down one pixel at a time until its Gravity reports contact
                // below, so it rests on the floor beneath the given point.
                while (!grav.CheckBottom()) {
                    relic.self.Y += 1;
                }

                ++i;
            }
        }

        /// <summary>
        /// Only moves the relics to the aboveLayer. Their position is left as it is.
        /// </summary>
        public void DropRelics() {
            var dropLayer = level.layerDictionary["aboveLayer"];
            foreach (var relic in relicManager.relics) {
                relic.self.Layer = dropLayer;
            }
        }

        public override void Update(Sprite parent) {
            base.Update(parent);
            if (!active) {
                return;
            }

            // The refill is a linear tween from 1 to MaxHealth, rounded to whole health. For
            // example, with MaxHealth 9 and healFactor 0.5 the hero has 5 health. The flag clears
            // once healFactor reaches 1.
            if (healing) {
                healFactor = healFactor.StepTowards(0.0075f, 1f);
                var start = 1;
                var end = level.CurrentPlayerInfo.MaxHealth;
                level.CurrentPlayerInfo.heroHealth = Utility.Round(Owlboy.GameMovements.Movements.Tween.ByFunction(start, end, healFactor,
                    Owlboy.GameMovements.Movements.Tween.LinearTween));
                if (healFactor >= 1) {
                    healing = false;
                }
            }

            // Keeps each pair moving as one. Both sprites take the owner's draw offset, and the
            // second is placed at the first's X plus the gap recorded when the pair was made. For
            // example, with a gap of 40, moving the first sprite to 120 puts the second at 160.
            foreach (var pair in locked) {
                pair.a.offsetX = self.offsetX;
                pair.b.offsetX = self.offsetX;
                pair.b.X = pair.a.X + pair.xDiff;
            }

            // Refreshes the owner's shake on ticks divisible by 14, so it keeps a steady sideways
            // jitter.
            if (level.ticks % 14 == 0) {
                SetShakeAmount(2, 0);
            }

            // After FadeOut, shakeAmount grows by 0.04 per tick, and every 10th tick the camera is
            // shaken with its whole-number part. It takes about 200 ticks to pass 8. From then on
            // the shake stays put and the screen fade value is stepped by one per tick (via
            // Max(255)).
            if (owlboyIsOver) {
                if (level.ticks % 10 == 0) {
                    level.cam.SetWildShake((int) shakeAmount, .2f, 3);
                }

                if (shakeAmount > 8) {
                    level.MainGameFrame.ScreenFade = (level.MainGameFrame.ScreenFade + 1).Max(255);
                }
                else {
                    shakeAmount += 0.04f;
                }
            }

            // Re-applied every tick, so the GUI stays shown even if other code hides it in
            // between.
            if (ForceHealthbarVisible) {
                level.guiRender.appear = true;
            }
        }

        #region Additional Classes

        /// <summary>
        /// Stores the horizontal gap between the two sprites at construction. Later moves of b do
        /// not change that gap.
        /// </summary>
        private class LockedPair {
            public readonly Sprite a;

            public readonly Sprite b;

            public readonly int xDiff;

            public LockedPair(Sprite a, Sprite b) {
                this.a = a;
                this.b = b;
                xDiff = b.X - a.X;
            }
        }

        /// <summary>
        /// A pooled particle that grows, eases into its target, and then flashes the target with a
        /// blend shader.
        /// </summary>
        private class PowerGlobe : BaseParticle {
            private readonly BlendColorShader shader;
            private TextureSprite target;
            private float scale;
            private float ratio;

            public PowerGlobe(Level level, TextureSprite self) : base(level, self) {
                shader = new BlendColorShader(_spriteHandler, Color.White, 0f);
            }

            public override void Update(Sprite parent) {
                base.Update(parent);
                // Grows in steps of 0.02 up to scale 0.4, which takes 20 ticks from the 0 set in
                // Reset.
                scale = scale.StepTowards(0.02f, 0.4f);
                // Eases 2% of the remaining distance toward the target's centre each tick. This
                // follows the target if it moves, and keeps slowing near it.
                ob.X = ob.X.EaseTowards(0.02f, target.CenterPos.X);
                ob.Y = ob.Y.EaseTowards(0.02f, target.CenterPos.Y);
                self.SetScale(scale);
                self.SetPosition(ob);
                // Flying continues until the globe's point enters the target's collision
                // rectangle. Once the globe hides itself, the Visible check is false, so the flash
                // phase continues even if the target moves away.
                if (self.Visible && !target.collisionRect.Contains(ob.AsPoint())) {
                    return;
                }

                // The flash lasts 50 ticks (1 / 0.02). Its alpha follows the Hop curve over that
                // span, and then the target's shader is removed and the globe is destroyed.
                ratio += 0.02f;
                self.Visible = false;
                target.Shader = shader;
                target.UseEffect = true;
                shader.Alpha = ByFunction(0f, 1f, ratio, Hop);
                if (ratio >= 1) {
                    target.UseEffect = false;
                    target.Shader = null;
                    self.destroy();
                }
            }

            public void SetTarget(TextureSprite target) {
                this.target = target;
            }

            /// <summary>
            /// Scale restarts at 0 on each reuse, so every globe grows in from nothing.
            /// </summary>
            public override void Reset() {
                base.Reset();
                scale = 0;
                self.SetScale(scale);
            }
        }

        /// <summary>
        /// A thrown arc with gravity 0.16 per tick. On the first wall contact the arc rebounds, and
        /// it stops when Gravity reports ground. It is inactive until Throw is called.
        /// </summary>
        private class ThrownByMolstrom : SpriteAnimator {
            private readonly Gravity gravity;
            private Vector2 velocity;
            private Vector2 pos;
            private bool collided;
            private float bounce;
            public Option<string> AnimOnLand;

            public ThrownByMolstrom(Level level, TextureSprite self) : base(level, self) {
                gravity = self.MustGetAnimator<Gravity>();
                active = false;
                bounce = .4f;
            }

            /// <summary>
            /// The physics start from the sprite's current position. The Mechanic plays "thrown"
            /// and every other sprite plays "fall".
            /// </summary>
            public virtual void Throw(float speed, Deg deg, float bounce) {
                this.bounce = bounce;
                pos = self.Pos;
                velocity = Geometry.ToVector(speed, deg);
                active = true;
                collided = false;
                switch (self.spriteID) {
                    case "Mechanic":
                        self.Animator.PlayAnimation("thrown");
                        break;
                    default:
                        self.Animator.PlayAnimation("fall");
                        break;
                }
            }

            public override void Update(Sprite parent) {
                base.Update(parent);
                if (!active) {
                    return;
                }

                velocity.Y += 0.16f;
                pos += velocity;
                self.SetPosition(pos);
                // Probes 30 pixels above the sprite's position, ten pixels to each side. Only the
                // first hit is handled, so later walls are passed through.
                if (!collided && IsColliding(pos.WithOffset(0, -30))) {
                    collided = true;
                    // Reverses the horizontal speed, scaled by the bounce factor. For example,
                    // speed 5 with bounce 0.4 becomes -2. Upward speed is damped by the same
                    // factor, while falling speed is kept.
                    velocity.X *= -bounce;
                    level.cam.SetWildShake(4, 0.2f, 3);
                    if (velocity.Y < 0) {
                        velocity.Y *= bounce;
                    }

                    // The sprite is nudged sideways in the new direction until it is clear of the
                    // wall. With bounce 0 the speed is 0, so the nudge goes
                    // right.
                    while (IsColliding(pos.WithOffset(0, -30))) {
                        if (velocity.X < 0) {
                            pos.X -= 1;
                            self.X -= 1;
                        }
                        else {
                            pos.X += 1;
                            self.X += 1;
                        }
                    }
                }

                // Lands only once Gravity reports contact. Until then the arc continues on the
                // next tick.
                if (!gravity.CheckBottom()) {
                    return;
                }

                active = false;
                if (AnimOnLand.HasValue) {
                    self.Animator.PlayAnimation(AnimOnLand.Value);
                }
                else {
                    self.Animator.PlayAnimation("idle");
                }

                // Lifts the sprite pixel by pixel while Gravity still reports contact, so it ends
                // just clear of the overlap.
                while (gravity.CheckBottom()) {
                    pos.Y -= 1;
                    self.Y -= 1;
                }
            }

            /// <summary>
            /// Tests two points 10 pixels left and right of the given position at its height, and
            /// counts either one hitting an obstacle as a collision.
            /// </summary>
            private bool IsColliding(Vector2 pos) {
                var left = (int) pos.X - 10;
                var right = (int) pos.X + 10;
                var leftCollide = level.col.IsObstacle(left, (int) pos.Y);
                var rightCollide = level.col.IsObstacle(right, (int) pos.Y);
                return leftCollide || rightCollide;
            }
        }

        /// <summary>
        /// Moves the sprite along a fixed-height Bezier hop to a horizontal target, then settles it
        /// on the ground.
        /// </summary>
        private class ThrowToPosition : SpriteAnimator {
            private readonly Gravity grav;
            private Option<BezierPath> mPath;
            private float ratio;
            private float ratioIncrement;

            public ThrowToPosition(Level level, TextureSprite self) : base(level, self) {
                grav = self.MustGetAnimator<Gravity>();
            }

            /// <summary>
            /// Builds the arc at the sprite's current height. The two control points sit 50 pixels
            /// higher at one third and two thirds of the span. The step is 5 / |xDiff|, so a
            /// 100-pixel throw finishes in 20 ticks. A zero span gives an infinite step, so the
            /// throw finishes on the first tick.
            /// </summary>
            public void SetTarget(float x, float y) {
                var height = 50;
                var origin = self.Pos;
                var dest = new Vector2(x, self.Y);
                var xDiff = dest.X - origin.X;

                var q1 = new Vector2(origin.X + xDiff * 0.33f, self.Y - height);
                var q4 = new Vector2(origin.X + xDiff * 0.66f, self.Y - height);
                mPath = new BezierPath(origin, q1, q4, dest);
                ratioIncrement = 1f / Utility.Abs(xDiff) * 5;
                ratio = 0;
            }

            public bool HasTarget => mPath.HasValue;

            public void ThrowTo(float x, float y) {
                SetTarget(x, y);
                active = true;
            }

            public override void Update(Sprite parent) {
                if (!active) {
                    return;
                }

                if (!mPath.HasValue) {
                    return;
                }

                var path = mPath.Value;
                var pos = path.PositionAt(ratio);
                self.SetPosition(pos);
                ratio += ratioIncrement;
                // Snaps to the exact end of the path and faces the sprite by comparing the control
                // points' X, which depends on the throw direction. It then drops the sprite until
                // Gravity reports ground and clears the path, so HasTarget becomes false.
                if (ratio >= 1) {
                    self.SetPosition(path.PositionAt(1));
                    self.IsFlipped = path.Q1.X < path.Q4.X;
                    while (!grav.CheckBottom()) {
                        self.Y += 1;
                    }

                    active = false;
                    mPath = Option<BezierPath>.None;
                }
            }
        }

        /// <summary>
        /// Three-phase motion for the cast: Rising along a curve away from a centre, BlownAway
        /// accelerating outward while darkening, and BlowingUp, which darkens the sprite and bursts
        /// it into dust.
        /// </summary>
        private class BlownAway : SpriteAnimator {
            private readonly Pool<DeadMolstromParticle> dust;
            private int origOffsetX, origOffsetY;
            private State state;
            private Vector2 velocity;
            private Vector2 pos;
            private Vector2 epicenter;
            private BezierPath path;
            private TweenFunction tween;
            private float ratio;

            public BlownAway(Level level, TextureSprite self) : base(level, self) {
                active = false;
                // The dust pool is shared under one name, so every BlownAway instance draws on the
                // same 200 particles.
                dust = SharedAnims<DeadMolstromParticle>("deadMolstromParticle", level, 200, "white", 32, 32);
            }

            /// <summary>
            /// Ignored once the sprite is blowing up. The original draw offsets are saved so the
            /// wobble in Update is added to them rather than accumulated.
            /// </summary>
            public void Rise(Vector2 center, float? angle = null) {
                if (state == State.BlowingUp) {
                    return;
                }

                switch (self.spriteID) {
                    case "Alphonse":
                        self.MustGetAnimator<GunnerAlphonseMovement>().isUsingCustomFallAnimation = true;
                        break;
                    case "Spiderguy":
                        self.MustGetAnimator<GunnerSpiderguyMovement>().isUsingCustomFallAnimation = true;
                        break;
                }

                origOffsetX = self.offsetX;
                origOffsetY = self.offsetY;
                epicenter = center;
                state = State.Rising;
                active = true;
                var q1 = new Vector2(0, 0);
                var q2 = new Vector2(0.2f, 0.6f);
                var q3 = new Vector2(0.6f, 0.8f);
                var q4 = new Vector2(1, 1);
                tween = new Bezier(q1, q2, q3, q4);
                // Without an angle, the sprite rises along the line from the centre through
                // itself. The destination is 200 pixels from the centre in that direction.
                var a = angle ?? Rad.Direction(center, self.Pos);
                var distance = 200;
                var p0 = self.Pos;
                var d = center + Geometry.ToVector(distance, a);
                var diff = d - p0;
                var dist = diff.Length();
                var dx = dist / 3;
                var dy = diff / 3;
                // Both inner control points sit at thirds of the straight line and are pushed
                // sideways by a third of its length, away from the centre's side. For example,
                // with a 300-pixel line and the sprite left of the centre, they shift 100 pixels
                // left.
                var flip = self.X < center.X ? -dx : dx;
                var p1 = p0 + dy + new Vector2(flip, 0);
                var p2 = p0 + dy * 2 + new Vector2(flip, 0);
                path = new BezierPath(p0, p1, p2, d);
            }

            public void FadeAndBlowUp(Vector2 epicenter) {
                this.epicenter = epicenter;
                active = true;
                ratio = 0;
                state = State.BlowingUp;
            }

            /// <summary>
            /// The direction comes from the stored epicenter and the sprite's centre, starting at
            /// speed 1.
            /// </summary>
            public void Launch(float force, float angleAsDeg) {
                var angle = Rad.Direction(epicenter, self.CenterPos);
                pos = self.Pos;
                velocity = Geometry.ToVector(1, angle);
                active = true;
                ratio = 0;
                state = State.BlownAway;
            }

            public override void Update(Sprite parent) {
                base.Update(parent);
                if (!active) {
                    return;
                }

                switch (state) {
                    case State.Rising:
                        switch (self.spriteID) {
                            case "Mechanic":
                            case "Alphonse":
                            case "Spiderguy":
                                var animName1 = self.Animator.AnimationPlaying;
                                if (!animName1.Equals("floating") && !animName1.Equals("floatingTalk")) {
                                    self.Animator.PlayAnimation("floating");
                                }

                                break;
                        }

                        // The rise goes through the eased Bezier at 0.005 per tick. On top of the
                        // path, the draw offset wobbles toward and away from the epicenter by up
                        // to 20 pixels, following the sine of ratio * 4 truncated to whole pixels.
                        ratio += 0.005f;
                        var t = ByFunction(0, 1, Utility.Max(ratio, 1), tween);
                        pos = path.PositionAt(t);
                        var angleToMolstrom = Rad.Direction(self.Pos, epicenter);
                        var f = ratio * 4;
                        var r = (int) (Geometry.Sin(f) * 20);
                        var v = Geometry.ToVector(r, angleToMolstrom);
                        self.offsetX = origOffsetX + (int) v.X;
                        self.offsetY = origOffsetY + (int) v.Y;
                        self.SetPosition(pos);
                        break;
                    case State.BlownAway:
                        switch (self.spriteID) {
                            case "Mechanic":
                            case "Alphonse":
                            case "Spiderguy":
                                var animName2 = self.Animator.AnimationPlaying;
                                if (!animName2.Equals("floating") && !animName2.Equals("floatingTalk")) {
                                    self.Animator.PlayAnimation("floating");
                                }

                                break;
                        }

                        // The tint moves from white to black in steps of 0.08. Each tick adds 0.2
                        // along the current heading, so the sprite speeds up in a straight line.
                        ratio += 0.08f;
                        self.Tint = ByFunction(Color.White, Color.Black, Utility.Max(ratio, 1), Tween.LinearTween);
                        var angle = Geometry.GetAngle(velocity);
                        velocity += Geometry.ToVector(0.2f, angle);
                        pos += velocity;
                        self.SetPosition(pos);
                        break;
                    case State.BlowingUp:
                        ratio += 0.08f;
                        self.Tint = ByFunction(Color.White, Color.Black, Utility.Max(ratio, 1), Tween.LinearTween);
                        // At 0.08 per tick, ratio passes 3 after 38 ticks. The sprite is then
                        // destroyed and the whole dust pool is placed in its collision rectangle
                        // shifted 60 pixels down. Every active particle is sent outward from the
                        // epicenter.
                        if (ratio >= 3) {
                            self.destroy();
                            var particle = self.collisionRect.WithOffset(0, 60);
                            dust.PlaceSeveral(particle, dust.Count, self.Layer);
                            foreach (var p in dust.ActiveParticles) {
                                p.SetCenter(epicenter);
                            }
                        }

                        break;
                }
            }

            private enum State {
                Rising, BlownAway, BlowingUp
            }

            /// <summary>
            /// A black square of 2 plus a random extra size. It returns itself to its pool when
            /// destroyed.
            /// </summary>
            private class DeadMolstromParticle : BaseParticle, IRecycler {
                private readonly Pool<DeadMolstromParticle> pool;

                public DeadMolstromParticle(
                    Level level,
                    TextureSprite self,
                    Pool<DeadMolstromParticle> pool) : base(level, self) {
                    this.pool = pool;
                    self.Tint = Color.Black;
                    var size = 2 + Utility.Randomize(2);
                    self.SetDestinationRectBounds(size, size);
                }

                /// <summary>
                /// Fires the particle away from the centre at speed 10. Alpha starts at 2, so at
                /// 0.02 per tick it reaches 1 after 50 ticks and 0 after 100.
                /// </summary>
                public void SetCenter(Vector2 center) {
                    var a = Geometry.PointDirection(center, self.Pos);
                    velocity = ToVectorFastWrapped(10, a);
                    self.Alpha = 2;
                }

                public override void Update(Sprite parent) {
                    base.Update(parent);
                    // The speed drops by 10% each tick, so the burst slows to a drift while it
                    // fades.
                    velocity *= 0.9f;
                    self.Alpha -= 0.02f;
                    UpdatePos();
                }

                /// <summary>
                /// Requeues on destroy, so the 200-particle pool refills for the next blow-up.
                /// </summary>
                public override void OnDestroy(Sprite parent) {
                    base.OnDestroy(parent);
                    Requeue();
                }

                public void Requeue() {
                    pool.Requeue(this);
                }

                public void Place() {
                    Reset();
                }
            }
        }

        #endregion
    }
}
