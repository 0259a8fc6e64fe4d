/*
 * Runs converted event scripts by mapping each script to a C# delegate, and supplies the helper
 * methods those delegates use to change the level. A script is first looked up by its own text in
 * the line-independent tables; if that fails, it is looked up by the event file name and line
 * number it came from. All helpers work through the stored Level, using its sprite, NPC, layer,
 * door, room, collision, camera and flag collections, or through named sprite animators. State
 * shared across script calls lives in the vars dictionary via set and get. The lookup tables are
 * built once in the constructor, after the level is stored, so every Run method needs a fully
 * constructed instance.
 */
using Microsoft.Xna.Framework;
using Owlboy.GameMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.EnvironmentMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using System;
using System.Collections.Generic;

namespace Owlboy.GameEvents.EventClasses
{
    public partial class ConvertedLuaEvents
    {
        /// <summary>
        /// Line-dependent actions keyed as "&lt;eventFileName&gt;-&lt;line&gt;", for example
        /// "intro-12"; each receives the calling sprite, or null from the caller-less overload.
        /// </summary>
        private Dictionary<string, Action<Sprite>> functions;
        /// <summary>
        /// Actions keyed by the exact script text; this table is checked before the line-dependent
        /// one, so a match here wins whatever file or line the script came from.
        /// </summary>
        private Dictionary<string, Action<Sprite>> lineIndependentFunctions;
        /// <summary>
        /// Line-dependent conditions, keyed the same "&lt;eventFileName&gt;-&lt;line&gt;" way as
        /// functions.
        /// </summary>
        private Dictionary<string, Func<bool>> conditions;
        /// <summary>
        /// Conditions keyed by script text after every "return " substring has been removed, so
        /// "return x" and "x" find the same entry.
        /// </summary>
        private Dictionary<string, Func<bool>> lineIndependentConditions;

        /// <summary>
        /// Fills all four tables; until this runs they are null, and any Run method would throw.
        /// </summary>
        private void CreateLookup()
        {
            lineIndependentFunctions = LineIndependentFunctionLookup();
            lineIndependentConditions = LineIndependentConditionsLookup();
            functions = LineDependentFunctionLookup();
            conditions = LineDependentConditionsLookup();
        }

        /// <summary>
        /// Script variables shared by every delegate for the lifetime of this instance; values are
        /// boxed objects, so reads must name the exact stored type.
        /// </summary>
        private Dictionary<string, object> vars = new Dictionary<string, object>();
        private Level level;

        /// <summary>
        /// The level is assigned before the tables are built, so every helper the delegates call
        /// sees a non-null level.
        /// </summary>
        public ConvertedLuaEvents(Level level)
        {
            this.level = level;
            CreateLookup();
        }

        /// <summary>
        /// Strips "return " and tries the text lookup first, then falls back to the file-line key.
        /// With eventFileName "intro" and currentLine 12 the key is "intro-12". If neither table
        /// matches, the dictionary indexer throws KeyNotFoundException, and a null script throws on
        /// Replace.
        /// </summary>
        public bool RunCondition(string script, string eventFileName, int currentLine)
        {
            if (lineIndependentConditions.TryGetValue(script.Replace("return ", ""), out var method))
            {
                return method();
            }

            var methods = conditions[eventFileName + "-" + currentLine.ToString()];
            return methods();
        }

        /// <summary>
        /// Matches the script text exactly, without stripping "return ", then falls back to the
        /// file-line key. A miss in both tables throws KeyNotFoundException rather than being
        /// ignored.
        /// </summary>
        public void RunConvertedLuaScript(Sprite caller, string script, string eventFileName, int currentLine)
        {
            if (lineIndependentFunctions.TryGetValue(script, out var function))
            {
                function(caller);
            }
            else
            {
                var f = functions[eventFileName + "-" + currentLine.ToString()];
                f(caller);
            }
        }

        /// <summary>
        /// Same dispatch as the overload above, but the delegate gets null as its sprite, so any
        /// delegate reachable from here must not dereference its argument.
        /// </summary>
        public void RunConvertedLuaScript(string script, string eventFileName, int currentLine)
        {
            if (lineIndependentFunctions.TryGetValue(script, out var function))
            {
                function(null);
            }
            else
            {
                var f = functions[eventFileName + "-" + currentLine.ToString()];
                f(null);
            }
        }

        /// <summary>
        /// No-op whose signature matches Action&lt;Sprite&gt;, so it can stand as a table entry for
        /// a line that needs no work.
        /// </summary>
        private void Empty(Sprite sprite)
        {
        }

        /// <summary>
        /// Always-true condition matching Func&lt;bool&gt;, so it can fill a condition slot that
        /// must simply pass.
        /// </summary>
        private bool Empty()
        {
            return true;
        }

        /// <summary>
        /// Creates or overwrites the variable; a later set with another type replaces the stored
        /// type too.
        /// </summary>
        private void set(string name, object value)
        {
            vars[name] = value;
        }

        /// <summary>
        /// Throws KeyNotFoundException if the name was never set, and InvalidCastException if T
        /// differs from the boxed type; a stored int cannot be read as long, because unboxing needs
        /// the exact type.
        /// </summary>
        private T get<T>(string name)
        {
            return (T)vars[name];
        }

        /// <summary>
        /// Starts the track only when another ground track is current, so calling this every frame
        /// neither restarts nor stutters the music; the same volume is passed for both volume
        /// arguments.
        /// </summary>
        private void ensureMusicIsPlaying(string music, float volume)
        {
            if (AudioManager.CurrentMusicGround() != music)
            {
                AudioManager.PlayMusicGround(music, volume, volume, 0.5f, 0.5f, false, true);
            }
        }

        /// <summary>
        /// Every sound from scripts goes through the fixed "LuaSound" first argument.
        /// </summary>
        private void playSound(string sound)
        {
            AudioManager.PlaySound("LuaSound", sound);
        }

        /// <summary>
        /// Writes through the Flags indexer, so the value for this name is replaced rather than
        /// added to.
        /// </summary>
        private void setFlag(string name, int value)
        {
            level.Flags[name] = value;
        }

        /// <summary>
        /// Casts the stored sprite to TextureSprite; a missing name throws KeyNotFoundException and
        /// a sprite of another type throws InvalidCastException. Most helpers below resolve sprites
        /// through this.
        /// </summary>
        private TextureSprite spr(string name)
        {
            return (TextureSprite)level.storedSprites[name];
        }

        /// <summary>
        /// Same cast as spr, but reads the NPC list instead of stored sprites.
        /// </summary>
        private TextureSprite npcs(string name)
        {
            return (TextureSprite)level.npcList[name];
        }

        private bool hasNpc(string name)
        {
            return level.npcList.ContainsKey(name);
        }

        private SpriteList layer(string name)
        {
            return level.layerDictionary[name];
        }

        /// <summary>
        /// Resolves the stored sprite by name and defers to the Sprite overload, keeping the same
        /// default for talkFromRight.
        /// </summary>
        private void setRelativeCutscenePos(string spriteName, int offsetX, bool? talkFromRight = null)
        {
            setRelativeCutscenePos(level.storedSprites[spriteName], offsetX, talkFromRight);
        }

        /// <summary>
        /// Writes the talk offset and side into AlterableValues. When no side is given it follows
        /// the offset sign: offsetX 30 stores 1, while -30 or 0 stores 0.
        /// </summary>
        private void setRelativeCutscenePos(Sprite sprite, int offsetX, bool? talkFromRight = null)
        {
            sprite.AlterableValues["relativeTalkPos"] = offsetX;

            if (!talkFromRight.HasValue)
            { talkFromRight = offsetX > 0; }
            sprite.AlterableValues["talkFromRight"] = talkFromRight.Value ? 1 : 0;
        }

        /// <summary>
        /// roomIndex indexes the camera's room list directly, so it must be a valid index.
        /// </summary>
        private void setSight(int roomIndex, int x, int y)
        {
            Room room = level.cam.roomList[roomIndex];
            room.SetSight(x, y);
        }

        /// <summary>
        /// Sets IsFlipped on each named sprite in order; with no names it does nothing.
        /// </summary>
        private void flip(bool value, params string[] sprites)
        {
            foreach (var spriteName in sprites)
            {
                spr(spriteName).IsFlipped = value;
            }
        }
        private void activate(params string[] sprites)
        {
            foreach (var spriteName in sprites)
            {
                spr(spriteName).Active = true;
            }
        }
        private void deactivate(params string[] sprites)
        {
            foreach (var spriteName in sprites)
            {
                spr(spriteName).Active = false;
            }
        }

        /// <summary>
        /// Changes X only; Y and any gravity state stay as they were.
        /// </summary>
        private void moveX(string name, int x)
        {
            spr(name).X = x;
        }

        /// <summary>
        /// After moving, sets the sprite's Gravity MaxHeight to the new y, if it has one.
        /// grav(string) can return null, which is why it is checked here.
        /// </summary>
        private void moveTo(string name, int x, int y)
        {
            TextureSprite sprite = spr(name);
            sprite.SetPosition(x, y);
            Gravity gravity = grav(name);
            if (gravity != null)
            {
                gravity.MaxHeight = y;
            }
        }

        /// <summary>
        /// Stores the speech-arrow offset in the "sbOffsetAbove" value of the sprite.
        /// </summary>
        private void setArrowTopOffset(string spriteID, int offset)
        {
            spr(spriteID).AlterableValues["sbOffsetAbove"] = offset;
        }

        /// <summary>
        /// Moves the sprite down one pixel per pass until its Gravity reports ground, so a
        /// supporting surface must exist below it. MustGetAnimator is used because a Gravity
        /// animator is required here.
        /// </summary>
        private void moveGravitySpriteToBottom(string spriteId)
        {
            var sprite = level.storedSprites[spriteId];
            var grav = sprite.MustGetAnimator<Gravity>();
            while (!grav.CheckBottom(sprite))
            {
                sprite.Y++;
            }
        }

        /// <summary>
        /// Deactivates each named door through the level, in order.
        /// </summary>
        private void deactivateDoor(params string[] names)
        {
            foreach (var name in names)
            {
                level.DeactivateDoor(name);
            }
        }
        /// <summary>
        /// Reactivates each named door through the level, in order.
        /// </summary>
        private void activateDoor(params string[] names)
        {
            foreach (var name in names)
            {
                level.ActivateDoor(name);
            }
        }
        /// <summary>
        /// Marks each listed room inactive; activateRoom is the counterpart.
        /// </summary>
        private void deactivateRoom(params int[] roomIDs)
        {
            foreach (var roomID in roomIDs)
            {
                level.SetRoomActive(roomID, false);
            }
        }
        /// <summary>
        /// Marks each listed room active.
        /// </summary>
        private void activateRoom(params int[] roomIDs)
        {
            foreach (var roomID in roomIDs)
            {
                level.SetRoomActive(roomID, true);
            }
        }

        /// <summary>
        /// All backdrop names refer to the one given layer.
        /// </summary>
        private void showBackdrop(string layer, params string[] backdrops)
        {
            foreach (var backdrop in backdrops)
            {
                level.SetBackdropVisible(layer, backdrop, true);
            }
        }

        /// <summary>
        /// Hides each named backdrop in the one given layer.
        /// </summary>
        private void hideBackdrop(string layer, params string[] backdrops)
        {
            foreach (var backdrop in backdrops)
            {
                level.SetBackdropVisible(layer, backdrop, false);
            }
        }

        /// <summary>
        /// Returns early when "BattlePhase2" is already current, so it never restarts; otherwise
        /// starts it with 0 for both volume arguments.
        /// </summary>
        private void debugPlayMusic()
        {
            if (AudioManager.CurrentMusicGround() == "BattlePhase2")
            { return; }
            AudioManager.PlayMusicGround("BattlePhase2", 0, 0, 0.5f, 0.5f, false, true);
        }

        /// <summary>
        /// One horizontal step at speed 2 per call. Returns true only once hero X is strictly
        /// greater than x: with x 100, X 100 gives false and X 101 gives true.
        /// </summary>
        private bool heroMoveTo(float x)
        {
            Owlboy.ScreenManagement.MoveHelper.HorizontalMovement(level, 2, level.hero, level.heroMove);
            if (level.hero.X > x)
            { return true; }
            return false;
        }

        /// <summary>
        /// Moves the sprite one step, then tests arrival according to the sign of speed. With speed
        /// 3 and target 200 it is true once X reaches 200 or more; a speed of 0 uses the X &lt;=
        /// target test.
        /// </summary>
        private bool spriteMovedToX(string id, int target, int speed)
        {
            var sprite = spr(id);
            MoveHelper.HorizontalMovement(level, speed, sprite, null);
            if (speed > 0)
            {
                if (sprite.X >= target)
                { return true; }
            }
            else
            {
                if (sprite.X <= target)
                { return true; }
            }
            return false;
        }

        /// <summary>
        /// Forces the walking animation on each call and restores the previous animation only on
        /// the call that detects arrival; the arrival test works as in spriteMovedToX.
        /// </summary>
        private bool heroMovedToX(int target, int speed)
        {
            level.heroMove.PlayWalkingAnimation();
            MoveHelper.HorizontalMovement(level, speed, level.hero, level.heroMove);
            if (speed > 0)
            {
                if (level.hero.X >= target)
                {
                    level.heroMove.RestoreAnimation();
                    return true;
                }
            }
            else
            {
                if (level.hero.X <= target)
                {
                    level.heroMove.RestoreAnimation();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Door targets are kept as strings. A null x or y leaves the earlier "newX" or "newY" in
        /// place instead of clearing it.
        /// </summary>
        private void setNewDoorDestination(string doorName, string newTarget, int? x = null, int? y = null)
        {
            Sprite door = level.allDoors[doorName];
            door.AlterableStrings["mapFileName"] = newTarget;
            if (x.HasValue)
            {
                door.AlterableStrings["newX"] = x.Value.ToString();
            }
            if (y.HasValue)
            {
                door.AlterableStrings["newY"] = y.Value.ToString();
            }
        }
        /// <summary>
        /// Enables the GUI's map name text.
        /// </summary>
        private void activateMapText()
        {
            level.guiUpdater.mapNameText.active = true;
        }
        /// <summary>
        /// Disables the GUI's map name text.
        /// </summary>
        private void deactivateMapText()
        {
            level.guiUpdater.mapNameText.active = false;
        }
        /// <summary>
        /// Hides by setting Alpha to 0 only; Active is left as it was.
        /// </summary>
        private void hideSprite(string layer, params string[] sprites)
        {
            foreach(var spriteName in sprites)
            {
                spr(spriteName).Alpha = 0;
            }
        }
        /// <summary>
        /// Does nothing when the name is not stored, so it can be called for sprites that may
        /// already be gone.
        /// </summary>
        private void tryDestroy(string name)
        {
            if(level.storedSprites.ContainsKey(name))
            {
                level.storedSprites[name].destroy();
            }
        }
        /// <summary>
        /// Applies tryDestroy to each name, skipping missing ones without error.
        /// </summary>
        private void tryDestroyAll(params string[] names)
        {
            foreach(var name in names)
            {
                tryDestroy(name);
            }
        }

        /// <summary>
        /// Turns off the GUI render's appear flag.
        /// </summary>
        private void hideGui()
        {
            level.guiRender.appear = false;
        }

        /// <summary>
        /// Throws KeyNotFoundException for an unknown sprite name. The animator itself comes from
        /// GetAnimator, which setMolstromState treats as possibly null.
        /// </summary>
        private T spranim<T>(string name) where T : SpriteAnimator
        {
            return level.storedSprites[name].GetAnimator<T>();
        }

        /// <summary>
        /// Sets the event run when the sprite is checked, then loads that event into the level so
        /// it is ready when triggered.
        /// </summary>
        private void enableCheckEvent(string spriteid, string eventname)
        {
            var dict = spr(spriteid).AlterableStrings;
            dict["eventOnCheck"] = eventname;
            LevelCreator.LoadEvent(level, eventname);
        }
        /// <summary>
        /// Uses MustGetAnimator, unlike the string overload below, which uses GetAnimator and is
        /// null-checked by moveTo.
        /// </summary>
        private Gravity grav(Sprite sprite)
        {
            return sprite.MustGetAnimator<Gravity>();
        }
        /// <summary>
        /// Looks up the stored sprite by name and returns its Gravity animator through GetAnimator.
        /// </summary>
        private Gravity grav(string spriteName)
        {
            return level.storedSprites[spriteName].GetAnimator<Gravity>();
        }
        /// <summary>
        /// x2 and y2 are a width and height added to x and y, not a second corner. Edges are
        /// inclusive: the area x 10, x2 5 spans 10..15, and a rect with Left 15 still counts as
        /// overlapping.
        /// </summary>
        private bool isAtCoords(string sprid, int x, int y, int x2, int y2)
        {
            var sprite = spr(sprid);
            int left1 = x;
            int top1 = y;
            int right1 = x + x2;
            int bottom1 = y + y2;

            var collisionRect = sprite.collisionRect;

            int left2 = collisionRect.Left;
            int right2 = collisionRect.Right;
            int top2 = collisionRect.Top;
            int bottom2 = collisionRect.Bottom;

            // Check if there is no overlap
            if (left1 > right2 || left2 > right1 || top1 > bottom2 || top2 > bottom1)
            {
                return false; // No overlap
            }
            else
            {
                return true; // Overlap
            }
        }

        /// <summary>
        /// Converts a bool to 1 or 0, the same encoding setRelativeCutscenePos stores for
        /// talkFromRight.
        /// </summary>
        private int boolToNum(bool value)
        {
            return value ? 1 : 0;
        }

        /// <summary>
        /// Both Geddy helpers read animators from the one sprite stored as "Mechanic".
        /// </summary>
        private PickUpGeddy getGeddyGunner()
        {
            return spranim<PickUpGeddy>("Mechanic");
        }

        private MechanicMovement getGeddyMove()
        {
            return spranim<MechanicMovement>("Mechanic");
        }

        /// <summary>
        /// Passes the grid range and the shift string straight to the level's collision object.
        /// </summary>
        private void addColShiftSprites(int mingridx, int mingridy, int maxgridx, int maxgridy, string shift)
        {
            level.col.AddColsAndMoveStuff(mingridx, mingridy, maxgridx, maxgridy, shift);
        }

        /// <summary>
        /// Adds collision across the given grid range.
        /// </summary>
        private void addCols(int mingridx, int mingridy, int maxgridx, int maxgridy)
        {
            level.col.AddCollisionArea(mingridx, mingridy, maxgridx, maxgridy);
        }
        /// <summary>
        /// Removes collision across the given grid range through the level rather than the
        /// collision object.
        /// </summary>
        private void removeCols(int mingridx, int mingridy, int maxgridx, int maxgridy)
        {
            level.RemoveCollision(mingridx, mingridy, maxgridx, maxgridy);
        }

        /// <summary>
        /// Sets the Mechanic animator's active flag, and in either case clears activeGunnerName if
        /// it currently names "Mechanic".
        /// </summary>
        private void setGunnerActiveGeddy(bool active)
        {
            var geddy = spranim<MechanicMovement>("Mechanic");
            geddy.active = active;
            if (level.activeGunnerName == "Mechanic")
            {
                level.activeGunnerName = null;
            }
        }

        /// <summary>
        /// With no id the level's current gunner is sent away; with an id that is not in the NPC
        /// list nothing happens.
        /// </summary>
        private void teleportGunnerAway(string id = null)
        {
            Sprite sprGunner = null;
            var doNothing = false;
            if (id != null)
            {
                if (level.npcList.ContainsKey(id))
                {
                    sprGunner = level.npcList[id];
                }
                else
                {
                    doNothing = true;
                }
            }
            else
            {
                sprGunner = level.sprGunner;
            }

            if (!doNothing)
            {
                level.callGunners.TeleportAway(sprGunner);
            }
        }

        /// <summary>
        /// Unlike isAtCoords this takes two corners, not a size, and tests inclusive overlap with
        /// the sprite's collision rectangle.
        /// </summary>
        private bool isSpriteInArea(string spriteid, int minx, int miny, int maxx, int maxy)
        {
            var sprite = level.storedSprites[spriteid];
            var collisionRect = sprite.collisionRect;
            return collisionRect.Left <= maxx &&
                   minx <= collisionRect.Right &&
                   collisionRect.Top <= maxy &&
                   miny <= collisionRect.Bottom;
        }

        /// <summary>
        /// Matches Action&lt;Sprite&gt; so it can sit in a function table. Raises max health by 30,
        /// then sets current health to the new max plus addedMaxHealth: max 100 with 20 added gives
        /// max 130 and health 150.
        /// </summary>
        private void AddHealthAtBuccanarys(Sprite sprite)
        {
            int addedHealth;
            addedHealth = level.CurrentPlayerInfo.addedMaxHealth;
            level.CurrentPlayerInfo.MaxHealth = level.CurrentPlayerInfo.MaxHealth + 30;
            level.CurrentPlayerInfo.heroHealth = level.CurrentPlayerInfo.MaxHealth + addedHealth;
        }

        /// <summary>
        /// Returns the MolstromInAdvent animator of the "Molstrom" sprite for the relic-room
        /// helpers below.
        /// </summary>
        private MolstromInAdvent getMolstromRelicRoom()
        {
            return spranim<MolstromInAdvent>("Molstrom");
        }
        /// <summary>
        /// Walks to x with WalkTo's second argument true.
        /// </summary>
        private void molstromWalkToRelicRoom(int x)
        {
            getMolstromRelicRoom().WalkTo(x, true);
        }
        /// <summary>
        /// Target is fixed at 0 here; molstromTakeSteps lets callers choose it.
        /// </summary>
        private void molstromTakeStepsRelicRoom(int stepCount)
        {
            getMolstromRelicRoom().TakeSlowSteps(stepCount, 0);
        }

        /// <summary>
        /// Returns the Guardian1 animator of the "Guardian1" sprite.
        /// </summary>
        private Guardian1 getGuardian1()
        {
            return spranim<Guardian1>("Guardian1");
        }
        /// <summary>
        /// Returns the statue animator of the "Guardian1Statue" sprite.
        /// </summary>
        private Guardian1Statue getGuardianStatue()
        {
            return spranim<Guardian1Statue>("Guardian1Statue");
        }
        /// <summary>
        /// Returns the OwlboyFight animator of the "Owlboy" sprite; every Owlboy helper below goes
        /// through it.
        /// </summary>
        private OwlboyFight getOwlboy()
        {
            return spranim<OwlboyFight>("Owlboy");
        }

        private TextureSprite sprMolstrom()
        {
            return spr("Molstrom");
        }

        /// <summary>
        /// The "Molstrom" sprite may carry any of these animator types, so each is asked for and
        /// the null-conditional calls skip the ones that are absent.
        /// </summary>
        private void setMolstromState(string state)
        {
            MolstromInCabin cabinMolstromAnim = cabinMolstrom();
            cabinMolstromAnim?.SetState(state);

            MolstromInAdvent2 advAnim = getMolstromAdvent();
            advAnim?.SetState(state);

            MolstromInAdvent anim = getMolstrom();
            anim?.SetState(state);

            MolstromInAdvent relicAnim = getMolstromRelicRoom();
            relicAnim?.SetState(state);
        }
        private MolstromInAdvent getMolstrom()
        {
            return spranim<MolstromInAdvent>("Molstrom");
        }
        private MolstromInAdvent2 getMolstromAdvent()
        {
            return spranim<MolstromInAdvent2>("Molstrom");
        }
        private MolstromInCabin cabinMolstrom()
        {
            return spranim<MolstromInCabin>("Molstrom");
        }
        private TextureSpriteAnimator cabinmanim()
        {
            return cabinMolstrom().self.Animator;
        }
        /// <summary>
        /// Prefers the MolstromInAdvent2 state and falls back to MolstromInAdvent; if neither
        /// animator is present the fallback throws NullReferenceException.
        /// </summary>
        private string getMolstromState()
        {
            var shouldUpdateMolstromAnim = getMolstromAdvent();
            if (shouldUpdateMolstromAnim != null)
            {
                return shouldUpdateMolstromAnim.GetState();
            }
            return getMolstrom().GetState();
        }

        /// <summary>
        /// This and the helpers below, except molstromWalkToRelicRoom and
        /// molstromTakeStepsRelicRoom, drive the MolstromInAdvent2 animator, which must be present.
        /// </summary>
        private void molstromCrunchOtus()
        {
            getMolstromAdvent().Crunch();
        }

        /// <summary>
        /// Forwards the jump force and horizontal speed unchanged.
        /// </summary>
        private void molstromJumpTo(float jumpForce, float hSpeed)
        {
            getMolstromAdvent().JumpTo(jumpForce, hSpeed);
        }

        /// <summary>
        /// The knocked-back sprite is named by id and handled inside the animator.
        /// </summary>
        private void molstromKnockback(string spriteid, float force, float angle)
        {
            getMolstromAdvent().KnockbackSprite(spriteid, force, angle);
        }

        private void molstromShowRelic()
        {
            getMolstromAdvent().ShowRelic = true;
        }
        private void molstromFadeWreath()
        {
            getMolstromAdvent().FadeWreath();
        }
        /// <summary>
        /// Walks with the second argument true; molstromWalkToSlowly passes false.
        /// </summary>
        private void molstromWalkTo(int x)
        {
            getMolstromAdvent().WalkTo(x, true);
        }
        /// <summary>
        /// Target defaults to 0, as the relic-room version always uses.
        /// </summary>
        private void molstromTakeSteps(int stepCount, int target = 0)
        {
            getMolstromAdvent().TakeSlowSteps(stepCount, target);
        }

        /// <summary>
        /// Calls Rise on the CutscenePirate animator of the named sprite.
        /// </summary>
        private void minionRise(string name)
        {
            spranim<CutscenePirate>(name).Rise();
        }
        /// <summary>
        /// True once the Knockbacked animator has turned itself inactive, meaning the knockback has
        /// ended.
        /// </summary>
        private bool hitGroundAfterKnockback(string spriteID)
        {
            var knockback = spranim<Knockbacked>(spriteID);
            return !knockback.active;
        }
        /// <summary>
        /// Same walk as molstromWalkTo but with the second argument false.
        /// </summary>
        private void molstromWalkToSlowly(int x)
        {
            getMolstromAdvent().WalkTo(x, false);
        }
        /// <summary>
        /// Lets a condition wait until the wreath fade started by molstromFadeWreath is done.
        /// </summary>
        private bool molstromWreathIsFaded()
        {
            return getMolstromAdvent().IsWreathFaded();
        }
        /// <summary>
        /// Returns the CityLeader animator of the named sprite.
        /// </summary>
        private CityLeader getLeader(string sprid)
        {
            return spranim<CityLeader>(sprid);
        }
        /// <summary>
        /// Returns the animator of the sprite stored as "Attack manager".
        /// </summary>
        private AdventAttackManager getFiringManager()
        {
            return spranim<AdventAttackManager>("Attack manager");
        }

        private BrokenTowerLeft getLeftTower()
        {
            return spranim<BrokenTowerLeft>("leftTower");
        }

        private BrokenTowerCenter getCenterTower()
        {
            return spranim<BrokenTowerCenter>("centerTower");
        }

        /// <summary>
        /// Calls Snap on the animator of the "flags" sprite.
        /// </summary>
        private void breakFlags()
        {
            spranim<AdventFlags>("flags").Snap();
        }

        /// <summary>
        /// Speed defaults to 0.02f when omitted; jumpOnSpriteLayer uses the same default.
        /// </summary>
        private void jumpTo(int x, int y, float? speed = null)
        {
            float speedValue = speed ?? 0.02f;
            spranim<FirstPrisoner>("FirstPrisoner").JumpTo(x, y, speedValue);
        }
        /// <summary>
        /// Same as jumpTo, but uses the sprite-layer jump of the same animator.
        /// </summary>
        private void jumpOnSpriteLayer(int x, int y, float? speed = null)
        {
            float speedValue = speed ?? 0.02f;
            spranim<FirstPrisoner>("FirstPrisoner").JumpToOnSpriteLayer(x, y, speedValue);
        }
        /// <summary>
        /// Calls Stretch on the FirstPrisoner animator.
        /// </summary>
        private void bonanzaStretch()
        {
            spranim<FirstPrisoner>("FirstPrisoner").Stretch();
        }
        /// <summary>
        /// Opens the HiddenDoor animator of the named sprite; closeHiddenDoor undoes it.
        /// </summary>
        private void openHiddenDoor(string name)
        {
            spranim<HiddenDoor>(name).Open();
        }
        private void closeHiddenDoor(string name)
        {
            spranim<HiddenDoor>(name).Close();
        }
        /// <summary>
        /// Sets the Locked flag of the SecondPrisoner animator.
        /// </summary>
        private void setAnneLocked(bool locked)
        {
            spranim<SecondPrisoner>("SecondPrisoner").Locked = locked;
        }

        /// <summary>
        /// Enables off-screen updating first, so the chopper keeps moving while out of view, then
        /// shows it.
        /// </summary>
        private void startCutsceneChopper(string name)
        {
            TextureSprite chopper = spr(name);
            chopper.UpdateOffscreen = true;
            showChopper(name);
        }
        /// <summary>
        /// Activates the cruising animator and sets full alpha together, so the chopper moves only
        /// while visible.
        /// </summary>
        private void showChopper(string name)
        {
            TextureSprite chopper = spr(name);
            chopper.GetAnimator<CruisingChopper>().active = true;
            chopper.Alpha = 1f;
        }
        /// <summary>
        /// Only makes the battle chopper visible; its fight animator stays off until
        /// activateBattleChopper.
        /// </summary>
        private void showBattleChopper(string id)
        {
            var sprite = spr(id);
            sprite.Alpha = 1;
        }
        /// <summary>
        /// Turns on the FightChopper animator without touching alpha.
        /// </summary>
        private void activateBattleChopper(string id)
        {
            var chopper = spr(id);
            chopper.GetAnimator<FightChopper>().active = true;
        }

        /// <summary>
        /// Plays the landing effect on each call that sees CompletedJump true, so a condition
        /// polled after landing repeats the effect until it moves on.
        /// </summary>
        private bool bonanzaJumpSlammed()
        {
            bool completedJump = spranim<FirstPrisoner>("FirstPrisoner").CompletedJump;
            if (completedJump)
            {
                spranim<FirstPrisoner>("FirstPrisoner").LandEffect();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same check as bonanzaJumpSlammed without the landing effect.
        /// </summary>
        private bool bonanzaJumpOver()
        {
            return spranim<FirstPrisoner>("FirstPrisoner").CompletedJump;
        }

        private SplodePiece getSplodePiece(string sprid)
        {
            return spranim<SplodePiece>(sprid);
        }
        /// <summary>
        /// Returns the animator of the "SplosionManager" sprite; the helpers below forward straight
        /// to it.
        /// </summary>
        private SplosionManager getSplosionManager()
        {
            return spranim<SplosionManager>("SplosionManager");
        }
        private void showSheen()
        {
            getSplosionManager().ShowSheen();
        }
        private void setPiecesSpeed(float spd)
        {
            getSplosionManager().SetSpeed(spd);
        }
        private void flash()
        {
            getSplosionManager().Flash();
        }
        private void showCone()
        {
            getSplosionManager().ShowCone();
        }
        /// <summary>
        /// The three values are passed unchanged to ShowBushes.
        /// </summary>
        private void showBushes(float a, float b, float c)
        {
            getSplosionManager().ShowBushes(a, b, c);
        }

        /// <summary>
        /// Returns the CutsceneOtes animator of the "otes" sprite.
        /// </summary>
        private CutsceneOtes getOtes()
        {
            return spranim<CutsceneOtes>("otes");
        }

        private void otesNormalAnim()
        {
            getOtes().NormalAnim();
        }

        private void otesBrightAnim()
        {
            getOtes().BrightenUp();
        }

        /// <summary>
        /// Sets a target fade on the wake-sequence animator; fadeSlowlyTo is its slower variant.
        /// </summary>
        private void setFade(int fade)
        {
            HeroWakeSequence sleepyHead = spranim<HeroWakeSequence>("HeroWakeSequence");
            sleepyHead.SetTargetFade(fade);
        }
        private void fadeSlowlyTo(int fade)
        {
            HeroWakeSequence sleepyHead = spranim<HeroWakeSequence>("HeroWakeSequence");
            sleepyHead.FadeToSlowly(fade);
        }

        /// <summary>
        /// Hides the layer by clearing Active; throws KeyNotFoundException for an unknown layer
        /// name.
        /// </summary>
        private void hideLayer(string layername)
        {
            layer(layername).Active = false;
        }
        private void showLayer(string layername)
        {
            layer(layername).Active = true;
        }
        /// <summary>
        /// Reads the main frame's current screen fade.
        /// </summary>
        private int fade()
        {
            return level.MainGameFrame.ScreenFade;
        }

        /// <summary>
        /// Hides twelve named layers; showOwlCityLayers restores the same list, so the two must
        /// stay identical.
        /// </summary>
        private void hideOwlCityLayers()
        {
            hideLayer("OwlCity03Back");
            hideLayer("OwlCity001");
            hideLayer("OwlCity01");
            hideLayer("OwlCity03");
            hideLayer("OwlCity04");
            hideLayer("OwlCity06");
            hideLayer("OwlCity07");
            hideLayer("OwlCity08");
            hideLayer("OwlCity09");
            hideLayer("ShineLayer");
            hideLayer("BabyLayer");
            hideLayer("WiseGuyLayer");
        }
        /// <summary>
        /// Shows the same twelve layers that hideOwlCityLayers hides.
        /// </summary>
        private void showOwlCityLayers()
        {
            showLayer("OwlCity03Back");
            showLayer("OwlCity001");
            showLayer("OwlCity01");
            showLayer("OwlCity03");
            showLayer("OwlCity04");
            showLayer("OwlCity06");
            showLayer("OwlCity07");
            showLayer("OwlCity08");
            showLayer("OwlCity09");
            showLayer("ShineLayer");
            showLayer("BabyLayer");
            showLayer("WiseGuyLayer");
        }

        /// <summary>
        /// Speed and angle are handed to the SimpleParticle animator of the named sprite.
        /// </summary>
        private void setVelocity(string sprid, float speed, float angle)
        {
            SimpleParticle particle = spranim<SimpleParticle>(sprid);
            particle.SetVelocity(speed, angle);
        }

        /// <summary>
        /// Sets DisableFadeOut on the lava effect manager, which keeps it from fading out.
        /// </summary>
        private void fadeInMiniboss()
        {
            FadingLavaAreaEffectManager lavaManager = spranim<FadingLavaAreaEffectManager>("LavaAreaEffectManager");
            lavaManager.DisableFadeOut = true;
        }
        /// <summary>
        /// Puts FlyTarget 150 pixels from the boss on the hero's side: boss X 500 with hero X 300
        /// gives 350. When the hero is not left of the boss, including equal X, it gives boss X +
        /// 150.
        /// </summary>
        private void positionFlightTarget()
        {
            TextureSprite flightTarget = spr("FlyTarget");
            TextureSprite boss = spr("Miniboss");
            if (level.hero.X < boss.X)
            {
                flightTarget.X = boss.X - 150;
            }
            else
            {
                flightTarget.X = boss.X + 150;
            }
        }

        /// <summary>
        /// Reports whether the named screw hole is screwed in.
        /// </summary>
        private bool isScrewedIn(string name)
        {
            var hole = spranim<ScrewHoleTech>(name);
            return hole.IsScrewedIn();
        }

        /// <summary>
        /// Only the "Elevator02" sprite is controlled; the state string goes straight to its
        /// animator.
        /// </summary>
        private void setCollapsingState(string state)
        {
            var collapser = spranim<CollapsingElevator>("Elevator02");
            collapser.SetState(state);
        }

        /// <summary>
        /// True once the elevator animator has set itself inactive, which is taken as having
        /// reached the bottom.
        /// </summary>
        private bool collapsedToBottom()
        {
            var collapser = spranim<CollapsingElevator>("Elevator02");
            return !collapser.active;
        }

        private void activateSpewer(string id)
        {
            var spewer = spranim<PoisonSpewer>(id);
            spewer.Activate();
        }
        private void deactivateSpewer(string id)
        {
            var spewer = spranim<PoisonSpewer>(id);
            spewer.Deactivate();
        }
        /// <summary>
        /// Opens the SecurityDoor animator of the named sprite; addOpenFactor and
        /// subtractOpenFactor change it in steps.
        /// </summary>
        private void openSecurityDoor(string doorid)
        {
            var securityDoor = spranim<SecurityDoor>(doorid);
            securityDoor.Open();
        }
        private void closeSecurityDoor(string doorid)
        {
            var securityDoor = spranim<SecurityDoor>(doorid);
            securityDoor.Close();
        }
        /// <summary>
        /// Starts the poison sequence of the "AlarmManager" sprite.
        /// </summary>
        private void startPoison()
        {
            var poisonAlarmManager = spranim<PoisoningAlarmManager>("AlarmManager");
            poisonAlarmManager.StartPoison();
        }
        private void addOpenFactor(string doorid, float factor)
        {
            var securityDoor = spranim<SecurityDoor>(doorid);
            securityDoor.AddOpenFactor(factor);
        }
        private void subtractOpenFactor(string doorid, float factor)
        {
            var securityDoor = spranim<SecurityDoor>(doorid);
            securityDoor.SubtractOpenFactor(factor);
        }

        /// <summary>
        /// Returns the FightRoomPirate animator of the named sprite.
        /// </summary>
        private FightRoomPirate getcutscenepirate(string id)
        {
            return spranim<FightRoomPirate>(id);
        }
        private void setPirateCutsceneState(string id, string state)
        {
            getcutscenepirate(id).SetCutsceneState(state);
        }
        /// <summary>
        /// Reload and shoot are shorthand for the fixed state strings passed to SetCutsceneState.
        /// </summary>
        private void cutscenePirateReload(string id)
        {
            setPirateCutsceneState(id, "ReloadForCutscene");
        }
        private void cutscenePirateShoot(string id)
        {
            setPirateCutsceneState(id, "ShootingForCutscene");
        }
        /// <summary>
        /// Calls StopFightDuration on the named pirate.
        /// </summary>
        private void stopFightDuration(string id)
        {
            getcutscenepirate(id).StopFightDuration();
        }
        /// <summary>
        /// Destroys the sprite only if it exists and its X is strictly greater than x; X equal to x
        /// leaves it alone.
        /// </summary>
        private void tryDestroyIfRightOfX(string spriteid, int x)
        {
            if (level.storedSprites.ContainsKey(spriteid))
            {
                var sprite = spr(spriteid);
                if (sprite.X > x)
                {
                    sprite.destroy();
                }
            }
        }

        /// <summary>
        /// Returns the AutoShootingCutscenePirate animator of the named sprite.
        /// </summary>
        private AutoShootingCutscenePirate getPirate(string sprid)
        {
            return spranim<AutoShootingCutscenePirate>(sprid);
        }
        private void setPirateRunning(string sprid)
        {
            getPirate(sprid).RunningInCutscene = true;
        }
        /// <summary>
        /// Writes isReady into FireAtWill, so the same call can both allow and stop shooting.
        /// </summary>
        private void readyToShoot(string sprid, bool isReady)
        {
            getPirate(sprid).FireAtWill = isReady;
        }

        /// <summary>
        /// Returns the FallingGuy animator of the named sprite.
        /// </summary>
        private FallingGuy faller(string sprid)
        {
            return spranim<FallingGuy>(sprid);
        }

        private void setOwlboyState(string str)
        {
            getOwlboy().SetMove(str);
        }
        /// <summary>
        /// Returns the current move name; setOwlboyState sets it.
        /// </summary>
        private string getOwlboyState()
        {
            return getOwlboy().GetMove();
        }
        private void showRelic()
        {
            getOwlboy().ShowRelic();
        }
        private void splitRelics()
        {
            getOwlboy().SplitRelics();
        }
        private void spinRelics()
        {
            getOwlboy().SpinRelics();
        }
        private void startFight()
        {
            getOwlboy().Activate();
        }
        /// <summary>
        /// Moves the fight boss through its animator, not by setting sprite coordinates.
        /// </summary>
        private void teleportTo(int x, int y)
        {
            getOwlboy().TeleportTo(x, y);
        }
        /// <summary>
        /// Shifts the boss 11 pixels right when unflipped and 11 left when flipped, so its position
        /// matches the turn animation.
        /// </summary>
        private void compensateForTurnAnim()
        {
            TextureSprite boss = spr("Owlboy");
            int offset = 0;
            if (!boss.IsFlipped)
            {
                offset = 11;
            }
            else
            {
                offset = -11;
            }
            boss.X += offset;
        }

        /// <summary>
        /// Sets HideBackdrops on the three foreground layers; showForegroundLayers clears the same
        /// three.
        /// </summary>
        private void hideForegroundLayers()
        {
            layer("aboveLayer").HideBackdrops = true;
            layer("abovePara1").HideBackdrops = true;
            layer("walls").HideBackdrops = true;
        }
        private void showForegroundLayers()
        {
            layer("aboveLayer").HideBackdrops = false;
            layer("abovePara1").HideBackdrops = false;
            layer("walls").HideBackdrops = false;
        }
        /// <summary>
        /// Deactivates the eight named machine layers.
        /// </summary>
        private void hideHexMachineLayers()
        {
            layer("Lights").Active = false;
            layer("machine04").Active = false;
            layer("machine05").Active = false;
            layer("machine06").Active = false;
            layer("machine06over").Active = false;
            layer("machine08").Active = false;
            layer("machine12").Active = false;
            layer("machine14").Active = false;
        }

        /// <summary>
        /// Deactivates rooms 4, 5 and 6, then adds the tiles held by "CollisionAdder";
        /// breakRightWall later removes collision through the same adder.
        /// </summary>
        private void closeOffRoom()
        {
            deactivateRoom(4);
            deactivateRoom(5);
            deactivateRoom(6);
            GameMovements.Movements.CollisionTileAdder col = spranim<GameMovements.Movements.CollisionTileAdder>("CollisionAdder");
            col.AddCollisions();
        }
        /// <summary>
        /// Spawns the gunner 20 pixels from the hero toward the boss, 20 pixels higher, facing by
        /// side. Hero X 400 and boss X 300 give offset -20, flipped true and position (380, hero Y
        /// - 20).
        /// </summary>
        private void teleportInGunnerForCutscene(string gunnerName)
        {
            TextureSprite boss = spr("Owlboy");
            bool heroIsRightOfOtus = level.hero.X > boss.X;
            int offset = 0;
            if (heroIsRightOfOtus)
            {
                offset = -20;
            }
            else
            {
                offset = 20;
            }
            spr(gunnerName).IsFlipped = heroIsRightOfOtus;
            teleportGunnersTo(level.hero.X + offset, level.hero.Y - 20, gunnerName);
        }
        /// <summary>
        /// Hands the position and gunner id to the level's gunner caller.
        /// </summary>
        private void teleportGunnersTo(int x, int y, string id)
        {
            level.callGunners.TeleportToPosition(id, x, y);
        }

        /// <summary>
        /// Returns 40 pixels left of whichever of hero and boss is further left: hero 200 and boss
        /// 300 give 160, hero 400 gives 260.
        /// </summary>
        private int geddyWalkTarget()
        {
            TextureSprite boss = spr("Owlboy");
            if (level.hero.X < boss.X)
            {
                return level.hero.X - 40;
            }
            return boss.X - 40;
        }

        /// <summary>
        /// Removes two fixed grid ranges; addColsByMolstrom adds the same two back, so the numbers
        /// in both must match.
        /// </summary>
        private void removeColsByMolstrom()
        {
            int minx = 220;
            int miny = 9;
            int maxx = 200;
            int maxy = 18;
            int minx2 = 213;
            int miny2 = 18;
            int maxx2 = 220;
            int maxy2 = 18;
            removeCols(minx, miny, maxx, maxy);
            removeCols(minx2, miny2, maxx2, maxy2);
        }
        /// <summary>
        /// Adds back the same two grid ranges that removeColsByMolstrom removes.
        /// </summary>
        private void addColsByMolstrom()
        {
            int minx = 220;
            int miny = 9;
            int maxx = 200;
            int maxy = 18;
            int minx2 = 213;
            int miny2 = 18;
            int maxx2 = 220;
            int maxy2 = 18;
            addCols(minx, miny, maxx, maxy);
            addCols(minx2, miny2, maxx2, maxy2);
        }

        /// <summary>
        /// Decrements "pauseTime" on each call and passes once it falls below zero: from 2 the
        /// calls return false, false, then true. "pauseTime" must be set as an int first, or get
        /// throws.
        /// </summary>
        private bool countdownOtusHealth()
        {
            set("pauseTime", get<int>("pauseTime") - 1);
            if (get<int>("pauseTime") < 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Optional debris comes first, then the adder's collisions are removed and the backdrops
        /// swap from intact to broken. The totem then appears, the camera shakes, room 7 opens, the
        /// grid column at 264 from rows 10 to 29 is cleared and debris sprites start updating
        /// off-screen.
        /// </summary>
        private void breakRightWall(bool shouldCreateDebris = false)
        {
            if(shouldCreateDebris)
            {
                spranim<OBLibCollapseRight>("RightWallCollapse").Explode();
            }
            spranim<GameMovements.Movements.CollisionTileAdder>("CollisionAdder").RemoveCollisions();
            level.SetBackdropVisible("parallaxWalls", "brokenrightwall", true);
            level.SetBackdropVisible("parallaxWalls", "rightwall-notcrashed", false);
            level.SetBackdropVisible("parallaxBackground", "crash-5", false);
            level.SetBackdropVisible("abovePara1", "front-1", false);
            level.SetBackdropVisible("abovePara1", "front-2", false);
            level.SetBackdropVisible("aboveLayer", "weirdRock", true);
            level.SetBackdropVisible("parallaxWalls", "brokenFloor-1", true);
            level.SetBackdropVisible("floorPara1", "brokenFloor-2", true);
            level.SetBackdropVisible("floorPara2", "brokenFloor-3", true);
            level.SetBackdropVisible("floorPara3", "brokenFloor-4", true);
            RelicTotem totem = spranim<RelicTotem>("RelicTotem");
            totem.Show();
            level.cam.SetWildShake(10, 0.2f, 3);
            activateRoom(7);
            removeCols(264, 10, 264, 29);

            activateDebris();
            placeLedge();
        }

        private void placeLedge()
        {
        }

        /// <summary>
        /// Lets the seven debris sprites update while off-screen; each must be stored, or spr
        /// throws.
        /// </summary>
        private void activateDebris()
        {
            spr("debris-1").UpdateOffscreen = true;
            spr("debris-2").UpdateOffscreen = true;
            spr("debris-3").UpdateOffscreen = true;
            spr("foregrounddebris-1").UpdateOffscreen = true;
            spr("foregrounddebris-2").UpdateOffscreen = true;
            spr("foregrounddebris-3").UpdateOffscreen = true;
            spr("foregrounddebris-4").UpdateOffscreen = true;
        }
    }
}
