/*
 * Sets up searchlight ships and the searchlight behaviour that spots a target and turns the cannon
 * on it. SearchShipMovement builds a cannon sprite and a light-post sprite and pins both to the
 * hull at fixed offsets each frame. It can also ease the hull to a new X, and the searchlight is
 * switched on when that move ends. ShipSearchLight runs a state machine: it sweeps the beam
 * between configured angles and tests the target against the beam pixel by pixel. On a hit it
 * turns onto the target and activates the cannon. It returns to sweeping once the target has been
 * out of the beam after a cooldown. ChopperSearchLight swaps in a smaller beam sprite and uses a
 * supplied angle list.
 */
using System;
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class SearchShipBase : SpriteAnimator
    {
        /// <summary>
        /// Shared with subclasses so they can trigger a shake on the hull.
        /// </summary>
        protected ShakerMovement shakeMove;

        public SearchShipBase(Level level, TextureSprite self) : base(level, self)
        {
            movementType = "SearchShipMovement";

            shakeMove = new ShakerMovement(level, self);
            self.AddAnimator(shakeMove);

            var waveMove = new VerticalSinWaveMovement(level.sprites, self);
            self.AddAnimator(waveMove);
        }

        public virtual void SetTint(int r, int g, int b)
        {
            self.Tint = new Color(r, g, b);
        }
    }

    /// <summary>
    /// Carries the "Alphonse" and "Pirate" stored sprites along with this ship. Once StartMoving is
    /// called, it speeds up to the left with no limit.
    /// </summary>
    class LuaShipOutsideVellie : SpriteAnimator
    {
        private bool moving;
        private float velx;
        private float x;

        public LuaShipOutsideVellie(Level level, TextureSprite self) : base(level, self)
        {
            x = self.X;
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();

            LockToShip("Alphonse");
            LockToShip("Pirate");

            // Stops the day/night cycle while this scene runs.
            level.storedSprites["DayNightCycleManager"].MustGetAnimator<DayNightCycleManager>().SetActive(false);
        }

        public void StartMoving()
        {
            moving = true;
        }

        private void LockToShip(string spriteName)
        {
            var sprite = (TextureSprite) level.storedSprites[spriteName];
            // The follower keeps the offset it has from the ship when it is created. Both sprites
            // must already be in storedSprites when content loads.
            sprite.AddAnimator(new FollowShip(level, sprite, self));
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (moving)
            {
                // Velocity falls by 0.008 each frame, so the ship speeds up towards negative X for
                // as long as it keeps moving.
                velx -= 0.008f;
                x += velx;
                self.X = (int)x;
            }
        }

        private class FollowShip : SpriteAnimator
        {
            private readonly Sprite ship;

            private int offsetX;
            private int offsetY;

            public FollowShip(Level level, TextureSprite self, Sprite ship) : base(level, self)
            {
                this.ship = ship;

                // Offsets are taken once, so each later move of the ship drags the sprite by the
                // same amount.
                offsetX = self.X - ship.X;
                offsetY = self.Y - ship.Y;
            }

            public override void Update(Sprite parent)
            {
                base.Update(parent);
                self.X = ship.X + offsetX;
                self.Y = ship.Y + offsetY;
            }
        }
    }

    public class SearchShipMovement : SearchShipBase
    {
        private readonly TextureSprite sprCannon;
        private readonly TextureSprite sprLightPost;
        private readonly PirateCannon cannonMove;
        private readonly ShipSearchLight lightMove;

        private bool isDreadnought;
        private int origShipX;
        private int targetShipX;
        private float shipXFactor = 1;
        private bool lighting;

        public SearchShipMovement(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            // The lowest z-order puts the hull behind the sprites it links to.
            self.zOrder = Int32.MinValue;
            _spriteHandler.AddCustomTexture("ship_search_light");
            _spriteHandler.AddCustomTexture("ship_search_light_beam");
            _spriteHandler.AddCustomTexture("mechanicBullet");

            var position = new Vector2(self.X, self.Y);
            sprCannon = TextureSprite.CreateSprite(level, "Misc\\PirateCannon\\spr_PirateCannon_109x40",
                109, 40, position, self.Layer);
            cannonMove = new PirateCannon(level, sprCannon);
            cannonMove.SetValues(1, 1, 0, true, 6);
            cannonMove.SetAimStraight(true);
            // The cannon stays off until the searchlight activates it on finding a target.
            cannonMove.active = false;
            sprCannon.AddAnimator(cannonMove);

            sprLightPost = new TextureSprite(_spriteHandler, "ship_search_light", 68, 16);
            sprLightPost.origin = new Vector2(24, 5);
            self.Layer.AddSprite(sprLightPost);

            var lightLayerOption = args.GetMaybe<string>("lightLayer");
            var lightLayerName = lightLayerOption.OrElse("lightsLayer");
            // The beam and the cannonballs go to the layer named by the "lightLayer" argument, or
            // to "lightsLayer" if the argument is absent.
            var lightLayer = level.layerDictionary[lightLayerName];

            lightMove = new ShipSearchLight(level, sprLightPost, lightLayer, cannonMove);
            sprLightPost.AddAnimator(lightMove);

            cannonMove.SetCannonballLayer(lightLayer);

            var searchArgOption = args.GetMaybe<string>("searchAngles");
            // Splitting an empty string gives one empty element, which is why angles[0] is checked
            // as well. Example: "200-250-300" gives three angles in radians. The beam starts at
            // 200 degrees and the sweep list holds all three.
            var angles = searchArgOption.OrElse("").Split('-');
            if (angles.Length > 0 && angles[0] != "")
            {
                for (var i = 0; i < angles.Length; i++)
                {
                    var angleStr = angles[i];
                    var angleRad = Geometry.Rad(Parse.AsFloat(angleStr));

                    if (i == 0)
                    {
                        lightMove.SetAngle(angleRad);
                    }

                    lightMove.AddSearchAngle(angleRad);
                }
            }
            else
            {
                // With no angles given, the beam points the way the ship faces: 0 radians when
                // flipped, 180 degrees otherwise. The sweep list stays empty, so the beam never
                // moves while searching.
                if (self.IsFlipped)
                {
                    lightMove.SetAngle(0);
                }
                else
                {
                    lightMove.SetAngle(Geometry.Rad(180));
                }
            }

            // SearchActivated reports true only when this is set, meaning the hull's first texture
            // is not "ship_search".
            isDreadnought = self.TexRenderer.textureName[0] != "ship_search";

            self.addLinkedSprite(sprLightPost);
            self.addLinkedSprite(sprCannon);

            LightPosition = new Vector2(-27, -174);
            TurretPosition = new Vector2(94, -174);

            if (self.flipped == SpriteEffects.FlipHorizontally)
            {
                // Mirroring the X offsets keeps the lamp and turret on the correct side of a
                // flipped hull.
                LightPosition = new Vector2(-LightPosition.X, LightPosition.Y);
                TurretPosition = new Vector2(-TurretPosition.X, TurretPosition.Y);
            }

            MinAngle = MathHelper.Pi;
            MaxAngle = 6.2731853f;

            // Goes through the setter, so the beam is shown from the start.
            Lighting = true;

            if (level.fileName == "Vellie")
            {
                self.ObstacleEnabled = false;
            }
        }

        public void SetTargetSprite(TextureSprite sprite)
        {
            lightMove.SetTarget(sprite);
        }

        public void SpotTarget()
        {
            lightMove.SpotTarget();
        }

        public bool FoundTarget()
        {
            return lightMove.FoundTarget();
        }

        public void ShowBeam()
        {
            lightMove.ShowBeam();
            lightMove.active = true;
        }

        public void HideBeam()
        {
            lightMove.HideBeam();
            lightMove.active = false;
        }

        public Vector2 LightPosition { get; set; }
        public Vector2 TurretPosition { get; set; }
        public int YOffset { get; set; }
        public float MinAngle { get; set; }
        public float MaxAngle { get; set; }

        public bool SearchActivated
        {
            get { return lightMove.active && isDreadnought; }
            set { lightMove.active = value; }
        }

        public bool Visible
        {
            // Counts as visible only when the post, the cannon and the beam are all shown.
            get { return sprLightPost.Visible && sprCannon.Visible && lightMove.IsBeamVisible(); }
            set
            {
                sprLightPost.Visible = value;
                sprCannon.Visible = value;
                // Showing the ship brings the beam back only if Lighting is on. Otherwise the beam
                // is hidden.
                if (value && Lighting)
                {
                    lightMove.ShowBeam();
                }
                else
                {
                    lightMove.HideBeam();
                }
            }
        }

        public override void SetTint(int r, int g, int b)
        {
            base.SetTint(r, g, b);
            sprLightPost.Tint = self.Tint;
            sprCannon.Tint = self.Tint;
        }

        public bool Lighting
        {
            get { return lighting; }
            set
            {
                lighting = value;
                if (value)
                {
                    lightMove.ShowBeam();
                }
                else
                {
                    lightMove.HideBeam();
                }
            }
        }

        public void MoveToX(int xPos)
        {
            origShipX = self.X;
            targetShipX = xPos;
            // A factor of 0 starts the eased move in Update. The ship keeps updating while
            // offscreen until the move ends.
            shipXFactor = 0;

            self.UpdateOffscreen = true;
        }

        public void DeactivateLight()
        {
            lightMove.active = false;
            // Leaves the beam shown but stops the light's Update, so it no longer sweeps, flickers
            // or detects.
            lightMove.ShowBeam();
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active) return;

            if (shipXFactor < 1) // Moving to defined position
            {
                // The factor rises by 0.004 per frame, so a move takes 250 frames with
                // ease-out-sine slowing near the end. On arrival the hull shakes, a sound plays,
                // and the searchlight starts working.
                shipXFactor = shipXFactor.StepTowards(0.004f, 1);
                self.X = (int) Tween.ByFunction(origShipX, targetShipX, shipXFactor, Tween.EaseOutSine);
                if (shipXFactor >= 1)
                {
                    shakeMove.SetShakeAmount(0, 3);
                    AudioManager.PlaySound("SearchShipMove", "crush2");
                    self.UpdateOffscreen = false;
                    lightMove.active = true;
                }
            }

            // The offset includes shake displacement, so the post and cannon shake together with
            // the hull.
            var pos = self.Pos + self.Offset;

            sprLightPost.SetPosition(pos + LightPosition);
            sprCannon.SetPosition(pos + TurretPosition);
        }
    }

    /// <summary>
    /// Aims the beam sprite and detects the target with it, and switches an activatable cannon on
    /// and off. The target defaults to the level hero.
    /// </summary>
    internal class ShipSearchLight : SpriteAnimator
    {
        private readonly IActivatable cannonMove;
        /// <summary>
        /// Frames left in the flicker shown when the beam appears. ShowBeam resets it to 40 only if
        /// the beam was hidden.
        /// </summary>
        private int lightBeamDelay = 40;

        public ShipSearchLight(Level level, TextureSprite self, SpriteList lightLayer, IActivatable cannonMove) : base(level, self)
        {
            this.cannonMove = cannonMove;
            sprTarget = level.hero;

            sprBeam = new TextureSprite(_spriteHandler, "ship_search_light_beam", 495, 119);
            sprBeam.origin = new Vector2(-26, 57);
            sprBeam.zOrder = Int32.MaxValue;
            lightLayer.AddSprite(sprBeam);

            status = Status.Searching;

            searchAngleList = new List<float>();
            shakeMove = new ShakerMovement(level, self);
            self.AddAnimator(shakeMove);

            SearchDelay = 180;
            // An angle factor of 1 means no sweep is under way. The first sweep starts only when
            // searchCooldown runs out after 120 active frames and at least one search angle
            // exists.
            angleFactor = 1;

            searchCooldown = 120;
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();

            // Reads the beam texture's pixel colours for the per-pixel hit test. This must run
            // before SearchForTarget is used.
            lightBeamData = TextureHandler.LoadTextureAndGetData(sprBeam.Texture, CurrentLoadHandle);

            self.addLinkedSprite(sprBeam);
        }

        public List<Rectangle> SafeAreas { get; set; }

        public int SearchDelay { get; set; }

        public float BeamAlpha
        {
            get { return sprBeam.Alpha; }
            set { sprBeam.Alpha = value; }
        }

        /// <summary>
        /// Only marks the beam visible. The flicker from the reset delay is shown by Update, and
        /// only while the light is active.
        /// </summary>
        public void ShowBeam()
        {
            if (!sprBeam.Visible)
            {
                lightBeamDelay = 40;
            }
            sprBeam.Visible = true;
        }

        public void HideBeam()
        {
            sprBeam.Visible = false;
        }

        public bool IsBeamVisible()
        {
            return sprBeam.Visible;
        }

        public bool FoundTarget()
        {
            return status != Status.Searching;
        }

        public void SetAngle(float newAngle)
        {
            angle = new Rad(newAngle);
            prevAngle = angle;
            self.angle = angle;
            sprBeam.angle = self.angle;
        }

        public void AddSearchAngle(float searchAngle)
        {
            searchAngleList.Add(searchAngle);
        }

        public override void Update(Sprite parent)
        {
            if (active)
            {
                sprBeam.SetPosition(self.Pos + self.Offset);
                sprBeam.angle = self.angle;

                if (lightBeamDelay > 0)
                {
                    lightBeamDelay--;
                    if (lightBeamDelay <= 0)
                    {
                        sprBeam.Visible = true;
                    }
                    else
                    {
                        // While counting down, the beam shows only on frames where the counter
                        // divides by 4, so it blinks before staying on.
                        sprBeam.Visible = (lightBeamDelay%4 == 0);
                    }
                }

                switch (status)
                {
                    case Status.Searching:
                        MoveBeam();
                        SearchForTarget();
                        break;
                    case Status.FoundTarget:
                        // The beam turns from its previous angle to the target over 20 frames,
                        // since the factor rises by 0.05 per frame. TurnDistance picks the shorter
                        // rotation, so the beam does not swing the long way round.
                        angleFactor = angleFactor.StepTowards(0.05f, 1);
                        var pointAngle = Geometry.PointDirection(self.Pos, sprTarget.CenterPos);
                        targetAngle = angle + Geometry.TurnDistance(angle, pointAngle);
                        angle = new Rad(Tween.ByFunction(prevAngle, targetAngle, angleFactor, Tween.EaseOutSine));
                        if (angleFactor >= 1)
                        {
                            angle = targetAngle;
                            cannonMove.Activate(Option<string>.None);
                            status = Status.LockedOnTarget;
                        }
                        break;
                    case Status.LockedOnTarget:
                        // The beam tracks the target exactly. After the cooldown it retests every
                        // frame. A hit here sets FoundTarget again, which repeats the turn and
                        // re-activates the cannon.
                        angle = new Rad(Geometry.PointDirection(self.Pos, sprTarget.CenterPos));
                        searchCooldown--;
                        if (searchCooldown <= 0 && !SearchForTarget())
                        {
                            status = Status.Searching;
                            cannonMove.Deactivate(Option<string>.None);
                            // Leaving lock sets the next sweep step to come after 90 frames and
                            // restores the beam's normal tint.
                            searchCooldown = 90;
                            sprBeam.Tint = Color.White;
                        }
                        break;
                    case Status.Deactivated:
                        break;
                }

                sprBeam.Offset = self.Offset;
                self.angle = angle;
            }
            base.Update(parent);
        }

        public void Deactivate()
        {
            HideBeam();
            status = Status.Deactivated;
        }

        public void SetTarget(TextureSprite sprite)
        {
            sprTarget = sprite;
        }

        /// <summary>
        /// Forces the found state without a pixel test, and only from Searching. It starts the same
        /// turn-and-lock sequence as a real detection.
        /// </summary>
        public virtual void SpotTarget()
        {
            if (status == Status.Searching)
            {
                status = Status.FoundTarget;
                sprBeam.Alpha = 1;

                searchCooldown = 60;
                status = Status.FoundTarget;
                prevAngle = angle;
                angleFactor = 0;
            }
        }

        private void MoveBeam()
        {
            if (searchCooldown > 0)
            {
                searchCooldown--;
                // Picks the next sweep angle only when the cooldown reaches zero. With an empty
                // list the beam stays put.
                if (searchCooldown <= 0 && searchAngleList.Count > 0)
                {
                    targetAngle = NextAngle();
                }
            }

            if (angleFactor < 1) // Beam is still moving towards target
            {
                // A sweep takes about 67 frames at 0.015 per frame. A small random jitter is added
                // on top of the eased angle.
                angleFactor = angleFactor.StepTowards(0.015f, 1);
                angle = new Rad(Tween.ByFunction(prevAngle, targetAngle, angleFactor, Tween.EaseOutSine));

                angle += Rad.FromDeg(0.5f - Utility.Randomize(1));

                if (angleFactor >= 1)
                {
                    angle = targetAngle;
                    // Once a sweep ends, the beam holds that angle for SearchDelay frames before
                    // MoveBeam picks the next one.
                    searchCooldown = SearchDelay;
                    if (self.IsInsideView(level))
                    {
                        shakeMove.SetShakeAmount(2, 2);
                        AudioManager.PlaySound("SearchShipLightReachedTarget", "crush");
                    }
                }
                else if (self.IsInsideView(level) && level.ticks%7 == 0)
                {
                    // Every seventh tick of a visible sweep, the lamp is nudged 1 pixel in a
                    // random direction and a sound plays, pitched by sweep progress.
                    self.Offset = Geometry.ToVector(1, Utility.Randomize(Geometry.Rad(360)));
                    AudioManager.PlaySoundPitched("ShipSearchLightMove", "crushSmall", angleFactor, -3);
                }

                self.angle = angle;
            }
        }

        protected virtual Rad NextAngle()
        {
            // The index advances before it is read. Example: with angles [a, b, c], the
            // constructor starts the beam at a, and later sweeps go to b, c, a, b and so on.
            searchAngleIndex++;
            if (searchAngleIndex >= searchAngleList.Count)
            {
                searchAngleIndex = 0;
            }

            targetAngle = new Rad(searchAngleList[searchAngleIndex]);
            prevAngle = angle;
            angleFactor = 0;

            return targetAngle;
        }

        private bool SearchForTarget()
        {
            // Maps beam-local pixels to world space: shift by the negative origin, rotate by the
            // beam angle, then move to the beam position. The same matrix drives the bounding box
            // and the pixel test.
            var beamMatrix = Matrix.CreateTranslation(new Vector3(-sprBeam.origin, 0)) *
                             Matrix.CreateRotationZ(sprBeam.angle) *
                             Matrix.CreateTranslation(new Vector3(new Vector2(sprBeam.X, sprBeam.Y), 0));

            var beamRotated = Collisions.CalculateBoundingRectangle(
                new Rectangle(0, 0, sprBeam.DestinationRect.Width, sprBeam.DestinationRect.Height), beamMatrix);

            sprBeam.Alpha = 1;

            var inSafeArea = false;
            if (SafeAreas != null)
            {
                foreach (var rect in SafeAreas)
                {
                    if (sprTarget.CollidesWith(rect))
                    {
                        inSafeArea = true;
                        break;
                    }
                }
            }

            // Detection is skipped when the target is inside any safe area, is marked for
            // deletion, or is the hero while hero input is disabled. A cheap test against the
            // rotated bounding box comes before the pixel check.
            if (!inSafeArea && (sprTarget != level.hero || !level.heroMove.InputDisabled) &&
                !sprTarget.ShouldDelete() && sprTarget.collisionRect.Intersects(beamRotated))
            {
                // Check pixels
                var targetMatrix = Matrix.CreateTranslation(new Vector3(new Vector2(
                    sprTarget.collisionRect.X, sprTarget.collisionRect.Y), 0));
                // The target side passes null colour data. The hit is decided against the beam
                // texture pixels loaded in LoadAdditionalContent.
                if (Collisions.IntersectPixels(targetMatrix, sprTarget.collisionRect.Width, sprTarget.collisionRect.Height, null,
                    beamMatrix, sprBeam.DestinationRect.Width, sprBeam.DestinationRect.Height, lightBeamData,
                    onlyEdges: false))
                {
                    // Found target!
                    sprBeam.Alpha = 1;
                    // A hit tints the beam red and starts the 20-frame turn towards the target.
                    // White is restored only when the light returns to Searching.
                    sprBeam.Tint = new Color(255, 128, 128);

                    searchCooldown = 60;
                    status = Status.FoundTarget;
                    prevAngle = angle;
                    angleFactor = 0;

                    return true;
                }
            }

            return false;
        }

        #region Variables

        /// <summary>
        /// Status drives Update: Searching sweeps and tests, FoundTarget turns onto the target,
        /// LockedOnTarget tracks and retests, and Deactivated does nothing.
        /// </summary>
        protected Status status;
        protected int searchCooldown;
        protected Rad angle;
        protected Rad prevAngle;
        protected Rad targetAngle;
        protected float angleFactor;
        protected TextureSprite sprBeam;
        protected List<float> searchAngleList;
        protected int searchAngleIndex;

        private TextureSprite sprTarget;
        private Color[] lightBeamData;
        private ShakerMovement shakeMove;

        protected enum Status
        {
            Searching,
            FoundTarget,
            LockedOnTarget,
            Deactivated
        }

        #endregion
    }

    /// <summary>
    /// A searchlight variant with a smaller, partly transparent yellow beam. It sweeps through an
    /// angle list supplied by the caller.
    /// </summary>
    class ChopperSearchLight : ShipSearchLight
    {
        private readonly TextureSprite ship;

        public ChopperSearchLight(Level level, TextureSprite self, TextureSprite ship, SpriteList lightLayer, IActivatable cannonMove, List<float> searchAngleList) : base(level, self, lightLayer, cannonMove)
        {
            this.ship = ship;

            var beam2 = TextureSprite.CreateSprite(level, "Misc\\Lights\\yellowSearchLight_237x82", 237, 82,
                self.X, self.Y, lightLayer, true);
            beam2.origin = new Vector2(-26, 41);
            beam2.Alpha = 0.6f;

            // Destroys the beam made by the base constructor and uses the new sprite for all beam
            // logic from here on.
            sprBeam.destroy();
            sprBeam = beam2;

            self.addLinkedSprite(beam2);

            // The supplied list replaces the empty one made by the base constructor. This instance
            // then sweeps through the caller's list object.
            this.searchAngleList = searchAngleList;
            SearchDelay = 180;
        }

        /// <summary>
        /// Unlike the base version, this does not set the beam alpha to 1, so a forced spot keeps
        /// the beam at 0.6.
        /// </summary>
        public override void SpotTarget()
        {
            if (status == Status.Searching)
            {
                status = Status.FoundTarget;

                searchCooldown = 60;
                status = Status.FoundTarget;
                prevAngle = angle;
                angleFactor = 0;
            }
        }

        protected override Rad NextAngle()
        {
            searchAngleIndex++;
            if (searchAngleIndex >= searchAngleList.Count)
            {
                searchAngleIndex = 0;
            }

            targetAngle = new Rad(searchAngleList[searchAngleIndex]);
            prevAngle = angle;
            angleFactor = 0;

            return targetAngle;
        }
    }
}
