/*
 * Gives per-level scripted managers a set of small helpers. Each helper looks up a sprite,
 * backdrop, door, room or flag on the shared level by string key or index and changes one
 * property. Subclasses call these from their load and update code. Name lookups come in two kinds.
 * Activate, Deactivate, TryDestroy and DestroySprite first check storedSprites.ContainsKey and do
 * nothing for an unknown name. DestroySprites, GetSprite, GetAnimator, Grav, MoveTo and the
 * cutscene and arrow setters index directly, so their names must exist.
 */
using Owlboy.GameMovements.NPCMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using System;

namespace Owlboy.GameMovements.Movements
{
    public class LevelManager : SpriteAnimator
    {
        public LevelManager(Level level, TextureSprite self) : base(level, self)
        {
        }

        /// <summary>
        /// Unlike TryDestroy, this indexes storedSprites with no ContainsKey check, so every name
        /// passed must be present.
        /// </summary>
        protected void DestroySprites(params string[] spriteNames)
        {
            var sprites = level.storedSprites;

            foreach (var spriteName in spriteNames)
                sprites[spriteName].destroy();
        }

        /// <summary>
        /// Builds the key as layer + "-" + backdropId and uses the result as an index into that
        /// layer's tiles. For example, ("walls", "bencher1") looks up "walls-bencher1" in
        /// storedBackdrops. Any exception during the lookup is caught and ignored, so hiding an
        /// absent backdrop does nothing.
        /// </summary>
        protected void HideBackdrop(string layer, string backdropId)
        {
            try
            {
                level.layerDictionary[layer].tiles[level.storedBackdrops[layer + "-" + backdropId]].visible = false;
            }
            catch (Exception) {}
        }

        /// <summary>
        /// Uses the same key scheme as HideBackdrop but has no catch, so a failed lookup reaches
        /// the caller.
        /// </summary>
        protected void ShowBackdrop(string layer, string backdropId)
        {
            level.layerDictionary[layer].tiles[level.storedBackdrops[layer + "-" + backdropId]].visible = true;
        }

        protected void Activate(string spriteName)
        {
            if (level.storedSprites.ContainsKey(spriteName))
                level.storedSprites[spriteName].Active = true;
        }

        protected void Deactivate(string spriteName)
        {
            if (level.storedSprites.ContainsKey(spriteName))
                level.storedSprites[spriteName].Active = false;
        }

        protected void TryDestroy(string spriteName)
        {
            if (level.storedSprites.ContainsKey(spriteName))
                level.storedSprites[spriteName].destroy();
        }

        protected void TryDestroy(params string[] spriteNames)
        {
            foreach (string name in spriteNames)
                TryDestroy(name);
        }

        /// <summary>
        /// Stores the door's target map and, only when given, the new coordinates as strings. A
        /// null x or y leaves the stored value as it was.
        /// </summary>
        protected void SetNewDoorDestination(string doorName, string newTarget, int? x = null, int? y = null)
        {
            Sprite door = level.allDoors[doorName];
            door.AlterableStrings["mapFileName"] = newTarget;
            if (x.HasValue)
                door.AlterableStrings["newX"] = x.Value.ToString();
            if (y.HasValue)
                door.AlterableStrings["newY"] = y.Value.ToString();
        }

        protected void DeactivateDoor(string id)
        {
            level.DeactivateDoor(id);
        }

        /// <summary>
        /// The plain room toggles write the camera's roomList entry directly, while the
        /// Lua-suffixed versions go through level.SetRoomActive.
        /// </summary>
        protected void DeactivateRoom(int room)
        {
            level.cam.roomList[room].active = false;
        }

        protected void DeactivateRoomLua(int room)
        {
            level.SetRoomActive(room, false);
        }

        protected void ActivateRoomLua(int room)
        {
            level.SetRoomActive(room, true);
        }

        protected void ActivateRoom(int room)
        {
            level.cam.roomList[room].active = true;
        }

        protected void DestroySprite(string npcName)
        {
            if (level.storedSprites.ContainsKey(npcName))
                level.storedSprites[npcName].destroy();
        }

        protected TextureSprite GetSprite(string spriteName)
        {
            return (TextureSprite)level.storedSprites[spriteName];
        }

        protected Gravity Grav(string spriteName)
        {
            return GetAnimator<Gravity>(spriteName);
        }

        /// <summary>
        /// Moves the sprite down one unit per pass until its Gravity animator's CheckBottom reports
        /// contact. It uses MustGetAnimator, so the sprite must have a Gravity animator.
        /// </summary>
        protected void MoveGravitySpriteToBottom(string spriteId)
        {
            var sprite = level.storedSprites[spriteId];
            var gravity = sprite.MustGetAnimator<Gravity>();
            while (!gravity.CheckBottom(sprite)) sprite.Y++;
        }

        protected T GetAnimator<T>(string spriteName) where T : SpriteAnimator
        {
            return level.storedSprites[spriteName].MustGetAnimator<T>();
        }

        protected void ActivateMapText()
        {
            level.guiUpdater.mapNameText.active = true;
        }

        protected void DeactivateMapText()
        {
            level.guiUpdater.mapNameText.active = false;
        }

        protected bool HasFlag(string flagName)
        {
            return level.Flags.ContainsKey(flagName);
        }

        /// <summary>
        /// Reads the flag directly; use HasFlag first when the flag may be absent.
        /// </summary>
        protected int Flag(string flagName)
        {
            return level.Flags[flagName];
        }

        /// <summary>
        /// Also sets Gravity.MaxHeight to the new y, but only when the sprite has a Gravity
        /// animator, since GetAnimator's result is null-checked here.
        /// </summary>
        protected void MoveTo(string spriteName, int x, int y)
        {
            var sprite = GetSprite(spriteName);
            sprite.SetPosition(x, y);
            var grav = sprite.GetAnimator<Gravity>();
            if (grav != null)
                grav.MaxHeight = y;
        }

        protected void SetRelativeCutscenePos(string spriteName, int offsetX, bool? talkFromRight = null)
        {
            SetRelativeCutscenePos(GetSprite(spriteName), offsetX, talkFromRight);
        }

        /// <summary>
        /// When talkFromRight is omitted it follows the offset's sign: 60 stores 1, while -60 or 0
        /// stores 0.
        /// </summary>
        protected void SetRelativeCutscenePos(Sprite sprite, int offsetX, bool? talkFromRight = null)
        {
            sprite.AlterableValues["relativeTalkPos"] = offsetX;
            if (!talkFromRight.HasValue)
                talkFromRight = offsetX > 0;
            sprite.AlterableValues["talkFromRight"] = talkFromRight.Value ? 1 : 0;
        }

        protected void SetArrowTopOffset(string spriteID, int offset)
        {
            GetSprite(spriteID).AlterableValues["sbOffsetAbove"] = offset;
        }

        protected void SetArrowBottomOffset(string spriteID, int offset)
        {
            GetSprite(spriteID).AlterableValues["sbOffsetBelow"] = offset;
        }

        protected void playMusicImmediate(string music)
        {
            AudioManager.PlayMusicGround(music, AudioManager.MaxVolume, AudioManager.MaxVolume, 0.5f, 0.5f, false, true);
        }

        /// <summary>
        /// Returns early while ground music is playing; otherwise passes -48 where
        /// playMusicImmediate passes MaxVolume as the second argument.
        /// </summary>
        protected void startMusicIfNotPlaying(string music)
        {
            if (AudioManager.IsMusicGroundPlaying())
                return;
            AudioManager.PlayMusicGround(music, -48, AudioManager.MaxVolume, 0.5f, 0.5f, false, true);
        }

        /// <summary>
        /// Loads the event into the level before naming it in eventOnCheck.
        /// </summary>
        protected void setCheckEvent(string npcName, string eventName)
        {
            LevelCreator.LoadEvent(level, eventName);
            GetSprite(npcName).AlterableStrings["eventOnCheck"] = eventName;
        }
    }
}
