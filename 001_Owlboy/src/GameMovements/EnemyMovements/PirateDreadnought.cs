/*
 * Runs a large flying enemy ship and the sprites attached to it: towers, back fences, propeller,
 * bomb hatch, chute window, a worker minion and an under-turret. The constructor builds these
 * sprites, then reads save flags to decide whether the ship is removed at once, already defeated,
 * or alive with a touch door under its hull. Each frame, Update either keeps the door in step with
 * the hull (with optional bobbing), or, once the ship is defeated, sinks and darkens the hull
 * while setting off explosion bursts until it turns black and fades. SetEffects and UpdateTints
 * copy the hull's solid-white shader state and its tint onto the attached sprites.
 * LoadAdditionalContent must run after the constructor so the hatch sound and the turret content
 * are wired.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.EnvironmentMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class PirateDreadnought : SpriteAnimator
    {
        private readonly TextureSprite towers;
        private readonly TextureSprite backFences;
        private readonly TextureSprite underSuperTurret;
        /// <summary>
        /// Built inactive and never added as an animator; Update switches it on only for its own
        /// call, so bobbing happens only while BobbingActive is set.
        /// </summary>
        private readonly VerticalSinWaveMovement sinMovement;
        private readonly Sprite bottomDoor;
        private readonly Sprite mouthDoor;
        /// <summary>
        /// Read once in the constructor from the player's persistent flags, so Asploded reports the
        /// state at construction, not a defeat that happens later.
        /// </summary>
        private readonly bool asploded;
        private readonly bool gone;
        private TextureSprite sprBombHatch;
        private readonly DreadnaughtBombHatch hatchMove;
        private readonly SearchShipMovement[] turrets;
        private readonly SpriteList upperLayer;

        private Vector2 doorPos;
        private Vector2 mouthDoorPos;
        /// <summary>
        /// Counts defeat bursts; at 70 the bursts stop and the fade-out check takes over.
        /// </summary>
        private int numberOfDefeatExplosions;
        private int defeatedCooldown;
        /// <summary>
        /// Next cooldown between bursts; it shrinks by 10 after each burst, and the cooldown is
        /// never allowed below 10.
        /// </summary>
        private int defeatedStepsToTake;
        private int currentIndex;

        private FadeOutAndDestroy fade;

        private List<TextureSprite> fireSpawners;
        private List<TextureSprite> flames;
        private TextureSprite sprBack;
        private TextureSprite sprWindow;
        private TextureSprite sprWindowPirate;
        private TextureSprite sprWindowLight;
        private TextureSprite sprWindowOverlay;
        /// <summary>
        /// Frames since the sinking began; it drives the drift, the tilt and the darkening.
        /// </summary>
        private int fallTimer;

        public PirateDreadnought(Level level, TextureSprite ts, SpriteList currentLayer, SpriteList upperLayer,
            string doorDestination, int doorX, int doorY, bool flipped)
            : base(level, ts)
        {
            // Centring the origin makes the hull's X/Y its middle; AddCollision and the door
            // offset both subtract this origin to get hull-relative coordinates.
            self.setOriginMiddle();
            // The solid-white shader is what SetEffects toggles; Update turns it off every frame,
            // so a burst makes the hull flash white for a single frame.
            self.SpriteRenderer.shader = new FullColorShader(_spriteHandler, "solidColor", Color.White);

            this.upperLayer = upperLayer;
            // Flames and fire sources are created on laserLayer, so clearing its tint draws them
            // without the level tint.
            level.layerDictionary["laserLayer"].LayerTint = null;

            if (flipped)
            {
                self.flipped = SpriteEffects.FlipHorizontally;
            }

            towers = TextureSprite.CreateSprite("Levels\\DungeonPirate\\dreadnoughtTowers_597x367", 597, 367, self.X, self.Y, "backLayer", level);
            backFences = TextureSprite.CreateSprite("Levels\\DungeonPirate\\dreadnoughtBack_524x99", 524, 99, self.X, self.Y, "backLayer", level);
            towers.setOriginBottom();
            backFences.setOriginBottom();

            towers.IsFlipped = self.IsFlipped;
            backFences.IsFlipped = self.IsFlipped;

            // The sprites follow the hull with zero offsets, so these origin shifts alone set
            // where the towers and fences sit relative to it.
            towers.origin += new Vector2(-340.0f, 35f);
            backFences.origin += new Vector2(309.0f, 143.0f);

            // The shader is loaded now but left off until SetEffects enables it during a burst.
            towers.TexRenderer.shader = new FullColorShader(_spriteHandler, "solidColor", Color.White);
            towers.TexRenderer.shader.LoadEffect();
            towers.TexRenderer.SetUseEffect(false);

            backFences.TexRenderer.shader = new FullColorShader(_spriteHandler, "solidColor", Color.White);
            backFences.TexRenderer.shader.LoadEffect();
            backFences.TexRenderer.SetUseEffect(false);

            towers.AddAnimator(new FollowTarget(level, towers, self, 0, 0, 0) { FollowAngle = true, FollowAlpha = true });
            backFences.AddAnimator(new FollowTarget(level, backFences, self, 0, 0, 0) { FollowAngle = true, FollowAlpha = true });

            // The array has to exist before AddCollision, which writes slot 0 into it.
            self.ObstacleCollisionList = new Rectangle[1];

            AddCollision(index: 0, x: 202, y: 286, width: 396, height: 16);

            sinMovement = new VerticalSinWaveMovement(_spriteHandler, self, 0.01f, 40, false) { active = false };

            turrets = new SearchShipMovement[0];

            foreach (SearchShipMovement turret in turrets)
            {
                if (turret != null) { self.AddAnimator(turret); }
            }

            var destroyer = new DreadnoughtDestructionManager(level, self);
            self.AddAnimator(destroyer);

            // Propeller
            var sprPropeller = TextureSprite.CreateSprite(
                level,
                "Levels\\DungeonPirate\\sprFan_114x67_strip12",
                114,
                67,
                self.X,
                self.Y,
                self.Layer,
                true);

                // Suffixing the hull's spriteID keeps the sprite keys distinct when a level has
                // more than one ship.
                sprPropeller.spriteID = self.spriteID + "Propeller";
                sprPropeller.AddAnimator(new LightweightAnimator(level, sprPropeller, 12, 0.06f, false, true));
                // Held 33,231 from the hull and mirrored with it, so a flipped ship keeps its
                // propeller on the matching side.
                sprPropeller.AddAnimator(new FollowTarget(level, sprPropeller, self, 33, 231, int.MaxValue) { TargetFlipped = true });
                sprPropeller.IsFlipped = self.IsFlipped;

            var wallLayer = level.layerDictionary["walllayer"];

            var chuteLayer = level.layerDictionary["backLayer"];

            var aboveLayer = level.layerDictionary["aboveLayer"];

            // Hatch
            const string bombHatch = @"Levels\AdventAttack\_NewDreadnought\bombChuteSheet_234x135";

            // Placed once relative to the hull's position at construction: 510 pixels left of it
            // and 192 below.
            sprBombHatch = TextureSprite.CreateSprite(level, bombHatch, 234, 135, self.X - 510, self.Y + 192, chuteLayer, true);
            sprBombHatch.spriteID = self.spriteID + "Hatch";
            // The hatch animator is kept so LoadAdditionalContent can give it the level's sound
            // manager.
            hatchMove = new DreadnaughtBombHatch(level, sprBombHatch);
            sprBombHatch.AddAnimator(hatchMove);

            // Worker minion
            const int xPos = 130;
            const int yPos = 2381;

            // The worker stands at fixed map coordinates, not hull-relative ones; the origin 50,82
            // puts its position at its feet.
            sprWindowPirate = TextureSprite.CreateSprite(level, @"Enemies\PirateMinion\spr_PirateMinionWorker_100x82", 100, 82, xPos, yPos, wallLayer, true);
            sprWindowPirate.IsFlipped = true;
            sprWindowPirate.SetOrigin(50, 82);

            sprWindowPirate.spriteID = "WindowPirate";
            level.AddToNpcList(sprWindowPirate);

            var workerBehaviour = new PirateWorkerBase(level, sprWindowPirate);
            // Gravity is off so the worker stays at the window instead of falling.
            workerBehaviour.SetGravity(false);
            workerBehaviour.AddTo(sprWindowPirate);

            // Repositioned after its behaviour is attached, so the placement used is 128,2470.
            sprWindowPirate.SetPosition(128, 2470);

            // Chute
            const string wallOverlay = @"Levels\AdventAttack\_NewDreadnought\chuteWindowOverlay";

            // The overlay, window and light are hull offsets on the wall layer; the light is drawn
            // half transparent.
            sprWindowOverlay = TextureSprite.CreateSprite(level, wallOverlay, 187, 137, self.X - 643, self.Y + 237, wallLayer, true);

            const string wall = @"Levels\AdventAttack\_NewDreadnought\chuteWindow_100x98_strip2";

            sprWindow = TextureSprite.CreateSprite(level, wall, 100, 98, self.X - 547, self.Y + 261, wallLayer, true);

            const string wallLight = @"Levels\AdventAttack\_NewDreadnought\chuteWindowLightFront";

            sprWindowLight = TextureSprite.CreateSprite(level, wallLight, 42, 39, self.X - 519, self.Y + 279, wallLayer, true);
            sprWindowLight.Alpha = 0.5f;

            // Turret
            underSuperTurret = TextureSprite.FromTextureName(level, @"Levels\DungeonPirate\sprSuperTurret_120x129", 120, 129, aboveLayer);
            underSuperTurret.spriteID = self.spriteID + "BottomMegaTurret";
            // The turret takes the hull's defined rectangles 0, 2 and 4, so the hull texture must
            // define at least five.
            underSuperTurret.AddAnimator(new SuperTurret(level, underSuperTurret, self.definedRectangles[0],
                self.definedRectangles[2], self.definedRectangles[4]));
            underSuperTurret.X = self.X - 542;
            underSuperTurret.Y = self.Y + 346;
            underSuperTurret.IsFlipped = self.IsFlipped;
            // Stored by its ID so other code can find the turret through storedSprites.
            level.storedSprites[underSuperTurret.spriteID] = underSuperTurret;
            level.AddToNpcList(underSuperTurret);

            // "Dead" comes from the player's saved flags and "Gone" from the level's flags; the
            // two together choose among removal, the defeated path and the live path.
            asploded = level.CurrentPlayerInfo.gameFlags.ContainsKey(self.spriteID + "Dead");
            gone = level.Flags.ContainsKey(self.spriteID + "Gone");

            // A ship already gone tears down every attached sprite and returns, so no door is
            // built and no death event is registered.
            if (gone)
            {
                towers.destroy();
                backFences.destroy();
                sprPropeller.destroy();
                sprBombHatch.destroy();
                underSuperTurret.destroy();
                sprPropeller.destroy();
                self.destroy();
                return;
            }

            // A defeated ship moves from aboveLayer to backLayer just behind the hero, loses its
            // weapon sprites and gets no door.
            if (asploded)
            {
                level.layerDictionary["aboveLayer"].Remove(self);
                self.AddToLayer(level, "backLayer");
                self.zOrder = level.hero.zOrder - 1;

                if (!gone)
                {
                    // Swapping "Dead" for "Gone" in the level flags sends the next construction
                    // with this level state down the early-removal path.
                    level.Flags.Remove(self.spriteID + "Dead");
                    level.Flags.Add(self.spriteID + "Gone", 1);
                }

                // Burst cooldowns then run 30, 20, 10, 10, … frames, because each burst takes 10
                // off this step and the cooldown has a floor of 10.
                defeatedStepsToTake = 30;

                foreach (SearchShipMovement turret in turrets)
                {
                    turret.active = false;
                    turret.Visible = false;
                }

                underSuperTurret.destroy();
                sprBombHatch.destroy();
                sprPropeller.destroy();
            }
            else
            {
                // The door is an invisible touch trigger; in Update its position is the hull
                // position plus doorPos.
                bottomDoor = new Sprite();
                // The offset is measured from the texture's top-left; with origin 400,300 it
                // becomes 570,310 from the hull centre.
                doorPos = new Vector2(-self.origin.X + 970, -self.origin.Y + 610);
                bottomDoor.X = self.X + (int)doorPos.X;
                bottomDoor.Y = self.Y + (int)doorPos.Y;
                bottomDoor.collisionDefinition.Width = 137;
                bottomDoor.collisionDefinition.Height = 77;
                bottomDoor.X = bottomDoor.X;
                bottomDoor.spriteID = self.spriteID + "hatch";
                bottomDoor.AlterableValues["newX"] = doorX;
                bottomDoor.AlterableValues["newY"] = doorY;
                bottomDoor.AlterableStrings["mapFileName"] = doorDestination;

                if (self.flipped == SpriteEffects.FlipHorizontally)
                {
                    // Mirrors only X for a flipped hull: with origin X 400 and width 137 this
                    // gives 400 − 970 − 137 = −707; Y stays as it was.
                    doorPos = new Vector2(self.origin.X - 970 - bottomDoor.collisionDefinition.Width, doorPos.Y);
                }

                level.doorListTouch.Add(bottomDoor.spriteID, bottomDoor);
                level.allDoors.Add(bottomDoor.spriteID, bottomDoor);
                // Touching the door loads mapFileName at newX/newY, without exiting, saving state
                // or a transition.
                bottomDoor.AlterableValues["sendToNewMap"] = 1;
                bottomDoor.AlterableValues["exitCurrentMap"] = 0;
                bottomDoor.AlterableValues["saveMapState"] = 0;
                bottomDoor.AlterableValues["transition"] = 0;
                bottomDoor.AlterableValues["active"] = 1;
            }

            // Registers this ship's death scene; LoadAdditionalContent starts it when the ship
            // loads already defeated.
            LevelCreator.AddEvent(level, @"AdventBattle\" + self.spriteID + "DeathScene");
        }

        public void CreateFire()
        {
            // An invisible 32×32 anchor at the hull centre carries the one WindManager shared by
            // all six fire sources.
            var spawnPoint = TextureSprite.CreateSprite(level, "white", 32, 32, self.X, self.Y, self.Layer, true);
            spawnPoint.Alpha = 0.0f;

            var manager = new WindManager(level, spawnPoint);
            spawnPoint.AddAnimator(manager);

            // The list is replaced on each call, so only the spawners from the latest call are
            // kept in it.
            fireSpawners = new List<TextureSprite>();
            // Arguments are the hull offset x, y, then radius, force and angle for each source.
            CreateFireSource(-44, 249, manager, 23.0f, 6.1f, 1.0f);
            CreateFireSource(67, 23, manager, 13.0f, 3.2f, 0.0f);
            CreateFireSource(-238, -81, manager, 0.0f, 1.8f, 6.3f);
            CreateFireSource(189, 135, manager, 14.0f, 3.6f, 0.0f);
            CreateFireSource(-202, -80, manager, 0.0f, 3.2f, -0.39f);
            CreateFireSource(189, 123, manager, 15.0f, 2.2f, 1.0f);
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();

            // A defeated hull stops blocking movement but is still put on the level's obstacle
            // list.
            if (asploded)
            {
                self.ObstacleEnabled = false;
                self.ObstacleCollisionList = null;
                level.AddToObstacleList(self);

                if (!gone)
                {
                    StartEvent(@"AdventBattle\" + self.spriteID + "DeathScene");
                }
            }

            // A sprite stored as "ExplosionManager" must exist in the level; its ambient sound
            // manager drives the hatch sounds.
            var explosionManager = level.storedSprites["ExplosionManager"];
            var soundManager = explosionManager.GetAnimator<AmbientSoundManager>();
            sprBombHatch.MustGetAnimator<DreadnaughtBombHatch>().SoundManager = soundManager;
            underSuperTurret.GetAnimator<SuperTurret>().LoadAdditionalContent();
        }

        /// <summary>
        /// The first seven flames use the small 30×47 strip and every later one the large 62×58
        /// strip; offsets from the hull become world coordinates, and RelativePositioner keeps each
        /// flame with the hull.
        /// </summary>
        private void CreateFlame(int x, int y)
        {
            if (flames.Count >= 7)
            {
                var worldY = y + self.Y;

                x += self.X;
                TextureSprite flame = TextureSprite.CreateSprite("Effects\\flame_62x58_strip8", 62, 58, x, worldY, "laserLayer",
                    level);
                flame.AddAnimator(new LightweightAnimator(level, flame, 8, 0.06f, false, true));
                flame.AddAnimator(new RelativePositioner(level, flame, self));
                flames.Add(flame);
            }
            else
            {
                var worldY = y + self.Y;

                x += self.X;
                TextureSprite flame = TextureSprite.CreateSprite("Effects\\flame_30x47_strip8", 30, 47, x, worldY, "laserLayer",
                    level);
                flame.AddAnimator(new LightweightAnimator(level, flame, 8, 0.06f, false, true));
                flame.AddAnimator(new RelativePositioner(level, flame, self));
                flames.Add(flame);
            }
        }

        /// <summary>
        /// Converts the hull offset to a world position; with the hull at 1000,2000, the offset
        /// −44,249 gives 956,2249.
        /// </summary>
        private void CreateFireSource(int x, int y, WindManager windSource, float radius, float force, float angle)
        {
            var worldY = y + self.Y;
            x += self.X;

            var fireParticle = TextureSprite.CreateSprite("white", 32, 32, x, worldY, "laserLayer", level);
            fireParticle.AddAnimator(new FireParticleSource(level, fireParticle)
            {
                WindManager = windSource,
                Radius = radius,
                Force = force,
                Angle = angle
            });

            fireParticle.AddAnimator(new RelativePositioner(level, fireParticle, self));
            fireSpawners.Add(fireParticle);
        }

        /// <summary>
        /// Looks up two fixed NPC keys; a missing sprite or a sprite without this animator counts
        /// as dead, so the result is true only if every ship found has Asploded set.
        /// </summary>
        public bool AllDreadnoughtsDead()
        {
            var result = true;

            Sprite pirateShip1 = null;
            Sprite pirateShip2 = null;

            PirateDreadnought pirate1 = null;
            PirateDreadnought pirate2 = null;

            if (level.npcList.ContainsKey("pirateShip1"))
            {
                pirateShip1 = level.npcList["pirateShip1"];
            }

            if (level.npcList.ContainsKey("pirateShip2Temp"))
            {
                pirateShip2 = level.npcList["pirateShip2Temp"];
            }

            if (pirateShip1 != null)
            {
                pirate1 = pirateShip1.GetAnimator<PirateDreadnought>();
            }

            if (pirateShip2 != null)
            {
                pirate2 = pirateShip2.GetAnimator<PirateDreadnought>();
            }

            result &= (pirate1 == null || pirate1.Asploded);
            result &= (pirate2 == null || pirate2.Asploded);
            return result;
        }

        public bool Asploded
        {
            get { return asploded; }
        }

        public TextureSprite SuperTurret
        {
            get { return underSuperTurret; }
        }

        /// <summary>
        /// Set from outside the class; it gates the sine bob in Update.
        /// </summary>
        public bool BobbingActive { get; set; }

        public override void Update(Sprite parent)
        {
            // Nothing runs while the animator is inactive or before DelaySeconds have passed since
            // StartSeconds.
            var time = _spriteHandler.CurrentElapsedTime - StartSeconds;

            if (!active || time < DelaySeconds)
                return;

            // Resetting the shader every frame limits each burst's white flash to one frame.
            SetEffects(false);

            if (!asploded)
            {
                if (BobbingActive)
                {
                    sinMovement.active = true;
                    sinMovement.Update(self);
                    sinMovement.active = false;
                }

                // Door positions are refreshed every frame so the triggers move with the bobbing
                // hull.
                bottomDoor.X = self.X + (int)doorPos.X;
                bottomDoor.Y = self.Y + (int)doorPos.Y;

                if (mouthDoor != null)
                {
                    mouthDoor.X = self.X + (int)mouthDoorPos.X;
                    mouthDoor.Y = self.Y + (int)mouthDoorPos.Y;
                }

                var found = false;

                // If any turret sees a target, every turret is told to spot it; if none does,
                // searching is switched off on all of them.
                foreach (var turret in turrets)
                {
                    if (turret == null || !turret.FoundTarget())
                        continue;

                    found = true;

                    foreach (var searchShipMovement in turrets)
                    {
                        searchShipMovement?.SpotTarget();
                    }
                }

                if (!found)
                {
                    foreach (var searchShipMovement in turrets)
                    {
                        if (searchShipMovement != null)
                        {
                            searchShipMovement.SearchActivated = (false);
                        }
                    }
                }
            }
            else
            {
                // While sinking, the hull drifts one pixel every other frame away from the map's
                // horizontal centre and drops one pixel every frame; the tilt grows by 1/5000 rad
                // per frame, so it reaches −0.1 after 500 frames.
                if (fallTimer % 2 == 0)
                {
                    self.X += (self.X < GameInfo.mapSize.X / 2f) ? -1 : 1;
                }

                self.Y += 1;
                self.angle = (-fallTimer / 5000.0f);
                // Integer division leaves the tint unchanged for the first 550 frames, then takes
                // 1 per frame until frame 1099 and 2 per frame after that; XNA's int Color
                // constructor clamps to 0, so a white hull reaches black around frame 804.
                self.Tint = new Color(self.Tint.R - fallTimer / 550, self.Tint.G - fallTimer / 550, self.Tint.B - fallTimer / 550, self.Tint.A);
                fallTimer++;

                // Bursts continue only until 70 have fired, each one waiting for the cooldown to
                // run down.
                if (numberOfDefeatExplosions < 70)
                {
                    defeatedCooldown--;

                    if (defeatedCooldown <= 0)
                    {
                        numberOfDefeatExplosions++;

                        if (numberOfDefeatExplosions == 200)
                        {

                            AudioManager.PlaySound("PirateDreadnoughtFinalExplosion", "sndExplodeBig");
                            level.cam.SetShakeAmount(12.0f, 0.5f);
                            level.effects.CreateDustEffect(parent.X - 25, parent.Y - 50, 100, 500, (GamedevUtility.NonNull<SpriteList>)upperLayer);
                        }
                        else
                        {
                            if (numberOfDefeatExplosions == 199)
                            {
                                defeatedCooldown = 30;
                            }
                            else
                            {
                                defeatedCooldown = defeatedStepsToTake;
                                defeatedStepsToTake -= 10;
                            }

                            if (defeatedCooldown < 10)
                            {
                                defeatedCooldown = 10;
                            }

                            // Each burst scatters eight explosions in a 1000×200 box centred on
                            // the hull, drawn on the upper layer.
                            for (var loop = 0; loop < 8; loop++)
                            {
                                var x = self.X - 500 + GameInfo.random.Next(1000);
                                var y = self.Y - 100 + GameInfo.random.Next(200);
                                level.effects.CreateExplosionEffect(x, y, (GamedevUtility.NonNull<SpriteList>)upperLayer);
                            }

                            SetEffects(true);

                            // Any explosion sound still playing is stopped first, so rapid bursts
                            // restart the sound instead of stacking it.
                            if (AudioManager.isSoundPlaying("explode"))
                            {
                                AudioManager.stopSound("explode");
                            }

                            AudioManager.PlaySound("PirateDreadnoughtExplode", "explode");
                        }
                    }
                }
                else if (fade == null)
                {
                    // Once the bursts are done, the fade is attached only after the tint has
                    // reached pure black, and the null check stops it being attached twice.
                    if (self.Tint.Equals(Color.Black))
                    {
                        fade = new FadeOutAndDestroy(level.sprites, 0.005f, self);
                        self.AddAnimator(fade);
                    }
                }
            }

            // Tints are copied in every state, so the towers and fences darken along with the
            // sinking hull.
            UpdateTints();
        }

        /// <summary>
        /// One switch for the hull, towers, fences and hatch, so they flash together.
        /// </summary>
        private void SetEffects(bool b)
        {
            self.TexRenderer.SetUseEffect(b);
            towers.TexRenderer.SetUseEffect(b);
            backFences.TexRenderer.SetUseEffect(b);
            sprBombHatch.TexRenderer.SetUseEffect(b);
        }

        private void UpdateTints()
        {
            towers.Tint = self.Tint;
            backFences.Tint = self.Tint;
        }

        /// <summary>
        /// Turns a rectangle in texture coordinates into one relative to the origin, mirroring X
        /// when the hull is flipped; with origin 400,300, x 202 and width 396 give x −198 either
        /// way, and y 286 becomes −14.
        /// </summary>
        private void AddCollision(int index, int x, int y, int width, int height)
        {
            if (self.flipped == SpriteEffects.FlipHorizontally)
            {
                x = (int)(self.origin.X) - x - width;
            }
            else
            {
                x -= (int)(self.origin.X);
            }

            self.ObstacleCollisionList[index] = new Rectangle(x, y - (int)self.origin.Y, width, height);
        }
    }
}
