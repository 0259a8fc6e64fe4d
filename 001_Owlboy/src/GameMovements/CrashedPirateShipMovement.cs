/*
 * Runs a three-hit boss built around the ship sprite. The constructor spawns a screw sprite and a
 * cannon sprite above the ship and drives the cannon through a PirateCannon animator. The ship,
 * screw, cannon and, later, the lid share one FullColorShader, so they can flash white the same
 * way. LoadAdditionalContent must run once the PirateRock1–3 and PirateLid sprites are in the
 * level's NPC list, because it looks them up by name and hands the rock blocks to the cannon.
 * Other code calls TakeHit and the turret methods: TakeHit counts hp down and starts cutscene
 * events, and once defeated is set, Update plays a timed chain of explosions.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.ScreenManagement.SpriteClasses;
using Owlboy.Shaders;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Utility = GamedevUtility.Utility;

namespace Owlboy.GameMovements {
    public class CrashedPirateShipMovement : SpriteAnimator {
        public Sprite hero;
        private bool activated;
        private bool entranceBlocked;
        /// <summary>
        /// Updates of white flash left. TakeHit sets it to 10, each defeat explosion sets it to 5,
        /// and Update steps it down every update.
        /// </summary>
        public int hitCooldown;

        public bool defeated;
        public bool defeatedEffetIsDone;
        /// <summary>
        /// Gap before the next defeat explosion, lowered by 10 after each use. Traced through
        /// Update, the gaps run 60, 60, 50, 40, 30, 20, 10, then stay clamped at 10 until the 24th
        /// explosion, which waits 30 before the final one.
        /// </summary>
        private int defeatedStepsToTake = 60;
        /// <summary>
        /// Updates left until the next defeat explosion; starts at 60, so the first blast comes 60
        /// updates after defeat.
        /// </summary>
        private int defeatedCooldown = 60;
        private int numberOfDefeatExplosions;

        /// <summary>
        /// Hits left; TakeHit reacts to the values 2, 1 and 0.
        /// </summary>
        private int hp = 3;

        private List<PirateBlock> pirateBlocks;
        public List<PirateBlock> blocks { get { return pirateBlocks; } }

        private PirateCannon cannonMove;
        public CrashedPirateShipMovement(Level level, TextureSprite self)
            : base(level, self) {
            hero = level.hero;
            // The screw and cannon share this point, 53 right of and 152 above the ship's
            // position, and the screw copies the cannon's origin so the two line up.
            Vector2 pos = new Vector2(self.X + 53, self.Y - 152);
            TextureSprite screw = TextureSprite.CreateSprite(level, "Misc\\PirateCannon\\sprScrew_109x40", 109, 40, pos, self.Layer);
            TextureSprite cannon = TextureSprite.CreateSprite(level, "Misc\\PirateCannon\\spr_PirateCannon_109x40", 109, 40, pos, self.Layer);
            cannonMove = new PirateCannon(level, cannon);
            // The cannon stays idle until ActivateTurret is called.
            cannonMove.active = false;
            cannon.AddAnimator(cannonMove);
            // Ship, screw and cannon hold the same solid-white shader object; whether each sprite
            // is drawn with it is switched per sprite.
            self.Shader = new FullColorShader(_spriteHandler, "solidColor", Color.White);
            screw.Shader = self.Shader;
            cannon.Shader = self.Shader;
            screw.origin = cannon.origin;
            cannon.spriteID = "GunPost";
            level.AddToNpcList(cannon);
            // entranceBlocked is latched here if the intro flag already exists when the ship is
            // built.
            if (level.CurrentPlayerInfo.gameFlags.ContainsKey("pirateintro_shootentrance")) {
                entranceBlocked = true;
            }
            // Registers the four cutscene scripts with the sprite handler; TakeHit starts three of
            // them.
            _spriteHandler.AddCustomEvent("Dungeon1\\PirateBattle\\pirate_turret_beaten");
            _spriteHandler.AddCustomEvent("Dungeon1\\PirateBattle\\pirate_turret_beatenFast");
            _spriteHandler.AddCustomEvent("Dungeon1\\PirateBattle\\alphonse_beaten");
            _spriteHandler.AddCustomEvent("Dungeon1\\PirateBattle\\pirates_beaten");
            movementType = "CrashedPirateShip";
        }

        public override void LoadAdditionalContent() {
            pirateBlocks = new List<PirateBlock>();
            pirateBlocks.Add(level.npcList["PirateRock1"].MustGetAnimator<PirateBlock>());
            pirateBlocks.Add(level.npcList["PirateRock2"].MustGetAnimator<PirateBlock>());
            pirateBlocks.Add(level.npcList["PirateRock3"].MustGetAnimator<PirateBlock>());
            cannonMove.GetPirateBlocks(pirateBlocks);
            var pirateLid = (TextureSprite)level.npcList["PirateLid"];
            pirateLid.Shader = self.Shader;
            base.LoadAdditionalContent();
        }

        public override void Update(
            [SuppressMessage("ReSharper", "OptionalParameterHierarchyMismatch")]
            Sprite parent) {
            base.Update(parent);
            // The defeat sequence runs only after TakeHit sets defeated, and it stops once 25
            // explosions have played.
            if (defeated && numberOfDefeatExplosions < 25) {
                defeatedCooldown--;
                if (defeatedCooldown <= 0) {
                    numberOfDefeatExplosions++;
                    // The 25th explosion is the finale: a big sound, a dust cloud, 15 small
                    // explosions scattered from 100 px left to 99 px right of the ship and 50 to
                    // 249 px above it, and a camera shake.
                    if (numberOfDefeatExplosions == 25) {
                        AudioManager.PlaySound("CrashedPirateShipFinalExplosion", "sndExplodeBig");
                        level.effects.CreateDustCloud(parent.X - 25, parent.Y - 50, 30, 300);
                        for (int index = 0; index < 15; index++) {
                            int x = parent.X - 100 + Utility.Randomize(200);
                            int y = parent.Y - (50 + Utility.Randomize(200));
                            var pos = new Vector2(x, y);
                            level.effects.CreateSmallExplosion(pos, level.spriteLayer, 0f, -1f);
                        }

                        level.cam.SetShakeAmount(12f, 0.5f);
                    }
                    else {
                        if (numberOfDefeatExplosions == 24)
                            defeatedCooldown = 30;
                        else {
                            defeatedCooldown = defeatedStepsToTake;
                            defeatedStepsToTake -= 10;
                        }

                        // The clamp keeps the gap at 10 or more once defeatedStepsToTake drops
                        // below that.
                        if (defeatedCooldown < 10)
                            defeatedCooldown = 10;
                        int x = parent.X - 100 + Utility.Randomize(200);
                        int y = parent.Y - (50 + Utility.Randomize(200));
                        level.effects.CreateExplosionEffect(x, y, level.spriteLayer);
                        // Each blast flashes the ship briefly.
                        hitCooldown = 5;
                        AudioManager.PlaySound("CrashedPirateShipExplode", "explode");
                    }
                }
            }

            // activated latches once the intro flag appears and is never cleared here.
            if (!activated) {
                if (level.CurrentPlayerInfo.gameFlags.ContainsKey("pirateintro_shootentrance")) {
                    activated = true;
                }
            }

            hitCooldown = Utility.StepTowards(hitCooldown, 1);
            // The flash shader is used only while hitCooldown stays above zero.
            self.UseEffect = hitCooldown > 0;
        }

        /// <summary>
        /// Called by other code for each hit. It flashes the ship and cannon, throws wood debris,
        /// switches the cannon off, and then reacts to the new hp.
        /// </summary>
        public void TakeHit() {
            hitCooldown = 10;
            self.SpriteRenderer.SetUseEffect(true);
            cannonMove.self.SpriteRenderer.SetUseEffect(true);
            int brokenPieceX = self.X - 8663;
            int brokenPieceY = self.Y - 1650;
            level.effects.CreateWoodDebris(8663, 1650 + 50, self.Layer, 65f, 25, 32f, 270f, 8f, 12f);
            DeactivateTurret();
            hp--;
            // Traced from 3 hp: the first hit (hp 2) starts the turret-beaten cutscene, using the
            // long version only the first time in the game session via the turretCrashed1 skip
            // flag. The second hit (hp 1) sets the gawk_get_alphonse flag. The third hit (hp 0) is
            // handled below.
            switch (hp) {
            case 1:
                level.CurrentPlayerInfo.gameFlags.Add("gawk_get_alphonse", 1);
                break;
            case 2:
                if (!GameInfo.ScreenManager.GameSession.CheckSkipFlag("turretCrashed1")) {
                    StartEvent("Dungeon1\\PirateBattle\\pirate_turret_beaten");
                    GameInfo.ScreenManager.GameSession.AddSkipFlag("turretCrashed1");
                }
                else
                    StartEvent("Dungeon1\\PirateBattle\\pirate_turret_beatenFast");
                break;
            }

            // At zero hp it starts pirates_beaten, sets defeated and shakes the camera at strength
            // 12; other hits shake at strength 9.
            if (hp <= 0) {
                AudioManager.PlaySound("CrashedPirateShipDefeated", "sndScrewInPlace2");
                level.cam.SetShakeAmount(12f, 1f);
                StartEvent("Dungeon1\\PirateBattle\\pirates_beaten");
                defeated = true;
            }
            else {
                AudioManager.PlaySound("CrashedPirateShipHurt", "sndBoulderLand");
                level.cam.SetShakeAmount(9f, 0.5f);
            }
        }

        public void ActivateTurret() {
            cannonMove.Activate();
        }

        /// <summary>
        /// Forwards both settings to the cannon; shootSpeed defaults to 0.1.
        /// </summary>
        public void SetTurretShots(int maxShots, float shootSpeed = 0.1f) {
            cannonMove.SetMaxShots(maxShots);
            cannonMove.SetShootSpeed(shootSpeed);
        }

        public void DeactivateTurret() {
            cannonMove.Deactivate();
        }
    }
}
