/*
 * Runs a sprite's Lua constructor once at content load and its Lua update every frame, using
 * functions compiled into the shared LuaContext. The table the constructor returns becomes the
 * sprite's own state. Before each call, the shared globals self and obj are pointed at this
 * sprite, because every scripted sprite uses the same global names. Any failure shows the error
 * screen, marks the movement crashed and rethrows.
 */
using System;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using MoonSharp.Interpreter;

namespace Owlboy.GameMovements {
    public class LuaMovement : SpriteAnimator {
        readonly Closure createFn;
        readonly Closure updateFn;
        readonly string createCode;
        readonly string updateCode;
        readonly object[] args;
        readonly Script lua;
        Table luaTable;
        bool crashed;

        public LuaMovement(Level level, TextureSprite self, string constructor, string update, int spriteNum)
            : base(level, self) {
            try {
                string inferredName;
                // A whitespace-only spriteID passes the empty check below but is not used as a
                // name, so such a sprite is labelled Scripted sprite # followed by its number.
                if (!String.IsNullOrWhiteSpace(self.spriteID))
                    inferredName = self.spriteID;
                else
                    inferredName = "Scripted sprite #" + spriteNum;

                if (String.IsNullOrEmpty(self.spriteID))
                    throw new Exception("To script a sprite, you need to give the sprite a spriteID.");

                var luaContext = LuaContext.Get();
                if (!String.IsNullOrWhiteSpace(constructor)) {
                    var result = luaContext.RegisterConstructor(constructor, self.spriteID, inferredName + ": Constructor");
                    crashed = result.crashed;
                    createFn = result.function;
                    createCode = result.functionized;
                }
                if (!String.IsNullOrWhiteSpace(update)) {
                    var result = luaContext.RegisterUpdate(update, self.spriteID, inferredName + ": Update");
                    // This overwrites the constructor's crashed flag, and both results are false
                    // whenever registration returns normally.
                    crashed = result.crashed;
                    updateFn = result.function;
                    updateCode = result.functionized;
                }
                lua = luaContext.Lua;
                args = new object[0];
            }
            catch (Exception e) {
                var luaException = new LuaExceptionWrapper(lua, e, createCode);
                GameInfo.exitGame = false;
                GameInfo.ScreenManager.ShowError(luaException, level);
                crashed = true;
                throw luaException;
            }
        }

        public override void LoadAdditionalContent() {
            if (createFn == null)
                return;
            lua.Globals["self"] = self;
            try {
                lock (createFn) {
                    luaTable = createFn.Call(args).Table;
                }
            }
            catch (Exception e) {
                var luaException = new LuaExceptionWrapper(lua, e, createCode);
                GameInfo.exitGame = false;
                GameInfo.ScreenManager.ShowError(luaException, level);
                crashed = true;
                throw luaException;
            }
        }

        public override void Update(Sprite parent) {
            if (updateFn == null)
                return;
            lua.Globals["self"] = self;
            // Restoring obj before each update keeps per-sprite state apart. Without it, the
            // update would see whatever table the last constructor or update left in the global.
            lua.Globals["obj"] = luaTable;
            try {
                // crashed is never cleared, so after a failure the update stops running for good.
                if (!crashed)
                    updateFn.Call(args);
            }
            catch (Exception e) {
                var luaException = new LuaExceptionWrapper(lua, e, updateCode);
                GameInfo.exitGame = false;
                GameInfo.ScreenManager.ShowError(luaException, level);
                crashed = true;
                throw luaException;
            }
        }
    }
}
