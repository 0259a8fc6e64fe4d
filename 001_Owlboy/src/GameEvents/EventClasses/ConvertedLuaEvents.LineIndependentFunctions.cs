/*
 * Builds a lookup table from the exact text of a script line to a C# action that does the same
 * thing. An event runner can then run a known line without interpreting it. Each action takes the
 * calling Sprite, but only the door entries and the cutscene-position entry use it; the rest reach
 * game objects through `level` and the class's name-based helpers (`spr`, `spranim<T>`, `grav`,
 * `setFlag` and similar). Script variables are not kept as C# locals: some are written into a
 * sprite's `AlterableValues` or into the `@set`/`@get` store and read back by a later entry, so
 * the writing line must run before the reading line. Script lines that only bind a variable map to
 * `Empty`, and the entries that would use that variable look the object up again by name.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Movements = Owlboy.GameMovements.Movements;
using NPCMovements = Owlboy.GameMovements.NPCMovements;
using EnemyMovements = Owlboy.GameMovements.EnemyMovements;
using EnvironmentMovements = Owlboy.GameMovements.EnvironmentMovements;



namespace Owlboy.GameEvents.EventClasses
{
    public partial class ConvertedLuaEvents
    {
        /// <summary>
        /// Returns a new dictionary on every call, which creates all of the delegates again, so a
        /// caller that looks up many lines should keep the returned instance. Keys use the default
        /// string comparer, which is ordinal and case-sensitive. That is why
        /// "level.heroMove.walking = false" and "level.heroMove.Walking = false" are two separate
        /// entries. The collection initializer calls `Add`, so two identical keys make construction
        /// throw `ArgumentException` when this method runs, not when a lookup fails.
        /// </summary>
        private Dictionary<string, Action<Sprite>> LineIndependentFunctionLookup()
        { 
            // Each lambda captures the enclosing instance, because it uses `level` and the helper
            // methods. The returned actions therefore act on the level of the object that built
            // the table, not on any level passed in later. The Sprite argument carries the name
            // `Self`, `spr`, `caller` or `arg1` depending on the entry, and the name has no effect
            // on behaviour.
            return new Dictionary<string, Action<Sprite>>
            {
                {
                    "level.Unlocks.GeddyUnlocked = true", (Sprite Self) =>
                    {
                        // Writes directly to the unlock record. Further down, the key
                        // "level.Unlocks.geddyUnlocked = false" (lower-case g in the script text)
                        // sets this same C# property back to false. Both script spellings
                        // therefore reach one property even though their keys differ.
                        level.Unlocks.GeddyUnlocked = true;
                        
                    }
                },
                {
                    "level.heroMove.invincible = true", (Sprite spr) =>
                    {
                        // This lambda names its parameter `spr`, which hides the class's
                        // `spr(name)` helper inside the body. A call such as `spr("Mechanic")`
                        // here would bind to the Sprite parameter and fail to compile, so rename
                        // the parameter before adding such a call. The same applies to every
                        // lambda that uses `spr` as its parameter name.
                        level.heroMove.invincible = true;
                        
                    }
                },
                {
                    "door = scriptCaller:GetDerivingAnimator(\"StandardCheckDoor\")", Empty
                },
                {
                    "door:PlayOpenSound()", (Sprite caller) =>
                    {
                        // Gets the door animator from the calling sprite on each run instead of
                        // from a stored `door` variable. That is why the script line that assigns
                        // `door` maps to `Empty`. This entry and the other two door entries only
                        // work when the event is raised by a sprite that carries a
                        // `StandardCheckDoor` animator, because the Sprite argument is their only
                        // way to find it.
                        caller.MustGetAnimator<Movements.StandardCheckDoor>().PlayOpenSound();
                        
                    }
                },
                {
                    "door:PlayOpenAnimation()", (Sprite caller) =>
                    {
                        // Uses the same per-call lookup as the sound entry above. The sound and
                        // the animation are separate keys, so the script alone decides their order
                        // and the gap between them.
                        caller.MustGetAnimator<Movements.StandardCheckDoor>().PlayOpenAnimation();
                        
                    }
                },
                {
                    "tryDestroy(\"Gawk1\")", (Sprite Self) =>
                    {
                        // The door's sprite name is fixed in both the key and the call. What
                        // happens if "Gawk1" was already removed is decided inside `tryDestroy`,
                        // not by this entry.
                        tryDestroy("Gawk1");
                        
                    }
                },
                {
                    "targetx = spranim(\"EnemyTortoiseBoss\", \"EnemyMaskedTortoise\"):HeroTargetPosition()", (Sprite Self) =>
                    {
                        // Stands in for the script global `targetx` by storing it in the
                        // `AlterableValues` of the "EnemyTortoiseBoss" sprite. The side-flag entry
                        // and the reposition entry below read it back from that sprite, so this
                        // entry must run before both. `spranim<T>(name)` replaces the script's
                        // two-string `spranim(name, animator)`: the type argument takes the place
                        // of the animator name.
                        spr("EnemyTortoiseBoss").AlterableValues["targetx"] = spranim<Movements.EnemyMaskedTortoise>("EnemyTortoiseBoss").HeroTargetPosition();
                        
                    }
                },
                {
                    "center = spr(\"SecondPhaseHeroTarget\").x", (Sprite Self) =>
                    {
                        // Stores `center` beside `targetx` on the tortoise sprite, not on
                        // "SecondPhaseHeroTarget" where the value comes from. Because it is a
                        // snapshot, it keeps the old X even after a later entry moves the target.
                        // This `center` is unrelated to the one stored with `@set` near the
                        // ending, which lives in a different store.
                        spr("EnemyTortoiseBoss").AlterableValues["center"] = spr("SecondPhaseHeroTarget").X;
                        
                    }
                },
                {
                    "setFlag(\"LeftSide\", boolToNum(targetx < center))", (Sprite Self) =>
                    {
                        // Compares the two stored values with a strict `<`. With `targetx` 300 and
                        // `center` 500 the flag becomes 1, with `targetx` 600 it becomes 0, and
                        // equal values also give 0. Both values are read from "EnemyTortoiseBoss",
                        // so the two storing entries above must already have run.
                        setFlag("LeftSide", spr("EnemyTortoiseBoss").AlterableValues["targetx"] < spr("EnemyTortoiseBoss").AlterableValues["center"] ? 1 : 0);
                        
                    }
                },
                {
                    "spr(\"SecondPhaseHeroTarget\").x = targetx", (Sprite Self) =>
                    {
                        // Moves the target after the side flag was set, so the flag describes
                        // where the target was before the move. Running this line before the
                        // `setFlag` line would make the next comparison use the new X, because the
                        // `center` snapshot is only refreshed by its own entry.
                        spr("SecondPhaseHeroTarget").X = spr("EnemyTortoiseBoss").AlterableValues["targetx"];
                       
                        
                    }
                },
                {
                    "spranim(\"DungeonManager\", \"LevelManagerDungeonVellie\"):SetSpikesHurtGeddy(true)", (Sprite Self) =>
                    {
                        // The type argument `LevelManagerDungeonVellie` replaces the script's
                        // second string. The sprite name is still looked up at run time, so
                        // renaming the sprite in a level needs the key and the call changed
                        // together.
                        spranim<Movements.LevelManagerDungeonVellie>("DungeonManager").SetSpikesHurtGeddy(true);
                        
                    }
                },
                {
                    "level.Unlocks.TeleporterEnabled = true", (Sprite Self) =>
                    {
                        // This entry only enables the teleporter. The matching
                        // "level.Unlocks.TeleporterEnabled = false" entry sits much further down,
                        // and the script decides which one runs and when.
                        level.Unlocks.TeleporterEnabled = true;
                        
                    }
                },
                {
                    "spranim(\"GawkManager\", \"GawkManager\"):SendGawksBack()", (Sprite Self) =>
                    {
                        // No Gawk is named here, so which sprites are affected is decided by the
                        // manager on the "GawkManager" sprite.
                        spranim<EnemyMovements.GawkManager>("GawkManager").SendGawksBack();
                        
                    }
                },
                {
                    "addColShiftSprites(434,314,439,320,\"Horizontal\")", (Sprite Self) =>
                    {
                        // The four numbers and the orientation string are copied from the script
                        // unchanged. When the area changes, edit both the key text and the call so
                        // that the key still matches the script line character for character.
                        addColShiftSprites(434, 314, 439, 320, "Horizontal");
                        
                    }
                },
                {
                    "door:MoveToNewScreen()", (Sprite caller) =>
                    {
                        // This is the third entry that reads `StandardCheckDoor` from the caller.
                        // Like the other two, it depends on the event being raised by the door
                        // sprite itself.
                        caller.MustGetAnimator<Movements.StandardCheckDoor>().MoveToNewScreen();
                        
                    }
                },
                {
                    "level.heroMove:GetBigCoin()", (Sprite spr) =>
                    {
                        // The script's colon call becomes an ordinary instance call on
                        // `level.heroMove`. That pattern holds for every "level.heroMove:" key in
                        // this table.
                        level.heroMove.GetBigCoin();
                        
                    }
                },
                {
                    "teleportGunnerAway(\"Mechanic\")", (Sprite spr) =>
                    {
                        // This overload takes a gunner name. The key "teleportGunnerAway()"
                        // further down calls a version with no argument, so each spelling of the
                        // script line reaches a different call.
                        teleportGunnerAway("Mechanic");
                        
                    }
                },
                {
                    "teleportGunnerAway(\"Alphonse\")", (Sprite spr) =>
                    {
                        teleportGunnerAway("Alphonse");
                        
                    }
                },
                {
                    "teleportGunnerAway(\"Spiderguy\")", (Sprite spr) =>
                    {
                        teleportGunnerAway("Spiderguy");
                        
                    }
                },
                {
                    "teleporter = spranim(\"Teleporter\", \"OwlTeleporter\")", Empty
                },
                {
                    "setFlag(\"HasItems\", spranim(\"Buccanary\", \"BuccanaryShop\").HasItems and 1 or 0)", (Sprite spr) =>
                    {
                        // Turns the shop's `HasItems` boolean into the 0/1 number that `setFlag`
                        // expects. This matches the script idiom "and 1 or 0": true gives 1, false
                        // gives 0. The same conversion is written with `boolToNum` in other
                        // entries.
                        setFlag("HasItems", spranim<NPCMovements.BuccanaryShop>("Buccanary").HasItems ? 1 : 0);
                        
                    }
                },
                {
                    "level.guiUpdater.healthBar.hide = false", (Sprite spr) =>
                    {
                        // The script's lower-case `hide` maps to the C# `Hide` property. A later
                        // entry sets it back to true, so the two keys form an on/off pair.
                        level.guiUpdater.healthBar.Hide = false;
                        
                    }
                },
                {
                    "level.heroMove:UnlockItem(\"geddyunlock\")", (Sprite spr) =>
                    {
                        // Items are unlocked by string id. The same method is used with
                        // "alphonseunlock", "cloakunlock", "keyitem" and "shellitem" in other
                        // entries, and each id has its own key.
                        level.heroMove.UnlockItem("geddyunlock");
                        
                    }
                },
                {
                    "level.heroMove:UnlockItem(\"alphonseunlock\")", (Sprite spr) =>
                    {
                        level.heroMove.UnlockItem("alphonseunlock");
                        
                    }
                },
                {
                    "level.heroMove:EquipSpectreCloak(true)", (Sprite spr) =>
                    {
                        // Equips the cloak with argument true. Taking it off is done by separate
                        // `UnequipSpectreCloak` entries further down, which use both the colon and
                        // the dot spelling of the script line.
                        level.heroMove.EquipSpectreCloak(true);
                        
                    }
                },
                {
                    "level.heroMove:UnlockItem(\"cloakunlock\")", (Sprite spr) =>
                    {
                        level.heroMove.UnlockItem("cloakunlock");
                        
                    }
                },
                {
                    "level.hero.alpha = 1", (Sprite Self) =>
                    {
                        // Alpha 1.0 restores full opacity. Other entries set the hero's Alpha to
                        // 0, so a script that hides the hero uses this line to show it again.
                        level.hero.Alpha = 1.0f;
                        
                    }
                },
                {
                    "level.heroMove.DisableOnlyMovement = false", (Sprite Self) =>
                    {
                        // Clears the flag that the "level.heroMove.DisableOnlyMovement = true"
                        // entry further down sets. The two keys are independent, and the script
                        // sets their order.
                        level.heroMove.DisableOnlyMovement = false;
                        
                    }
                },
                {
                    "setRelativeCutscenePos(60)", (Sprite caller) =>
                    {
                        // This entry uses its argument: the calling sprite is passed along with
                        // the offset 60, so the result depends on which sprite raised the event.
                        setRelativeCutscenePos(caller, 60);
                        
                    }
                },
                {
                    "spr(\"Mentor\").animator.CurrentFrame = 3", (Sprite Self) =>
                    {
                        // Writes the frame index straight into the sprite's Animator.
                        // "LabDoorInside" is set to frame 5 the same way further down.
                        spr("Mentor").Animator.CurrentFrame = 3;
                        
                    }
                },
                {
                    "spranim(\"Mandolyn\", \"MandolynVellieStart\").active = false", (Sprite Self) =>
                    {
                        // Switches the animator component, not the sprite. Compare the
                        // "spr(\"Mandolyn\").Active" entries, which switch the whole sprite
                        // through its `Active` property.
                        spranim<NPCMovements.MandolynVellieStart>("Mandolyn").active = false;
                        
                    }
                },
                {
                    "geddyIsStandingOnPlatform = grav(\"Mechanic\"):CheckBottom() and spr(\"Mechanic\").y < level.hero.y", Empty
                },
                {
                    "setFlag(\"HasGeddy\", boolToNum(geddyIsStandingOnPlatform))", (Sprite Self) =>
                    {
                        // The script's `geddyIsStandingOnPlatform` is never stored; its expression
                        // is written inline here, so both conditions are evaluated when the flag
                        // is set. The flag is 1 only when `CheckBottom()` is true and the
                        // "Mechanic" Y is less than the hero's Y. For example, Y 400 against the
                        // hero's 450 passes, and 460 fails. `&&` short-circuits, so the Y
                        // comparison is skipped when `CheckBottom()` is false.
                        setFlag("HasGeddy", (grav("Mechanic").CheckBottom() && spr("Mechanic").Y < level.hero.Y) ? 1 : 0);
                        
                    }
                },
                {
                    "spranim(\"Mandolyn\", \"MandolynVellieStart\").active = true", (Sprite Self) =>
                    {
                        // The reverse of the `active = false` entry above. It acts on the same
                        // `MandolynVellieStart` animator, not on the sprite's own `Active`
                        // property.
                        spranim<NPCMovements.MandolynVellieStart>("Mandolyn").active = true;
                        
                    }
                },
                {
                    "fib = sprites[\"Fib\"]", Empty
                },
                {
                    "spranim(\"Fib\", \"FibMovement\"):SetFlyingTarget(3550, 4)", (Sprite Self) =>
                    {
                        // Both numbers go straight to `SetFlyingTarget`. The Bonacci entry below
                        // uses the same first value, 3550, with 3 instead of 4. The script
                        // variable `fib` is not used; the animator is found by the name "Fib".
                        spranim<NPCMovements.FibMovement>("Fib").SetFlyingTarget(3550, 4);
                        
                    }
                },
                {
                    "bonacci = sprites[\"Bonacci\"]", Empty
                },
                {
                    "bonacci.UpdateOffscreen = true", (Sprite Self) =>
                    {
                        // The script reads `bonacci` from an earlier assignment. Here the sprite
                        // is fetched again by name, so this works even if the "bonacci =
                        // sprites[...]" line never ran.
                        spr("Bonacci").UpdateOffscreen = true;
                        
                    }
                },
                {
                    "spranim(\"Bonacci\", \"Bonacci\"):SetFlyingTarget(3550, 3)", (Sprite Self) =>
                    {
                        spranim<NPCMovements.Bonacci>("Bonacci").SetFlyingTarget(3550, 3);
                        
                    }
                },
                {
                    "AudioManager.unpauseMusic()", (Sprite Self) =>
                    {
                        // Music calls go through the static `ScreenManagement.AudioManager`
                        // directly, not through a helper on this class. The pause, stop and fade
                        // entries further down do the same.
                        ScreenManagement.AudioManager.UnpauseMusic();
                        
                    }
                },
                {
                    "getCarryingFib():SetTarget(3720, 2166)", (Sprite Self) =>
                    {
                        // The script's `getCarryingFib()` is replaced by a direct lookup of the
                        // `FibCarryingStuff` animator on "FibCarrying". All three carrying entries
                        // (two `SetTarget` calls and `DropItem`) use that same name.
                        spranim<Movements.FibCarryingStuff>("FibCarrying").SetTarget(3720, 2166);
                        
                    }
                },
                {
                    "getCarryingFib():DropItem()", (Sprite Self) =>
                    {
                        spranim<Movements.FibCarryingStuff>("FibCarrying").DropItem();
                        
                    }
                },
                {
                    "getCarryingFib():SetTarget(3900, 1945)", (Sprite Self) =>
                    {
                        spranim<Movements.FibCarryingStuff>("FibCarrying").SetTarget(3900, 1945);
                        
                    }
                },
                {
                    "destroy(\"FibCarrying\")", (Sprite Self) =>
                    {
                        // Removes the sprite through its own `destroy()` rather than `tryDestroy`.
                        // The `SetTarget` and `DropItem` entries above look up "FibCarrying" by
                        // name, so they must run before this one.
                        spr("FibCarrying").destroy();
                        
                    }
                },
                {
                    "spr(\"Mandolyn\").Active = false", (Sprite Self) =>
                    {
                        spr("Mandolyn").Active = false;
                        
                    }
                },
                {
                    "flip(true, \"Mechanic\", \"Alphonse\", \"Spiderguy\")", ( Sprite Self) =>
                    {
                        // `flip` takes a boolean followed by any number of sprite names. All three
                        // gunners get true in one call, and the next entry gives false to two
                        // other names.
                        flip(true, "Mechanic", "Alphonse", "Spiderguy");
                        
                    }
                },
                {
                    "flip(false, \"Kernelle\", \"hero\")", (Sprite Self) =>
                    {
                        flip(false, "Kernelle", "hero");
                        
                    }
                },
                {
                    "activate(\"Mandolyn\", \"Bomboman\")", (Sprite Self) =>
                    {
                        // `activate` takes several names in one call. The "Choppa" entry further
                        // down uses the same form.
                        activate("Mandolyn", "Bomboman");
                        
                    }
                },
                 {
                    "moveTo(\"hero\", 0, 0)", (Sprite Self) =>
                    {
                        moveTo("hero", 0, 0);
                        
                    }
                },
                {
                    "hideSprite(\"hero\", \"Alphonse\", \"Mechanic\", \"Spiderguy\")", (Sprite Self) =>
                    {
                        // Hides four sprites in one call. The key must list the names exactly as
                        // the script does, including the order and the spaces after the commas.
                        hideSprite("hero", "Alphonse", "Mechanic", "Spiderguy");
                        
                    }
                },
                {
                    "spranim(\"Kernelle\", \"KernelleNPC\"):LaughAfter(35)", (Sprite Self) =>
                    {
                        // Passes 35 unchanged. The timing behind that number is defined inside
                        // `LaughAfter`.
                        spranim<NPCMovements.KernelleNPC>("Kernelle").LaughAfter(35);
                        
                    }
                },
                {
                    "rocket = spranim(\"Rocket\", \"D3Rocket\")", Empty
                },
                {
                    "rocket:Drop()", (Sprite Self) =>
                    {
                        // The script's `rocket` variable is never stored; each rocket entry looks
                        // up the `D3Rocket` animator on "Rocket" by name. The name `rocket` is
                        // later bound to a `RisingRocket` animator on the same sprite name, so the
                        // two groups of entries reach different animator types.
                        spranim<Movements.D3Rocket>("Rocket").Drop();
                        
                    }
                },
                {
                    "rocket:Suspend()", (Sprite Self) =>
                    {
                        spranim<Movements.D3Rocket>("Rocket").Suspend();
                        
                    }
                },
                {
                    "rocket:Liftoff()", (Sprite Self) =>
                    {
                        spranim<Movements.D3Rocket>("Rocket").Liftoff();
                        
                    }
                },
                {
                    "rocket.wildShakeAmount = 1", (Sprite Self) =>
                    {
                        // Shake levels 1, 2, 3 and 5 each have their own key, because the literal
                        // is part of the script text. Adding another level needs a new key that
                        // matches the script line exactly.
                        spranim<Movements.D3Rocket>("Rocket").wildShakeAmount = 1;
                        
                    }
                },
                {
                    "rocket.wildShakeAmount = 2", (Sprite Self) =>
                    {
                        spranim<Movements.D3Rocket>("Rocket").wildShakeAmount = 2;
                        
                    }
                },
                {
                    "rocket.wildShakeAmount = 3", (Sprite Self) =>
                    {
                        spranim<Movements.D3Rocket>("Rocket").wildShakeAmount = 3;
                        
                    }
                },
                {
                    "rocket.wildShakeAmount = 5", (Sprite Self) =>
                    {
                        spranim<Movements.D3Rocket>("Rocket").wildShakeAmount = 5;
                        
                    }
                },
                {
                    "moveGravitySpriteToBottom(\"Mandolyn\")", (Sprite Self) =>
                    {
                        // The same helper is called for "Mentor", "hero", "Mechanic", "Alphonse",
                        // "Spiderguy", "Molstrom" and another sprite, each under its own key.
                        moveGravitySpriteToBottom("Mandolyn");
                        
                    }
                },
                {
                    "spr(\"Mandolyn\").active = true" , (Sprite Self) =>
                    {
                        // The script writes lower-case `active` on the sprite; this sets the C#
                        // `Active` property of the sprite itself, not an animator.
                        spr("Mandolyn").Active = true;
                        
                    }
                },
                {
                    "spr(\"Bomboman\").active = true", (Sprite Self) =>
                    {
                        spr("Bomboman").Active = true;
                        
                    }
                },
                {
                    "rocket.maxVolume = -20", (Sprite Self) =>
                    {
                        // -20 and -40 are the only two `maxVolume` values with keys. Both go to
                        // the `D3Rocket` animator.
                        spranim<Movements.D3Rocket>("Rocket").maxVolume = -20;
                        
                    }
                },
                {
                    "rocket.maxVolume = -40", (Sprite Self) =>
                    {
                        spranim<Movements.D3Rocket>("Rocket").maxVolume = -40;
                        
                    }
                },
                {
                    "deactivateMapText()", (Sprite Self) =>
                    {
                        deactivateMapText();
                        
                    }
                },
                {
                    "moveGravitySpriteToBottom(\"Mentor\")", (Sprite Self) =>
                    {
                        moveGravitySpriteToBottom("Mentor");
                        
                    }
                },
                {
                     "sprites[\"Fib\"].active = true", (Sprite Self) =>
                    {
                        // The script's `sprites[...]` indexing becomes a `spr` call with the same
                        // name. Indexing and `spr(...)` in the script therefore reach the same C#
                        // helper.
                        spr("Fib").Active = true;
                        
                    }
                },
                {
                    "sprites[\"Bonacci\"].active = true", (Sprite Self) =>
                    {
                        spr("Bonacci").Active = true;
                        
                    }
                },
                {
                    "playSound(\"punch\")", (Sprite Self) =>
                    {
                        // Unlike the other "playSound" keys, which call the class's `playSound`
                        // helper, this one calls `AudioManager.PlaySound` directly. It passes the
                        // group name "LuaSound" followed by the sound name.
                        ScreenManagement.AudioManager.PlaySound("LuaSound", "punch");
                        
                    }
                },
                {
                    "fib.UpdateOffscreen = true", (Sprite Self) =>
                    {
                        // Sets the same `UpdateOffscreen` flag that the Bonacci entry above sets
                        // for its sprite.
                        spr("Fib").UpdateOffscreen = true;
                        
                    }
                },
                {
                    "spranim(\"Fib\", \"FibMovement\"):SetFlyingTarget(2597, 4)", (Sprite Self) =>
                    {
                        // The second set of flying targets uses 2597 with 4 for "Fib" and 2500
                        // with 2 for "Bonacci" (next entry). Each number pair is part of its key.
                        spranim<NPCMovements.FibMovement>("Fib").SetFlyingTarget(2597, 4);
                        
                    }
                },
                {
                    "spranim(\"Bonacci\", \"Bonacci\"):SetFlyingTarget(2500, 2)", (Sprite Self) =>
                    {
                        spranim<NPCMovements.Bonacci>("Bonacci").SetFlyingTarget(2500, 2);
                        
                    }
                },
                {
                    "level.hero.angle = 0", (Sprite Self) =>
                    {
                        // Sets the lower-case `angle` member on the hero, while other hero entries
                        // use properties such as `Alpha`, `X` and `Layer`.
                        level.hero.angle = 0;
                        
                    }
                },
                {
                    "getGeddyGunner().active = true", (Sprite Self) =>
                    {
                        // `getGeddyGunner()` is also used by the `Stop` entry below. That key's
                        // script text names the `PickUpGeddy` animator on "Mechanic", but the C#
                        // goes through this helper instead.
                        getGeddyGunner().active = true;
                        
                    }
                },
                {
                    "sprites[\"SomeGuy\"].active = true", (Sprite Self) =>
                    {
                        spr("SomeGuy").Active = true;
                        
                    }
                },
                {
                    "spr(\"Mechanic\").visible = false", (Sprite Self) =>
                    {
                        // Hides "Mechanic" by visibility only; the `Visible = true` entry below
                        // shows it again. Neither entry touches `Active`.
                        spr("Mechanic").Visible = false;
                        
                    }
                },
                {
                    "spranim(\"Mechanic\", \"PickUpGeddy\"):Stop()", (Sprite Self) =>
                    {
                        // The key names `spranim("Mechanic", "PickUpGeddy")`, but the call uses
                        // `getGeddyGunner()`. If the target ever changes, change the helper and
                        // leave the key text as the script spells it.
                        getGeddyGunner().Stop();
                        
                    }
                },
                {
                    "spr(\"Mechanic\").visible = true", (Sprite Self) =>
                    {
                        spr("Mechanic").Visible = true;
                        
                    }
                },
                {
                    "spr(\"Alphonse\").active = true", (Sprite Self) =>
                    {
                        spr("Alphonse").Active = true;
                        
                    }
                },
                {
                    "moveTo(\"Alphonse\", 3051, 2673)", (Sprite Self) =>
                    {
                        // Moves "Alphonse" into view at (3051, 2673). The entry below parks it at
                        // (-1000, -1000), the same coordinates used for "Spiderguy" by
                        // `TeleportToPosition` further down.
                        moveTo("Alphonse", 3051, 2673);
                        
                    }
                },
                {
                    "spr(\"Alphonse\").active = false", (Sprite Self) =>
                    {
                        spr("Alphonse").Active = false;

                    }
                },
                {
                    "moveTo(\"Alphonse\", -1000, -1000)", (Sprite Self) =>
                    {
                        // Paired with the `Active = false` entry just above in the key order, but
                        // a script must run both lines to get both effects.
                        moveTo("Alphonse", -1000, -1000);

                    }
                },
                {
                    "setNewDoorDestination(\"DoorTropos\", \"relicRoom\")", (Sprite Self) =>
                    {
                        // Changes where the door "DoorTropos" leads, using the destination name as
                        // written in the script.
                        setNewDoorDestination("DoorTropos", "relicRoom");

                    }
                },
                {
                    "targetX = spr(\"AsioSceneChecker\").x - 450", (Sprite Self) =>
                    {
                        // Stores `targetX` in the "AsioSceneChecker" sprite's `AlterableValues`,
                        // 450 left of its own X: a checker at 1200 gives 750. The key uses a
                        // capital X, so this is a different value name from the tortoise's
                        // `targetx`, even though both are stored the same way.
                        spr("AsioSceneChecker").AlterableValues["targetX"] = spr("AsioSceneChecker").X - 450;
                    }
                },
                {
                    "level.heroMove.DisableOnlyMovement = true", (Sprite Self) =>
                    {
                        // Sets the flag that the "= false" entry near the top clears.
                        level.heroMove.DisableOnlyMovement = true;
                        
                    }
                },
                {
                    "addCols(104, 182, 104, 182)", (Sprite Self) =>
                    {
                        // `addCols` takes two corner pairs. Here both pairs are (104, 182), so the
                        // area has no extent in either direction unless `addCols` treats the
                        // values otherwise.
                        addCols(104, 182, 104, 182);
                        
                    }
                },
                {
                    "level.heroMove:UnlockItem(\"keyitem\")", (Sprite Self) =>
                    {
                        // Unlocks the item with the id "keyitem" through the same `UnlockItem`
                        // call used for the other ids.
                        level.heroMove.UnlockItem("keyitem");
                        
                    }
                },
                {
                    "spranim(\"Toby\", \"Saunaman\").active = false", (Sprite Self) =>
                    {
                        // Switches the `Saunaman` animator on "Toby". The next entry switches it
                        // back on.
                        spranim<NPCMovements.Saunaman>("Toby").active = false;
                        
                    }
                },
                {
                    "spranim(\"Toby\", \"Saunaman\").active = true", (Sprite Self) =>
                    {
                        spranim<NPCMovements.Saunaman>("Toby").active = true;
                        
                    }
                },
                {
                    "hideGui()", (Sprite Self) =>
                    {
                        hideGui();
                        
                    }
                },
                {
                    "spranim(\"BackgroundEyes\", \"DreamEyes\"):ShowMore()", (Sprite Self) =>
                    {
                        // Each dream-sequence entry finds its animator by sprite name: `DreamEyes`
                        // on "BackgroundEyes" here, and `DreamDarkness` on "DarknessController"
                        // for the next two entries.
                        spranim<Movements.DreamEyes>("BackgroundEyes").ShowMore();
                        
                    }
                },
                {
                    "spranim(\"DarknessController\", \"DreamDarkness\"):ControlCamera()", (Sprite Self) =>
                    {
                        spranim<Movements.DreamDarkness>("DarknessController").ControlCamera();
                        
                    }
                },
                {
                    "spranim(\"DarknessController\", \"DreamDarkness\"):WaveOut(\"CoolMentor\", 0.001, 180)", (Sprite Self) =>
                    {
                        // The script's 0.001 becomes the float literal .001f. The target name and
                        // 180 are passed unchanged.
                        spranim<Movements.DreamDarkness>("DarknessController").WaveOut("CoolMentor", .001f, 180);
                        
                    }
                },
                {
                    "inRect = boolToNum(isAtCoords(\"hero\", 245, 310, 331, 391))", Empty
                },
                {
                    "setFlag(\"InRect\", inRect)", (Sprite Self) =>
                    {
                        // The script's `inRect` is never stored. `isAtCoords` is evaluated when
                        // this entry runs, and `boolToNum` turns its result into the flag value,
                        // so the separate "inRect = ..." line has no work of its own.
                        setFlag("InRect", boolToNum(isAtCoords("hero", 245, 310, 331, 391)));
                        
                    }
                },
                {
                    "moveGravitySpriteToBottom(\"hero\")", (Sprite Self) =>
                    {
                        moveGravitySpriteToBottom("hero");
                        
                    }
                },
                {
                    "moveTo(\"Mechanic\", hero.x+60, hero.y)", (Sprite Self) =>
                    {
                        // Places "Mechanic" 60 to the right of the hero at the hero's height. A
                        // hero at (1000, 420) puts it at (1060, 420), and the hero's position is
                        // read when the line runs.
                        moveTo("Mechanic", level.hero.X + 60, level.hero.Y);
                        
                    }
                },
                {
                    "setFlag(\"OtusVisible\", 1)", (Sprite Self) =>
                    {
                        // Sets the flag to the literal 1 instead of converting a boolean.
                        setFlag("OtusVisible", 1);
                        
                    }
                },
                {
                    "spr(\"LabDoorInside\", \"LabDoorInside\").animator.CurrentFrame = 5", (Sprite Self) =>
                    {
                        // The script passes two names to `spr`; only the first, "LabDoorInside",
                        // is used here.
                        spr("LabDoorInside").Animator.CurrentFrame = 5;
                        
                    }
                },
                {
                    "tryDestroy(\"Professor\")", (Sprite Self) =>
                    {
                        tryDestroy("Professor");
                        
                    }
                },
                {
                    "global.shipmoving = true", (Sprite Self) =>
                    {
                        // The script sets a global `shipmoving`, but the C# calls `StartMoving` on
                        // the `LuaShipOutsideVellie` animator of "Ship". No `shipmoving` value is
                        // stored for a later line to read.
                        spranim<EnemyMovements.LuaShipOutsideVellie>("Ship").StartMoving();
                        
                    }
                },
                {
                    "spr(\"Molstrom\").x = 7630+60", (Sprite Self) =>
                    {
                        // The sum is kept as the script writes it; it evaluates to 7690 at compile
                        // time.
                        spr("Molstrom").X = 7630 + 60;
                        
                    }
                },
                {
                    "level.hero.alpha = 0", (Sprite Self) =>
                    {
                        // Hides the hero by alpha only. The hero keeps its position and layer, and
                        // the "level.hero.alpha = 1" entry restores it.
                        level.hero.Alpha = 0;
                        
                    }
                },
                {
                    "molstromWalkTo(7499)", (Sprite Self) =>
                    {
                        // The script calls `molstromWalkTo`, but the C# calls
                        // `molstromWalkToRelicRoom` with the same 7499. The key must keep the
                        // script's spelling even though the helper's name differs.
                        molstromWalkToRelicRoom(7499);

                    }
                },
                {
                    "showRelic(\"Relic1\")", (Sprite Self) =>
                    {
                        // `showRelic(name)` becomes a direct `Show()` on that sprite's
                        // `FloatingRelic` animator. Relics 2 and 3 follow the same pattern under
                        // their own keys.
                        spranim<EnemyMovements.FloatingRelic>("Relic1").Show();
                    }
                },
                {
                    "lowerCage(1)", (Sprite Self) =>
                    {
                        // The cage number becomes part of the sprite name, so `lowerCage(1)`
                        // targets "cage1". The state is passed as the string "Lowering", and a
                        // misspelt state name compiles without error.
                        spranim<EnemyMovements.RelicCage>("cage1").SetState("Lowering");
                    }
                },
                {
                    "showRelic(\"Relic2\")", (Sprite Self) =>
                    {
                        spranim<EnemyMovements.FloatingRelic>("Relic2").Show();
                    }
                },
                {
                    "lowerCage(2)", (Sprite Self) =>
                    {
                        spranim<EnemyMovements.RelicCage>("cage2").SetState("Lowering");
                    }
                },
                {
                    "spr(\"Rasta\").visible = true", (Sprite Self) =>
                    {
                        // Sets only visibility, not `Active`, on "Rasta". The script's `rasta`
                        // variable line maps to `Empty`.
                        spr("Rasta").Visible = true;
                    }
                },
                {
                    "showRelic(\"Relic3\")",(Sprite Self) =>
                    {
                        spranim<EnemyMovements.FloatingRelic>("Relic3").Show();
                    }
                },
                {
                    "lowerCage(3)", (Sprite Self) =>
                    {
                        spranim<EnemyMovements.RelicCage>("cage3").SetState("Lowering"); 
                    }
                },
                {
                    "spranim(\"DarkFigure\", \"InconspicuousOwl\").cloaked = false", (Sprite Self) =>
                    { 
                        // The script's lower-case `cloaked` maps to the C# `Cloaked` property. A
                        // later entry sets it back to true.
                        spranim<EnemyMovements.InconspicuousOwl>("DarkFigure").Cloaked = false;
                    }
                },
                {
                    "raiseCage(3)", (Sprite Self) =>
                    { 
                        // `raiseCage` sets the "Raising" state on the same `RelicCage` animators.
                        // The keys for cages 3, 2 and 1 appear in that order, but the script
                        // decides the actual order.
                        spranim<EnemyMovements.RelicCage>("cage3").SetState("Raising");
                    }
                },
                {
                    "raiseCage(2)", (Sprite Self) =>
                    { 
                        spranim<EnemyMovements.RelicCage>("cage2").SetState("Raising");
                    }
                },
                {
                    "raiseCage(1)", (Sprite Self) =>
                    { 
                        spranim<EnemyMovements.RelicCage>("cage1").SetState("Raising");
                    }
                },
                {
                    "takeRelic(\"Relic3\")", (Sprite Self) =>
                    { 
                        // `takeRelic(name)` becomes `Take()` on that relic's `FloatingRelic`
                        // animator, just as `showRelic` becomes `Show()`.
                        spranim<EnemyMovements.FloatingRelic>("Relic3").Take();
                    }
                },
                {
                    "takeRelic(\"Relic2\")", (Sprite Self) =>
                    { 
                        spranim<EnemyMovements.FloatingRelic>("Relic2").Take();
                    }
                },
                {
                    "takeRelic(\"Relic1\")", (Sprite Self) =>
                    { 
                        spranim<EnemyMovements.FloatingRelic>("Relic1").Take();
                    }
                },
                {
                    "addCols(475, 672, 475, 680)", (Sprite Self) =>
                    { 
                        // Uses the same four values as the `removeCols` entry further down. Keep
                        // the two entries in step if the area changes.
                        addCols(475, 672, 475, 680);

                    }
                },
                {
                    "level.heroMove:SetMood(\"serious\")", (Sprite Self) =>
                    { 
                        // Sets the mood with the string "serious". Mood names are passed as text
                        // here and in the gunner `SetMood` entries.
                        level.heroMove.SetMood("serious");
                    }
                },
                {
                    "level.heroMove.walking = true", (Sprite Self) =>
                    { 
                        // The C# property is `Walking`, with a capital W. This key keeps the
                        // script's lower-case `walking`, and a separate key spelled "Walking"
                        // further down sets the same property.
                        level.heroMove.Walking = true;
                    }
                },
                {
                    "spranim(\"Alphonse\", \"GunnerAlphonseMovement\").loopPensiveTalk = false", (Sprite Self) =>
                    { 
                        // Switches off the looping talk on Alphonse's animator. The "= true" entry
                        // further down switches it back on.
                        spranim<NPCMovements.GunnerAlphonseMovement>("Alphonse").loopPensiveTalk = false;
                    }
                },
                {
                    "level.heroMove.walking = false", (Sprite Self) =>
                    { 
                        level.heroMove.Walking = false;
                    }
                },
                {
                    "cagemanager = spranim(\"CageManager\", \"CageManager\")", Empty
                },
                {
                    "cagemanager.active = true", (Sprite Self) =>
                    { 
                        // The script's `cagemanager` variable maps to the `CageManager` animator
                        // on the "CageManager" sprite, found by name here.
                        spranim<EnemyMovements.CageManager>("CageManager").active = true;
                    }
                },
                {
                    "removeCols(475, 672, 475, 680)", (Sprite Self) =>
                    { 
                        // Removes what the `addCols` entry with the same four numbers added, or at
                        // least the same area by value.
                        removeCols(475, 672, 475, 680);

                    }
                },
                {
                    "level.heroMove.InputDisabled:AddRequest(\"fall\")", (Sprite Self) =>
                    { 
                        // Adds a disable request tagged "fall"; the next entry cancels the same
                        // tag. A request tagged "end" is added further down.
                        level.heroMove.InputDisabled.AddRequest("fall");
                    }
                },
                {
                    "level.heroMove.InputDisabled:CancelRequest(\"fall\")", (Sprite Self) =>
                    { 
                        level.heroMove.InputDisabled.CancelRequest("fall");
                    }
                },
                {
                    "spranim(\"DarkFigure\", \"InconspicuousOwl\").cloaked = true", (Sprite Self) =>
                    { 
                        // Sets the `Cloaked` property that the entry above cleared, on the same
                        // "DarkFigure" animator.
                        spranim<EnemyMovements.InconspicuousOwl>("DarkFigure").Cloaked = true;
                    }
                },
                {
                    "level.heroMove:PerformRollMove(8, 0, false)", (Sprite Self) =>
                    { 
                        // Rolls with 8 as the first argument. The next entry passes -8, and that
                        // sign is the only difference between the two.
                        level.heroMove.PerformRollMove(8, 0, false);
                    }
                },
                {
                    "level.heroMove:PerformRollMove(-8, 0, false)", (Sprite Self) =>
                    { 
                        level.heroMove.PerformRollMove(-8, 0, false);
                    }
                },
                {
                    "tryDestroyAll(\"Gawklate1\", \"Gawklate2\", \"Gawklate3\",\"Gawklate4\", \"Gawklate5\", \"Gawklate6\", \"Gawklate7\", \"Gawklate8\", \"RollFrog1\", \"RollFrog2\", \"RollFrog3\", \"RollFrog4\", \"RollFrog5\")", (Sprite Self) =>
                    { 
                        // Passes thirteen names in one call: "Gawklate1" to "Gawklate8" and
                        // "RollFrog1" to "RollFrog5". The call is split over several lines, but
                        // its arguments must stay in step with the single-line key.
                        tryDestroyAll("Gawklate1", "Gawklate2", "Gawklate3",
                            "Gawklate4", "Gawklate5", "Gawklate6", "Gawklate7",
                            "Gawklate8", "RollFrog1", "RollFrog2", "RollFrog3",
                            "RollFrog4", "RollFrog5");
                    }
                },
                { "spranim(\"GnomeManager\", \"GnomeManager\").active = false", (Sprite Self) =>
                                                                                {
                                                                                    // Switches off the gnome manager's animator by name;
                                                                                    // no enable entry for it appears in this table.
                                                                                    spranim<EnemyMovements.GnomeManager>("GnomeManager").active = false;
                                                                                } },
                { "sprites[\"wtrSplP1\"].visible = false", (Sprite Self) =>
                                                           {
                                                               // Each splash sprite has its own key and its own
                                                               // `spr` lookup, so hiding one does not hide the
                                                               // other.
                                                               spr("wtrSplP1").Visible = false;
                                                           } },
                { "sprites[\"wtrSplP2\"].visible = false", (Sprite Self) =>
                                                           {
                                                               spr("wtrSplP2").Visible = false;
                                                           } },
                { "statue = getGuardianStatue()", Empty },
                { "statue:ReplaceWithBoss(statue.self.x, statue.self.y+10)", (Sprite Self) =>
                                                                             {
                                                                                 // The script's `statue` variable is replaced by
                                                                                 // three calls to `getGuardianStatue()`: one for the
                                                                                 // method and one for each coordinate. The boss gets
                                                                                 // the statue's X and its Y plus 10, so a statue at
                                                                                 // (640, 300) gives (640, 310).
                                                                                 getGuardianStatue().ReplaceWithBoss(getGuardianStatue().self.X, getGuardianStatue().self.Y+10);
                                                                             } },
                { "getGuardian():SetState(\"Chasing\")", (Sprite Self) =>
                                                         {
                                                             // The script's `getGuardian()` maps to
                                                             // `getGuardian1()`. The `guardianAdvance()` entry
                                                             // below uses the same helper.
                                                             getGuardian1().SetState("Chasing");
                                                         } },
                { "guardianAdvance()", (Sprite Self) =>
                                       {
                                           getGuardian1().Advance();
                                       } },
                { "getLeader(\"CityLeader1\"):CreateSquad()", (Sprite Self) =>
                                                              {
                                                                  // `getLeader` takes the leader's sprite name. The
                                                                  // two city leaders each have a `CreateSquad` key and
                                                                  // a `SignalBacklash` key.
                                                                  getLeader("CityLeader1").CreateSquad();
                                                              } },
                { "getLeader(\"CityLeader2\"):CreateSquad()", (Sprite Self) =>
                                                              {
                                                                  getLeader("CityLeader2").CreateSquad();
                                                              } },
                { "AudioManager.stopGroundMusic()", (Sprite Self) =>
                                                    {
                                                        // Ground and flying music are stopped by separate
                                                        // static calls, one key each.
                                                        ScreenManagement.AudioManager.StopGroundMusic();
                                                    } },
                { "AudioManager.stopFlyingMusic()", (Sprite Self) =>
                                                    {
                                                        ScreenManagement.AudioManager.StopFlyingMusic();
                                                    } },
                { "molstrom = getMolstrom().self", Empty },
                { "grav = molstrom:GetAnimator(\"Gravity\")", Empty },
                { "grav.active = false", (Sprite Self) =>
                                         {
                                             // `grav(name)` replaces the script's
                                             // `GetAnimator("Gravity")` calls, so the `molstrom`
                                             // and `grav` assignment lines just above map to
                                             // `Empty`. Every gravity entry in this group looks
                                             // the animator up by the name "Molstrom".
                                             grav("Molstrom").active = false;
                                         } },
                { "getFiringManager().PiratesFiring = false", (Sprite Self) =>
                                                              {
                                                                  // `getFiringManager()` runs again in each of the
                                                                  // following turret entries, so nothing here holds on
                                                                  // to the manager between lines.
                                                                  getFiringManager().PiratesFiring = false;
                                                              } },
                { "getFiringManager():SetTurretActive(0, false)", (Sprite Self) =>
                                                                  {
                                                                      // Turret indexes 0, 1 and 2 each have their own key.
                                                                      // A fourth turret would need a new key matching its
                                                                      // script line.
                                                                      getFiringManager().SetTurretActive(0, false);
                                                                  } },
                { "getFiringManager():SetTurretActive(1, false)", (Sprite Self) =>
                                                                  {
                                                                      getFiringManager().SetTurretActive(1, false);
                                                                  } },
                { "getFiringManager():SetTurretActive(2, false)", (Sprite Self) =>
                                                                  {
                                                                      getFiringManager().SetTurretActive(2, false);
                                                                  } },
                { "setMolstromState(\"Fall\")", (Sprite Self) =>
                                                {
                                                    // `setMolstromState` takes a state name string.
                                                    // Fall, GrabBuilding, ThrowBuilding, Attack, Stomp,
                                                    // HoldingUpRelic, Idle, GrabOtus, ThrowOtus and
                                                    // Saiyan each have a separate entry.
                                                    setMolstromState("Fall");
                                                } },
                { "getLeftTower():Bend()", (Sprite Self) =>
                                           {
                                               getLeftTower().Bend();
                                           } },
                { "breakFlags()", (Sprite Self) =>
                                  {
                                      breakFlags();
                                  } },
                { "getLeftTower():KickOff(150)", (Sprite Self) =>
                                                 {
                                                     // Passes 150 unchanged to the tower found by
                                                     // `getLeftTower()`. The `Bend` entry above uses the
                                                     // same helper.
                                                     getLeftTower().KickOff(150);
                                                 } },
                { "grav = getMolstrom().self:GetAnimator(\"Gravity\")", Empty },
                { "grav.PullDelay = 0.5", (Sprite Self) =>
                                          {
                                              // `PullDelay` and `MaxPull` are set to 0.5 here and
                                              // to 0.25 further down. Each value has its own key
                                              // because the literal is part of the script text.
                                              grav("Molstrom").PullDelay = 0.5f;
                                          } },
                { "grav.MaxPull = 0.5", (Sprite Self) =>
                                        {
                                            grav("Molstrom").MaxPull = 0.5f;
                                        } },
                { "grav.FloatingPointPrecision = true", (Sprite Self) =>
                                                        {
                                                            // Sets the precision flag on the same Molstrom
                                                            // gravity animator that the pull and fall-speed
                                                            // entries change.
                                                            grav("Molstrom").FloatingPointPrecision = true;
                                                        } },
                { "molstromJumpTo(20, 3)", (Sprite Self) =>
                                           {
                                               // The script's whole numbers are passed as they are.
                                               // The later "molstromJumpTo(18.0, 5.5)" key passes
                                               // 18 and 5.5f.
                                               molstromJumpTo(20, 3);
                                           } },
                { "getCenterTower():Explode()", (Sprite Self) =>
                                                {
                                                    getCenterTower().Explode();
                                                } },
                { "setMolstromState(\"GrabBuilding\")", (Sprite Self) =>
                                                        {
                                                            setMolstromState("GrabBuilding");
                                                        } },
                { "setMolstromState(\"ThrowBuilding\")", (Sprite Self) =>
                                                         {
                                                             setMolstromState("ThrowBuilding");
                                                         } },
                { "grav.PullDelay = 0.25", (Sprite Self) =>
                                           {
                                               grav("Molstrom").PullDelay = 0.25f;
                                           } },
                { "grav.MaxPull = 0.25", (Sprite Self) =>
                                         {
                                             grav("Molstrom").MaxPull = 0.25f;
                                         } },
                { "grav.MaxFallSpeed = 16", (Sprite Self) =>
                                            {
                                                // Sets a maximum fall speed of 16 on the same
                                                // gravity animator, in the same group as the 0.25
                                                // pull values.
                                                grav("Molstrom").MaxFallSpeed = 16;
                                            } },
                { "getLeader(\"CityLeader1\"):SignalBacklash()", (Sprite Self) =>
                                                                 {
                                                                     getLeader("CityLeader1").SignalBacklash();
                                                                 } },
                { "getLeader(\"CityLeader2\"):SignalBacklash()", (Sprite Self) =>
                                                                 {
                                                                     getLeader("CityLeader2").SignalBacklash();
                                                                 } },
                { "setMolstromState(\"Attack\")", (Sprite Self) =>
                                                  {
                                                      setMolstromState("Attack");
                                                  } },
                { "setMolstromState(\"Stomp\")", (Sprite Self) =>
                                                 {
                                                     setMolstromState("Stomp");
                                                 } },
                { "setMolstromState(\"HoldingUpRelic\")", (Sprite Self) =>
                                                          {
                                                              setMolstromState("HoldingUpRelic");
                                                          } },
                { "molstromShowRelic()", (Sprite Self) =>
                                         {
                                             molstromShowRelic();
                                         } },
                { "getMolstrom():DestroyCity()", (Sprite Self) =>
                                                 {
                                                     // The key names `getMolstrom()`, but the C# uses
                                                     // `getMolstromAdvent()`. The `SetWalkAnimDelay` and
                                                     // `TakeSlowSteps` entries further on do the same,
                                                     // while other keys that name `getMolstrom()` call
                                                     // `getMolstrom()` itself.
                                                     getMolstromAdvent().DestroyCity();
                                                 } },
                { "level.cam:setTarget(level.cam.x, level.cam.y)", (Sprite Self) =>
                                                                   {
                                                                       // Targets the camera at its own position, read at
                                                                       // this moment, so later camera movement does not
                                                                       // change the target.
                                                                       level.cam.setTarget(level.cam.x, level.cam.y);
                                                                   } },
                { "targetX = level.cam.x", (Sprite Self) =>
                                           {
                                               // Snapshots the camera's X into the
                                               // `AlterableValues` of "FerryTarget". The cast to
                                               // int truncates toward zero, so 512.9 is stored as
                                               // 512.
                                               spr("FerryTarget").AlterableValues["targetX"] = (int)level.cam.x;
                                           } },
                { "targetY = level.cam.y", (Sprite Self) =>
                                           {
                                               // Snapshots the camera's Y into the same sprite with
                                               // the same truncation, so the two values come from
                                               // the camera at slightly different moments only if
                                               // the camera moves between the two lines.
                                               spr("FerryTarget").AlterableValues["targetY"] = (int)level.cam.y;
                                           } },
                { "moveTo(\"FerryTarget\", targetX, targetY)", (Sprite Self) =>
                                                               {
                                                                   // Reads back the two values stored by the two
                                                                   // entries above, so both must have run first. The
                                                                   // sprite then goes to where the camera was when they
                                                                   // ran.
                                                                   moveTo("FerryTarget", spr("FerryTarget").AlterableValues["targetX"], spr("FerryTarget").AlterableValues["targetY"]);
                                                               } },
                { "ferry = spranim(\"EscapingFerry\", \"EscapingFerry\")", Empty },
                { "ferry.targetVelocityX = -2", (Sprite Self) =>
                                                {
                                                    // The script's `ferry` variable is never stored;
                                                    // each ferry entry fetches the `EscapingFerry`
                                                    // animator by name. `targetVelocityX` gets -2, 0 and
                                                    // -1 in different entries.
                                                    spranim<Movements.EscapingFerry>("EscapingFerry").targetVelocityX = -2;
                                                } },
                { "targetX = spr(\"EscapingFerry\").x - 220", (Sprite Self) =>
                                                              {
                                                                  // Stores a value on the ferry sprite, 220 left of
                                                                  // its own X: a ferry at 3000 gives 2780. This
                                                                  // `targetX` is separate from the one on
                                                                  // "FerryTarget" because it lives on another sprite.
                                                                  spr("EscapingFerry").AlterableValues["targetX"] = spr("EscapingFerry").X - 220;
                                                              } },
                { "ferry.targetVelocityX = 0", (Sprite Self) =>
                                               {
                                                   spranim<Movements.EscapingFerry>("EscapingFerry").targetVelocityX = 0;
                                               } },
                { "level.hero.layer = layer(\"backlayer\")", (Sprite Self) =>
                                                             {
                                                                 // `layer(name)` turns the script's
                                                                 // `layer("backlayer")` into the layer object that is
                                                                 // assigned to the hero.
                                                                 level.hero.Layer = layer("backlayer");
                                                             } },
                { "ferry:HideHeroAt(level.hero.x)",(Sprite Self) =>
                                                   {
                                                       // Passes the hero's X at this moment. Moving the
                                                       // hero afterwards does not change the value the
                                                       // ferry received.
                                                       spranim<Movements.EscapingFerry>("EscapingFerry").HideHeroAt(level.hero.X);
                                                   } },
                { "ferry.targetVelocityX = -1", (Sprite Self) =>
                                                {
                                                    spranim<Movements.EscapingFerry>("EscapingFerry").targetVelocityX = -1;
                                                } },
                { "ferry.targetVelocityY = -2", (Sprite Self) =>
                                                {
                                                    // Sets a vertical target velocity of -2. The
                                                    // horizontal targets are set by the
                                                    // `targetVelocityX` entries above.
                                                    spranim<Movements.EscapingFerry>("EscapingFerry").targetVelocityY = -2;
                                                } },
                { "moveTo(\"Mentor\", 100, 520)", (Sprite Self) =>
                                                  {
                                                      moveTo("Mentor", 100, 520);
                                                  } },
                { "moveTo(\"Mechanic\", 359, 520)", (Sprite Self) =>
                                                    {
                                                        moveTo("Mechanic", 359, 520);
                                                    } },
                { "tryDestroyAll(\"Mentor\", \"AsioRival\", \"Professor\", \"Owlstudent1\", \"Owlstudent2\")", (Sprite Self) =>
                                                                                                               {
                                                                                                                   // Removes five sprites in one call, with the names
                                                                                                                   // in the same order as the key.
                                                                                                                   tryDestroyAll("Mentor", "AsioRival", "Professor", "Owlstudent1", "Owlstudent2");
                                                                                                               } },
                { "setFlag(\"GeddyNearby\", isSpriteInArea(\"Mechanic\", 133, 437, 407, 542) and 1 or 0)", (Sprite Self) =>
                                                                                                           {
                                                                                                               // Converts the area test to 0 or 1, matching the
                                                                                                               // script's "and 1 or 0". The four numbers are passed
                                                                                                               // to `isSpriteInArea` as written.
                                                                                                               setFlag("GeddyNearby", isSpriteInArea("Mechanic", 133, 437, 407, 542) ? 1 : 0);
                                                                                                           } },
                { "fib = spranim(\"Owlstudent1\", \"FibMovement\")", Empty },
                { "bon = spranim(\"Owlstudent2\", \"Bonacci\")", Empty },
                { "fib:SetFlyingTarget(fib.self.y-65,3)", (Sprite Self) =>
                                                          {
                                                              // `fib.self.y` becomes the Y of "Owlstudent1", read
                                                              // now. With Y 400, the flying target is 335. The
                                                              // Bonacci entry below also uses 65, with 2 instead
                                                              // of 3.
                                                              spranim<NPCMovements.FibMovement>("Owlstudent1").SetFlyingTarget(spr("Owlstudent1").Y - 65, 3);
                                                          } },
                { "moveFib = true", (Sprite Self) =>
                                    {
                                        // The script's `moveFib` flag becomes the `move` field of
                                        // the `AdventSchoolManager.Student` animator on
                                        // "Owlstudent1". So "Owlstudent1" carries both a
                                        // `FibMovement` animator and a `Student` animator.
                                        spranim<Movements.AdventSchoolManager.Student>("Owlstudent1").move = true;
                                    } },
                { "bon:SetFlyingTarget(bon.self.y-65,2)", (Sprite Self) =>
                                                          {
                                                              spranim<NPCMovements.Bonacci>("Owlstudent2").SetFlyingTarget(spr("Owlstudent2").Y - 65, 2);
                                                          } },
                { "moveBonacci = true", (Sprite Self) =>
                                        {
                                            spranim<Movements.AdventSchoolManager.Student>("Owlstudent2").move = true;
                                        } },
                { "fib:Land()", (Sprite Self) =>
                                {
                                    // `Land` is called on the `FibMovement` animator, while the
                                    // `landFib` entry below sets a field on the `Student` animator
                                    // of the same sprite.
                                    spranim<NPCMovements.FibMovement>("Owlstudent1").Land();
                                } },
                { "landFib = true", (Sprite Self) =>
                                    {
                                        // The script's `landFib` flag becomes the `land` field on
                                        // the student animator, in the same way `moveFib` became
                                        // `move`.
                                        spranim<Movements.AdventSchoolManager.Student>("Owlstudent1").land = true;
                                    } },
                { "bon:Land()", (Sprite Self) =>
                                {
                                    spranim<NPCMovements.Bonacci>("Owlstudent2").Land();
                                } },
                { "landBonacci = true", (Sprite Self) =>
                                        {
                                            spranim<Movements.AdventSchoolManager.Student>("Owlstudent2").land = true;
                                        } },
                { "destroy(\"SmallShip2\")", (Sprite Self) =>
                                             {
                                                 // The script says `destroy`, but the C# goes through
                                                 // `tryDestroy`. The "tryDestroy(\"SmallShip2\")" key
                                                 // further down makes the same call.
                                                 tryDestroy("SmallShip2");
                                             } },
                { "spranim(\"IntroShip\",\"CrashingFerry\").active = false", (Sprite Self) =>
                                                                             {
                                                                                 // Switches the `CrashingFerry` animator on
                                                                                 // "IntroShip"; the next entry switches it back on.
                                                                                 spranim<Movements.CrashingFerry>("IntroShip").active = false;
                                                                             } },
                { "spranim(\"IntroShip\",\"CrashingFerry\").active = true", (Sprite Self) =>
                                                                            {
                                                                                spranim<Movements.CrashingFerry>("IntroShip").active = true;
                                                                            } },
                { "spranim(\"ExplosionManager\",\"AmbientSoundManager\").active = false", (Sprite Self) =>
                                                                                          {
                                                                                              // This key and the next differ only by a space after
                                                                                              // the comma. Both make the same call, so either
                                                                                              // spelling of the script line is matched.
                                                                                              spranim<Movements.AmbientSoundManager>("ExplosionManager").active = false;
                                                                                          } },
                { "spranim(\"ExplosionManager\", \"AmbientSoundManager\").active = false", (Sprite Self) =>
                    {
                        spranim<Movements.AmbientSoundManager>("ExplosionManager").active = false;
                    } },
                { "spranim(\"ExplosionManager\",\"AmbientSoundManager\").active = true", (Sprite Self) =>
                                                                                         {
                                                                                             spranim<Movements.AmbientSoundManager>("ExplosionManager").active = true;
                                                                                         } },
                { "hero.x = 1694", (Sprite Self) =>
                                   {
                                       // Sets the hero's X to a fixed 1694. The two entries below
                                       // place the gunners at 1555 and 1620, at whatever Y the
                                       // hero has then.
                                       level.hero.X = 1694;
                                   } },
                { "moveTo(\"Alphonse\", 1555, hero.y)", (Sprite Self) =>
                                                        {
                                                            // Moves "Alphonse" to x 1555 at the hero's current
                                                            // Y. That Y is read when this entry runs, so it
                                                            // follows any earlier change to the hero.
                                                            moveTo("Alphonse", 1555, level.hero.Y);
                                                        } },
                { "moveTo(\"Mechanic\", 1620, hero.y)", (Sprite Self) =>
                                                        {
                                                            moveTo("Mechanic", 1620, level.hero.Y);
                                                        } },
                { "level.cam:fixTarget()", (Sprite Self) =>
                                           {
                                               // Calls `fixTarget` on the camera; the `setTarget`
                                               // entry above gives the camera a target with
                                               // explicit coordinates instead.
                                               level.cam.fixTarget();
                                           } },
                { "ensureMusicIsPlaying(\"pirateBossTheme\", 0)", (Sprite Self) =>
                                                                  {
                                                                      // Passes the theme name and 0 to
                                                                      // `ensureMusicIsPlaying`, unchanged.
                                                                      ensureMusicIsPlaying("pirateBossTheme", 0);
                                                                  } },
                { "playSound(\"flash\")", (Sprite Self) =>
                                          {
                                              playSound("flash");
                                          } },
                { "playSound(\"sndSwoosh3\")", (Sprite Self) =>
                                               {
                                                   playSound("sndSwoosh3");
                                               } },
                { "jumpOnSpriteLayer(2456, 6736, 0.03)", (Sprite Self) =>
                                                         {
                                                             // The script's 0.03 becomes 0.03f. The `jumpTo`
                                                             // entries below use the same value, except the last
                                                             // one, which passes only two coordinates.
                                                             jumpOnSpriteLayer(2456, 6736, 0.03f);
                                                         } },
                { "playSound(\"click\")", (Sprite Self) =>
                                          {
                                              playSound("click");
                                          } },
                { "bonanzaStretch()", (Sprite Self) =>
                                      {
                                          bonanzaStretch();
                                      } },
                { "jumpSound = \"jumpHard\"", Empty },
                { "jumpTo(2460,6560,0.03)", (Sprite Self) =>
                                            {
                                                // Each jump target has its own key. The coordinates
                                                // are part of the key text, so a moved platform
                                                // needs a new or edited key.
                                                jumpTo(2460, 6560, 0.03f);
                                            } },
                { "playSound(jumpHard)", (Sprite Self) =>
                                         {
                                             // The argument is written as the literal "jumpHard",
                                             // so this entry does not read any stored `jumpSound`
                                             // value. The "jumpSound = ..." line maps to `Empty`.
                                             playSound("jumpHard");
                                         } },
                { "jumpTo(2250,6526,0.03)", (Sprite Self) =>
                                            {
                                                jumpTo(2250, 6526, 0.03f);
                                            } },
                { "jumpTo(2429,6454,0.03)", (Sprite Self) =>
                                            {
                                                jumpTo(2429, 6454, 0.03f);
                                            } },
                { "jumpTo(2264,6240,0.03)", (Sprite Self) =>
                                            {
                                                jumpTo(2264, 6240, 0.03f);
                                            } },
                { "jumpTo(2428,6339)", (Sprite Self) =>
                                       {
                                           // This key has no speed argument, unlike the jumps
                                           // above, so `jumpTo` is called with two values.
                                           jumpTo(2428, 6339);
                                       } },
                { "spranim(\"Mechanic\", \"MechanicMovement\").running = false", (Sprite Self) =>
                                                                                 {
                                                                                     // Sets `running` to false on the `MechanicMovement`
                                                                                     // animator. Later entries set it to true, either
                                                                                     // directly or through `SetRunning`.
                                                                                     spranim<NPCMovements.MechanicMovement>("Mechanic").running = false;
                                                                                 } },
                { "openHiddenDoor(\"frdoor-2\")", (Sprite Self) =>
                                                  {
                                                      // Opens "frdoor-2"; the next entry closes it. Each
                                                      // door name has its own pair of keys.
                                                      openHiddenDoor("frdoor-2");
                                                  } },
                { "closeHiddenDoor(\"frdoor-2\")", (Sprite Self) =>
                                                   {
                                                       closeHiddenDoor("frdoor-2");
                                                   } },
                { "openHiddenDoor(\"Chopper2Door2\")", (Sprite Self) =>
                                                       {
                                                           openHiddenDoor("Chopper2Door2");
                                                       } },
                { "superturret = spranim(\"pirateShip1BottomMegaTurret\", \"SuperTurret\")", Empty },
                { "superturret.IgnoreCollisions = true", (Sprite Self) =>
                                                         {
                                                             // `IgnoreCollisions` is switched on here and off a
                                                             // few entries down. Both entries go through the
                                                             // `SuperTurret` animator on
                                                             // "pirateShip1BottomMegaTurret", looked up by name
                                                             // because the `superturret` line maps to `Empty`.
                                                             spranim<EnemyMovements.SuperTurret>("pirateShip1BottomMegaTurret").IgnoreCollisions = true;
                                                         } },
                { "closeHiddenDoor(\"dreadnoughtDoor\")", (Sprite Self) =>
                                                          {
                                                              closeHiddenDoor("dreadnoughtDoor");
                                                          } },
                { "superturret.IgnoreCollisions = false", (Sprite Self) =>
                                                          {
                                                              spranim<EnemyMovements.SuperTurret>("pirateShip1BottomMegaTurret").IgnoreCollisions = false;
                                                          } },
                { "tryDestroy(\"SmallShip2\")", (Sprite Self) =>
                                                {
                                                    tryDestroy("SmallShip2");
                                                } },
                { "teleportGunnerAway()", (Sprite Self) =>
                                          {
                                              // This is the version with no name, unlike the three
                                              // named calls near the top.
                                              teleportGunnerAway();
                                          } },
                { "setAnneLocked(false)", (Sprite Self) =>
                                          {
                                              // Passes false; this table has no key that passes
                                              // true to `setAnneLocked`.
                                              setAnneLocked(false);
                                          } },
                { "spranim(\"SecondPrisoner\", \"SecondPrisoner\").IsInteractable = true", (Sprite Self) =>
                                                                                           {
                                                                                               // Sets a property on the `SecondPrisoner` animator.
                                                                                               // The next entry switches off that same animator.
                                                                                               spranim<Movements.SecondPrisoner>("SecondPrisoner").IsInteractable = true;
                                                                                           } },
                { "spranim(\"SecondPrisoner\", \"SecondPrisoner\").active = false", (Sprite Self) =>
                                                                                    {
                                                                                        spranim<Movements.SecondPrisoner>("SecondPrisoner").active = false;
                                                                                    } },
                { "startCutsceneChopper(\"ForShowChopper1\")", (Sprite Self) =>
                                                               {
                                                                   // `startCutsceneChopper` is called for
                                                                   // "ForShowChopper1" to "ForShowChopper5", with keys
                                                                   // in the order 1, 5, 2, 3, 4. Dictionary order has
                                                                   // no effect on when they run; that is up to the
                                                                   // script.
                                                                   startCutsceneChopper("ForShowChopper1");
                                                               } },
                { "startCutsceneChopper(\"ForShowChopper5\")", (Sprite Self) =>
                                                               {
                                                                   startCutsceneChopper("ForShowChopper5");
                                                               } },
                { "startCutsceneChopper(\"ForShowChopper2\")", (Sprite Self) =>
                                                               {
                                                                   startCutsceneChopper("ForShowChopper2");
                                                               } },
                { "startCutsceneChopper(\"ForShowChopper3\")", (Sprite Self) =>
                                                               {
                                                                   startCutsceneChopper("ForShowChopper3");
                                                               } },
                { "startCutsceneChopper(\"ForShowChopper4\")", (Sprite Self) =>
                                                               {
                                                                   startCutsceneChopper("ForShowChopper4");
                                                               } },
                { "showBattleChopper(\"FightRoomChopper7\")", (Sprite Self) =>
                                                              {
                                                                  // Uses `showBattleChopper`, a different helper from
                                                                  // the `showChopper` entries used for the intro
                                                                  // choppers below.
                                                                  showBattleChopper("FightRoomChopper7");
                                                              } },
                { "closeHiddenDoor(\"Chopper2Door1\")", (Sprite Self) =>
                                                        {
                                                            closeHiddenDoor("Chopper2Door1");
                                                        } },
                { "closeHiddenDoor(\"Chopper2Door2\")", (Sprite Self) =>
                                                        {
                                                            closeHiddenDoor("Chopper2Door2");
                                                        } },
                { "showChopper(\"IntroChopper2\")", (Sprite Self) =>
                                                    {
                                                        // Each intro chopper is shown by one key, and its
                                                        // off-screen update is switched on by the next. A
                                                        // script runs them as two lines.
                                                        showChopper("IntroChopper2");
                                                    } },
                { "sprites[\"IntroChopper2\"].UpdateOffscreen = true", (Sprite Self) =>
                                                                       {
                                                                           spr("IntroChopper2").UpdateOffscreen = true;
                                                                       } },
                { "showChopper(\"IntroChopper3\")", (Sprite Self) =>
                                                    {
                                                        showChopper("IntroChopper3");
                                                    } },
                { "sprites[\"IntroChopper3\"].UpdateOffscreen = true", (Sprite Self) =>
                                                                       {
                                                                           spr("IntroChopper3").UpdateOffscreen = true;
                                                                       } },
                { "showChopper(\"IntroChopper1\")", (Sprite Self) =>
                                                    {
                                                        showChopper("IntroChopper1");
                                                    } },
                { "sprites[\"IntroChopper1\"].UpdateOffscreen = true", (Sprite Self) =>
                                                                       {
                                                                           spr("IntroChopper1").UpdateOffscreen = true;
                                                                       } },
                { "playSound(slamSound)", (Sprite Self) =>
                                          {
                                              playSound(null);
                                          } },
                { "openHiddenDoor(\"ChaseBombAreaDoor\")", (Sprite Self) =>
                                                           {
                                                               // Opens "ChaseBombAreaDoor". The next entry closes a
                                                               // different door, "DownToRoundRoomDoor".
                                                               openHiddenDoor("ChaseBombAreaDoor");
                                                           } },
                { "closeHiddenDoor(\"DownToRoundRoomDoor\")", (Sprite Self) =>
                                                              {
                                                                  closeHiddenDoor("DownToRoundRoomDoor");
                                                              } },
                { "rasta = sprites[\"Rasta\"]", Empty },
                { "targetx = 800", (Sprite Self) =>
                                   {
                                       // `@set` stores the script variable `targetx` = 800 in the
                                       // class's named-value store. That store is separate from
                                       // the `AlterableValues` used for the tortoise's `targetx`.
                                       @set("targetx", 800);
                                   } },
                { "molstromSound = \"sndExplosionSmall2\"", Empty },
                { "playSound(molstromSound)", (Sprite Self) =>
                                              {
                                                  // The script's `molstromSound` variable is replaced
                                                  // by its literal "sndExplosionSmall2", and the
                                                  // assignment line maps to `Empty`.
                                                  playSound("sndExplosionSmall2");
                                              } },
                { "molstrom = sprites[\"Molstrom\"]", Empty },
                { "molstromTakeSteps(3)", (Sprite Self) =>
                                          {
                                              // Passes 3 unchanged. The script's `molstrom =
                                              // sprites[...]` line just above has no work of its
                                              // own.
                                              molstromTakeSteps(3);
                                          } },
                { "minionRise(\"Bodyguard1\")", (Sprite Self) =>
                                                {
                                                    // `minionRise` is called once per bodyguard name,
                                                    // with one key each.
                                                    minionRise("Bodyguard1");
                                                } },
                { "minionRise(\"Bodyguard2\")", (Sprite Self) =>
                                                {
                                                    minionRise("Bodyguard2");
                                                } },
                { "getMolstrom():SetWalkAnimDelay(0.12)", (Sprite Self) =>
                                                          {
                                                              // 0.12 becomes 0.12f. The same delay appears later
                                                              // in a `SetWalkAnimDelay` call on `getMolstrom()`.
                                                              getMolstromAdvent().SetWalkAnimDelay(0.12f);
                                                          } },
                { "getMolstrom():TakeSlowSteps(10, level.hero.x - 140)", (Sprite Self) =>
                                                                         {
                                                                             // Passes 10 and a position 140 left of the hero's
                                                                             // current X: a hero at 2000 gives 1860.
                                                                             getMolstromAdvent().TakeSlowSteps(10, level.hero.X - 140);
                                                                         } },
                { "spranim(\"Mechanic\", \"MechanicMovement\").running = true", (Sprite Self) =>
                                                                                {
                                                                                    // Sets `running` directly. The `SetRunning(true)`
                                                                                    // entry below uses a method for the same idea, and
                                                                                    // both keys are kept because the script uses both
                                                                                    // forms.
                                                                                    spranim<NPCMovements.MechanicMovement>("Mechanic").running = true;
                                                                                } },
                { "sprites[\"Mechanic\"].layer = level.layerDictionary[\"aboveLayer\"]", (Sprite Self) =>
                                                                                         {
                                                                                             // The script's `level.layerDictionary["aboveLayer"]`
                                                                                             // goes through the `layer` helper here. Elsewhere,
                                                                                             // some entries index `layerDictionary` directly.
                                                                                             spr("Mechanic").Layer = layer("aboveLayer");
                                                                                         } },
                { "spranim(\"Mechanic\", \"MechanicMovement\"):SetRunning(true)", (Sprite Self) =>
                                                                                  {
                                                                                      spranim<NPCMovements.MechanicMovement>("Mechanic").SetRunning(true);
                                                                                  } },
                { "setMolstromState(\"Idle\")", (Sprite Self) =>
                                                {
                                                    setMolstromState("Idle");
                                                } },
                { "level.cam.uneasy = true", (Sprite Self) =>
                                             {
                                                 // The script's lower-case `uneasy` maps to the
                                                 // camera's `Uneasy` property.
                                                 level.cam.Uneasy = true;
                                             } },
                { "molstromKnockback(\"Mechanic\", 1.8, 250)", (Sprite Self) =>
                                                               {
                                                                   // 1.8 becomes 1.8f; "Mechanic" and 250 are passed
                                                                   // unchanged.
                                                                   molstromKnockback("Mechanic", 1.8f, 250);
                                                               } },
                { "sprites[\"Mechanic\"].offsetY = 22", (Sprite Self) =>
                                                        {
                                                            // Sets `offsetY` to 22 here; a later entry sets it
                                                            // back to 0. Both act on the sprite "Mechanic"
                                                            // directly.
                                                            spr("Mechanic").offsetY = 22;
                                                        } },
                { "setMolstromState(\"GrabOtus\")", (Sprite Self) =>
                                                    {
                                                        setMolstromState("GrabOtus");
                                                    } },
                { "molstromCrunchOtus()", (Sprite Self) =>
                                          {
                                              // The state entries for GrabOtus and ThrowOtus
                                              // surround this call in the key order, but the
                                              // script decides the actual order.
                                              molstromCrunchOtus();
                                          } },
                { "level.heroMove.PlayerGravity.IgnoreCollisions = true", (Sprite Self) =>
                                                                          {
                                                                              // Reaches the hero's gravity through
                                                                              // `level.heroMove.PlayerGravity`. Other entries use
                                                                              // `grav("hero")` or `level.heroMove.gravity`
                                                                              // instead.
                                                                              level.heroMove.PlayerGravity.IgnoreCollisions = true;
                                                                          } },
                { "setMolstromState(\"ThrowOtus\")", (Sprite Self) =>
                                                     {
                                                         setMolstromState("ThrowOtus");
                                                     } },
                { "sprites[\"Mechanic\"].offsetY = 0", (Sprite Self) =>
                                                       {
                                                           spr("Mechanic").offsetY = 0;
                                                       } },
                { "setMolstromState(\"Saiyan\")", (Sprite Self) =>
                                                  {
                                                      setMolstromState("Saiyan");
                                                  } },
                { "molstromFadeWreath()", (Sprite Self) =>
                                          {
                                              molstromFadeWreath();
                                          } },
                { "molstromJumpTo(18.0, 5.5)", (Sprite Self) =>
                                               {
                                                   // The script's 18.0 is passed as the integer literal
                                                   // 18, and 5.5 as 5.5f.
                                                   molstromJumpTo(18, 5.5f);
                                               } },
                { "otesNormalAnim()", (Sprite Self) =>
                                      {
                                          otesNormalAnim();
                                      } },
                { "showSheen()", (Sprite Self) =>
                                 {
                                     showSheen();
                                 } },
                { "showCone()", (Sprite Self) =>
                                {
                                    showCone();
                                } },
                { "otesBrightAnim()", (Sprite Self) =>
                                      {
                                          otesBrightAnim();
                                      } },
                { "flash()", (Sprite Self) =>
                             {
                                 // `flash()` here is the class helper. The script variable named
                                 // `flash` further down refers to a `FlashbackFlash` animator,
                                 // which is a different target.
                                 flash();
                             } },
                { "setPiecesSpeed(-0.08)", (Sprite Self) =>
                                           {
                                               // The script's -0.08 becomes -0.08f.
                                               setPiecesSpeed(-0.08f);
                                           } },
                { "showBushes(-16, -32, -38)", (Sprite Self) =>
                                               {
                                                   // Passes three negative numbers unchanged.
                                                   showBushes(-16, -32, -38);
                                               } },
                { "spranim(\"HeroWakeSequence\", \"HeroWakeSequence\"):Start()", (Sprite Self) =>
                                                                                 {
                                                                                     // Starts the wake sequence. The "wake:start()" key
                                                                                     // further down calls the same `Start()` method
                                                                                     // through the script's `wake` variable.
                                                                                     spranim<NPCMovements.HeroWakeSequence>("HeroWakeSequence").Start();
                                                                                 } },
                { "level.heroMove.PlayerGravity.active = false", (Sprite Self) =>
                                                                 {
                                                                     // Switches off the hero's `PlayerGravity`; the "=
                                                                     // true" entry further down switches it back on.
                                                                     level.heroMove.PlayerGravity.active = false;
                                                                 } },
                { "moveTo(\"hero\", 535, 449)", (Sprite Self) =>
                                                {
                                                    moveTo("hero", 535, 449);
                                                } },
                { "AudioManager.pauseMusic()", (Sprite Self) =>
                                               {
                                                   // Pauses the music; the `unpauseMusic` entry near
                                                   // the top resumes it.
                                                   ScreenManagement.AudioManager.PauseMusic();
                                               } },
                { "setFade(255)", (Sprite Self) =>
                                  {
                                      // `setFade` gets 255, 190 and 240 in separate entries, and
                                      // `fadeSlowlyTo(0)` further down passes 0.
                                      setFade(255);
                                  } },
                { "moveTo(\"CheckerBackFromAdvent\",329,284)", (Sprite Self) =>
                                                               {
                                                                   // "CheckerBackFromAdvent" is moved to six fixed
                                                                   // positions by six keys. Each coordinate pair is
                                                                   // part of its key text.
                                                                   moveTo("CheckerBackFromAdvent", 329, 284);
                                                               } },
                { "moveTo(\"CheckerBackFromAdvent\",617,397)", (Sprite Self) =>
                                                               {
                                                                   moveTo("CheckerBackFromAdvent", 617, 397);
                                                               } },
                { "setFade(190)", (Sprite Self) =>
                                  {
                                      setFade(190);
                                  } },
                { "moveTo(\"CheckerBackFromAdvent\",558,237)", (Sprite Self) =>
                                                               {
                                                                   moveTo("CheckerBackFromAdvent", 558, 237);
                                                               } },
                { "moveTo(\"CheckerBackFromAdvent\",344,392)", (Sprite Self) =>
                                                               {
                                                                   moveTo("CheckerBackFromAdvent", 344, 392);
                                                               } },
                { "setFade(240)", (Sprite Self) =>
                                  {
                                      setFade(240);
                                  } },
                { "moveTo(\"CheckerBackFromAdvent\",452,257)", (Sprite Self) =>
                                                               {
                                                                   moveTo("CheckerBackFromAdvent", 452, 257);
                                                               } },
                { "moveTo(\"CheckerBackFromAdvent\",482,390)", (Sprite Self) =>
                                                               {
                                                                   moveTo("CheckerBackFromAdvent", 482, 390);
                                                               } },
                { "fadeSlowlyTo(0)", (Sprite Self) =>
                                     {
                                         // Passes 0 to a different helper from `setFade`. Which
                                         // one is used depends on the script line.
                                         fadeSlowlyTo(0);
                                     } },
                { "level.heroMove.PlayerGravity.active = true", (Sprite Self) =>
                                                                {
                                                                    level.heroMove.PlayerGravity.active = true;
                                                                } },
                { "level.heroMove:Jump(2.0)", (Sprite Self) =>
                                              {
                                                  // 2.0 becomes 2.0f. A separate key passes `Jump(4)`.
                                                  level.heroMove.Jump(2.0f);
                                              } },
                { "level.MainGameFrame.ScreenFade = 255", (Sprite Self) =>
                                                          {
                                                              // Sets the value on `level.MainGameFrame` directly
                                                              // rather than through `setFade`.
                                                              level.MainGameFrame.ScreenFade = 255;
                                                          } },
                { "tryDestroy(\"Mentor\")", (Sprite Self) =>
                                            {
                                                tryDestroy("Mentor");
                                            } },
                {"wake = spranim(\"HeroWakeSequence\", \"HeroWakeSequence\")", Empty },
                {"wake:start()",(Sprite Self) =>
                                {
                                    spranim<NPCMovements.HeroWakeSequence>("HeroWakeSequence").Start();
                                }},
                {"spr(\"hero\").zOrder = -1000",(Sprite Self) =>
                                               {
                                                   // Sets `zOrder` to -1000 here and to 1 further down.
                                                   spr("hero").zOrder = -1000;
                                               }},
                {"grav(\"hero\").active = false",(Sprite Self) =>
                                                 {
                                                     // Uses the `grav` helper with "hero". Other entries
                                                     // reach the hero's gravity through
                                                     // `level.heroMove.PlayerGravity` or
                                                     // `level.heroMove.gravity`.
                                                     grav("hero").active = false;
                                                 }},
                {"wake:FadeToWithSpeed(200, 0.2)",(Sprite Self) =>
                                                  {
                                                      // Fades to 200 at speed 0.2; later entries fade to
                                                      // 255 at 0.2 and to 0 at 0.5. Each fade has its own
                                                      // key, and each looks the animator up again by name.
                                                      spranim<NPCMovements.HeroWakeSequence>("HeroWakeSequence").FadeToWithSpeed(200, 0.2f);
                                                  }},
                {"wake:FadeToWithSpeed(255, 0.2)",(Sprite Self) =>
                                                  {
                                                      spranim<NPCMovements.HeroWakeSequence>("HeroWakeSequence").FadeToWithSpeed(255, 0.2f);
                                                  }},
                {"wake:FadeToWithSpeed(0, 0.5)",(Sprite Self) =>
                                                {
                                                    spranim<NPCMovements.HeroWakeSequence>("HeroWakeSequence").FadeToWithSpeed(0, 0.5f);
                                                }},
                {"wake.active = false",(Sprite Self) =>
                                       {
                                           // Switches off the wake animator itself, after any of
                                           // the fades above.
                                           spranim<NPCMovements.HeroWakeSequence>("HeroWakeSequence").active = false;
                                       }},
                {"grav(\"Spiderguy\").MaxHeight = spr(\"Spiderguy\").y",(Sprite Self) =>
                                                                        {
                                                                            // Caps the height at the sprite's Y when the line
                                                                            // runs.
                                                                            grav("Spiderguy").MaxHeight = spr("Spiderguy").Y;
                                                                        }},
                {"spr(\"hero\").zOrder = 1",(Sprite Self) =>
                                            {
                                                spr("hero").zOrder = 1;
                                            }},
                {"grav(\"hero\").active = true",(Sprite Self) =>
                                                {
                                                    grav("hero").active = true;
                                                }},
                {"spranim(\"Alphonse\", \"GunnerAlphonseMovement\").active = false",(Sprite Self) =>
                                                                                   {
                                                                                       // Sets `active` on the `GunnerAlphonseMovement`
                                                                                       // animator, the same animator whose
                                                                                       // `loopPensiveTalk` other entries change.
                                                                                       spranim<NPCMovements.GunnerAlphonseMovement>("Alphonse").active = false;
                                                                                   }},
                {"level.guiRender.ShowCutsceneBars = false",(Sprite Self) =>
                                                            {
                                                                // Hides the cutscene bars through `level.guiRender`.
                                                                // A later entry sets `appear` on the same object.
                                                                level.guiRender.ShowCutsceneBars = false;
                                                            }},
                {"hideOwlCityLayers()",(Sprite Self) =>
                                       {
                                           // `hideOwlCityLayers` and `showOwlCityLayers` are a
                                           // matching pair, used in different parts of the
                                           // sequence.
                                           hideOwlCityLayers();
                                       }},
                {"hideBackdrop(\"skyLayer\", \"stars\")",(Sprite Self) =>
                                                         {
                                                             // `hideBackdrop` takes a group and a name.
                                                             // `showBackdrop` with the same pair appears further
                                                             // down.
                                                             hideBackdrop("skyLayer", "stars");
                                                         }},
                {"camtarget = spranim(\"CamTarget\", \"PirateFlashbackCamTarget\")", Empty },
                {"camtarget:TweenBetween(1, \"MidBot\", \"MidTop\", \"in\")",(Sprite Self) =>
                                                                             {
                                                                                 // The script passes four arguments, and the C# adds
                                                                                 // a fifth, 0.01f. Every `TweenBetween` entry adds
                                                                                 // the same fifth value.
                                                                                 spranim<NPCMovements.PirateFlashbackCamTarget>("CamTarget").TweenBetween(1, "MidBot", "MidTop", "in", 0.01f);
                                                                             }},
                {"camtarget:TweenTo(1, \"TopRight\", \"out\", 0.0073)",(Sprite Self) =>
                                                                       {
                                                                           // 0.0073 becomes 0.0073f. The later `TweenTo`
                                                                           // entries pass 0.016 and 0.015 the same way.
                                                                           spranim<NPCMovements.PirateFlashbackCamTarget>("CamTarget").TweenTo(1, "TopRight", "out", 0.0073f);
                                                                       }},
                {"camtarget:SetTarget(camtarget.self.x + 112, 292)",(Sprite Self) =>
                                                                    {
                                                                        // `camtarget.self.x` becomes the X of "CamTarget",
                                                                        // read now. With X 1000 the target is (1112, 292).
                                                                        spranim<NPCMovements.PirateFlashbackCamTarget>("CamTarget").SetTarget(spr("CamTarget").X + 112, 292);
                                                                    }},
                {"hideBackdrop(\"015\", \"glowBackground\")",(Sprite Self) =>
                                                            {
                                                                // The backdrop group "015" and the name
                                                                // "glowBackground" are passed as written.
                                                                hideBackdrop("015", "glowBackground");
                                                            }},
                {"showOwlCityLayers()",(Sprite Self) =>
                                       {
                                           showOwlCityLayers();
                                       }},
                {"camtarget:TweenBetween(2, \"MidLeft\", \"MidTop\", \"in\")",(Sprite Self) =>
                                                                             {
                                                                                 spranim<NPCMovements.PirateFlashbackCamTarget>("CamTarget").TweenBetween(2, "MidLeft", "MidTop", "in", 0.01f);
                                                                             }},
                {"camtarget:TweenTo(2, \"MidRight\", \"out\", 0.0073)",(Sprite Self) =>
                                                                       {
                                                                           spranim<NPCMovements.PirateFlashbackCamTarget>("CamTarget").TweenTo(2, "MidRight", "out", 0.0073f);
                                                                       }},
                {"deactivateRoom(2)",(Sprite Self) =>
                                          {
                                              // `deactivateRoom` and `activateRoom` take a room
                                              // index. Indexes 0, 2, 3 and 8 appear in this table.
                                              deactivateRoom(2);
                                          }},
                {"flash = spranim(\"FlashbackFlash\", \"FlashbackFlash\")", Empty },
                {"flash:Flash()",(Sprite Self) =>
                                 {
                                     // The script's `flash` variable is not stored; the
                                     // `FlashbackFlash` animator is found by the sprite name
                                     // "FlashbackFlash".
                                     spranim<NPCMovements.FlashbackFlash>("FlashbackFlash").Flash();
                                 }},
                {"camtarget:TweenBetween(3, \"MidLeft\", \"MidTop\", \"in\")",(Sprite Self) =>
                                                                             {
                                                                                 spranim<NPCMovements.PirateFlashbackCamTarget>("CamTarget").TweenBetween(3, "MidLeft", "MidTop", "in", 0.01f);
                                                                             }},
                {"flashbackbro = spranim(\"PoorPirate\", \"PoorFlashbackPirate\")", Empty },
                {"flashbackbro:StartFollowingCamera()",(Sprite Self) =>
                                                       {
                                                           // The `PoorFlashbackPirate` animator on "PoorPirate"
                                                           // is fetched by name, as with every other script
                                                           // variable mapped to `Empty`.
                                                           spranim<NPCMovements.PoorFlashbackPirate>("PoorPirate").StartFollowingCamera();
                                                       }},
                { "camtarget:tweenTo(3, \"MidRight\", \"out\", 0.016)", (Sprite Self) =>
                                                                        {
                                                                            // The script spells `tweenTo` in lower case. The key
                                                                            // keeps that spelling, while the C# calls `TweenTo`.
                                                                            spranim<NPCMovements.PirateFlashbackCamTarget>("CamTarget").TweenTo(3, "MidRight", "out", 0.016f);
                                                                        } },
                { "showBackdrop(\"skyLayer\", \"stars\")", (Sprite Self) =>
                                                           {
                                                               showBackdrop("skyLayer", "stars");
                                                           } },
                { "camtarget:TweenBetween(4, \"MidBot\", \"MidLeft\", \"in\")", (Sprite Self) =>
                                                                                {
                                                                                    spranim<NPCMovements.PirateFlashbackCamTarget>("CamTarget").TweenBetween(4, "MidBot", "MidLeft", "in", 0.01f);
                                                                                } },
                { "camtarget:setTarget(camtarget.self.x, 1592)", (Sprite Self) =>
                                                                 {
                                                                     // Keeps the current X of "CamTarget" and sets Y to
                                                                     // 1592.
                                                                     spranim<NPCMovements.PirateFlashbackCamTarget>("CamTarget").SetTarget(spr("CamTarget").X, 1592);
                                                                 } },
                { "global.showingmolstrom = true", (Sprite Self) =>
                                                   {
                                                       // The script global `showingmolstrom` becomes a
                                                       // named value set through `@set`. The "= false"
                                                       // entry further down clears it, and
                                                       // `fadeOutAmbience` is handled the same way.
                                                       @set("showingmolstrom", true);
                                                   } },
                { "camtarget:TweenTo(4, \"MidTop\", \"out\", 0.015)", (Sprite Self) =>
                                                                      {
                                                                          spranim<NPCMovements.PirateFlashbackCamTarget>("CamTarget").TweenTo(4, "MidTop", "out", 0.015f);
                                                                      } },
                { "camtarget:SetPosAndSpeed(2676, 1620, 0, 0)", (Sprite Self) =>
                                                                {
                                                                    // Passes position (2676, 1620) with both speeds at
                                                                    // 0.
                                                                    spranim<NPCMovements.PirateFlashbackCamTarget>("CamTarget").SetPosAndSpeed(2676, 1620, 0, 0);
                                                                } },
                { "relic = spranim(\"DatRelic\", \"RelicForFlashbackCutscene\")", Empty },
                { "relic:SpawnOnScreenSomewhere(7)", (Sprite Self) =>
                                                     {
                                                         // `SpawnOnScreenSomewhere` takes index 7 or 8, one
                                                         // key each.
                                                         spranim<NPCMovements.RelicForFlashbackCutscene>("DatRelic").SpawnOnScreenSomewhere(7);
                                                     } },
                { "relic:SpawnOnScreenSomewhere(8)", (Sprite Self) =>
                                                     {
                                                         spranim<NPCMovements.RelicForFlashbackCutscene>("DatRelic").SpawnOnScreenSomewhere(8);
                                                     } },
                { "relic:SpawnIndex(8, level.cam.x - 100, level.cam:Bottom()+30)", (Sprite Self) =>
                                                                                   {
                                                                                       // Spawns relic index 8 at the camera X minus 100, 30
                                                                                       // past the camera's `Bottom()`. A camera at X 1500
                                                                                       // with `Bottom()` 900 gives (1400, 930). A
                                                                                       // fractional camera X is truncated before the
                                                                                       // subtraction.
                                                                                       spranim<NPCMovements.RelicForFlashbackCutscene>("DatRelic").SpawnIndex(8, (int)level.cam.x - 100, level.cam.Bottom() + 30);
                                                                                   } },
                { "relic:SpawnIndex(7, level.cam.x + 200, level.cam:Bottom()+30)", (Sprite Self) =>
                                                                                   {
                                                                                       // Uses the same form with +200, so the same camera
                                                                                       // gives (1700, 930).
                                                                                       spranim<NPCMovements.RelicForFlashbackCutscene>("DatRelic").SpawnIndex(7, (int)level.cam.x + 200, level.cam.Bottom() + 30);
                                                                                   } },
                { "relic:SpawnIndex(7, level.cam.x - 300, level.cam:Bottom()+30)", (Sprite Self) =>
                                                                                   {
                                                                                       // Uses -300, so the same camera gives (1200, 930).
                                                                                       spranim<NPCMovements.RelicForFlashbackCutscene>("DatRelic").SpawnIndex(7, (int)level.cam.x - 300, level.cam.Bottom() + 30);
                                                                                   } },
                { "relic:SpawnIndex(8, level.cam.x - 120, level.cam:Bottom()+30)", (Sprite Self) =>
                                                                                   {
                                                                                       // Uses -120, so the same camera gives (1380, 930).
                                                                                       spranim<NPCMovements.RelicForFlashbackCutscene>("DatRelic").SpawnIndex(8, (int)level.cam.x - 120, level.cam.Bottom() + 30);
                                                                                   } },
                { "relic:SpawnIndex(7, level.cam.x + 100, level.cam:Bottom()+30)", (Sprite Self) =>
                                                                                   {
                                                                                       // Uses +100, so the same camera gives (1600, 930).
                                                                                       spranim<NPCMovements.RelicForFlashbackCutscene>("DatRelic").SpawnIndex(7, (int)level.cam.x + 100, level.cam.Bottom() + 30);
                                                                                   } },
                { "global.fadeOutAmbience = true", (Sprite Self) =>
                                                   {
                                                       // Stores `fadeOutAmbience` as true; the entry two
                                                       // below stores false under the same name.
                                                       @set("fadeOutAmbience", true);
                                                   } },
                { "global.showingmolstrom = false", (Sprite Self) =>
                                                    {
                                                        @set("showingmolstrom", false);
                                                    } },
                { "global.fadeOutAmbience = false", (Sprite Self) =>
                                                    {
                                                        @set("fadeOutAmbience", false);
                                                    } },
                { "spr(\"BoulderWebbed1\").UpdateOffscreen = true", (Sprite Self) =>
                                                                    {
                                                                        // Lets "BoulderWebbed1" update while off screen; no
                                                                        // entry here turns it back off.
                                                                        spr("BoulderWebbed1").UpdateOffscreen = true;
                                                                    } },
                { "spr(\"InsideChecker1\").UpdateOffscreen = true", (Sprite Self) =>
                                                                    {
                                                                        // Turns off-screen updating on here and off in the
                                                                        // next entry.
                                                                        spr("InsideChecker1").UpdateOffscreen = true;
                                                                    } },
                { "spr(\"InsideChecker1\").UpdateOffscreen = false", (Sprite Self) =>
                                                                     {
                                                                         spr("InsideChecker1").UpdateOffscreen = false;
                                                                     } },
                { "level:ResetTooltipValue(\"grab\",2)", (Sprite Self) =>
                                                         {
                                                             // Resets the "grab" and "consume" tooltip values,
                                                             // each with 2, under separate keys.
                                                             level.ResetTooltipValue("grab", 2);
                                                         } },
                { "level:ResetTooltipValue(\"consume\",2)", (Sprite Self) =>
                                                            {
                                                                level.ResetTooltipValue("consume", 2);
                                                            } },
                { "setSight(1,100,100)", (arg1) =>
                                         {
                                             // This lambda names its parameter `arg1` and, like
                                             // most others, never reads it.
                                             setSight(1, 100, 100);
                                         } },
                { "rastagrav = spranim(\"RastaPirate\", \"Gravity\")", Empty },
                { "rastagrav.MaxHeight = 2170", (Sprite Self) =>
                                                {
                                                    // The script's `rastagrav` is never stored;
                                                    // `grav("RastaPirate")` fetches the gravity animator
                                                    // by name for each of the three entries.
                                                    grav("RastaPirate").MaxHeight = 2170;
                                                } },
                { "rastagrav.force = 0", (Sprite Self) =>
                                         {
                                             grav("RastaPirate").force = 0;
                                         } },
                { "rastagrav.IgnoreCollisions = false", (Sprite Self) =>
                                                        {
                                                            grav("RastaPirate").IgnoreCollisions = false;
                                                        } },
                { "spranim(\"RastaPirate\", \"RastaPirateDungeon2Lava\"):RunOff()", (Sprite Self) =>
                                                                                    {
                                                                                        // Runs `RunOff` on the `RastaPirateDungeon2Lava`
                                                                                        // animator, separately from the gravity changes
                                                                                        // above.
                                                                                        spranim<EnemyMovements.RastaPirateDungeon2Lava>("RastaPirate").RunOff();
                                                                                    } },
                { "spranim(\"DoorMonkey4\", \"LavaPillarDoor\"):CloseDoorInstaNoEffect()", (Sprite Self) =>
                                                                                           {
                                                                                               // The two `LavaPillarDoor` sprites each close
                                                                                               // through their own key.
                                                                                               spranim<EnemyMovements.LavaPillarDoor>("DoorMonkey4").CloseDoorInstaNoEffect();
                                                                                           } },
                { "spranim(\"pillarHor3\",  \"LavaPillarDoor\"):CloseDoorInstaNoEffect()", (Sprite Self) =>
                                                                                           {
                                                                                               spranim<EnemyMovements.LavaPillarDoor>("pillarHor3").CloseDoorInstaNoEffect();
                                                                                           } },
                { "positionFlightTarget()", (Sprite Self) =>
                                            {
                                                positionFlightTarget();
                                            } },
                { "miniboss = spranim(\"Miniboss\", \"MinibossDungeon2\")", Empty },
                { "miniboss.DoingRageJump = true", (Sprite Self) =>
                                                   {
                                                       // The script names the animator `MinibossDungeon2`,
                                                       // but the C# type is `MiniBossDungeon2` with a
                                                       // capital B. Only the key keeps the script's
                                                       // spelling.
                                                       spranim<EnemyMovements.MiniBossDungeon2>("Miniboss").DoingRageJump = true;
                                                   } },
                { "miniboss.gravity.active = false", (Sprite Self) =>
                                                     {
                                                         // Reaches the boss's gravity through the animator's
                                                         // `gravity` member, not through `grav`.
                                                         spranim<EnemyMovements.MiniBossDungeon2>("Miniboss").gravity.active = false;
                                                     } },
                { "miniboss.DoingRageJump = false", (Sprite Self) =>
                                                    {
                                                        spranim<EnemyMovements.MiniBossDungeon2>("Miniboss").DoingRageJump = false;
                                                    } },
                { "miniboss.gravity.active = true", (Sprite Self) =>
                                                    {
                                                        spranim<EnemyMovements.MiniBossDungeon2>("Miniboss").gravity.active = true;
                                                    } },
                { "spranim(\"ShockPlug1\", \"ShockPlug\"):Activate()", (Sprite Self) =>
                                                                       {
                                                                           // Each `ShockPlug` sprite is activated by its own
                                                                           // key.
                                                                           spranim<EnemyMovements.ShockPlug>("ShockPlug1").Activate();
                                                                       } },
                { "spranim(\"ShockPlug2\", \"ShockPlug\"):Activate()", (Sprite Self) =>
                                                                       {
                                                                           spranim<EnemyMovements.ShockPlug>("ShockPlug2").Activate();
                                                                       } },
                { "spranim(\"Twig\", \"Gravity\").active = true", (Sprite Self) =>
                                                                  {
                                                                      // The script reaches gravity through
                                                                      // `spranim("Twig", "Gravity")`; the C# uses
                                                                      // `grav("Twig")`.
                                                                      grav("Twig").active = true;
                                                                  } },
                { "level.CurrentPlayerInfo.heroHealth = level.CurrentPlayerInfo.MaxHealth", (Sprite Self) =>
                                                                                            {
                                                                                                // Sets health to `MaxHealth` by assignment. A later
                                                                                                // entry uses `HealTo` with the same target value.
                                                                                                level.CurrentPlayerInfo.heroHealth = level.CurrentPlayerInfo.MaxHealth;
                                                                                            } },
                { "fadeInMiniboss()", (Sprite Self) =>
                                      {
                                          fadeInMiniboss();
                                      } },
                { "spranim(\"Twig\", \"Gravity\").active = false", (Sprite Self) =>
                                                                   {
                                                                       grav("Twig").active = false;
                                                                   } },
                { "AudioManager.StopSong()", (Sprite Self) =>
                                             {
                                                 // Stops the song through the static `AudioManager`,
                                                 // the same as the other music entries.
                                                 ScreenManagement.AudioManager.StopSong();
                                             } },
                { "teleporter:Teleport(\"hero\", 0.4)", (Sprite Self) =>
                                                        {
                                                            // 0.4 becomes 0.4f. The `teleporter` variable line
                                                            // maps to `Empty`, so the animator is looked up by
                                                            // name.
                                                            spranim<Movements.OwlTeleporter>("Teleporter").Teleport("hero", 0.4f);
                                                        } },
                { "hole1 = spranim(\"ScrewHoleTech1\", \"ScrewHoleTech\")", Empty },
                { "hole2 = spranim(\"ScrewHoleTech2\", \"ScrewHoleTech\")", Empty },
                { "turnedOnPC = hole1:IsScrewedIn() and hole2:IsScrewedIn()", (Sprite Self) =>
                                                                              {
                                                                                  // Calls `isScrewedIn` for both holes, and `&&` skips
                                                                                  // the second when the first is false. The result is
                                                                                  // stored as a bool under "turnedOnPC".
                                                                                  @set("turnedOnPC", isScrewedIn("ScrewHoleTech1") && isScrewedIn("ScrewHoleTech2"));
                                                                              } },
                { "turnedOnFlag = boolToNum(turnedOnPC)", (Sprite Self) =>
                                                          {
                                                              // Reads the bool stored by the previous entry and
                                                              // stores its `boolToNum` value under "turnedOnFlag",
                                                              // so the previous entry must run first.
                                                              @set("turnedOnFlag", boolToNum(@get<bool>("turnedOnPC")));
                                                          } },
                { "setFlag(\"TurnedOnPC\", turnedOnFlag)", (Sprite Self) =>
                                                           {
                                                               // Reads "turnedOnFlag" back as an int, which is what
                                                               // the previous entry stored. These three entries
                                                               // reproduce the script's three-step chain in the
                                                               // same order.
                                                               setFlag("TurnedOnPC", @get<int>("turnedOnFlag"));
                                                           } },
                { "level.heroMove:Drop()", (Sprite Self) =>
                                           {
                                               // Calls `Drop` on the hero's movement object; the
                                               // next entry sets the gravity force on that object
                                               // to 0.
                                               level.heroMove.Drop();
                                           } },
                { "level.heroMove.PlayerGravity.force = 0", (Sprite Self) =>
                                                            {
                                                                level.heroMove.PlayerGravity.force = 0;
                                                            } },
                { "spranim(\"Guardian\", \"Guardian2Movement\"):BlowAwayHero()", (Sprite Self) =>
                                                                                 {
                                                                                     // Calls the hero-related method on the
                                                                                     // `Guardian2Movement` animator of "Guardian".
                                                                                     spranim<EnemyMovements.Guardian2Movement>("Guardian").BlowAwayHero();
                                                                                 } },
                { "level.hero.layer = level.layerDictionary[\"lavalayer\"]", (Sprite Self) =>
                                                                             {
                                                                                 // The hero and "Twig" (next entry) are both moved to
                                                                                 // "lavalayer" through the `layer` helper.
                                                                                 level.hero.Layer = layer("lavalayer");
                                                                             } },
                { "spr(\"Twig\").layer = level.layerDictionary[\"lavalayer\"]", (Sprite Self) =>
                                                                               {
                                                                                   spr("Twig").Layer = layer("lavalayer");
                                                                               } },
                { "isSadGuyPresent = level.npcList:ContainsKey(\"SadGuy\") and spr(\"SadGuy\").active", (Sprite Self) =>
                                                                                                        {
                                                                                                            // Stores whether "SadGuy" exists and is active.
                                                                                                            // `hasNpc` is checked first, and `&&` skips the
                                                                                                            // `spr` lookup when it is false.
                                                                                                            @set("isSadGuyPresent", hasNpc("SadGuy") && spr("SadGuy").Active);
                                                                                                        } },
                { "setFlag(\"SadGuyPresent\", boolToNum(isSadGuyPresent))", (Sprite Self) =>
                                                                            {
                                                                                // Reads the bool stored by the previous entry, so it
                                                                                // must run after it.
                                                                                setFlag("SadGuyPresent", boolToNum(@get<bool>("isSadGuyPresent")));
                                                                            } },
                { "spranim(\"Alphonse\", \"GunnerAlphonseMovement\").loopPensiveTalk = true", (Sprite Self) =>
                                                                                             {
                                                                                                 // Switches `loopPensiveTalk` back on; the earlier
                                                                                                 // entry with false switches it off.
                                                                                                 spranim<NPCMovements.GunnerAlphonseMovement>("Alphonse").loopPensiveTalk = true;
                                                                                             } },
                { "web = spr(\"WebbedAlphGeddyOtus\")", Empty },
                { "a = hero", Empty },
                { "b = spr(\"Alphonse\")", Empty },
                { "c = spr(\"Mechanic\")", Empty },
                { "spranim(\"WebbedAlphGeddyOtus\", \"MultipleWebbedPeople\"):TrapOtusAndGunners(a, b, c)", Empty },
                { "level.heroMove:StunHero(90, 0)", Empty },
                { "targetX = hero.x + 150", Empty },
                { "targetX = spr(\"Spiderguy\").x - 40", Empty },
                { "targetX = spr(\"Teleporter\").x + 25", Empty },
                { "tryDestroy(\"icet_2\", \"icet_3\")", (Sprite Self) =>
                {
                    // The script calls `tryDestroy` with two names; the C# calls `tryDestroyAll`
                    // with both.
                    tryDestroyAll("icet_2", "icet_3");
                } },
                { "setFlag(\"TwigMesosProgress\", 2)", (Sprite Self) =>
                {
                    // `TwigMesosProgress` is set to 1, 2, 3, 4 and 5 in separate entries, with the
                    // value as part of the key.
                    setFlag("TwigMesosProgress", 2);
                } },
                { "spr(\"Mechanic\").layer = level.layerDictionary[\"frontLayer\"]", (Sprite Self) =>
                {
                    // Moves "Mechanic" to "frontLayer" through the `layer` helper.
                    spr("Mechanic").Layer = layer("frontLayer");
                } },
                { "level.Unlocks.geddyUnlocked = false", (Sprite Self) =>
                {
                    // This key is the lower-case `geddyUnlocked` spelling. It sets the same
                    // `GeddyUnlocked` property that the first entry sets to true.
                    level.Unlocks.GeddyUnlocked = false;
                } },
                { "setGunnerActiveGeddy(false)", (Sprite Self) =>
                {
                    // Passes false to the helper that sets whether the Geddy gunner is active.
                    setGunnerActiveGeddy(false);
                } },
                { "setFlag(\"VellieProgress\", 11)", (Sprite Self) =>
                {
                    setFlag("VellieProgress", 11);
                } },
                { "setFlag(\"geddyLeftParty\", 1)", (Sprite Self) =>
                {
                    setFlag("geddyLeftParty", 1);
                } },
                { "setFlag(\"Mesos/loseGeddy\", 1)", (Sprite Self) =>
                {
                    // The flag name contains a slash and is passed to `setFlag` exactly as
                    // written.
                    setFlag("Mesos/loseGeddy", 1);
                } },
                { "setFlag(\"TwigMesosProgress\", 1)", (Sprite Self) =>
                {
                    setFlag("TwigMesosProgress", 1);
                } },
                { "level.heroMove:SetGunnerIndex(1)", (Sprite Self) =>
                {
                    // Passes index 1 unchanged.
                    level.heroMove.SetGunnerIndex(1);
                } },
                { "setFlag(\"TwigMesosProgress\", 3)", (Sprite Self) =>
                {
                    setFlag("TwigMesosProgress", 3);
                } },
                { "setFlag(\"TwigMesosProgress\", 5)", (Sprite Self) =>
                {
                    setFlag("TwigMesosProgress", 5);
                } },
                { "spranim(\"NosyPirate\", \"ThreateningPirate\"):RunToAndJump(9560, 5)", (Sprite Self) =>
                {
                    // Passes 9560 and 5 to `RunToAndJump` on the "NosyPirate" animator.
                    spranim<EnemyMovements.ThreateningPirate>("NosyPirate").RunToAndJump(9560, 5);
                } },
                { "tryDestroyAll(\"RudeGuy\", \"OldGuy\")", (Sprite Self) =>
                {
                    // Removes two sprites with one call.
                    tryDestroyAll("RudeGuy", "OldGuy");
                } },
                { "level.Unlocks.TwigUnlocked = false", (Sprite Self) =>
                {
                    // This entry locks Twig. The matching "level.Unlocks.TwigUnlocked = true"
                    // entry is near the end.
                    level.Unlocks.TwigUnlocked = false;
                } },
                { "setFlag(\"TwigMesosProgress\", 4)", (Sprite Self) =>
                {
                    setFlag("TwigMesosProgress", 4);
                } },
                { "spr(\"Spiderguy\").alpha = 1", (Sprite Self) =>
                {
                    // Alpha 1 restores full opacity for "Spiderguy", as the hero entry does for
                    // the hero.
                    spr("Spiderguy").Alpha = 1;
                } },
                { "spr(\"Spiderguy\").active = false", (Sprite Self) =>
                {
                    spr("Spiderguy").Active = false;
                } },
                { "spr(\"SadGuy\").active = true", (Sprite Self) =>
                {
                    spr("SadGuy").Active = true;
                } },
                { "hero.x = spr(\"SadGuy\").x + 50", (Sprite Self) =>
                {
                    // 50 right of SadGuy's X; for example SadGuy at 812 gives 862.
                    level.hero.X = spr("SadGuy").X + 50;
                } },
                { "level.hero.tint = Color.Gray", (Sprite Self) =>
                {
            
                    // `Color.Gray` comes from `Microsoft.Xna.Framework`. The `ColorFader` entries
                    // below fade from this color to White.
                    level.hero.Tint = Color.Gray;
                } },
                { "level.hero.layer = level.layerDictionary[\"backLayer\"]", (Sprite Self) =>
                {
                    // Uses "backLayer" with a capital L through `layer`. Other hero layer entries
                    // pass "backlayer", "lavalayer", or `level.spriteLayer`.
                    level.hero.Layer = layer("backLayer");
                } },
                { "fader = spranim(\"ColorFader\", \"ColorFader\")", Empty },
                { "fader.target = level.hero", (Sprite Self) =>
                {
                    // Makes the hero sprite the fader's `Target`. The `FadeBetween` entry next
                    // uses the same `ColorFader` animator on "ColorFader".
                    spranim<Movements.ColorFader>("ColorFader").Target = level.hero;
                } },
                { "fader:FadeBetween(Color.Gray, Color.White, 0.02)", (Sprite Self) =>
                {
                    // Fades from Gray to White at speed 0.02f. A `Target` must have been set by
                    // the previous entry for the fade to refer to the hero.
                    spranim<Movements.ColorFader>("ColorFader").FadeBetween(Color.Gray, Color.White, 0.02f);
                } },
                { "level.heroMove:Jump(4)", (Sprite Self) =>
                {
                    // Passes 4 as an integer, while the other `Jump` key passes 2.0f.
                    level.heroMove.Jump(4);
                } },
                { "level.hero.layer = level.spriteLayer", (Sprite Self) =>
                {
                    // Uses `level.spriteLayer` rather than a named lookup.
                    level.hero.Layer = level.spriteLayer;
                } },
                { "spranim(\"Spiderguy\", \"PickUpNPC\").active = false", (Sprite Self) =>
                {
                    spranim<NPCMovements.PickUpNPC>("Spiderguy").active = false;
                } },
                { "enableCheckEvent(\"Spiderguy\", \"TwigHouse/talkToTwig\")", (Sprite Self) =>
                {
                    // Attaches the event path "TwigHouse/talkToTwig" to "Spiderguy" through
                    // `enableCheckEvent`.
                    enableCheckEvent("Spiderguy", "TwigHouse/talkToTwig");
                } },
                { "setCollapsingState(\"Breaking\")", (Sprite Self) =>
                {
                    // `setCollapsingState` takes the state names Breaking, BreakingTwo and
                    // Falling, one key each.
                    setCollapsingState("Breaking");
                } },
                { "setCollapsingState(\"BreakingTwo\")", (Sprite Self) =>
                {
                    setCollapsingState("BreakingTwo");
                } },
                { "setCollapsingState(\"Falling\")", (Sprite Self) =>
                {
                    setCollapsingState("Falling");
                } },
                { "openSecurityDoor(\"SecurityDoor1_1\")", (Sprite Self) =>
                {
                    // `openSecurityDoor` takes door names written out here. Later entries read
                    // door names from stored values.
                    openSecurityDoor("SecurityDoor1_1");
                } },
                { "openSecurityDoor(\"SecurityDoor1_2\")", (Sprite Self) =>
                {
                    openSecurityDoor("SecurityDoor1_2");
                } },
                { "openSecurityDoor(\"SecurityDoor1_3\")", (Sprite Self) =>
                {
                    openSecurityDoor("SecurityDoor1_3");
                } },
                { "subtractOpenFactor(\"SecurityDoor1_1\",0.5)",  (Sprite Self) =>
                {
                    // `subtractOpenFactor` passes 0.5 for each of the three doors.
                    subtractOpenFactor("SecurityDoor1_1", 0.5f);
                } },
                { "subtractOpenFactor(\"SecurityDoor1_2\",0.5)",  (Sprite Self) =>
                {
                    subtractOpenFactor("SecurityDoor1_2", 0.5f);
                } },
                { "subtractOpenFactor(\"SecurityDoor1_3\",0.5)",  (Sprite Self) =>
                {
                    subtractOpenFactor("SecurityDoor1_3", 0.5f);
                } },
                { "spranim(\"BombGateIntro_7\", \"BombGate\"):Open()", (Sprite Self) =>
                {
                    // `BombGate` animators on two sprites each open through their own key.
                    spranim<Movements.BombGate>("BombGateIntro_7").Open();
                } },
                { "spranim(\"BombGateIntro_8\", \"BombGate\"):Open()", (Sprite Self) =>
                {
                    spranim<Movements.BombGate>("BombGateIntro_8").Open();
                } },
                { "openSecurityDoor(doorLeft)", (Sprite Self) =>
                {
                    // Reads the door name stored under "doorLeft" by the "doorLeft = ..." entry
                    // further down, so that entry must run first in a script.
                    openSecurityDoor(@get<string>("doorLeft"));
                } },
                { "openSecurityDoor(doorLeft2)", (Sprite Self) =>
                {
                    // Reads "doorLeft2", stored by its own entry further down.
                    openSecurityDoor(@get<string>("doorLeft2"));
                } },
                { "closeSecurityDoor(doorLeft)", (Sprite Self) =>
                {
                    // Closes the same door that the `openSecurityDoor(doorLeft)` entry opens,
                    // because both read "doorLeft".
                    closeSecurityDoor(@get<string>("doorLeft"));
                } },
                { "closeSecurityDoor(doorLeft2)", (Sprite Self) =>
                {
                    closeSecurityDoor(@get<string>("doorLeft2"));
                } },
                { "destroy(\"CheckerEscapeFight\")", (Sprite Self) =>
                {
                    // The script's `destroy` becomes `tryDestroy`.
                    tryDestroy("CheckerEscapeFight");
                } },
                { "level.Unlocks.AlphonseUnlocked = true", (Sprite Self) =>
                {
                    level.Unlocks.AlphonseUnlocked = true;
                } },
                { "level.guiUpdater:RemoveGunnerIcon(\"Alphonse\");", (Sprite Self) =>
                {
                    // The script line ends with a semicolon, and the semicolon is part of the key
                    // text.
                    level.guiUpdater.RemoveGunnerIcon("Alphonse");
                } },
                { "level:RemoveFromGunnerUnlockList(\"Alphonse\");", (Sprite Self) =>
                {
                    // Removes "Alphonse" from the unlock list. The key again includes the script's
                    // trailing semicolon.
                    level.RemoveFromGunnerUnlockList("Alphonse");
                } },
                { "doorLeft = \"SecurityDoor3\"", (Sprite Self) =>
                {
                    // Stores "SecurityDoor3" under "doorLeft" for the open and close entries
                    // above.
                    @set("doorLeft", "SecurityDoor3");
                } },
                { "doorLeft2 = \"SecurityDoor5\"", (Sprite Self) =>
                {
                    // Stores "SecurityDoor5" under "doorLeft2".
                    @set("doorLeft2", "SecurityDoor5");
                } },
                { "closeSecurityDoor(doorRight)", (Sprite Self) =>
                {
                    // Reads "doorRight", which the "doorRight = ..." entry below stores, so that
                    // entry must run first.
                    closeSecurityDoor(@get<string>("doorRight"));
                } },
                { "closeSecurityDoor(doorRight2)", (Sprite Self) =>
                {
                    closeSecurityDoor(@get<string>("doorRight2"));
                } },
                { "cutscenePirateReload(pirate)", (Sprite Self) =>
                {
                    // The script's `pirate` variable becomes the literal "P1", matching the
                    // `pirate = "P1"` line further down. The following pirate entries also use
                    // "P1".
                    cutscenePirateReload("P1");
                } },
                { "cutscenePirateShoot(pirate)", (Sprite Self) =>
                {
                    cutscenePirateShoot("P1");
                } },
                { "setPirateCutsceneState(pirate,\"Fighting\")", (Sprite Self) =>
                {
                    setPirateCutsceneState("P1", "Fighting");
                } },
                { "doorRight = \"SecurityDoor1\"", (Sprite Self) =>
                {
                    // Stores "SecurityDoor1" under "doorRight".
                    @set("doorRight", "SecurityDoor1");
                } },
                { "doorRight2 = \"SecurityDoor4\"", (Sprite Self) =>
                {
                    // Stores "SecurityDoor4" under "doorRight2".
                    @set("doorRight2", "SecurityDoor4");
                } },
                { "openSecurityDoor(doorRight)", (Sprite Self) =>
                {
                    // Opens the door stored under "doorRight"; the close entry above reads the
                    // same key.
                    openSecurityDoor(@get<string>("doorRight"));
                } },
                { "openSecurityDoor(doorRight2)", (Sprite Self) =>
                {
                    openSecurityDoor(@get<string>("doorRight2"));
                } },
                { "level.Unlocks.AlphonseUnlocked = false", (Sprite Self) =>
                {
                    // Sets `AlphonseUnlocked` back to false; the "= true" entry above sets it.
                    level.Unlocks.AlphonseUnlocked = false;
                } },
                { "pirate = \"P1\"", Empty },
                { "stopFightDuration(pirate)", (Sprite Self) =>
                {
                    // Passes the literal "P1" in place of the script's `pirate` variable.
                    stopFightDuration("P1");
                } },
                { "setPirateCutsceneState(pirate,\"WaitingForCutscene\")", (Sprite Self) =>
                {
                    setPirateCutsceneState("P1", "WaitingForCutscene");
                } },
                { "activateSpewer(\"FightRoomSpewer\")", (Sprite Self) =>
                {
                    // Activates the spewer named "FightRoomSpewer".
                    activateSpewer("FightRoomSpewer");
                } },
                { "tryDestroyIfRightOfX(\"TNTBarrel1\", 11251)", (Sprite Self) =>
                { 
                        // Passes 11251 as the X boundary. Both TNT barrels use the same value.
                        tryDestroyIfRightOfX("TNTBarrel1", 11251);
                } },
                { "tryDestroyIfRightOfX(\"TNTBarrel4\", 11251)" , (Sprite Self) =>
                { 
                    tryDestroyIfRightOfX("TNTBarrel4", 11251);
                } },
                { "geddy = sprites[\"Mechanic\"]", Empty },
                { "geddy:GetAnimator(\"Gravity\").active = false", (Sprite Self) =>
                {
                    // The script's `geddy` variable is replaced by the name "Mechanic" in both the
                    // Gravity entry and the `MechanicMovement` entry.
                    grav("Mechanic").active = false;
                } },
                { "geddy:GetAnimator(\"MechanicMovement\").active = false", (Sprite Self) =>
                {
                    spranim<NPCMovements.MechanicMovement>("Mechanic").active = false;
                } },
                { "geddy:GetAnimator(\"Gravity\").active = true", (Sprite Self) =>
                {
                    grav("Mechanic").active = true;
                } },
                { "geddy:GetAnimator(\"MechanicMovement\").active = true", (Sprite Self) =>
                {
                    spranim<NPCMovements.MechanicMovement>("Mechanic").active = true;
                } },
                { "level.Unlocks.GeddyHammerUnlocked = true", (Sprite Self) =>
                {
                    // Unlocks the hammer through the same `Unlocks` record as the other unlocks.
                    level.Unlocks.GeddyHammerUnlocked = true;
                } },
                { "setFlag(\"geddyLeavesParty\", 2)", (Sprite Self) =>
                {
                    // Sets the flag to 2. This flag name is not the same as "geddyLeftParty",
                    // which is set to 1 further up.
                    setFlag("geddyLeavesParty", 2);
                } },
                { "deactivateDoor(\"Exit\")", (Sprite Self) =>
                {
                    // Deactivates the door named "Exit".
                    deactivateDoor("Exit");
                } },
                { "moveGravitySpriteToBottom(\"Molstrom\")", (Sprite Self) =>
                {
                    moveGravitySpriteToBottom("Molstrom");
                } },
                { "molstrom = spranim(\"Molstrom\", \"MolstromInCabin\")", Empty },
                { "molstromwalkdist = 40", (Sprite Self) =>
                {
                    // Stores 40 under "molstromwalkdist"; the `Walk` and `moveX` entries read it
                    // back as an int.
                    @set("molstromwalkdist", 40);
                } },
                { "targetx = molstrom.self.x - 40", (Sprite Self) =>
                {
                    // Stores a value 40 left of the cabin Molstrom's X: at 7500 this gives 7460.
                    // The offset here is a literal, not the stored walk distance.
                    @set("targetx", cabinMolstrom().self.X - 40);
                } },
                { "molstrom:Walk(molstrom.self.x-molstromwalkdist)", (Sprite Self) =>
                {
                    // Reads X and the stored distance when it runs: X 7500 and distance 40 walks
                    // to 7460. The distance entry must run first.
                    cabinMolstrom().Walk(cabinMolstrom().self.X - @get<int>("molstromwalkdist"));
                } },
                { "moveX(\"Molstrom\", molstrom.self.x-molstromwalkdist)", (Sprite Self) =>
                {
                    // Works out the target again from the current X. If X has changed since the
                    // `Walk` entry, the two targets differ.
                    moveX("Molstrom", cabinMolstrom().self.X - @get<int>("molstromwalkdist"));
                } },
                { "moveX(\"hero\", 225)", (Sprite Self) =>
                {
                    // Sets only the hero's X, to 225, through `moveX`.
                    moveX("hero", 225);
                } },
                { "debugPlayMusic()", (Sprite Self) =>
                {
                    debugPlayMusic();
                } },
                { "molstrom:SetState(\"Stomping\")", (Sprite Self) =>
                {
                    // `cabinMolstrom()` is called on each run, so every state change asks for the
                    // cabin animator again.
                    cabinMolstrom().SetState("Stomping");
                } },
                { "spr(\"Spiderguy\").zOrder = -100", (Sprite Self) =>
                {
                    // Sets `zOrder` to -100 on "Spiderguy" directly.
                    spr("Spiderguy").zOrder = -100;
                } },
                { "manim = molstrom.self.animator", Empty },
                { "manim.active = false", (Sprite Self) =>
                {
                    // The script's `manim` is `molstrom.self.animator`; `cabinmanim()` stands in
                    // for it.
                    cabinmanim().active = false;
                } },
                { "moveTo(\"Mechanic\", -10000, -10000)", (Sprite Self) =>
                {
                    // Moves "Mechanic" to (-10000, -10000), far outside the other coordinates in
                    // this table.
                    moveTo("Mechanic", -10000, -10000);
                } },
                { "windowsmasher = spranim(\"WindowSmasher\", \"MolstromWindowSmasher\")", Empty },
                { "chopper = spranim(\"GeddyChopper\", \"GeddyChopper\")", Empty },
                { "chopper:Charge()", (Sprite Self) =>
                {
                    // The `chopper` variable maps to `Empty`; `GeddyChopper` is found by name.
                    spranim<EnemyMovements.GeddyChopper>("GeddyChopper").Charge();
                } },
                { "windowsmasher:Crash()", (Sprite Self) =>
                {
                    // The `windowsmasher` variable maps to `Empty`; `MolstromWindowSmasher` is
                    // found by name on "WindowSmasher".
                    spranim<EnemyMovements.MolstromWindowSmasher>("WindowSmasher").Crash();
                } },
                { "slower = spranim(\"SlowdownController\", \"SlowdownController\")", Empty },
                { "slower.TargetSpeedMultiplier = 0.2", (Sprite Self) =>
                {
                    // `TargetSpeedMultiplier` is set to 0.2 here and to 1 in the next entry.
                    spranim<EnemyMovements.SlowdownController>("SlowdownController").TargetSpeedMultiplier = 0.2f;
                } },
                { "slower.TargetSpeedMultiplier = 1", (Sprite Self) =>
                {
                    spranim<EnemyMovements.SlowdownController>("SlowdownController").TargetSpeedMultiplier = 1;
                } },
                { "grav(\"Mechanic\").force = -1", (Sprite Self) =>
                {
                    // Sets the gravity force on "Mechanic" to -1, through `grav`.
                    grav("Mechanic").force = -1;
                } },
                { "mechanic.active = false", (Sprite Self) =>
                {
                    // The script's `mechanic` variable maps to the `MechanicMovement` animator on
                    // "Mechanic", looked up by name.
                    spranim<NPCMovements.MechanicMovement>("Mechanic").active = false;
                } },
                { "mechanic.active = true", (Sprite Self) =>
                {
                    spranim<NPCMovements.MechanicMovement>("Mechanic").active = true;
                } },
                { "mechanic.running = true", (Sprite Self) =>
                {
                    spranim<NPCMovements.MechanicMovement>("Mechanic").running = true;
                } },
                { "molstrom:Quake()", (Sprite Self) =>
                {
                    // `Quake`, `HeroesRunAway` and the state entries all go through
                    // `cabinMolstrom()`.
                    cabinMolstrom().Quake();
                } },
                { "molstrom:HeroesRunAway()", (Sprite Self) =>
                {
                    cabinMolstrom().HeroesRunAway();
                } },
                { "molstrom:SetState(\"BlastThemOut\")", (Sprite Self) =>
                {
                    cabinMolstrom().SetState("BlastThemOut");
                } },
                { "hero.alpha = 0", (Sprite Self) =>
                {
                    // This key is "hero.alpha = 0" without `level.`, a different key from
                    // "level.hero.alpha = 0" above, but both set the same `Alpha` to 0.
                    level.hero.Alpha = 0;
                } },
                { "spranim(\"DarkFigure\", \"InconspicuousOwl\"):FlyTo(10000, 1921)", (Sprite Self) =>
                {
                    // Flies "DarkFigure" to (10000, 1921).
                    spranim<EnemyMovements.InconspicuousOwl>("DarkFigure").FlyTo(10000, 1921);
                } },
                { "readyToShoot(\"Pirate1\", true)", (Sprite Self) =>
                {
                    // `readyToShoot` is called for each pirate: Pirate1, 2, 5, 3 and 4, in that
                    // key order.
                    readyToShoot("Pirate1", true);
                } },
                { "readyToShoot(\"Pirate2\", true)", (Sprite Self) =>
                {
                    readyToShoot("Pirate2", true);
                } },
                { "readyToShoot(\"Pirate5\", true)", (Sprite Self) =>
                {
                    readyToShoot("Pirate5", true);
                } },
                { "readyToShoot(\"Pirate3\", true)", (Sprite Self) =>
                {
                    readyToShoot("Pirate3", true);
                } },
                { "readyToShoot(\"Pirate4\", true)", (Sprite Self) =>
                {
                    readyToShoot("Pirate4", true);
                } },
                { "activate(\"Choppa1\", \"Choppa2\")", (Sprite Self) =>
                {
                    // Activates two sprites in one call.
                    activate("Choppa1", "Choppa2");
                } },
                { "getPirate(\"Pirate5\"):Idle()", (Sprite Self) =>
                {
                    // Each pirate has an `Idle()` entry and a `FireAtWill = false` entry, and
                    // `getPirate` runs again for each.
                    getPirate("Pirate5").Idle();
                } },
                { "getPirate(\"Pirate5\").FireAtWill = false", (Sprite Self) =>
                {
                    getPirate("Pirate5").FireAtWill = false;
                } },
                { "getPirate(\"Pirate1\"):Idle()", (Sprite Self) =>
                {
                    getPirate("Pirate1").Idle();
                } },
                { "getPirate(\"Pirate1\").FireAtWill = false", (Sprite Self) =>
                {
                    getPirate("Pirate1").FireAtWill = false;
                } },
                { "getPirate(\"Pirate3\"):Idle()", (Sprite Self) =>
                {
                    getPirate("Pirate3").Idle();
                } },
                { "getPirate(\"Pirate3\").FireAtWill = false", (Sprite Self) =>
                {
                    getPirate("Pirate3").FireAtWill = false;
                } },
                { "getPirate(\"Pirate4\"):Idle()", (Sprite Self) =>
                {
                    getPirate("Pirate4").Idle();
                } },
                { "getPirate(\"Pirate4\").FireAtWill = false", (Sprite Self) =>
                {
                    getPirate("Pirate4").FireAtWill = false;
                } },
                { "getPirate(\"Pirate2\"):Idle()", (Sprite Self) =>
                {
                    getPirate("Pirate2").Idle();
                } },
                { "getPirate(\"Pirate2\").FireAtWill = false", (Sprite Self) =>
                {
                    getPirate("Pirate2").FireAtWill = false;
                } },
                { "setFlag(\"defeatedMolstrom\", 1)", (Sprite Self) =>
                {
                    // Sets the flag to 1.
                    setFlag("defeatedMolstrom", 1);
                } },
                { "hideBackdrop(\"003\", \"brokenmountain\")", (Sprite Self) =>
                {
                    // Hides the "brokenmountain" backdrop; "normalmountain" is hidden by a
                    // separate key.
                    hideBackdrop("003", "brokenmountain");
                } },
                { "spranim(\"Solus\", \"SolusSavingYouInMesos\"):SetUpFall()", (Sprite Self) =>
                {
                    // The `solus` variable line below maps to `Empty`, so every Solus entry looks
                    // up `SolusSavingYouInMesos` by name.
                    spranim<EnemyMovements.SolusSavingYouInMesos>("Solus").SetUpFall();
                } },
                { "solus = spranim(\"Solus\", \"SolusSavingYouInMesos\")", Empty },
                { "fallhero = spranim(\"hero\", \"FallingGuy\")", Empty },
                { "fallgeddy = spranim(\"Mechanic\", \"FallingGuy\")", Empty },
                { "falltwig = spranim(\"Spiderguy\", \"FallingGuy\")", Empty },
                { "fallhero:DropFrom(1281, 1337)", (Sprite Self) =>
                {
                    // `faller(name)` replaces the script's `FallingGuy` variables. The three
                    // entries drop "hero", "Mechanic" and "Spiderguy" from X 1281, 1200 and 1360,
                    // all with 1337.
                    faller("hero").DropFrom(1281, 1337);
                } },
                { "fallgeddy:DropFrom(1200, 1337)", (Sprite Self) =>
                {
                    faller("Mechanic").DropFrom(1200, 1337);
                } },
                { "falltwig:DropFrom(1360, 1337)", (Sprite Self) =>
                {
                    faller("Spiderguy").DropFrom(1360, 1337);
                } },
                { "targetBlackness = 0", (Sprite Self) =>
                {
                    // The key spells `targetBlackness` with a capital B, while the stored name is
                    // "targetblackness".
                    @set("targetblackness", 0);
                    
                } },
                { "solus:Dive()", (Sprite Self) =>
                {
                    // Starts the dive on the same animator that `SetUpFall` prepared.
                    spranim<EnemyMovements.SolusSavingYouInMesos>("Solus").Dive();
                } },
                { "narration = spr(\"Narration\")", Empty },
                { "solus:PutDownAt(narration.x-400, narration.y, narration.x-100, narration.y)", (Sprite Self) =>
                {
                    // Reads the position of "Narration" four times. At (2000, 600) the call
                    // receives (1600, 600, 1900, 600).
                    spranim<EnemyMovements.SolusSavingYouInMesos>("Solus").PutDownAt(spr("Narration").X-400, spr("Narration").Y, spr("Narration").X-100, spr("Narration").Y); 
                    
                } },
                { "solus.self.IsFlipped = true", (Sprite Self) =>
                {
                    // Flips the sprite through the animator's `self` reference.
                    spranim<EnemyMovements.SolusSavingYouInMesos>("Solus").self.IsFlipped = true;
                } },
                { "solus:EscapeTo(solus.self.x-500, solus.self.y-400)", (Sprite Self) =>
                {
                    // With "Solus" at (1500, 800), the escape target is (1000, 400).
                    spranim<EnemyMovements.SolusSavingYouInMesos>("Solus").EscapeTo(spr("Solus").X-500, spr("Solus").Y-400);
                } },
                { "star = spranim(\"SolusStar\", \"SolusStar\")", Empty },
                { "ts = star.self", Empty },
                { "ts.x = level.cam:Left()", (Sprite Self) =>
                {
                    // `ts.x` becomes the X of "SolusStar", set to the camera's `Left()`.
                    spr("SolusStar").X = level.cam.Left();
                } },
                { "ts.y = level.cam.y", (Sprite Self) =>
                {
                   // Truncates the camera's Y to an int before assigning it.
                   spr("SolusStar").Y = (int)level.cam.y;
                } },
                { "star:SetPath(ts.x + 200, ts.y, ts.x + 200, ts.y-50, ts.x + 200, ts.y - 600)", (Sprite Self) =>
                {
                    // Builds three path points from the star's current position, so the two
                    // entries above that place the star must run first. With the star at (300,
                    // 600), the points are (500, 600), (500, 550) and (500, 0).
                    spranim<EnemyMovements.SolusStar>("SolusStar").SetPath(spr("SolusStar").X + 200, spr("SolusStar").Y, spr("SolusStar").X + 200, spr("SolusStar").Y-50, spr("SolusStar").X + 200, spr("SolusStar").Y - 600);
                } },
                { "hideBackdrop(\"003\", \"normalmountain\")", (Sprite Self) =>
                {
                    hideBackdrop("003", "normalmountain");
                } },
                { "spr(\"Solus\"):destroy()", (Sprite Self) =>
                {
                    // Calls `destroy()` on "Solus" directly. A later entry passes "Solus" to
                    // `poof` instead.
                    spr("Solus").destroy();
                } },
                { "level.heroMove.gravity.active = false", (Sprite Self) =>
                {
                    // Uses `level.heroMove.gravity` in lower case, a different member from the
                    // `PlayerGravity` used elsewhere.
                    level.heroMove.gravity.active = false;
                } },
                { "tryDestroyAll(\"Kernelle\", \"Professor\")", (Sprite Self) =>
                {
                    // Removes two sprites in one call.
                    tryDestroyAll("Kernelle", "Professor");
                } },
                { "rocket = spranim(\"Rocket\", \"RisingRocket\")", Empty },
                { "rocket.targetY = 450", (Sprite Self) =>
                {
                    // `rocket` here is the `RisingRocket` animator on "Rocket", a different type
                    // from the `D3Rocket` used earlier under the same script name.
                    spranim<Movements.RisingRocket>("Rocket").targetY = 450;
                } },
                { "rocket.panSpeed = 0.002", (Sprite Self) =>
                {
                    // `panSpeed` is set to 0.002 here and to 0.003 two entries down, each with its
                    // own key.
                    spranim<Movements.RisingRocket>("Rocket").panSpeed = 0.002f;
                } },
                { "rocket.targetY = 560", (Sprite Self) =>
                {
                    spranim<Movements.RisingRocket>("Rocket").targetY = 560;
                } },
                { "rocket.panSpeed = 0.003", (Sprite Self) =>
                {
                    spranim<Movements.RisingRocket>("Rocket").panSpeed = 0.003f;
                } },
                { "rocket.moveBackground = true", (Sprite Self) =>
                {
                    // Sets the `moveBackground` flag; `moveCeiling` is set by the next entry.
                    spranim<Movements.RisingRocket>("Rocket").moveBackground = true;
                } },
                { "rocket.moveCeiling = true", (Sprite Self) =>
                {
                    spranim<Movements.RisingRocket>("Rocket").moveCeiling = true;
                } },
                { "spranim(\"RocketDoor\", \"BrokenRocketDoor\"):PopOff()", (Sprite Self) =>
                {
                    // Calls `PopOff` on the `BrokenRocketDoor` animator of "RocketDoor".
                    spranim<Movements.BrokenRocketDoor>("RocketDoor").PopOff();
                } },
                { "level.heroMove:StunHero(90,0)", (Sprite Self) =>
                {
                    // This key has no space after the comma and calls `StunHero`. The key
                    // "level.heroMove:StunHero(90, 0)", with a space, maps to `Empty`.
                    level.heroMove.StunHero(90, 0);
                } },
                { "level.Unlocks.TeleporterEnabled = false", (Sprite Self) =>
                {
                    // Sets `TeleporterEnabled` back to false; the entry near the top sets it to
                    // true.
                    level.Unlocks.TeleporterEnabled = false;
                } },
                { "level.heroMove:Stop()", (Sprite Self) =>
                {
                    // Calls `Stop` on the hero's movement object.
                    level.heroMove.Stop();
                } },
                { "chasemanager = spranim(\"D3ChaseManager\", \"D3ChaseManager\")", (Sprite Self) =>
                {
                    // Stores the `D3ChaseManager` under "cm", and the chase entries read it back
                    // with `@get<NPCMovements.D3ChaseManager>`. The cutscenemanager entry also
                    // writes "cm", with an `EndingCutsceneManager`, so whichever assignment ran
                    // last decides what "cm" holds.
                    @set("cm", spranim<NPCMovements.D3ChaseManager>("D3ChaseManager"));
                } },
                { "deactivateRoom(0)", (Sprite Self) =>
                {
                    // Room index 0 is activated again by the "activateRoom(0)" entry near the end
                    // of the chase entries.
                    deactivateRoom(0);
                } },
                { "forceflightarea = spranim(\"ForceFlightArea\", \"ForceFlightArea\")", (Sprite Self) =>
                {
                    // Stores the `ForceFlightArea` under "ffa" for the two `active` entries.
                    @set("ffa", spranim<NPCMovements.ForceFlightArea>("ForceFlightArea"));
                } },
                { "forceflightarea.active = false", (Sprite Self) =>
                {
                    // Reads the `ForceFlightArea` stored under "ffa", so the previous entry must
                    // run first.
                    @get<NPCMovements.ForceFlightArea>("ffa").active = false;
                } },
                { "moveTo(\"Mechanic\", hero.x + 40, hero.y - 100)", (Sprite Self) =>
                {
                    // Places the three gunners 100 above the hero's Y, at X offsets of 40, 100 and
                    // 175. A hero at (500, 900) gives (540, 800), (600, 800) and (675, 800).
                    moveTo("Mechanic", level.hero.X + 40, level.hero.Y - 100);
                } },
                { "moveTo(\"Alphonse\", hero.x + 100, hero.y - 100)", (Sprite Self) =>
                {
                    moveTo("Alphonse", level.hero.X + 100, level.hero.Y - 100);
                } },
                { "moveTo(\"Spiderguy\", hero.x + 175, hero.y - 100)", (Sprite Self) =>
                {
                    moveTo("Spiderguy", level.hero.X + 175, level.hero.Y - 100);
                } },
                { "level.heroMove.DeactivateHurtScreen = true", (Sprite Self) =>
                {
                    // Sets the hero-movement flag named `DeactivateHurtScreen` to true.
                    level.heroMove.DeactivateHurtScreen = true;
                } },
                { "chasemanager:Start()", (Sprite Self) =>
                {
                    // Reads "cm" as a `D3ChaseManager`, so "chasemanager = ..." must have run more
                    // recently than "cutscenemanager = ...".
                    @get<NPCMovements.D3ChaseManager>("cm").Start();
                } },
                { "chasemanager:SpawnRock(340,0.5,1000)", (Sprite Self) =>
                {
                    // `SpawnRock` takes three numbers. The middle one becomes a float literal
                    // (0.5f or 0.75f), and the last is 1000 in every chase entry.
                    @get<NPCMovements.D3ChaseManager>("cm").SpawnRock(340, 0.5f, 1000);
                } },
                { "chasemanager:SpawnRock(250,0.5,1000)", (Sprite Self) =>
                {
                    @get<NPCMovements.D3ChaseManager>("cm").SpawnRock(250, 0.5f, 1000);
                } },
                { "chasemanager:SpawnRock(375,0.5,1000)", (Sprite Self) =>
                {
                    @get<NPCMovements.D3ChaseManager>("cm").SpawnRock(375, 0.5f, 1000);
                } },
                { "chasemanager:SpawnRock(600,0.75,1000)", (Sprite Self) =>
                {
                    @get<NPCMovements.D3ChaseManager>("cm").SpawnRock(600, 0.75f, 1000);
                } },
                { "chasemanager:SpawnRock(450,0.75,1000)", (Sprite Self) =>
                {
                    @get<NPCMovements.D3ChaseManager>("cm").SpawnRock(450, 0.75f, 1000);
                } },
                { "geddymove = spranim(\"Mechanic\", \"MechanicMovement\")", (Sprite Self) =>
                {
                    // Stores the `MechanicMovement` under "g". The `mechanic` assignment near the
                    // ending stores the same type under the same key.
                    @set("g", spranim<NPCMovements.MechanicMovement>("Mechanic"));
                } },
                { "alphonsemove = spranim(\"Alphonse\", \"GunnerAlphonseMovement\")", (Sprite Self) =>
                {
                    // Stores the `GunnerAlphonseMovement` under "a" for the `active`, `Visible`,
                    // position and flip entries.
                    @set("a", spranim<NPCMovements.GunnerAlphonseMovement>("Alphonse"));
                } },
                { "geddymove.active = false", (Sprite Self) =>
                {
                    @get<NPCMovements.MechanicMovement>("g").active = false;
                } },
                { "alphonsemove.active = false", (Sprite Self) =>
                {
                    @get<NPCMovements.GunnerAlphonseMovement>("a").active = false;
                } },
                { "twigmove.active = false", (Sprite Self) =>
                {
                    // Reads "twigmove", which the `twigmove` assignment near the end of the table
                    // stores, so that entry must have run before this one.
                    @get<NPCMovements.GunnerSpiderguyMovement>("twigmove").active = false;
                } },
                { "alphonsemove.self.visible = true", (Sprite Self) =>
                {
                    @get<NPCMovements.GunnerAlphonseMovement>("a").self.Visible = true;
                } },
                { "twigmove.self.visible = true", (Sprite Self) =>
                {
                    @get<NPCMovements.GunnerSpiderguyMovement>("twigmove").self.Visible = true;
                } },
                { "geddymove.self:SetPosition(200, 600)", (Sprite Self) =>
                {
                    // Calls `SetPosition(200, 600)` on the `self` sprite of the stored mechanic
                    // animator.
                    @get<NPCMovements.MechanicMovement>("g").self.SetPosition(200, 600);
                } },
                { "geddymove.self.IsFlipped = false", (Sprite Self) =>
                {
                    @get<NPCMovements.MechanicMovement>("g").self.IsFlipped = false;
                } },
                { "chasemanager:Speech(\"Mechanic\", \"Otus!!! I don't know what's going on!\", \"flailLoop\", 0, -60, 160)", (Sprite Self) =>
                {
                    // Speech text and animation names are passed as strings, and the last three
                    // numbers are passed as written.
                    @get<NPCMovements.D3ChaseManager>("cm").Speech("Mechanic", "Otus!!! I don't know what's going on!", "flailLoop", 0, -60, 160);
                } },
                { "chasemanager:SpawnRock(60,0.75,1000)", (Sprite Self) =>
                {
                    @get<NPCMovements.D3ChaseManager>("cm").SpawnRock(60, 0.75f, 1000);
                } }, 
                { "chasemanager:Speech(\"Mechanic\", \"Try to hold on!!!\", \"flailLoop\", 0, -60, 120)", (Sprite Self) =>
                {
                    @get<NPCMovements.D3ChaseManager>("cm").Speech("Mechanic", "Try to hold on!!!", "flailLoop", 0, -60, 120);
                } },
                { "chasemanager:SpawnRock(450,0.5,1000)", (Sprite Self) =>
                {
                    @get<NPCMovements.D3ChaseManager>("cm").SpawnRock(450, 0.5f, 1000);
                } },
                { "alphonsemove.self:SetPosition(590, 750)", (Sprite Self) =>
                {
                    // Moves Alphonse's sprite to (590, 750) through the stored animator's `self`.
                    @get<NPCMovements.GunnerAlphonseMovement>("a").self.SetPosition(590, 750);
                } },
                { "alphonsemove.self.IsFlipped = true", (Sprite Self) =>
                {
                    @get<NPCMovements.GunnerAlphonseMovement>("a").self.IsFlipped = true;
                } },
                { "chasemanager:Speech(\"Alphonse\", \"Stay afloat, Otus!\", \"talk\", -10, -80, 180)", (Sprite Self) =>
                {
                    @get<NPCMovements.D3ChaseManager>("cm").Speech("Alphonse", "Stay afloat, Otus!", "talk", -10, -80, 180);
                } },
                { "chasemanager:SpawnIcedGawk(450,0.5);", (Sprite Self) =>
                {
                    // The script line ends with a semicolon, which is part of the key.
                    @get<NPCMovements.D3ChaseManager>("cm").SpawnIcedGawk(450, 0.5f);
                } },
                { "chasemanager:SpawnIcedGawk(350,0.5);", (Sprite Self) =>
                {
                    @get<NPCMovements.D3ChaseManager>("cm").SpawnIcedGawk(350, 0.5f);
                } },
                { "chasemanager:Speech(\"Alphonse\", \"We just need to hang on!\", \"talk\", -10, -80, 180)", (Sprite Self) =>
                {
                    @get<NPCMovements.D3ChaseManager>("cm").Speech("Alphonse", "We just need to hang on!", "talk", -10, -80, 180);
                } },
                { "chasemanager:SpawnIcedGawk(250,0.5);", (Sprite Self) =>
                {
                    @get<NPCMovements.D3ChaseManager>("cm").SpawnIcedGawk(250, 0.5f);
                } },
                { "chasemanager:Speech(\"Spiderguy\", \"The tower's up ahead, Otus!\", \"worriedTalk\", 0, -100, 180)", (Sprite Self) =>
                {
                    @get<NPCMovements.D3ChaseManager>("cm").Speech("Spiderguy", "The tower's up ahead, Otus!", "worriedTalk", 0, -100, 180);
                } },
                { "chasemanager:Speech(\"Spiderguy\", \"Teleport us to you when it's safe!\", \"worriedTalk\", 0, -100, 180)", (Sprite Self) =>
                {
                    @get<NPCMovements.D3ChaseManager>("cm").Speech("Spiderguy", "Teleport us to you when it's safe!", "worriedTalk", 0, -100, 180);
                } },
                { "level.callGunners:TeleportToPosition(\"Spiderguy\", -1000, -1000)", (Sprite Self) =>
                {
                    // Moves "Spiderguy" to (-1000, -1000) through `level.callGunners`, the same
                    // coordinates used to park "Alphonse".
                    level.callGunners.TeleportToPosition("Spiderguy", -1000, -1000);
                } },
                { "currentplatform = spr(\"plat9\")", Empty },
                { "spranim(\"plat9\", \"D3ChasePlatform\"):SetPlatform(currentplatform.x, currentplatform.y, 0, 0)", (Sprite Self) =>
                {
                    // Reads the X and Y of "plat9" when it runs and passes them with two zeros.
                    spranim<NPCMovements.D3ChasePlatform>("plat9").SetPlatform(spr("plat9").X, spr("plat9").Y, 0, 0);
                } },
                { "chasemanager:PreCrackMountain()", (Sprite Self) =>
                {
                    // The four mountain entries (`PreCrackMountain`, `CrackMountain`,
                    // `StartExplodingMountain`, `BreakMountain`) all read "cm" as a
                    // `D3ChaseManager`.
                    @get<NPCMovements.D3ChaseManager>("cm").PreCrackMountain();
                } },
                { "chasemanager:CrackMountain()", (Sprite Self) =>
                {
                    @get<NPCMovements.D3ChaseManager>("cm").CrackMountain();
                } },
                { "chasemanager:StartExplodingMountain()", (Sprite Self) =>
                {
                    @get<NPCMovements.D3ChaseManager>("cm").StartExplodingMountain();
                } },
                { "chasemanager:BreakMountain()", (Sprite Self) =>
                {
                    @get<NPCMovements.D3ChaseManager>("cm").BreakMountain();
                } },
                { "level.hero.y = math.max(level.hero.y, 940)", (Sprite Self) =>
                {
                    // Raises the hero's Y to at least 940: Y 900 becomes 940, and Y 1000 stays
                    // 1000.
                    level.hero.Y = Math.Max(level.hero.Y, 940);
                } },
                { "forceflightarea.active = true", (Sprite Self) =>
                {
                    // Switches the stored force-flight area back on; the entry above switched it
                    // off.
                    @get<NPCMovements.ForceFlightArea>("ffa").active = true;
                } },
                { "spranim(\"TopCollisions\", \"CollisionTileAdder\"):AddCollisions()", (Sprite Self) =>
                {
                    // Calls `AddCollisions` on the `CollisionTileAdder` of "TopCollisions".
                    // `RemoveCollisions` is a later entry.
                    spranim<Movements.CollisionTileAdder>("TopCollisions").AddCollisions();
                } },
                { "chasemanager:StartFloat()", (Sprite Self) =>
                {
                    // `StartFloat` and `EndFloat` are separate keys on the stored chase manager.
                    @get<NPCMovements.D3ChaseManager>("cm").StartFloat();
                } },
                { "chasemanager:EndFloat()", (Sprite Self) =>
                {
                    @get<NPCMovements.D3ChaseManager>("cm").EndFloat();
                } },
                { "spinnermanager = spranim(\"SpinningPlatforms\", \"D3ChaseSpinningPlatformManager\")", (Sprite Self) =>
                {
                    // Stores the spinning platform manager under "spin".
                    @set("spin", spranim<NPCMovements.D3ChaseSpinningPlatformManager>("SpinningPlatforms"));
                } },
                { "spinnermanager:SetSpawningDebris(true)", (Sprite Self) =>
                {
                    @get<NPCMovements.D3ChaseSpinningPlatformManager>("spin").SetSpawningDebris(true);
                } },
                { "spinnermanager.active = true", (Sprite Self) =>
                {
                    @get<NPCMovements.D3ChaseSpinningPlatformManager>("spin").active = true;
                } },
                { "spinnermanager:SetTimeBetweenSpawns(120)", (Sprite Self) =>
                {
                    // Spawn intervals of 120, 70 and 35, and shake levels 1, 2 and 3, each have a
                    // separate key.
                    @get<NPCMovements.D3ChaseSpinningPlatformManager>("spin").SetTimeBetweenSpawns(120);
                } },
                { "spinnermanager:SetShakeLevel(1)", (Sprite Self) =>
                {
                    @get<NPCMovements.D3ChaseSpinningPlatformManager>("spin").SetShakeLevel(1);
                } },
                { "spinnermanager:SetShakeLevel(2)", (Sprite Self) =>
                {
                    @get<NPCMovements.D3ChaseSpinningPlatformManager>("spin").SetShakeLevel(2);
                } },
                { "spinnermanager:SetTimeBetweenSpawns(70)", (Sprite Self) =>
                {
                    @get<NPCMovements.D3ChaseSpinningPlatformManager>("spin").SetTimeBetweenSpawns(70);
                } },
                { "spinnermanager:SetTimeBetweenSpawns(35)", (Sprite Self) =>
                {
                    @get<NPCMovements.D3ChaseSpinningPlatformManager>("spin").SetTimeBetweenSpawns(35);
                } },
                { "spinnermanager:SetShakeLevel(3)", (Sprite Self) =>
                {
                    @get<NPCMovements.D3ChaseSpinningPlatformManager>("spin").SetShakeLevel(3);
                } },
                { "spinnermanager:SetSpawningDebris(false)", (Sprite Self) =>
                {
                    @get<NPCMovements.D3ChaseSpinningPlatformManager>("spin").SetSpawningDebris(false);
                } },
                { "spinnermanager:DestroyAllPlatforms()", (Sprite Self) =>
                {
                    // Destroys the platforms through the manager stored under "spin".
                    @get<NPCMovements.D3ChaseSpinningPlatformManager>("spin").DestroyAllPlatforms();
                } },
                { "spinnermanager.active = false", (Sprite Self) =>
                {
                    @get<NPCMovements.D3ChaseSpinningPlatformManager>("spin").active = false;
                } },
                { "chasemanager:End()", (Sprite Self) =>
                {
                    // Ends the chase through the manager stored under "cm".
                    @get<NPCMovements.D3ChaseManager>("cm").End();
                } },
                { "chasemanager:SuspendGunners()", (Sprite Self) =>
                {
                    // Calls `SuspendGunners` on the stored chase manager.
                    @get<NPCMovements.D3ChaseManager>("cm").SuspendGunners();
                } },
                { "geddymove.active = true", (Sprite Self) =>
                {
                    @get<NPCMovements.MechanicMovement>("g").active = true;
                } },
                { "alphonsemove.active = true", (Sprite Self) =>
                {
                    @get<NPCMovements.GunnerAlphonseMovement>("a").active = true;
                } },
                { "twigmove.active = true", (Sprite Self) =>
                {
                    @get<NPCMovements.GunnerSpiderguyMovement>("twigmove").active = true;
                } },
                { "spranim(\"Mechanic\", \"PickUpGeddy\").active = true", (Sprite Self) =>
                {
                    // Switches on the `PickUpGeddy` animator on "Mechanic". The `AlphonsePickup`
                    // and `PickUpNPC` entries below do the same for the other two gunners.
                    spranim<NPCMovements.PickUpGeddy>("Mechanic").active = true;
                } },
                { "spranim(\"Alphonse\", \"AlphonsePickup\").active = true", (Sprite Self) =>
                {
                    spranim<NPCMovements.AlphonsePickup>("Alphonse").active = true;
                } },
                { "spranim(\"Spiderguy\", \"PickUpNPC\").active = true", (Sprite Self) =>
                {
                    spranim<NPCMovements.PickUpNPC>("Spiderguy").active = true;
                } },
                { "activateRoom(0)", (Sprite Self) =>
                {
                    activateRoom(0);
                } },
                { "spranim(\"TopCollisions\", \"CollisionTileAdder\"):RemoveCollisions()", (Sprite Self) =>
                {
                    spranim<Movements.CollisionTileAdder>("TopCollisions").RemoveCollisions();
                } },
                { "level.callGunners:SetGunnerPickupsActive(false)", (Sprite Self) =>
                {
                    // Passes false; a later entry passes true to the same method.
                    level.callGunners.SetGunnerPickupsActive(false);
                } },
                { "xoffset = 2048 + 690 + 768 + 200", (Sprite Self) =>
                {
                    // The sum is 3706, and it is stored under "xoffset".
                    @set("xoffset", 2048 + 690 + 768 + 200);
                } },
                { "cutscenemanager = spranim(\"EndingCutsceneManager\", \"EndingCutsceneManager\")", (Sprite Self) =>
                {
                    // Stores the `EndingCutsceneManager` under "cm", replacing anything the chase
                    // stored there. The ending entries read "cm" as an `EndingCutsceneManager`.
                    @set("cm", spranim<EnemyMovements.EndingCutsceneManager>("EndingCutsceneManager"));
                } },
                { "moveGravitySpriteToBottom(\"Mechanic\")", (Sprite Self) =>
                {
                    moveGravitySpriteToBottom("Mechanic");
                } },
                { "moveGravitySpriteToBottom(\"Alphonse\")", (Sprite Self) =>
                {
                    moveGravitySpriteToBottom("Alphonse");
                } },
                { "moveGravitySpriteToBottom(\"Spiderguy\")", (Sprite Self) =>
                {
                    moveGravitySpriteToBottom("Spiderguy");
                } },
                { "AudioManager.FadeGroundMusic()", (Sprite Self) =>
                {
                    ScreenManagement.AudioManager.FadeGroundMusic();
                } },
                { "totem = spranim(\"RelicTotem\", \"RelicTotem\")", (Sprite Self) =>
                {
                    // Stores the `RelicTotem` under "totem" for the `Show`, `FlickerToWhite`,
                    // `KillOtus`, `EndSuck` and `ImbueOtus` entries.
                    @set("totem", spranim<EnemyMovements.RelicTotem>("RelicTotem"));
                } },
                { "spranim(\"Spiderguy\", \"GunnerSpiderguyMovement\"):SetMood(\"worried\")", (Sprite Self) =>
                {
                    // Sets the mood to "worried"; the stored `twigmove` entries set "dejected" and
                    // "normal".
                    spranim<NPCMovements.GunnerSpiderguyMovement>("Spiderguy").SetMood("worried");
                } },
                { "spr(\"Owlboy\").Layer = level.layerDictionary[\"walls\"]", (Sprite Self) =>
                {
                    // Goes through the `layer` helper with "walls".
                    spr("Owlboy").Layer = layer("walls");
                } },
                { "setArrowTopOffset(\"Owlboy\", 20)", (Sprite Self) =>
                {
                    // Passes 20 as the arrow's top offset.
                    setArrowTopOffset("Owlboy", 20);
                } },
                { "molstrom = spranim(\"Molstrom\", \"MolstromInadvent\")", Empty },
                { "molstrom.self.Layer = level.layerDictionary[\"shipLayer\"]", (Sprite Self) =>
                {
                    // Indexes `level.layerDictionary` directly rather than through `layer()`.
                    getMolstrom().self.Layer = level.layerDictionary["shipLayer"];
                } },
                { "removeColsByMolstrom()", (Sprite Self) =>
                {
                    removeColsByMolstrom();
                } },
                { "activateRoom(8)", (Sprite Self) =>
                {
                    activateRoom(8);
                } },
                { "deactivateRoom(8)", (Sprite Self) =>
                {
                    deactivateRoom(8);
                } },
                { "molstrom.self.UpdateOffscreen = true", (Sprite Self) =>
                {
                    getMolstrom().self.UpdateOffscreen = true;
                } },
                { "molstrom:JumpTo(5, 3.2)", (Sprite Self) =>
                {
                    // 3.2 becomes 3.2f.
                    getMolstrom().JumpTo(5, 3.2f);
                } },
                { "molstrom.self.layer = level.layerDictionary[\"aboveLayer\"]", (Sprite Self) =>
                {
                    // `sprMolstrom()` stands in for the script's `molstrom.self`.
                    sprMolstrom().Layer = level.layerDictionary["aboveLayer"];
                } },
                { "addColsByMolstrom()", (Sprite Self) =>
                {
                    addColsByMolstrom();
                } },
                { "origAnimSpeed = level.hero.animator:getAnimationSpeed(1)", (Sprite Self) =>
                {
                    // Saves the speed of animation 1 under "origAnimSpeed" before the next entry
                    // changes it. The restore entry reads it back as a float.
                    @set("origAnimSpeed", level.hero.Animator.GetAnimationSpeed(1));
                } },
                { "level.hero.animator:setAnimationSpeed(1, 0.06)", (Sprite Self) =>
                {
                    // Sets animation 1 to 0.06f; the restore entry brings back the saved value.
                    level.hero.Animator.setAnimationSpeed(1, 0.06f);
                } },
                { "level.hero.animator:setAnimationSpeed(1, origAnimSpeed)", (Sprite Self) =>
                {
                    // Restores the speed saved under "origAnimSpeed". If the save entry has not
                    // run, there is no stored value for `@get` to read.
                    level.hero.Animator.setAnimationSpeed(1, @get<float>("origAnimSpeed"));
                } },
                { "owlboy = spranim(\"Owlboy\", \"OwlboyFight\")", Empty },
                { "molstrom.self.layer = level.layerDictionary[\"walls\"]", (Sprite Self) =>
                {
                    getMolstrom().self.Layer = layer("walls");
                } },
                { "molstrom.GrabTarget = owlboy.self", (Sprite Self) =>
                {
                    // `getOwlboy()` is called when this runs, and its `self` becomes the grab
                    // target.
                    getMolstrom().GrabTarget = getOwlboy().self;
                } },
                { "molstrom:GrabAtXPosition(owlboy.self.x - 50)", (Sprite Self) =>
                {
                    // Grabs at a point 50 left of the target's X: a target at 3600 gives 3550.
                    getMolstrom().GrabAtXPosition(getOwlboy().self.X - 50);
                } },
                { "level.heroMove:UnequipSpectreCloak()", (Sprite Self) =>
                {
                    level.heroMove.UnequipSpectreCloak();
                } },
                { "level.cam:SetWildShake(10, 0.2)", (Sprite Self) =>
                {
                    // The script passes two arguments; the C# adds a third, 3.
                    level.cam.SetWildShake(10, 0.2f, 3);
                } },
                { "AudioManager.PlaySound(\"OwlboyLibraryMolstromPunchesOtus\", \"sndPunchFinal\")", (Sprite Self) =>
                {
                    // Passes the sound group and the sound name to the static
                    // `AudioManager.PlaySound`.
                    ScreenManagement.AudioManager.PlaySound("OwlboyLibraryMolstromPunchesOtus", "sndPunchFinal");
                } },
                { "pauseTime = (level.CurrentPlayerInfo.heroHealth) / 2 + 10", (Sprite Self) =>
                {
                    // Stores half the hero's health plus 10: health 30 gives 25.
                    @set("pauseTime", (level.CurrentPlayerInfo.heroHealth) / 2 + 10);
                } },
                { "cutscenemanager:OtusImpact()", (Sprite Self) =>
                {
                    @get<EnemyMovements.EndingCutsceneManager>("cm").OtusImpact();
                } },
                { "cutscenemanager:RestartUpdating()", (Sprite Self) =>
                {
                    @get<EnemyMovements.EndingCutsceneManager>("cm").RestartUpdating();
                } },
                { "GameInfo.ScreenManager:SetFrameRate(20)", (Sprite Self) =>
                {
                    // Drops the frame rate to 20. The 60 entry further down raises it back, and
                    // `AdjustedFps` is set to true and false alongside.
                    GameInfo.ScreenManager.SetFrameRate(20);
                } },
                { "GameInfo.AdjustedFps = true", (Sprite Self) =>
                {
                    GameInfo.AdjustedFps = true;
                } },
                { "mechanic = spranim(\"Mechanic\", \"MechanicMovement\")", (Sprite Self) =>
                {
                    @set("g", spranim<NPCMovements.MechanicMovement>("Mechanic"));
                } },
                { "level.heroMove:StunHero(-10, 10)", (Sprite Self) =>
                {
                    // `StunHero` receives a negative first argument here.
                    level.heroMove.StunHero(-10, 10);
                } },
                { "level.hero.offsetY = -40", (Sprite Self) =>
                {
                    level.hero.offsetY = -40;
                } },
                { "level.MainGameFrame:SetScreenFlashEffect(Color.Red, 0.8, 0.08)", (Sprite Self) =>
                {
                    // 0.8 and 0.08 become float literals.
                    level.MainGameFrame.SetScreenFlashEffect(Color.Red, 0.8f, 0.08f);
                } },
                { "cutscenemanager:Shake(\"Mechanic\", 3, 0)", (Sprite Self) =>
                {
                    // `Shake` is called per character, with the values 3, 2 and 3.
                    @get<EnemyMovements.EndingCutsceneManager>("cm").Shake("Mechanic", 3, 0);
                } },
                { "cutscenemanager:Shake(\"Alphonse\", 2, 0)", (Sprite Self) =>
                {
                    @get<EnemyMovements.EndingCutsceneManager>("cm").Shake("Alphonse", 2, 0);
                } },
                { "cutscenemanager:Shake(\"Spiderguy\", 3, 0)", (Sprite Self) =>
                {
                    @get<EnemyMovements.EndingCutsceneManager>("cm").Shake("Spiderguy", 3, 0);
                } },
                { "level.heroMove:StunHero(160, 3)", (Sprite Self) =>
                {
                    level.heroMove.StunHero(160, 3);
                } },
                { "level.hero.IsFlipped = true", (Sprite Self) =>
                {
                    level.hero.IsFlipped = true;
                } },
                { "level.hero.offsetX = -15", (Sprite Self) =>
                {
                    level.hero.offsetX = -15;
                } },
                { "level.hero.x = level.hero.x - 15", (Sprite Self) =>
                {
                    // Moves the hero 15 to the left by reading and writing X in one step: X 3900
                    // becomes 3885. It follows the `offsetX` -15 entry above.
                    level.hero.X = level.hero.X - 15;
                } },
                { "GameInfo.ScreenManager:SetFrameRate(60)", (Sprite Self) =>
                {
                    GameInfo.ScreenManager.SetFrameRate(60);
                } },
                { "GameInfo.AdjustedFps = false", (Sprite Self) =>
                {
                    // Sets `AdjustedFps` back to false, alongside the frame rate entry of 60.
                    GameInfo.AdjustedFps = false;
                } },
                { "molstrommove = spranim(\"Molstrom\", \"MolstromInAdvent\")", Empty },
                { "molstrommove.GrabTarget = spr(\"Owlboy\")", (Sprite Self) =>
                {
                    // Sets the `GrabTarget` from `spr` by name. The earlier `GrabTarget` entry
                    // uses `getOwlboy().self`.
                    getMolstrom().GrabTarget = spr("Owlboy");
                } },
                { "molstrommove:SetState(\"GrabOtus\")", (Sprite Self) =>
                {
                    getMolstrom().SetState("GrabOtus");
                } },
                { "molstrom:SetState(\"ThrowOtus\")", (Sprite Self) =>
                {
                    getMolstrom().SetState("ThrowOtus");
                } },
                { "getOwlboy().self.layer = molstrom.self.layer", (Sprite Self) =>
                {
                    // Copies Molstrom's current `Layer` value. A later `Layer` assignment on
                    // Molstrom does not change this one.
                    getOwlboy().self.Layer = getMolstrom().self.Layer;
                } },
                { "cutscenemanager:PlaceRelicsForCharge(-110, -90, -70, 120)", (Sprite Self) =>
                {
                    // Passes the four numbers unchanged.
                    @get<EnemyMovements.EndingCutsceneManager>("cm").PlaceRelicsForCharge(-110, -90, -70, 120);
                } },
                { "hero.IsFlipped = not hero.IsFlipped", (Sprite Self) =>
                {
                    // Toggles the flip, so running it twice returns to the starting state.
                    level.hero.IsFlipped = !level.hero.IsFlipped;
                } },
                { "hero.offsetX = -4", (Sprite Self) =>
                {
                    level.hero.offsetX = -4;
                } },
                { "level.hero.animator.FreezeFrame = 0", (Sprite Self) =>
                {
                    level.hero.Animator.FreezeFrame = 0;
                } },
                { "molstrom.knockbackDistance = 35", (Sprite Self) =>
                {
                    // `knockbackDistance` is set to 35 here and to 50 further down.
                    getMolstrom().knockbackDistance = 35;
                } },
                { "cutscenemanager:StartStruggling(\"Alphonse\", 50, 100)", (Sprite Self) =>
                {
                    @get<EnemyMovements.EndingCutsceneManager>("cm").StartStruggling("Alphonse", 50, 100);
                } },
                { "cutscenemanager:RemoveStruggler(\"Alphonse\")", (Sprite Self) =>
                {
                    @get<EnemyMovements.EndingCutsceneManager>("cm").RemoveStruggler("Alphonse");
                } },
                { "molstrom:SmackAlphonse(13, -45)", (Sprite Self) =>
                {
                    // Passes 13 and -45 unchanged.
                    getMolstrom().SmackAlphonse(13, -45);
                } },
                { "cutscenemanager:StartStruggling()", (Sprite Self) =>
                {
                    // Calls the `StartStruggling` overload with no arguments, unlike the Alphonse
                    // entry above.
                    @get<EnemyMovements.EndingCutsceneManager>("cm").StartStruggling();
                } },
                { "spranim(\"Spiderguy\", \"TwigHoldingMolstrom\"):WebMolstrom()", (Sprite Self) =>
                {
                    spranim<EnemyMovements.TwigHoldingMolstrom>("Spiderguy").WebMolstrom();
                } },
                { "totem:Show()",(Sprite Self) =>
                {
                    @get<EnemyMovements.RelicTotem>("totem").Show();
                } },
                { "breakRightWall()", (Sprite Self) =>
                {
                    // The script's `breakRightWall()` and `breakRightWall(false)` both call
                    // `breakRightWall(false)`.
                    breakRightWall(false);
                } },
                { "molstrom:SetState(\"Marching\")", (Sprite Self) =>
                {
                    getMolstrom().SetState("Marching");
                } },
                { "molstrom:AddMarchAction(molstrom.self.x + 80, \"KnockbackGeddy\")", (Sprite Self) =>
                {
                    // Each `AddMarchAction` reads Molstrom's X when it runs. At 3500, the three
                    // actions land at 3580, 3660 and 3820, for KnockbackGeddy, KnockbackAlphonse
                    // and KillOtus. If Molstrom moves between these lines, the later offsets start
                    // from the new X.
                    getMolstrom().AddMarchAction(getMolstrom().self.X + 80, "KnockbackGeddy");
                } },
                { "molstrom:AddMarchAction(molstrom.self.x + 160, \"KnockbackAlphonse\")", (Sprite Self) =>
                {
                    getMolstrom().AddMarchAction(getMolstrom().self.X + 160, "KnockbackAlphonse");
                } },
                { "molstrom:AddMarchAction(molstrom.self.x + 320, \"KillOtus\")", (Sprite Self) =>
                {
                    getMolstrom().AddMarchAction(getMolstrom().self.X + 320, "KillOtus");
                } },
                { "molstrom.knockbackDistance = 50", (Sprite Self) =>
                {
                    getMolstrom().knockbackDistance = 50;
                } },
                { "cutscenemanager:DeactivatePickups()", (Sprite Self) =>
                {
                    @get<EnemyMovements.EndingCutsceneManager>("cm").DeactivatePickups();
                } },
                { "anim = level.heroMove.animator", Empty },
                { "wreath = level.hero:GetAnimator(\"Wreath\")", (Sprite Self) =>
                {
                    // Stores the hero's `Wreath` animator under "wreath" for the `FlareUpWreath`,
                    // `Blip` and `TargetHeroBlend` entries.
                    @set("wreath", level.hero.GetAnimator<EnemyMovements.Wreath>());
                } },
                { "wreath:FlareUpWreath(0.04, true)", (Sprite Self) =>
                {
                    // The script passes two arguments; the C# passes two extra true values.
                    @get<EnemyMovements.Wreath>("wreath").FlareUpWreath(0.04f, true, true, true);
                } },
                { "level.heroMove.wrapInCloak = true", (Sprite Self) =>
                {
                    // Sets `wrapInCloak` to true; a later entry sets it back to false.
                    level.heroMove.wrapInCloak = true;
                } },
                { "configureWalk()", (Sprite Self) =>
                {
                    configureWalk();
                } },
                { "level.heroMove.wrapInCloak = false", (Sprite Self) =>
                {
                    level.heroMove.wrapInCloak = false;
                } },
                { "closeOffCeiling()", (Sprite Self) =>
                {
                    closeOffCeiling();
                } },
                { "startTotemCutscene()", (Sprite Self) =>
                {
                    startTotemCutscene();
                } },
                { "wreath:Blip(1.8)", (Sprite Self) =>
                {
                    // Passes 1.8f to `Blip` on the stored wreath.
                    @get<EnemyMovements.Wreath>("wreath").Blip(1.8f);
                } },
                { "level.heroMove.Walking = false", (Sprite Self) =>
                {
                    level.heroMove.Walking = false;
                } },
                { "level.heroMove.JumpStrength = 4.2", (Sprite Self) =>
                {
                    // 4.2 becomes 4.2f.
                    level.heroMove.JumpStrength = 4.2f;
                } },
                { "level.hero:GetAnimator(\"HeroCrawling\"):SetState(\"CanJump\")", (Sprite Self) =>
                {
                    // `GetAnimator<T>()` finds `HeroCrawling` on the hero by type, with no name
                    // string.
                    level.hero.GetAnimator<EnemyMovements.HeroCrawling>().SetState("CanJump");
                } },
                { "level.heroMove.StunMove:RecoverJump()", (Sprite Self) =>
                {
                    level.heroMove.StunMove.RecoverJump();
                } },
                { "wreath.TargetHeroBlend = 1", (Sprite Self) =>
                {
                    // `TargetHeroBlend` is set to 1 here and to 0 further down.
                    @get<EnemyMovements.Wreath>("wreath").TargetHeroBlend = 1;
                } },
                { "wreath:FlareUpWreath(0.07, true)", (Sprite Self) =>
                {
                    @get<EnemyMovements.Wreath>("wreath").FlareUpWreath(0.07f, true, true, true);
                } },
                { "spranim(\"hero\", \"HeroCrawling\"):EnableFlight()", (Sprite Self) =>
                {
                    // Calls `EnableFlight` on the `HeroCrawling` animator of "hero".
                    spranim<EnemyMovements.HeroCrawling>("hero").EnableFlight();
                } },
                { "endTotemCutscene()", (Sprite Self) =>
                {
                    endTotemCutscene();
                } },
                { "wreath.TargetHeroBlend = 0", (Sprite Self) =>
                {
                    @get<EnemyMovements.Wreath>("wreath").TargetHeroBlend = 0;
                } },
                { "totemhead = spranim(\"TotemHead\", \"TotemHead\")", (Sprite Self) =>
                {
                    // Stores the `TotemHead` animator under "totemhead".
                    @set("totemhead", spranim<EnemyMovements.TotemHead>("TotemHead"));
                } },
                { "rush = spranim(\"RelicTotem\", \"TotemPowerRush\")", (Sprite Self) =>
                {
                    // `TotemPowerRush` is found on the "RelicTotem" sprite, the same sprite that
                    // carries the `RelicTotem` animator.
                    @set("rush", spranim<EnemyMovements.TotemPowerRush>("RelicTotem"));
                } },
                { "rush:Show()", (Sprite Self) =>
                {
                    @get<EnemyMovements.TotemPowerRush>("rush").Show();
                } },
                { "molstrom:SetState(\"Idle\")", (Sprite Self) =>
                {
                    // The script's `molstrom:SetState("Idle")` goes through `setMolstromState`
                    // here. The other `molstrom:SetState` entries call `getMolstrom().SetState`.
                    setMolstromState("Idle");
                } },
                { "rush:SetState(\"RushUp\")", (Sprite Self) =>
                {
                    // The rush states RushUp, Quiet and RushLeft each have their own key.
                    @get<EnemyMovements.TotemPowerRush>("rush").SetState("RushUp");
                } },
                { "rush:SetState(\"Quiet\")", (Sprite Self) =>
                {
                    @get<EnemyMovements.TotemPowerRush>("rush").SetState("Quiet");
                } },
                { "rush:SetState(\"RushLeft\")", (Sprite Self) =>
                {
                    @get<EnemyMovements.TotemPowerRush>("rush").SetState("RushLeft");
                } },
                { "level.heroMove:StunHero(180, 5)", (Sprite Self) =>
                {
                    level.heroMove.StunHero(180, 5);
                } },
                { "spranim(\"Spiderguy\", \"TwigHoldingMolstrom\"):BreakWebs()", (Sprite Self) =>
                {
                    spranim<EnemyMovements.TwigHoldingMolstrom>("Spiderguy").BreakWebs();
                } },
                { "cutscenemanager:BlastToWall(\"Mechanic\", 2048 + 1620, 0.2)", (Sprite Self) =>
                {
                    // The X value is 2048 + 1620 = 3668, with 0.2f and an extra true. "Alphonse"
                    // gets 3698 and "Molstrom" 3761 with false.
                    @get<EnemyMovements.EndingCutsceneManager>("cm").BlastToWall("Mechanic", 2048 + 1620, 0.2f, true);
                } },
                { "cutscenemanager:BlastToWall(\"Alphonse\", 2048 + 1650, 0.16)", (Sprite Self) =>
                {
                    @get<EnemyMovements.EndingCutsceneManager>("cm").BlastToWall("Alphonse", 2048 + 1650, 0.16f, true);
                } },
                { "cutscenemanager:BlastToWall(\"Molstrom\", 2048 + 1713, 0.05, false)", (Sprite Self) =>
                {
                    @get<EnemyMovements.EndingCutsceneManager>("cm").BlastToWall("Molstrom", 2048 + 1713, .05f, false);
                } },
                { "cutscenemanager:EndBlast()", (Sprite Self) =>
                {
                    // Ends the blast through the stored ending cutscene manager.
                    @get<EnemyMovements.EndingCutsceneManager>("cm").EndBlast();
                } },
                { "totem:FlickerToWhite()", (Sprite Self) =>
                {
                    @get<EnemyMovements.RelicTotem>("totem").FlickerToWhite();
                } },
                { "totemPartsAnim(\"shock\")", (Sprite Self) =>
                {
                    // `totemPartsAnim` takes "shock" here and "afterShock" further down.
                    totemPartsAnim("shock");
                } },
                { "totem:KillOtus()", (Sprite Self) =>
                {
                    @get<EnemyMovements.RelicTotem>("totem").KillOtus();
                } },
                { "totem:EndSuck()", (Sprite Self) =>
                {
                    @get<EnemyMovements.RelicTotem>("totem").EndSuck();
                } },
                { "totemPartsAnim(\"afterShock\")", (Sprite Self) =>
                {
                    totemPartsAnim("afterShock");
                } },
                { "totem:ImbueOtus()", (Sprite Self) =>
                {
                    @get<EnemyMovements.RelicTotem>("totem").ImbueOtus();
                } },
                { "level.CurrentPlayerInfo.heroHealth = 1", (Sprite Self) =>
                {
                    // Sets health to exactly 1.
                    level.CurrentPlayerInfo.heroHealth = 1;
                } },
                { "molstrom:SetState(\"EndMarch\")", (Sprite Self) =>
                {
                    getMolstrom().SetState("EndMarch");
                } },
                { "molstrom:TakeSlowSteps(1)", (Sprite Self) =>
                {
                    // `TakeSlowSteps` receives 1 and an added 0 as its second argument.
                    getMolstrom().TakeSlowSteps(1, 0);
                } },
                { "blast = spranim(\"blast\", \"PowerFromOtus\")", (Sprite Self) =>
                {
                    // Stores the `PowerFromOtus` animator under "blast" for the blast entries that
                    // follow.
                    @set("blast", spranim<EnemyMovements.PowerFromOtus>("blast"));
                } },
                { "blast:PulseHero()", (Sprite Self) =>
                {
                    @get<EnemyMovements.PowerFromOtus>("blast").PulseHero();
                } },
                { "spranim(\"Owlboy\", \"OwlboyFight\").targetDarkOverlayAlpha = 0.3", (Sprite Self) =>
                {
                    // 0.3 becomes .3f; a later entry sets 0.6.
                    spranim<EnemyMovements.OwlboyFight>("Owlboy").targetDarkOverlayAlpha = .3f;
                } },
                { "blast:Show()", (Sprite Self) =>
                {
                    @get<EnemyMovements.PowerFromOtus>("blast").Show();
                } },
                { "cutscenemanager:Throw(\"Mechanic\", 7.0, 210)", (Sprite Self) =>
                {
                    // The script passes three values; the C# adds .4f.
                    @get<EnemyMovements.EndingCutsceneManager>("cm").Throw("Mechanic", 7, 210, .4f);
                } },
                { "blast:MoveToCenter()", (Sprite Self) =>
                {
                    @get<EnemyMovements.PowerFromOtus>("blast").MoveToCenter();
                } },
                { "center = 3860", (Sprite Self) =>
                {
                    // Stores 3860 under "center"; the flip and `WalkTo` entries read it back as an
                    // int.
                    @set("center", 3860);
                } },
                { "molstrom.self.IsFlipped = molstrom.self.x > center", (Sprite Self) =>
                {
                    // Flips when Molstrom is right of center: X 3900 gives true, while 3800 and
                    // 3860 give false.
                    getMolstrom().self.IsFlipped = getMolstrom().self.X > @get<int>("center");
                } },
                { "molstrom:SetWalkAnimDelay(0.12)", (Sprite Self) =>
                {
                    getMolstrom().SetWalkAnimDelay(0.12f);
                } },
                { "molstrom:WalkTo(center, false)", (Sprite Self) =>
                {
                    // Reads "center" again, so the walk target follows any newer `@set` of
                    // "center".
                    getMolstrom().WalkTo(@get<int>("center"), false);
                } },
                { "blast.showLightningBolts = true", (Sprite Self) =>
                {
                    @get<EnemyMovements.PowerFromOtus>("blast").showLightningBolts = true;
                } },
                { "blast:ProgressToPhaseTwo()", (Sprite Self) =>
                {
                    // Calls `ProgressToPhaseTwo` on the stored blast.
                    @get<EnemyMovements.PowerFromOtus>("blast").ProgressToPhaseTwo();
                } },
                { "spranim(\"Owlboy\", \"OwlboyFight\").targetDarkOverlayAlpha = 0.6", (Sprite Self) =>
                {
                    spranim<EnemyMovements.OwlboyFight>("Owlboy").targetDarkOverlayAlpha = .6f;
                } },
                { "cutscenemanager:BlowUp(\"Molstrom\")", (Sprite Self) =>
                {
                    // `BlowUp` on the manager and `Poof` on the `KillMolstrom` animator are
                    // separate keys.
                    @get<EnemyMovements.EndingCutsceneManager>("cm").BlowUp("Molstrom");
                } },
                { "spranim(\"Molstrom\", \"KillMolstrom\"):Poof()", (Sprite Self) =>
                {
                    spranim<EnemyMovements.KillMolstrom>("Molstrom").Poof();
                } },
                { "blast:SetTargetFlashAlpha(0.08, 0.00008)", (Sprite Self) =>
                {
                    // Sets the target alpha 0.08 with step 0.00008. Later entries use 1 with 0.001
                    // and 0.005.
                    @get<EnemyMovements.PowerFromOtus>("blast").SetTargetFlashAlpha(.08f, .00008f);
                } },
                { "cutscenemanager:LiftTo(\"hero\", 20)", (Sprite Self) =>
                {
                    // `LiftTo` gives each character its own value: hero 20, "Alphonse" 140,
                    // "Spiderguy" 155, "Mechanic" 185, and 190 for the last.
                    @get<EnemyMovements.EndingCutsceneManager>("cm").LiftTo("hero", 20);
                } },
                { "cutscenemanager:LiftTo(\"Alphonse\", 140)", (Sprite Self) =>
                {
                    @get<EnemyMovements.EndingCutsceneManager>("cm").LiftTo("Alphonse", 140);
                } },
                { "cutscenemanager:LiftTo(\"Spiderguy\", 155)", (Sprite Self) =>
                {
                    @get<EnemyMovements.EndingCutsceneManager>("cm").LiftTo("Spiderguy", 155);
                } },
                { "cutscenemanager:LiftTo(\"Mechanic\", 185)", (Sprite Self) =>
                {
                    @get<EnemyMovements.EndingCutsceneManager>("cm").LiftTo("Mechanic", 185);
                } },
                { "cutscenemanager:LiftTo(\"Owlboy\", 190)", (Sprite Self) =>
                {
                    @get<EnemyMovements.EndingCutsceneManager>("cm").LiftTo("Owlboy", 190);
                } },
                { "blast:SetTargetFlashAlpha(1, 0.001)", (Sprite Self) =>
                {
                    @get<EnemyMovements.PowerFromOtus>("blast").SetTargetFlashAlpha(1, .001f);
                } },
                { "blast:End()", (Sprite Self) =>
                {
                    @get<EnemyMovements.PowerFromOtus>("blast").End();
                } },
                { "blast:SetTargetFlashAlpha(1, 0.005)", (Sprite Self) =>
                {
                    @get<EnemyMovements.PowerFromOtus>("blast").SetTargetFlashAlpha(1, .005f);
                } },
                { "cutscenemanager:Launch(\"hero\", 5, -45)", (Sprite Self) =>
                {
                    // `Launch` uses 5 for every character; the hero gets -45 and the rest 225.
                    @get<EnemyMovements.EndingCutsceneManager>("cm").Launch("hero", 5, -45);
                } },
                { "cutscenemanager:Launch(\"Mechanic\", 5, 225)", (Sprite Self) =>
                {
                    @get<EnemyMovements.EndingCutsceneManager>("cm").Launch("Mechanic", 5, 225);
                } },
                { "cutscenemanager:Launch(\"Alphonse\", 5, 225)", (Sprite Self) =>
                {
                    @get<EnemyMovements.EndingCutsceneManager>("cm").Launch("Alphonse", 5, 225);
                } },
                { "cutscenemanager:Launch(\"Spiderguy\", 5, 225)", (Sprite Self) =>
                {
                    @get<EnemyMovements.EndingCutsceneManager>("cm").Launch("Spiderguy", 5, 225);
                } },
                { "cutscenemanager:Launch(\"Molstrom\", 5, 225)", (Sprite Self) =>
                {
                    @get<EnemyMovements.EndingCutsceneManager>("cm").Launch("Molstrom", 5, 225);
                } },
                { "cutscenemanager:Launch(\"Owlboy\", 5, 225)", (Sprite Self) =>
                {
                    @get<EnemyMovements.EndingCutsceneManager>("cm").Launch("Owlboy", 5, 225);
                } },
                { "level.heroMove.UnequipSpectreCloak()", (Sprite Self) =>
                {
                    level.heroMove.UnequipSpectreCloak();
                } },
                { "level.CurrentPlayerInfo:HealTo(level.CurrentPlayerInfo.MaxHealth)", (Sprite Self) =>
                {
                    // Uses `HealTo` with `MaxHealth`, while an earlier entry assigns `heroHealth`
                    // directly.
                    level.CurrentPlayerInfo.HealTo(level.CurrentPlayerInfo.MaxHealth);
                } },
                { "breakRightWall(false)", (Sprite Self) =>
                {
                    breakRightWall(false);
                } },
                { "spranim(\"Mechanic\", \"MechanicMovement\").active = false", (Sprite Self) =>
                {
                    spranim<NPCMovements.MechanicMovement>("Mechanic").active = false;
                } },
                { "spr(\"Mechanic\").zOrder = 400000", (Sprite Self) =>
                {
                    // Sets `zOrder` to 400000 on "Mechanic".
                    spr("Mechanic").zOrder = 400000;
                } },
                { "littleoffset = 35", (Sprite Self) =>
                {
                    // Stores 35 under "littleoffset". The `moveTo` entries below add it, so this
                    // entry must run before them.
                    @set("littleoffset", 35);
                } },
                { "moveTo(\"Molstrom\", 3719+littleoffset,  462)", (Sprite Self) =>
                {
                    // Adds the stored offset: 3719 + 35 = 3754.
                    moveTo("Molstrom", 3719 + @get<int>("littleoffset"), 462);
                } },
                { "moveTo(\"hero\", 3859+littleoffset,      497)", (Sprite Self) =>
                {
                    // Adds the stored offset: 3859 + 35 = 3894.
                    moveTo("hero", 3859 + @get<int>("littleoffset"), 497);
                } },
                { "moveTo(\"Owlboy\", 3576,                 510)", (Sprite Self) =>
                {
                    moveTo("Owlboy", 3576, 510);
                } },
                { "moveTo(\"Spiderguy\", 3639,              505)", (Sprite Self) =>
                {
                    moveTo("Spiderguy", 3639, 505);
                } },
                { "moveTo(\"Alphonse\", 3759+littleoffset,  491)", (Sprite Self) =>
                {
                    // Adds the stored offset: 3759 + 35 = 3794.
                    moveTo("Alphonse", 3759 + @get<int>("littleoffset"), 491);
                } },
                { "moveTo(\"Mechanic\", 3699+littleoffset,  484)", (Sprite Self) =>
                {
                    // Adds the stored offset: 3699 + 35 = 3734.
                    moveTo("Mechanic", 3699 + @get<int>("littleoffset"), 484);
                } },
                { "molstrom.self.layer = level.spriteLayer", (Sprite Self) =>
                {
                    sprMolstrom().Layer = level.spriteLayer;
                } },
                { "molstrom.self.zOrder = -10000", (Sprite Self) =>
                {
                    // Sets `zOrder` to -10000 on the sprite from `sprMolstrom()`.
                    sprMolstrom().zOrder = -10000;
                } },
                { "getOwlboy().self:SetOriginY(130)", (Sprite Self) =>
                {
                    // Sets origin Y to 130 on the sprite of `getOwlboy()`.
                    getOwlboy().self.SetOriginY(130);
                } },
                { "spranim(\"ship\", \"CrashedMothership\"):Finish()", (Sprite Self) =>
                {
                    spranim<EnemyMovements.CrashedMothership>("ship").Finish();
                } },
                { "cutscenemanager:SkipMolstromCrash()", (Sprite Self) =>
                {
                    @get<EnemyMovements.EndingCutsceneManager>("cm").SkipMolstromCrash();
                } },
                { "spr(\"Owlboy\").animator.CurrentFrame = spr(\"Owlboy\").animator.CurrentMaxFrame - 1", (Sprite Self) =>
                {
                    // Sets the frame to the last index, `CurrentMaxFrame - 1`: with 8 frames,
                    // frame 7.
                    spr("Owlboy").Animator.CurrentFrame = spr("Owlboy").Animator.CurrentMaxFrame - 1;
                } },
                { "spranim(\"Owlboy\", \"OwlboyFight\"):TryRemoveSpeechBubble()", (Sprite Self) =>
                {
                    spranim<EnemyMovements.OwlboyFight>("Owlboy").TryRemoveSpeechBubble();
                } },
                { "spranim(\"backgroundTotem\", \"BackgroundTotem\").hexing = true", (Sprite Self) =>
                {
                    // The script's lower-case `hexing` maps to the `Hexing` property.
                    spranim<EnemyMovements.BackgroundTotem>("backgroundTotem").Hexing = true;
                } },
                { "sprOwlboyMove = spranim(\"Owlboy\", \"OwlboyFight\")", Empty },
                { "sprOwlboyMove.self.offsetY = -1", (Sprite Self) =>
                {
                    // The `sprOwlboyMove` variable is replaced by `getOwlboy()`, which is called
                    // again on each run.
                    getOwlboy().self.offsetY = -1;
                } },
                { "sprOwlboyMove.self.offsetY = 0", (Sprite Self) =>
                {
                    getOwlboy().self.offsetY = 0;
                } },
                { "spranim(\"backgroundTotem\", \"BackgroundTotem\").hexing = false", (Sprite Self) =>
                {
                    spranim<EnemyMovements.BackgroundTotem>("backgroundTotem").Hexing = false;
                } },
                { "hero.IsFlipped = hero.x > spr(\"Owlboy\").x", (Sprite Self) =>
                {
                    // Flips the hero when it is right of that sprite: hero at 500 and sprite at
                    // 400 gives true.
                    level.hero.IsFlipped = level.hero.X > spr("Owlboy").X;
                } },
                { "compensateForTurnAnim()", (Sprite Self) =>
                {
                    compensateForTurnAnim();
                } },
                { "spr(\"CamTarget\").x = geddyWalkTarget()", (Sprite Self) =>
                {
                    // Uses the value returned by `geddyWalkTarget()` as the X of "CamTarget".
                    spr("CamTarget").X = geddyWalkTarget();
                } },
                { "getGeddyMove().running = true", (Sprite Self) =>
                {
                    getGeddyMove().running = true;
                } },
                { "getGeddyMove().running = false", (Sprite Self) =>
                {
                    getGeddyMove().running = false;
                } },
                { "twigmove:SetMood(\"dejected\")", (Sprite Self) =>
                {
                    // Reads "twigmove", so the twigmove assignment below must have run first.
                    @get<NPCMovements.GunnerSpiderguyMovement>("twigmove").SetMood("dejected");
                } },
                { "startFight()", (Sprite Self) =>
                {
                    startFight();
                } },
                { "twigmove:SetMood(\"normal\")", (Sprite Self) =>
                {
                    @get<NPCMovements.GunnerSpiderguyMovement>("twigmove").SetMood("normal");
                } },
                { "twigmove = spranim(\"Spiderguy\", \"GunnerSpiderguyMovement\")", (Sprite Self) =>
                {
                    // Stores the `GunnerSpiderguyMovement` under "twigmove". Every twigmove entry
                    // above reads that key, so this assignment must come before them in a script.
                    @set("twigmove", spranim<NPCMovements.GunnerSpiderguyMovement>("Spiderguy"));
                } },
                { "moveGravitySpriteToBottom(\"Owlboy\")", (Sprite Self) =>
                {
                    moveGravitySpriteToBottom("Owlboy");
                } },
                { "moveTo(\"CamTarget\", level.cam.x, level.cam.y)", (Sprite Self) =>
                {
                    // Truncates both camera coordinates to int.
                    moveTo("CamTarget", (int)level.cam.x, (int)level.cam.y);
                } },
                { "level.cam.lockX = true", (Sprite Self) =>
                {
                    // Sets `lockX` to true; a later entry sets it to false.
                    level.cam.lockX = true;
                } },
                { "hideHexMachineLayers()", (Sprite Self) =>
                {
                    hideHexMachineLayers();
                } },
                { "level.cam.lockX = false", (Sprite Self) =>
                {
                    level.cam.lockX = false;
                } },
                { "getOwlboy():SetMove(\"Hexing\")", (Sprite Self) =>
                {
                    // Passes the move name "Hexing" to `SetMove` on `getOwlboy()`.
                    getOwlboy().SetMove("Hexing");
                } },
                { "addCols(215, 19, 215, 29)", (Sprite Self) =>
                {
                    addCols(215, 19, 215, 29);
                } },
                { "level.callGunners.active = false", (Sprite Self) =>
                {
                    // Switches off `level.callGunners`; a later entry switches it back on.
                    level.callGunners.active = false;
                } },
                { "LevelCreator.LoadEvent(level, \"OwlboyLibrary\\\\gunnerChat\")", (Sprite Self) =>
                {
                    // The key holds four backslashes in C# source, which is two in the string,
                    // matching the script's escaped path. The C# literal produces a single
                    // backslash.
                    Owlboy.GameMovements.LevelCreator.LoadEvent(level, "OwlboyLibrary\\gunnerChat");
                } },
                { "spr(\"Mechanic\").AlterableStrings[\"eventOnCheck\"] = \"OwlboyLibrary\\\\gunnerChat\"", (Sprite Self) =>
                {
                    // Sets the check event path on "Mechanic". It is the same single-backslash
                    // path passed to `LoadEvent`.
                    spr("Mechanic").AlterableStrings["eventOnCheck"] = "OwlboyLibrary\\gunnerChat";
                } },
                { "spr(\"Alphonse\").AlterableStrings[\"eventOnCheck\"] = \"OwlboyLibrary\\\\gunnerChat\"", (Sprite Self) =>
                {
                    spr("Alphonse").AlterableStrings["eventOnCheck"] = "OwlboyLibrary\\gunnerChat";
                } },
                { "spr(\"Spiderguy\").AlterableStrings[\"eventOnCheck\"] = \"OwlboyLibrary\\\\gunnerChat\"", (Sprite Self) =>
                {
                    spr("Spiderguy").AlterableStrings["eventOnCheck"] = "OwlboyLibrary\\gunnerChat";
                } },
                { "spr(\"Owlboy\").AlterableStrings[\"eventOnCheck\"] = \"\";", (Sprite Self) =>
                {
                    spr("Owlboy").AlterableStrings["eventOnCheck"] = "";
                } },
                { "level.callGunners.active = true", (Sprite Self) =>
                {
                    // Turns `callGunners` back on; the next entry turns the gunner pickups on.
                    level.callGunners.active = true;
                } },
                { "level.callGunners:SetGunnerPickupsActive(true)", (Sprite Self) =>
                {
                    level.callGunners.SetGunnerPickupsActive(true);
                } },
                { "closeOffRoom()", (Sprite Self) =>
                {
                    closeOffRoom();
                } },
                { "totemRise()", (Sprite Self) =>
                {
                    totemRise();
                } },
                { "deactivateRoom(3)", (Sprite Self) =>
                {
                    deactivateRoom(3);
                } },
                { "activateRoom(3)", (Sprite Self) =>
                {
                    activateRoom(3);
                } },
                { "star = spranim(\"HelpfulStar\", \"HelpfulStar\")", Empty },
                { "star:ShowMenu()", (Sprite Self) =>
                {
                    // The `star` variable here is bound to `HelpfulStar`, not to the `SolusStar`
                    // bound earlier under the same script name.
                    spranim<Movements.HelpfulStar>("HelpfulStar").ShowMenu();
                } },
                { "level.guiRender.appear = false", (Sprite Self) =>
                {
                    // Sets `appear` to false on `level.guiRender`.
                    level.guiRender.appear = false;
                } },
                { "level.cam.lockY = true", (Sprite Self) =>
                {
                    // Sets `lockY` to true on the camera.
                    level.cam.lockY = true;
                } },
                { "tweeningToLoop = true", (Sprite Self) =>
                {
                    // The script's `tweeningToLoop` variable becomes a field on the
                    // `LevelManagerOwlHall` animator of "LevelManager".
                    spranim<Movements.LevelManagerOwlHall>("LevelManager").tweeningToLoop = true;
                } },
                { "level.Unlocks.TwigUnlocked = true", (Sprite Self) =>
                {
                    level.Unlocks.TwigUnlocked = true;
                } },
                { "startDestruction = false", (Sprite Self) =>
                {
                    // Stores `startDestruction` as false here and true in the next entry, under
                    // the same name.
                    @set("startDestruction", false);
                } },
                { "startDestruction = true", (Sprite Self) =>
                {
                    @set("startDestruction", true);

                } },
                { "spranim(\"Beam\", \"EOWBeam\").TargetShrinkRatio = 1.3", (Sprite Self) =>
                {
                    // 1.3 becomes 1.3f.
                    spranim<Movements.EOWBeam>("Beam").TargetShrinkRatio = 1.3f;
                } },
                { "fadeDarkClouds()", (Sprite Self) =>
                {
                    fadeDarkClouds();
                } },
                { "partClouds()", (Sprite Self) =>
                {
                    partClouds();
                } },
                { "spranim(\"LevelManager\", \"EndOfTheWorldManager\").TargetVolume = -46", (Sprite Self) =>
                {
                    // `TargetVolume` values of -46, 0 and -96 each have their own key.
                    spranim<Movements.EndOfTheWorldManager>("LevelManager").TargetVolume = -46;
                } },
                { "showSplash(5)", (Sprite Self) =>
                {
                    // `showSplash` takes the indexes 1 to 5.
                    showSplash(5);
                } },
                { "showSplash(3)", (Sprite Self) =>
                {
                    showSplash(3);
                } },
                { "showSplash(1)", (Sprite Self) =>
                {
                    showSplash(1);
                } },
                { "rise(8, 0.3)", (Sprite Self) =>
                {
                    // `rise` pairs an index with a float. Indexes 1 to 12 each appear once: for
                    // example, 8 with 0.3 and 9 with 0.38.
                    rise(8, .3f);
                } },
                { "rise(9, 0.38)", (Sprite Self) =>
                {
                    rise(9, .38f);
                } },
                { "showSplash(4)", (Sprite Self) =>
                {
                    showSplash(4);
                } },
                { "rise(6, 0.1)", (Sprite Self) =>
                {
                    rise(6, .1f);
                } },
                { "rise(2, 0.25)", (Sprite Self) =>
                {
                    rise(2, .25f);
                } },
                { "showSplash(2)", (Sprite Self) =>
                {
                    showSplash(2);
                } },
                { "rise(1, 0.33)", (Sprite Self) =>
                {
                    rise(1, .33f);
                } },
                { "rise(4, 0.05)", (Sprite Self) =>
                {
                    rise(4, .05f);
                } },
                { "rise(3, 0.01)", (Sprite Self) =>
                {
                    rise(3, .01f);
                } },
                { "rise(5, 0.01)", (Sprite Self) =>
                {
                    rise(5, .01f);
                } },
                { "rise(7, 0.01)", (Sprite Self) =>
                {
                    rise(7, .01f);
                } },
                { "rise(10, 1)", (Sprite Self) =>
                {
                    rise(10, 1);
                } },
                { "rise(11, 1)", (Sprite Self) =>
                {
                    rise(11, 1);
                } },
                { "rise(12, 4)", (Sprite Self) =>
                {
                    rise(12, 4);
                } },
                { "setShake(0.02, 5)", (Sprite Self) =>
                {
                    // Passes .02f and 5.
                    setShake(.02f, 5);
                } },
                { "spranim(\"LevelManager\", \"EndOfTheWorldManager\").TargetVolume = 0", (Sprite Self) =>
                {
                    spranim<Movements.EndOfTheWorldManager>("LevelManager").TargetVolume = 0;
                } },
                { "spranim(\"LevelManager\", \"EndOfTheWorldManager\").TargetVolume = -96", (Sprite Self) =>
                {
                    spranim<Movements.EndOfTheWorldManager>("LevelManager").TargetVolume = -96;
                } },
                { "charge = spranim(\"LevelManager\", \"ChargeManager\")", Empty },
                { "charge:MoveCamera()", (Sprite Self) =>
                {
                    // The `charge` variable maps to `Empty`; `ChargeManager` is found on
                    // "LevelManager".
                    spranim<EnemyMovements.ChargeManager>("LevelManager").MoveCamera();
                } },
                { "charge:Crash()", (Sprite Self) =>
                {
                    spranim<EnemyMovements.ChargeManager>("LevelManager").Crash();
                } },
                { "poof(\"Toby\")", (Sprite Self) =>
                {
                    // `poof` is called for "Toby", "Mandolyn", "Bomboman", "Professor" and
                    // "Solus", one key each.
                    poof("Toby");
                } },
                { "level.guiUpdater.healthBar.hide = true", (Sprite Self) =>
                {
                    level.guiUpdater.healthBar.Hide = true;
                } },
                { "poof(\"Mandolyn\")", (Sprite Self) =>
                {
                    poof("Mandolyn");
                } },
                  { "poof(\"Bomboman\")", (Sprite Self) =>
                {
                    poof("Bomboman");
                } },
                { "poof(\"Professor\")", (Sprite Self) =>
                {
                    poof("Professor");
                } },
                  { "poof(\"Solus\")", (Sprite Self) =>
                {
                    poof("Solus");
                } },
                { "spranim(\"Mentor\", \"LookAtHero\").active = false", (Sprite Self) =>
                {
                    // Switches `LookAtHero` on "Mentor" off here and on in the next entry.
                    spranim<NPCMovements.LookAtHero>("Mentor").active = false;
                } },
                { "spranim(\"Mentor\", \"LookAtHero\").active = true", (Sprite Self) =>
                {
                    spranim<NPCMovements.LookAtHero>("Mentor").active = true;
                } },
                { "spr(\"MentorCamTarget\"):SetPosition(level.cam.x, level.cam.y)", (Sprite Self) =>
                {
                    // Truncates both camera coordinates to int before calling `SetPosition`.
                    spr("MentorCamTarget").SetPosition((int)level.cam.x, (int)level.cam.y);
                } },
                { "setHeroAnimAfter(100, \"sitTalk\")", (Sprite Self) =>
                {
                    // `setHeroAnimAfter` is called with 100 here and with 60 in another entry.
                    setHeroAnimAfter(100, "sitTalk");
                } },
                { "rocks03 = spranim(\"FallingRocks03\", \"FallingRocks\")", Empty },
                { "rocks04 = spranim(\"FallingRocks04\", \"FallingRocks\")", Empty },
                { "rocks05 = spranim(\"FallingRocks05\", \"FallingRocks\")", Empty },
                { "rocks06 = spranim(\"FallingRocks06\", \"FallingRocks\")", Empty },
                { "rocks03.RockTargetAccel = 0.2", (Sprite Self) =>
                {
                    // `RockTargetAccel` for rocks 03 to 06 is set in three rounds: 0.2 to 0.5,
                    // then 3 to 6, then 6, 8, 10 and 16.
                    spranim<Movements.FallingRocks>("FallingRocks03").RockTargetAccel = 0.2f;
                } },
                { "rocks04.RockTargetAccel = 0.3", (Sprite Self) =>
                {
                    spranim<Movements.FallingRocks>("FallingRocks04").RockTargetAccel = 0.3f;
                } },
                { "rocks05.RockTargetAccel = 0.4", (Sprite Self) =>
                {
                    spranim<Movements.FallingRocks>("FallingRocks05").RockTargetAccel = 0.4f;
                } },
                { "rocks06.RockTargetAccel = 0.5", (Sprite Self) =>
                {
                    spranim<Movements.FallingRocks>("FallingRocks06").RockTargetAccel = 0.5f;
                } },
                { "rocks03.RockTargetAccel = 3", (Sprite Self) =>
                {
                    spranim<Movements.FallingRocks>("FallingRocks03").RockTargetAccel = 3;
                } },
                { "rocks04.RockTargetAccel = 4", (Sprite Self) =>
                {
                    spranim<Movements.FallingRocks>("FallingRocks04").RockTargetAccel = 4;
                } },
                { "rocks05.RockTargetAccel = 5", (Sprite Self) =>
                {
                    spranim<Movements.FallingRocks>("FallingRocks05").RockTargetAccel = 5;
                } },
                { "rocks06.RockTargetAccel = 6", (Sprite Self) =>
                {
                    spranim<Movements.FallingRocks>("FallingRocks06").RockTargetAccel = 6;
                } },
                { "backtree = spranim(\"backGraveyardTree\", \"Detachable\")", Empty },
                { "backtree:SetAccel(0, 0.002)", (Sprite Self) =>
                {
                    // Passes 0 and 0.002f to `SetAccel` on `Detachable`.
                    spranim<Movements.Detachable>("backGraveyardTree").SetAccel(0, 0.002f);
                } },
                { "backtree:SetFriction(0.99)", (Sprite Self) =>
                {
                    // 0.99 becomes 0.99f.
                    spranim<Movements.Detachable>("backGraveyardTree").SetFriction(0.99f);
                } },
                { "setHeroAnimAfter(60, \"sitTalk\")", (Sprite Self) =>
                {
                    setHeroAnimAfter(60, "sitTalk");
                } },
                  { "rocks03.RockTargetAccel = 6", (Sprite Self) =>
                {
                    spranim<Movements.FallingRocks>("FallingRocks03").RockTargetAccel = 6;
                } },
                  { "rocks04.RockTargetAccel = 8", (Sprite Self) =>
                {
                    spranim<Movements.FallingRocks>("FallingRocks04").RockTargetAccel = 8;
                } },
                  { "rocks05.RockTargetAccel = 10", (Sprite Self) =>
                {
                    spranim<Movements.FallingRocks>("FallingRocks05").RockTargetAccel = 10;
                } },
                  { "rocks06.RockTargetAccel = 16", (Sprite Self) =>
                {
                    spranim<Movements.FallingRocks>("FallingRocks06").RockTargetAccel = 16;
                } },
                  { "spranim(\"musicFader\", \"DreamThemeFader\"):FadeOut()", (Sprite Self) =>
                {
                    // The `dreamtheme` variable is not stored; `DreamThemeFader` on "musicFader"
                    // is found by name here and in the `Stop` and `FadeIn` entries.
                    spranim<EnvironmentMovements.DreamThemeFader>("musicFader").FadeOut();
                } },
                  { "spranim(\"FallManager\", \"EndDreamFallManager\"):SetAccel(-0.0025)", (Sprite Self) =>
                {
                    // -0.0025 becomes -0.0025f.
                    spranim<Movements.EndDreamFallManager>("FallManager").SetAccel(-0.0025f);
                } },
                  { "dreamtheme = spranim(\"musicFader\", \"DreamThemeFader\")", Empty },
                  { "dreamtheme:Stop()", (Sprite Self) =>
                {
                    spranim<EnvironmentMovements.DreamThemeFader>("musicFader").Stop();
                } },
                  { "dreamtheme:FadeIn()", (Sprite Self) =>
                {
                    spranim<EnvironmentMovements.DreamThemeFader>("musicFader").FadeIn();
                } },
                  { "level.heroMove.SpinDisabled = true", (Sprite Self) =>
                {
                    // Sets `SpinDisabled` to true.
                    level.heroMove.SpinDisabled = true;
                } },
                  { "level.guiUpdater:ShowGunnerHud(false)", (Sprite Self) =>
                {
                    // Passes false to `ShowGunnerHud`.
                    level.guiUpdater.ShowGunnerHud(false);
                } },
                  { "level.guiUpdater:HideGunnerIcon()", (Sprite Self) =>
                {
                    level.guiUpdater.HideGunnerIcon();
                } },
                  { "level.heroMove.InputDisabled:AddRequest(\"end\")", (Sprite Self) =>
                {
                    // Adds a request tagged "end" to the same `InputDisabled` object used by the
                    // "fall" entries.
                    level.heroMove.InputDisabled.AddRequest("end");
                } },
                  { "otus = spr(\"GoodbyeOtus\")", Empty },
                  { "move = otus:GetAnimator(\"GoodbyeLittleOtus\")", Empty },
                  { "goodbyemanager = spranim(\"LevelManager\", \"GoodbyeManager\")", Empty },
                  { "goodbyemanager.targetFade = 0", (Sprite Self) =>
                {
                    // The script's `goodbyemanager` maps to the `GoodbyeManager` animator on
                    // "LevelManager". `targetFade` 0 and 1, and `fadeSpeed` 0.001 and 0.004, each
                    // have a separate key.
                    spranim<EnemyMovements.GoodbyeManager>("LevelManager").targetFade = 0;
                } },
                  { "goodbyemanager.fadeSpeed = 0.001", (Sprite Self) =>
                {
                    spranim<EnemyMovements.GoodbyeManager>("LevelManager").fadeSpeed = .001f;
                } },
                  { "move.targetAlpha = 0", (Sprite Self) =>
                {
                    // The script's `move` variable maps to the `GoodbyeLittleOtus` animator on
                    // "GoodbyeOtus".
                    spranim<EnemyMovements.GoodbyeLittleOtus>("GoodbyeOtus").targetAlpha = 0;
                } },
                  { "goodbyemanager.targetFade = 1", (Sprite Self) =>
                {
                    spranim<EnemyMovements.GoodbyeManager>("LevelManager").targetFade = 1;
                } },
                  { "goodbyemanager.fadeSpeed = 0.004", (Sprite Self) =>
                {
                    spranim<EnemyMovements.GoodbyeManager>("LevelManager").fadeSpeed = .004f;
                } },
                  { "move.targetWindVolume = -1000", (Sprite Self) =>
                {
                    spranim<EnemyMovements.GoodbyeLittleOtus>("GoodbyeOtus").targetWindVolume = -1000;
                } },
                  { "leftOfCannon = spr(\"Penguin2\").x < spr(\"ExamineCannon\").x", Empty },
                  { "setFlag(\"PenguinOnLeftSide\", boolToNum(leftOfCannon))", (Sprite Self) =>
                {
                    // Writes the script's `leftOfCannon` inline: the flag is 1 when "Penguin2" is
                    // left of "ExamineCannon", for example 200 against 300. Equal X values give 0.
                    setFlag("PenguinOnLeftSide", boolToNum(spr("Penguin2").X < spr("ExamineCannon").X));
                } },
                  { "level.heroMove:UnlockItem(\"shellitem\")", (Sprite Self) =>
                {
                    level.heroMove.UnlockItem("shellitem");
                } },
                  { "plugmanager = spranim(\"AegoliusPlugManager\", \"AegoliusPlugManager\")", Empty },
                  { "plugmanager.TargetMaxVolume = 0", (Sprite Self) =>
                {
                    // The `plugmanager` variable maps to `Empty`; `AegoliusPlugManager` is found
                    // by name for each entry.
                    spranim<Movements.AegoliusPlugManager>("AegoliusPlugManager").TargetMaxVolume = 0;
                } },
                  { "songmanager = spranim(\"SongManager\", \"GoldCoinDungeonSongManager\")", Empty },
                  { "level.cam:setWeightX(2)", (Sprite Self) =>
                {
                    // `setWeightX` and `setWeightY` each receive 2 under their own keys.
                    level.cam.setWeightX(2);
                } },
                  { "level.cam:setWeightY(2)", (Sprite Self) =>
                {
                    level.cam.setWeightY(2);
                } },
                  { "plugmanager.TargetBobMultiplier = 3", (Sprite Self) =>
                {
                    spranim<Movements.AegoliusPlugManager>("AegoliusPlugManager").TargetBobMultiplier = 3;
                } },
                  { "plugmanager.Step = 0.02", (Sprite Self) =>
                {
                    // .02f is passed to `Step`.
                    spranim<Movements.AegoliusPlugManager>("AegoliusPlugManager").Step = .02f;
                } },
                  { "spranim(\"aegolius\", \"SolusAncestorProjection\"):Show()", (Sprite Self) =>
                {
                    spranim<Movements.SolusAncestorProjection>("aegolius").Show();
                } },
                  { "plugmanager.TargetBobMultiplier = 1", (Sprite Self) =>
                {
                    spranim<Movements.AegoliusPlugManager>("AegoliusPlugManager").TargetBobMultiplier = 1;
                } },
                  { "spranim(\"aegolius\", \"SolusAncestorProjection\"):Disappear()", (Sprite Self) =>
                {
                    spranim<Movements.SolusAncestorProjection>("aegolius").Disappear();
                } },
                  { "plugmanager.TargetMaxVolume = -16", (Sprite Self) =>
                {
                    spranim<Movements.AegoliusPlugManager>("AegoliusPlugManager").TargetMaxVolume = -16;
                } },
                  { "songmanager:ReturnToNormalMusic()", (Sprite Self) =>
                {
                    // The `songmanager` variable maps to `Empty`; `GoldCoinDungeonSongManager` is
                    // found on "SongManager".
                    spranim<Movements.GoldCoinDungeonSongManager>("SongManager").ReturnToNormalMusic();
                } },
                  { "spr(\"AegoliusScene\").active = false", (Sprite Self) =>
                {
                    spr("AegoliusScene").Active = false;
                } },
                  { "songmanager:FadeMusicIfUpbeat()", (Sprite Self) =>
                {
                    spranim<Movements.GoldCoinDungeonSongManager>("SongManager").FadeMusicIfUpbeat();
                } },
                  { "spranim(\"saltydoor\", \"StoneDoorMovement\"):Open()", (Sprite Self) =>
                {
                    // This is the last entry. A new entry goes before the closing brace of the
                    // initializer and needs a key that differs from every other key.
                    spranim<Movements.StoneDoorMovement>("saltydoor").Open();
                } },
            };

        }



    }

   
}
