/*
 * Drives a scripted chase sequence in one room. Other scripted code calls its public methods to
 * set off the mountain-cracking effects, float and then suspend the three gunners and the hero,
 * spawn rocks and iced enemies, and show timed speech. Meanwhile Update keeps the camera pinned
 * near the chase room's centre. A companion AbyssDeathManager on the same sprite raises a shroud
 * when the hero drops near the screen bottom. LoadAdditionalContent must run before the float,
 * suspend and mountain methods, because it fetches the NPC animators they use. Start and End drive
 * moveFactor, a ramp from 0 to 1 that is read through GetMoveFactor alongside the constant
 * vertical speed.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.NPCMovements
{
    public class D3ChaseManager : SpriteAnimator
    {
        /// <summary>
        /// Added to the same sprite in the constructor so it updates alongside this animator;
        /// Update only asks it to start its shroud.
        /// </summary>
        private readonly AbyssDeathManager abyssDeathManager;

        /// <summary>
        /// Fixed at -0.25 in the constructor and only read through GetCurrentSpeed.
        /// </summary>
        private readonly float currentYSpeed;
        private readonly Room chaseRoom;
        private MechanicMovement geddyMove;
        private GunnerAlphonseMovement alphonseMove;
        private GunnerSpiderguyMovement twigMove;

        private Owlboy.GameMovements.EnemyMovements.BreakingMountain mountainMove;

        /// <summary>
        /// Hero origin saved by StartFloat before HeroFloating replaces it, and restored by
        /// EndFloat.
        /// </summary>
        private Vector2 originalHeroOrigin;

        /// <summary>
        /// Ramps from 0 toward 1 after Start and back toward 0 after End; see Update for the rates.
        /// </summary>
        private float moveFactor;

        private bool isStart;
        public bool isEnded { get; private set; }

        public D3ChaseManager(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            // The chaseroom argument is 1-based: chaseroom 3 selects roomList[2].
            int chaseRoomIndex = args.Get<int>("chaseroom");
            this.chaseRoom = level.cam.roomList[chaseRoomIndex - 1];

            this.abyssDeathManager = new AbyssDeathManager(level, self);
            this.abyssDeathManager.killOtus = false;
            self.AddAnimator(this.abyssDeathManager);

            //ground breaking
            this.currentYSpeed = -0.25f;

            // A separate 32x32 sprite on the same layer carries the air-dust animator, which is
            // handed this manager.
            TextureSprite sprAirDustMaster = TextureSprite.CreateSprite(level, "white", 32, 32, 0, 0, self.Layer, true);
            sprAirDustMaster.AddAnimator(new AirDustManagerD3Chase(level, sprAirDustMaster, this));

            // Keeps this animator updating while its sprite is off screen, which the camera
            // clamping in Update relies on.
            self.UpdateOffscreen = true;
        }

        public override void LoadAdditionalContent()
        {
            // In map-test mode Twig is force-unlocked before the gunner lookups below.
            if (GameInfo.IsInMapTest == true)
            {
                this.level.Unlocks.TwigUnlocked = true;
            }

            // Each lookup needs the named NPC in level.npcList carrying that animator; the float,
            // suspend and mountain methods use these fields without further checks.
            this.mountainMove = this.level.npcList["Mountain"].MustGetAnimator<EnemyMovements.BreakingMountain>();

            this.geddyMove = this.level.npcList["Mechanic"].MustGetAnimator<MechanicMovement>();
            this.alphonseMove = this.level.npcList["Alphonse"].MustGetAnimator<GunnerAlphonseMovement>();
            this.twigMove = this.level.npcList["Spiderguy"].MustGetAnimator<GunnerSpiderguyMovement>();

            base.LoadAdditionalContent();
        }
        /// <summary>
        /// Launches the three gunners upward at speed 6 with spin and hands the hero to
        /// HeroFloating. Each GunnerFloating moves its sprite's origin and disables its Gravity;
        /// -90° points straight up in screen coordinates, and -85° and -80° tilt Alphonse and Twig
        /// slightly off vertical.
        /// </summary>
        public void StartFloat()
        {
            // Saved before HeroFloating changes the origin, so that EndFloat can restore it.
            this.originalHeroOrigin = this.level.hero.origin;

            this.geddyMove.Animator.setAnimation("fall");
            GunnerFloating floatingGeddy = new GunnerFloating(this.level, this.geddyMove.self, new Vector2(47, 72), -Geometry.Rad(0.5f));
            floatingGeddy.SetVelocity(6f, Rad.FromDeg(-90f));
            floatingGeddy.AddTo(this.geddyMove.self);

            this.alphonseMove.Animator.setAnimation("fall");
            GunnerFloating floatingAlphonse = new GunnerFloating(this.level, this.alphonseMove.self, new Vector2(62, 72), Geometry.Rad(0.75f));
            floatingAlphonse.SetVelocity(6f, Rad.FromDeg(-85f));
            floatingAlphonse.AddTo(this.alphonseMove.self);

            this.twigMove.Animator.setAnimation("cower");
            this.twigMove.Animator.CurrentFrame = 3;
            // Twig's animation is frozen on frame 3 of cower while it floats.
            this.twigMove.Animator.active = false;
            GunnerFloating floatingtwig = new GunnerFloating(this.level, this.twigMove.self, new Vector2(69, 80), Geometry.Rad(0.5f));
            floatingtwig.SetVelocity(6f, Rad.FromDeg(-80f));
            floatingtwig.AddTo(this.twigMove.self);

            HeroFloating heroFloat = new HeroFloating(this.level, this.level.hero, new Vector2(46, 60));
            heroFloat.AddTo(this.level.hero);
        }

        /// <summary>
        /// Attaches a GunnerSuspendedInAir state machine to each gunner, which turns on its pickup
        /// so it can be carried, dropped and left bobbing.
        /// </summary>
        public void SuspendGunners ()
        {
            GunnerSuspendedInAir geddySuspend = new GunnerSuspendedInAir(this.level, this.geddyMove.self);
            geddySuspend.AddTo(this.geddyMove.self);

            GunnerSuspendedInAir alphonseSuspend = new GunnerSuspendedInAir(this.level, this.alphonseMove.self);
            alphonseSuspend.AddTo(alphonseSuspend.self);

            GunnerSuspendedInAir twigSuspend = new GunnerSuspendedInAir(this.level, this.twigMove.self);
            twigSuspend.AddTo(twigSuspend.self);
        }

        /// <summary>
        /// Undoes StartFloat. It drops the floating animators, teleports the gunners away and
        /// switches off the stored FlightManager animator. It then returns the hero to flying with
        /// its saved origin and zero angle, clears its input requests and re-enables the movement
        /// and gravity that HeroFloating turned off.
        /// </summary>
        public void EndFloat()
        {
            this.level.hero.RemoveAnimator<HeroFloating>();

            this.geddyMove.self.RemoveAnimator<GunnerFloating>();
            this.alphonseMove.self.RemoveAnimator<GunnerFloating>();
            this.twigMove.self.RemoveAnimator<GunnerFloating>();

            this.level.callGunners.TeleportAwayAllGunners();

            // Requires a sprite stored under FlightManager that carries a FlightManager animator.
            Sprite flightManagerSprite = this.level.storedSprites["FlightManager"];
            FlightManager flightManager = flightManagerSprite.MustGetAnimator<FlightManager>();

            //flightManager
            flightManager.active = false;

            //set hero flying
            this.level.heroMove.animator.PlayAnimation("fly");
            this.level.heroMove.IsFlying = true;
            this.level.hero.origin = this.originalHeroOrigin;
            this.level.hero.angle = 0f;

            this.level.heroMove.InputDisabled.CancelAllRequests();
            this.level.heroMove.active = true;
            this.level.heroMove.PlayerGravity.active = true;
        }

        public void Start()
        {
            this.isStart = true;
        }

        public void End()
        {
            this.isEnded = true;
        }

        public float GetCurrentSpeed()
        {
            return this.currentYSpeed;
        }

        public float GetMoveFactor()
        {
            return this.moveFactor;
        }

        /// <summary>
        /// Plays anim on a stored sprite and looks up dialogue as a localisation key. The text is
        /// shown as a slow speech bubble offset by xOffset and yOffset, clamped to the screen
        /// horizontally and destroyed after destroyTimer.
        /// </summary>
        public void Speech(string spriteid, string dialogue, string anim, int xOffset, int yOffset, int destroyTimer)
        {
            // The cast assumes the stored sprite is a TextureSprite.
            TextureSprite speechSprite = (TextureSprite)this.level.storedSprites[spriteid];
            speechSprite.Animator.PlayAnimation(anim);

            string speech = Owlboy.Localization.Localizer.Lang.GetString(dialogue);
            SlowSpeech speach = new SlowSpeech(this.level, speechSprite, speech, 200);

            speach.ClampToScreenX = true;
            speach.SetOffset(xOffset, yOffset);
            speach.Show();
            speach.ShowArrow = true;
            speach.ShowContinueArrow = false;
            speach.SetDestroyTimer(destroyTimer);
        }


        public override void Update(Sprite parent)
        {
            // After End, moveFactor falls to 0 by 0.02 per update. After Start, until End, it
            // climbs to 1 by 0.00005 per update, so a full ramp up from 0 takes 20,000 updates
            // while the fall back takes 50.
            if (this.isEnded == true)
            {
                this.moveFactor = Utility.StepTowards(this.moveFactor, 0.02f, 0f);
            }
            else if (this.isStart == true)
            {
                this.moveFactor = Utility.StepTowards(this.moveFactor, 0.00005f, 1f);
            }

            int screenBottom = this.level.cam.Bottom();
            // When the hero's top is within 50 pixels of the camera bottom, the shroud starts and
            // the camera recentres. With minY 1000 and maxY 1400 the height is 400 and camY is
            // 1200; cam.y is only raised to that value, never lowered.
            if (this.level.hero.RealDestRect.Top > screenBottom - 50)
            {
                this.abyssDeathManager.StartShroud(this.level.CurrentPlayerInfo);

                int heightOfChaseRoom = this.chaseRoom.maxY - this.chaseRoom.minY;
                int camY = this.chaseRoom.maxY - heightOfChaseRoom / 2;

                this.level.cam.x = this.chaseRoom.minX + (this.chaseRoom.maxX - this.chaseRoom.minX) / 2;
                this.level.cam.y = Utility.Max(this.level.cam.y, camY);
            }

            // Until End, the camera is held within 10 pixels of the room centre on each axis; for
            // example, a centre x of 800 keeps cam.x between 790 and 810.
            if (this.isEnded == false)
            {
                int targetX = this.chaseRoom.minX + (this.chaseRoom.maxX - this.chaseRoom.minX) / 2;
                int targetY = this.chaseRoom.minY + (this.chaseRoom.maxY - this.chaseRoom.minY) / 2;

                this.level.cam.x = Utility.Clamp(this.level.cam.x, targetX - 10, targetX + 10);
                this.level.cam.y = Utility.Clamp(this.level.cam.y, targetY - 10, targetY + 10);
            }

            base.Update(parent);
        }

        /// <summary>
        /// The three mountain methods each set a wild camera shake with different values;
        /// CrackMountain starts the rumbleLoop sound that BreakMountain stops.
        /// </summary>
        public void PreCrackMountain()
        {
            this.level.cam.SetWildShake(16, 0.25f, 3);

            AudioManager.PlaySound("D3ChaseManagerPreCrackMountain", "distantExplosion3", 4);
        }

        public void CrackMountain()
        {
            this.level.cam.SetWildShake(16, 0.05f, 3);
            AudioManager.PlaySound("D3ChaseManagerCrackMountain", "distantExplosion2", 4);
            AudioManager.PlaySound("D3ChaseManagerCrackMountain", "rumbleLoop");
            this.mountainMove.StartSheen();
        }

        public void BreakMountain()
        {
            AudioManager.PlaySound("D3ChaseManagerBreakMountain", "distantExplosion4", 6);
            AudioManager.stopSound("rumbleLoop");
            AudioManager.stopSound("electricSwing");

            // The Broken check stops a repeated call from breaking the mountain again, while the
            // sound and shake still replay.
            if(this.mountainMove.Broken == false)
            {
                this.mountainMove.Break();
            }

            this.level.cam.SetWildShake(32, 0.1f, 3);
        }

        public void StartExplodingMountain()
        {
            this.mountainMove.StartExplode();
        }

        /// <summary>
        /// Rocks always spawn at y 1220; only x, vertical speed and destroy delay vary.
        /// </summary>
        public void SpawnRock(int x, float ySpeed, int destroyDelay)
        {
            Vector2 pos = new Vector2(x, 1220);

            TextureSprite rock = TextureSprite.CreateSprite(this.level, "Levels\\Dungeon3\\spr_bridgerock_54x50", 54, 50, pos, this.level.spriteLayer);
            SpriteAnimator rockmove = rock.AddAnimator(new ChaseBridgeRock(this.level, rock, ySpeed, destroyDelay));

            // Runs the new animator's content-loading step immediately after creating it.
            rockmove.LoadAdditionalContent();
        }

        #region chasers

        /// <summary>
        /// All iced chasers share one 100x100 sheet, and the spawn methods place them at y 1260, 40
        /// pixels below where rocks appear.
        /// </summary>
        private TextureSprite CreateIcedSprite(int x, int y)
        {
            string path = "Levels\\Dungeon3\\Dungeon3Chase\\icedEnemies_100x100";
            return TextureSprite.CreateSprite(this.level, path, 100, 100, x, y, this.level.spriteLayer, true);
        }

        /// <summary>
        /// Each Spawn method below pairs that sprite with its own iced animator and gives it the
        /// requested vertical speed.
        /// </summary>
        public void SpawnIcedGawk(int x, float ySpeed)
        {
            TextureSprite gawk = this.CreateIcedSprite(x, 1260);

            IcedGawk ic = new IcedGawk(this.level, gawk);
            ic.AddTo(gawk);
            ic.SetYSpeed(ySpeed);
        }

        public void SpawnIcedTorque(int x, float ySpeed)
        {
            TextureSprite torque = this.CreateIcedSprite(x, 1260);

            IcedTorque ic = new IcedTorque(this.level, torque);
            ic.AddTo(torque);
            ic.SetYSpeed(ySpeed);
        }

        public void SpawnIcedSteambomb(int x, float ySpeed)
        {
            TextureSprite torque = this.CreateIcedSprite(x, 1260);

            IcedSteambomb ic = new IcedSteambomb(this.level, torque);
            ic.AddTo(torque);
            ic.SetYSpeed(ySpeed);
        }

        #endregion chasers
    }
}
