/*
 * Maps the literal text of Lua conditions and statements from event scripts to C# delegates, so
 * converted scripts can be evaluated by table lookup. LineIndependentConditionsLookup keys boolean
 * checks by their source text alone. LineDependentFunctionLookup keys actions by a script path, a
 * hyphen and a line number, and each action takes a Sprite. LineDependentConditionsLookup has the
 * same shape as the first table but holds no entries. Every method builds a new dictionary on each
 * call, and the delegates resolve sprites and globals only when invoked, so building a table reads
 * no level state.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.Movements;
using System;
using System.Collections.Generic;

namespace Owlboy.GameEvents.EventClasses
{
    public partial class ConvertedLuaEvents
    {
        /// <summary>
        /// Lookups use the default string comparer, which is ordinal and case-sensitive. A key
        /// therefore matches only text identical in case, spacing and quoting, and differing
        /// spellings of one test need their own entries. For example,
        /// grav("Mechanic"):CheckBottom() and spranim("Mechanic", "Gravity"):CheckBottom() both map
        /// to the same grav("Mechanic").CheckBottom() call, and Spiderguy has the same pair.
        /// Because the collection initializer calls Add, a repeated key throws ArgumentException as
        /// soon as this method runs. A new spelling must be checked against the existing keys
        /// before it is added.
        /// </summary>
        private Dictionary<string, Func<bool>> LineIndependentConditionsLookup()
        {
            // Lua operators are rewritten by hand: "and" becomes &&, "not" becomes !, ~= becomes
            // !=, and colon calls become dot calls. Free Lua variables are bound per entry.
            // targetX in the AsioSceneChecker and EscapingFerry tests reads that sprite's
            // AlterableValues["targetX"], while targetx in the Rasta test reads
            // get<int>("targetx"); Rasta at X 99 with targetx 100 gives 99 >= 99, so the test is
            // true. The MoodString test compares against the Mood.Sad enum value, not a string.
            // Method-group entries such as bonanzaJumpOver must be parameterless and return bool.
            // Empty and collapsedToBottom each serve several keys.
            return new Dictionary<string, Func<bool>>
            {
                { "level.heroMove.PlayerGravity:CheckBottom()", () => level.heroMove.PlayerGravity.CheckBottom() },
                { "grav(\"hero\"):CheckBottom()", () => grav(level.hero).CheckBottom() },
                { "spr(\"Mentor\").animator.CurrentFrame == spr(\"Mentor\").animator.CurrentMaxFrame - 1", () => spr("Mentor").Animator.CurrentFrame == spr("Mentor").Animator.CurrentMaxFrame - 1 },
                { "spr(\"Mentor\").animator.AnimationPlaying == \"sad\"", () => spr("Mentor").Animator.AnimationPlaying == "sad" },
                { "grav(\"Spiderguy\"):CheckBottom()", () => grav("Spiderguy").CheckBottom() },
                { "sprites[\"Mechanic\"].x <= 1958", () => spr("Mechanic").X <= 1958 },
                { "spr(\"Mentor\").RealDestRect.left > level.cam:left()", () => spr("Mentor").RealDestRect.Left > level.cam.Left() },
                { "spr(\"AsioSceneChecker\").x == targetX", () => spr("AsioSceneChecker").X == spr("AsioSceneChecker").AlterableValues["targetX"] },
                { "level.heroMove.MoodString == \"Sad\"", () => level.heroMove.Mood == GameMovements.PlayerMovements.Mood.Sad },
                { "spr(\"SomeGuy\").X < hero.X", () => spr("SomeGuy").X < level.hero.X },
                { "spr(\"SomeGuy\").x <= hero.x-400", () => spr("SomeGuy").X <= level.hero.X - 400 },
                { "star:ClosedMenu()", () => spranim<HelpfulStar>("HelpfulStar").ClosedMenu() },
                { "grav(\"Mechanic\"):CheckBottom()", () => grav("Mechanic").CheckBottom() },
                { "spr(\"lab-screen\").animator.CurrentFrame > 20", () => spr("lab-screen").Animator.CurrentFrame > 20 },
                { "spr(\"Kernelle\").animator.AnimationPlaying == \"idle\"", () => spr("Kernelle").Animator.AnimationPlaying == "idle" },
                { "spr(\"Mentor\").x <= 201", () => spr("Mentor").X <= 201 },
                { "spr(\"Mechanic\").x <= 288", () => spr("Mechanic").X <= 288 },
                { "level.hero.x <= 201", () => level.hero.X <= 201 },
                { "getMolstromState() == \"Idle\"", () => getMolstromState() == "Idle" },
                { "spr(\"DarkFigure\").animator.animationFinished", () => spr("DarkFigure").Animator.AnimationFinished },
                { "cagemanager:FailedToBreakCages()", () => spranim<CageManager>("CageManager").FailedToBreakCages() },
                { "grav:CheckBottom()", () => grav("Molstrom").CheckBottom() },
                { "spr(\"EscapingFerry\").x < targetX", () => spr("EscapingFerry").X < spr("EscapingFerry").AlterableValues["targetX"] },
                { "level.hero.y < spr(\"EscapingFerry\").y - 30", () => level.hero.Y < spr("EscapingFerry").Y - 30 },
                { "level.hero.y > spr(\"EscapingFerry\").y - 30", () => level.hero.Y > spr("EscapingFerry").Y - 30 },
                { "spr(\"AsioRival\").x <= 113", () => spr("AsioRival").X <= 113 },
                { "spr(\"Owlstudent1\").x <= 40", () => spr("Owlstudent1").X <= 40 },
                { "spr(\"Owlstudent2\").x <= 40", () => spr("Owlstudent2").X <= 40 },
                { "bonanzaJumpOver()", bonanzaJumpOver },
                { "bonanzaJumpSlammed()", bonanzaJumpSlammed },
                { "spranim(\"SecondPrisoner\", \"SecondPrisoner\"):IsReadyToAttack()", () => spranim<SecondPrisoner>("SecondPrisoner").IsReadyToAttack() },
                { "heroMovedToX(1050,3)", () => heroMovedToX(1050, 3) },
                { "sprites[\"Rasta\"].x >= targetx - 1", () => spr("Rasta").X >= get<int>("targetx") - 1 },
                { "hitGroundAfterKnockback(\"Mechanic\")", ()=> hitGroundAfterKnockback("Mechanic") },
                { "spriteMovedToX(\"Mechanic\", 1200, 5)", () => spriteMovedToX("Mechanic", 1200, 5) },
                { "molstromWreathIsFaded()", molstromWreathIsFaded },
                { "hero.x >= 378", () => level.hero.X >= 378 },
                { "fade() >= 255", () => fade() >= 255 },
                { "global.showingmolstrom", () => get<bool>("showingmolstrom") },
                { "global.fadeOutAmbience", () => get<bool>("fadeOutAmbience") },
                { "miniboss.BossAnims.AnimationPlaying == \"idle\"", () => spranim<MiniBossDungeon2>("Miniboss").BossAnims.AnimationPlaying == "idle" },
                { "not miniboss.DoingRageJump", () => !spranim<MiniBossDungeon2>("Miniboss").DoingRageJump },
                { "web:ShouldDelete()", Empty },
                { "hero.x == targetX", Empty },
                { "hero.x >= targetX", Empty },
                { "hasLanded(\"hero\")", () => grav("hero").CheckBottom() },
                { "heroMoveTo(460)", () => heroMoveTo(460) },
                { "collapsedToBottom()", collapsedToBottom },
                { "lua(return collapsedToBottom())", collapsedToBottom },
                { "molstrom.self.x <= targetx + 2", () => cabinMolstrom().self.X <= get<int>("targetx") + 2 },
                { "molstrom.self.animator.CurrentFrame == 5", () => cabinMolstrom().self.Animator.CurrentFrame == 5 },
                { "manim.AnimationPlaying == \"chargeStomp\" and manim.CurrentFrame == 3", () => cabinmanim().AnimationPlaying == "chargeStomp" && cabinmanim().CurrentFrame == 3 },
                { "spr(\"Mechanic\").animator.AnimationPlaying == \"wallSlide\"", () => spr("Mechanic").Animator.AnimationPlaying == "wallSlide" },
                { "mechanic.self.animator.AnimationPlaying ~= \"fallen\"", () =>  spr("Mechanic").Animator.AnimationPlaying != "fallen" },
                { "spr(\"DarkFigure\").x < 1815", () =>  spr("DarkFigure").X < 1815  },
                { "solus:GetState() == \"idle\"", () => spranim<SolusSavingYouInMesos>("Solus").GetState() == "idle" },
                { "rocket.self.y <= 450", () => spr("Rocket").Y <= 450 },
                { "rocket.self.y >= 558", () => spr("Rocket").Y >= 558 },
                { "rocket.collided", () => spranim<RisingRocket>("Rocket").collided },
                { "spr(\"Alphonse\").animator.AnimationPlaying == \"idle\"", () => spr("Alphonse").Animator.AnimationPlaying == "idle" },
                { "spr(\"plat9\").y < 1180", () => spr("plat9").Y < 1180 },
                { "spr(\"plat9\").y < 1090", () => spr("plat9").Y < 1090 },
                { "molstrom:IsState(\"Idle\")", () => getMolstrom().IsState("Idle") },
                { "molstrom.self.animator.CurrentFrame == 2", () => getMolstrom().self.Animator.CurrentFrame == 2 },
                { "countdownOtusHealth()", countdownOtusHealth },
                { "hero.x >= mechanic.self.x", () => level.hero.X >= getGeddyMove().self.X},
                { "level.CurrentPlayerInfo.heroHealth >= level.CurrentPlayerInfo.MaxHealth", () => level.CurrentPlayerInfo.heroHealth >= level.CurrentPlayerInfo.MaxHealth },
                { "spranim(\"Alphonse\", \"StrugglingGunner\"):IsStruggling()", () => spranim<StrugglingGunner>("Alphonse").IsStruggling() },
                { "grav(\"Alphonse\"):CheckBottom()", () => grav("Alphonse").CheckBottom() },
                { "spranim(\"Spiderguy\", \"Gravity\"):CheckBottom()", () => grav("Spiderguy").CheckBottom() },
                { "level.hero.x > cutscenemanager.CrawlBoundary and anim.AnimationPlaying == \"crawlLeft\" and anim.CurrentFrame == anim.CurrentMaxFrame - 1", () => level.hero.X > get<EndingCutsceneManager>("cm").CrawlBoundary && level.hero.Animator.AnimationPlaying == "crawlLeft" && level.hero.Animator.CurrentFrame == level.hero.Animator.CurrentMaxFrame - 1 },
                { "totem.NumSolved == 1", () => get<RelicTotem>("totem").NumSolved == 1},
                { "totem.NumSolved == 2", () => get<RelicTotem>("totem").NumSolved == 2},
                { "totem.NumSolved == 3", () => get<RelicTotem>("totem").NumSolved == 3},
                { "spr(\"totempart-1\").animator.AnimationFinished", () => spr("totempart-1").Animator.AnimationFinished},
                { "molstrom:GetState() == \"Idle\"", () => getMolstrom().GetState() == "Idle" },
                { "spranim(\"Mechanic\", \"Gravity\"):CheckBottom()", () => grav("Mechanic").CheckBottom() },
                { "spr(\"Owlboy\").animator.AnimationFinished", () => spr("Owlboy").Animator.AnimationFinished },
                { "spr(\"Owlboy\").animator.CurrentFrame == 7", () => spr("Owlboy").Animator.CurrentFrame == 7 },
                { "spr(\"Mechanic\").animator.AnimationFinished", () => spr("Mechanic").Animator.AnimationFinished },
                { "spr(\"Alphonse\").x >= spr(\"Mechanic\").x - 40", () => spr("Alphonse").X >= spr("Mechanic").X - 40},
                { "getOwlboyState() == \"RecoverRelics\"", () => getOwlboyState() == "RecoverRelics" },
                { "getOwlboyState() == \"TeleportAround\"", () => getOwlboyState() == "TeleportAround" },
                { "startDestruction", () => get<bool>("startDestruction") },
                { "otus.y > 250", () => spr("GoodbyeOtus").Y > 250 },
                { "move.disappeared", () => spranim<GoodbyeLittleOtus>("GoodbyeOtus").disappeared }
            };
        }

        /// <summary>
        /// Keys are matched exactly as a script path, a hyphen and a line number. The OwlHall and
        /// Dungeon2Lava keys use forward slashes, while the GoldenCoins keys contain a single
        /// backslash, escaped as a double backslash in the literal. A key built with the other
        /// separator finds nothing. Entries with empty bodies, such as aegolius-16 and aegolius-18,
        /// still match their line but do nothing. None of the bodies reads its Sprite argument. In
        /// the Strato entries that argument is named spr, which hides the spr helper inside those
        /// lambdas.
        /// </summary>
        private Dictionary<string, Action<Sprite>> LineDependentFunctionLookup()
        {
            // The FromLeft flag is set from flip direction with opposite senses. The OwlHall
            // projections pass boolToNum(!IsFlipped), so an unflipped noctae passes true. The
            // Dungeon2Lava terminals pass boolToNum(IsFlipped), so an unflipped terminal passes
            // false. Each GoldenCoins group repeats one sequence for a different coin sprite
            // (GoldenCoin1, GoldenCoinD1, GoldenCoinD2_1): -4 calls GetBigCoin, -10 stops the
            // hero, -21 sets the coin to BeingAbsorbed and -22 advances the big-coin achievement.
            // The order of entries in the initializer has no effect; only the keys decide which
            // action runs.
            return new Dictionary<string, Action<Sprite>>
            {
                { "Extras/OwlHall/aegolius-16", (self) => { } },
                { "Extras/OwlHall/aegolius-17", (self) => { spranim<AegoliusPlugManager>("AegoliusPlugManager").TargetMaxVolume = 0; } },
                { "Extras/OwlHall/aegolius-18", (self) => { } },
                { "Extras/OwlHall/aegolius-19", (self) => { spranim<GoldCoinDungeonSongManager>("SongManager").FadeMusicIfUpbeat(); } },
                { "Extras/OwlHall/aegolius-29", (self) => { level.cam.setWeightX(2f); } },
                { "Extras/OwlHall/aegolius-30", (self) => { level.cam.setWeightY(2f); } },
                { "Extras/OwlHall/aegolius-39", (self) => { spranim<AegoliusPlugManager>("AegoliusPlugManager").TargetBobMultiplier = 3f; } },
                { "Extras/OwlHall/aegolius-40", (self) => { spranim<AegoliusPlugManager>("AegoliusPlugManager").Step = 0.02f; } },
                { "Extras/OwlHall/aegolius-45", (self) => { spranim<SolusAncestorProjection>("aegolius").Show(); } },
                { "Extras/OwlHall/aegolius-47", (self) => { spranim<AegoliusPlugManager>("AegoliusPlugManager").TargetBobMultiplier = 1f; } },
                { "Extras/OwlHall/aegolius-178", (self) => { spranim<SolusAncestorProjection>("aegolius").Disappear(); } },
                { "Extras/OwlHall/aegolius-179", (self) => { spranim<AegoliusPlugManager>("AegoliusPlugManager").TargetMaxVolume = -16f; } },
                { "Extras/OwlHall/aegolius-192", (self) => { spranim<GoldCoinDungeonSongManager>("SongManager").ReturnToNormalMusic(); } },
                { "Extras/OwlHall/aegolius-194", (self) => { spr("AegoliusScene").Active = false; } },
                { "Extras/OwlHall/noctae-10", (self) => { } },
                { "Extras/OwlHall/noctae-11", (self) => { setFlag("FromLeft", boolToNum(!spr("noctae").IsFlipped)); } },
                { "Extras/OwlHall/noctae-44", (self) => { } },
                { "Extras/OwlHall/noctae-45", (self) => { spranim<NoctaeProjection>("noctae").Show(); } },
                { "Extras/OwlHall/noctae-6", (self) => { } },
                { "Extras/OwlHall/noctae-7", (self) => { spranim<GoldCoinDungeonSongManager>("SongManager").FadeMusicIfUpbeat(); } },
                { "Extras/OwlHall/noctae-98", (self) => { spranim<NoctaeProjection>("noctae").Glitch(); } },
                { "Extras/OwlHall/noctae-100", (self) => { spranim<GoldCoinDungeonSongManager>("SongManager").ReturnToNormalMusic(); } },
                { "Extras/OwlHall/surnia-10", (self) => { } },
                { "Extras/OwlHall/surnia-11", (self) => { setFlag("FromLeft", boolToNum(!spr("surnia").IsFlipped)); } },
                { "Extras/OwlHall/surnia-44", (self) => { } },
                { "Extras/OwlHall/surnia-45", (self) => { spranim<FibAncestorProjection>("surnia").Show(); } },
                { "Extras/OwlHall/surnia-31", (self) => { spranim<FibAncestorProjection>("surnia").Disappear(); } },
                { "Extras/OwlHall/combat-10", (self) => { } },
                { "Extras/OwlHall/combat-11", (self) => { setFlag("FromLeft", boolToNum(!spr("combat").IsFlipped)); } },
                { "Extras/OwlHall/combat-44", (self) => { } },
                { "Extras/OwlHall/combat-45", (self) => { spranim<CombatGuyProjection>("combat").Show(); } },
                { "Extras/OwlHall/combat-26", (self) => { spranim<CombatGuyProjection>("combat").Disappear(); } },
                { "Extras/OwlHall/bonacciAncestor-10", (self) => { } },
                { "Extras/OwlHall/bonacciAncestor-11", (self) => { setFlag("FromLeft", boolToNum(!spr("bonacciAncestor").IsFlipped)); } },
                { "Extras/OwlHall/bonacciAncestor-44", (self) => { } },
                { "Extras/OwlHall/bonacciAncestor-45", (self) => { spranim<BonacciAncestorProjection>("bonacciAncestor").Show(); } },
                { "Extras/OwlHall/bonacciAncestor-22", (self) => { spranim<BonacciAncestorProjection>("bonacciAncestor").Disappear(); } },
                { "Extras/OwlHall/austere-10", (self) => { } },
                { "Extras/OwlHall/austere-11", (self) => { setFlag("FromLeft", boolToNum(!spr("austere").IsFlipped)); } },
                { "Extras/OwlHall/austere-44", (self) => { } },
                { "Extras/OwlHall/austere-45", (self) => { spranim<AsioAncestorProjection>("austere").Show(); } },
                { "Extras/OwlHall/austere-70", (self) => { spranim<AsioAncestorProjection>("austere").Disappear(); } },
                { "Extras/OwlHall/openFinalDoor-16", (self) => { spranim<StoneDoorMovement>("saltydoor").Open(); } },
                { "GoldenCoins\\Strato-10", (spr) => { level.heroMove.Stop();  } },
                { "GoldenCoins\\Strato-21", (spr) => { spranim<GoldenCoin>("GoldenCoin1").SetState("BeingAbsorbed"); } },
                { "GoldenCoins\\Strato-4", (spr) => {level.heroMove.GetBigCoin();   } },
                { "GoldenCoins\\Strato-22", (spr) => {spranim<GoldenCoin>("GoldenCoin1").AdvanceBigCoinAchievement();  } },
                { "GoldenCoins\\D1-10", (self) => { level.heroMove.Stop();  } },
                { "GoldenCoins\\D1-21", (self) => { spranim<GoldenCoin>("GoldenCoinD1").SetState("BeingAbsorbed"); } },
                { "GoldenCoins\\D1-4", (self) => {level.heroMove.GetBigCoin();   } },
                { "GoldenCoins\\D1-22", (self) => {spranim<GoldenCoin>("GoldenCoinD1").AdvanceBigCoinAchievement();  } },
                { "GoldenCoins\\D2-10", (self) => { level.heroMove.Stop();  } },
                { "GoldenCoins\\D2-21", (self) => { spranim<GoldenCoin>("GoldenCoinD2_1").SetState("BeingAbsorbed"); } },
                { "GoldenCoins\\D2-4", (self) => {level.heroMove.GetBigCoin();   } },
                { "GoldenCoins\\D2-22", (self) => {spranim<GoldenCoin>("GoldenCoinD2_1").AdvanceBigCoinAchievement();  } },
                { "Dungeon2Lava/Logs/log2-4", (self) => { setFlag("FromLeft", boolToNum(spr("terminal-2").IsFlipped)); } },
                { "Dungeon2Lava/Logs/log2-26", (self) => { spranim<ComputerTerminal>("terminal-2").ShutDown(); } },
                { "Dungeon2Lava/Logs/log4-4", (self) => { setFlag("FromLeft", boolToNum(spr("terminal-4").IsFlipped)); } },
                { "Dungeon2Lava/Logs/log4-43", (self) => { spranim<ComputerTerminal>("terminal-4").ShutDown(); } },
                { "Dungeon2Lava/Logs/log3-4", (self) => { setFlag("FromLeft", boolToNum(spr("terminal-3").IsFlipped)); } },
                { "Dungeon2Lava/Logs/log3-26", (self) => { spranim<ComputerTerminal>("terminal-3").ShutDown(); } },
                { "Dungeon2Lava/Logs/log1-4", (self) => { setFlag("FromLeft", boolToNum(spr("terminal-1").IsFlipped)); } },
                { "Dungeon2Lava/Logs/log1-24", (self) => { spranim<ComputerTerminal>("terminal-1").ShutDown(); } },
            };
        }

        /// <summary>
        /// This has the same shape as LineIndependentConditionsLookup but no entries, so every key
        /// is absent. TryGetValue returns false and the indexer throws KeyNotFoundException for any
        /// text.
        /// </summary>
        private Dictionary<string, Func<bool>> LineDependentConditionsLookup()
        {
            // A new empty dictionary is returned on each call, so entries a caller adds to one
            // result are not seen by the next call.
            return new Dictionary<string, Func<bool>>
            {
            };
        }
    }
}
