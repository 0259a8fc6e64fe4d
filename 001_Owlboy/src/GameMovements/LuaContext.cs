/*
 * Holds the single MoonSharp Lua interpreter that level scripts run in. RemakeContext rebuilds it
 * for each level, and other code fetches it with Get. Building it exposes a fixed set of engine
 * types to Lua as globals, publishes the hero and the level, and then runs every file in the
 * content/scripts folder, so those definitions exist before any sprite code is compiled.
 * RegisterConstructor and RegisterUpdate wrap sprite code into named global functions and return
 * the compiled Closure for the caller to invoke. Failures are turned into LuaExceptionWrapper,
 * which builds a readable message, and where it can the failing source line, for the error screen.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;

namespace Owlboy.GameMovements {

    public class LuaContext {
        private static LuaContext mainContext;
        private readonly List<string> scripts;
        private readonly Level level;
        private readonly Script lua;

        public static LuaContext Get() {
            return mainContext;
        }

        public static void RemakeContext(Level level) {
            if (mainContext != null)
                mainContext.Dispose();
            mainContext = new LuaContext(level);
        }

        public LuaContext(Level level)
        {
            try {
                this.level = level;
                scripts = new List<string>();
                lua = new Script();
                // GlobalOptions is process-wide in MoonSharp, so this rule for converting a Lua
                // number to a bool applies to every Script, not only this one, and it is set again
                // on each rebuild.
                Script.GlobalOptions.CustomConverters.SetScriptToClrCustomConversion(DataType.Number, typeof(bool), ConvertIntToBoolLuaInterfaceStyle);

                UserData.RegistrationPolicy = InteropRegistrationPolicy.Automatic;

                // types and names are parallel arrays matched by index, and both hold 23 entries.
                // A new type needs its Lua name at the same position, and a types array shorter
                // than names would make the loop below throw.
                var types = new[] { typeof(Rectangle), typeof(Color), typeof(Vector2), typeof(Point), typeof(Sprite), typeof(TextureSprite),
                                     typeof(GameInfo), typeof(ScreenManager), typeof(LevelCreator), typeof(Tween), typeof(TweenFunction), typeof(Tween.TEaseOutSine),
                                     typeof(Tween.TEaseInSine), typeof(Tween.TEaseInOutSine), typeof(Tween.THop), typeof(LinearBounce), typeof(ParticleMovement),
                                     typeof(FocusPointMovement), typeof(FadeOutAndDestroy), typeof(AudioManager), typeof(MoveHelper), typeof(MovementCreator), typeof(Level)
                };
                var names = new[] { "Rectangle", "Color", "Vector2", "Point", "Sprite", "TextureSprite", "GameInfo", "ScreenManager", "LevelCreator", "Tween",
                                     "TweenFunction", "EaseOutSine", "EaseInSine", "EaseInOutSine", "Hop", "LinearBounce", "ParticleMovement","FocusPointMovement", "FadeOutAndDestroy", "AudioManager", "MoveHelper",
                                     "MovementCreator", "Level"
                };

                //create clr/lua proxy-objects
                for (int i = 0; i < names.Length; i++) {
                    var name = names[i];
                    var type = types[i];
                    UserData.RegisterType(type);
                    lua.Globals[name] = UserData.CreateStatic(type);
                }

                LoadExternalScripts();
            }
            catch (Exception e) {
                var luaException = new LuaExceptionWrapper(lua, e, null);
                GameInfo.exitGame = false;
                GameInfo.ScreenManager.ShowError(luaException, level);
                throw luaException;
            }
        }
        /// <summary>
        /// Lets a Lua number stand in for a C# bool parameter: any value above zero is true, so 1
        /// gives true, while 0 and -1 give false.
        /// </summary>
        private Object ConvertIntToBoolLuaInterfaceStyle(DynValue value) {
            double val = value.Number;
            return val > 0;
        }


        private void LoadExternalScripts() {
            lua.Globals["debug"] = false;
            lua.Globals["hero"] = level.hero;
            lua.Globals["level"] = level;
            lua.Globals["assemblyName"] = Assembly.GetExecutingAssembly().GetName().ToString();
            lua.Globals["xnaAssemblyName"] = typeof(Color).Assembly.GetName().ToString();
            // Removing Owlboy.exe from the assembly's full path leaves its folder, and content and
            // scripts are appended to that.
            string externalscriptsPath = Path.Combine(Assembly.GetExecutingAssembly().Location.Replace("Owlboy.exe", ""), "content", "scripts");

            var folder = new DirectoryInfo(externalscriptsPath);
            // GetFiles with no pattern returns every file whatever its extension, in no promised
            // order. All the scripts share this one Script's globals, so none should rely on
            // another having run first.
            var files = folder.GetFiles();

            foreach (var file in files) {
                var script = File.ReadAllText(file.FullName);
                // An error in any file propagates to the constructor's catch, and the remaining
                // files are not loaded.
                lua.DoString(script);
            }
        }

        public Script Lua {
            get { return lua; }
        }

        /// <summary>
        /// Runs code that should define a global named identifier, then reads that global back and
        /// returns its Closure. Because the Closure is taken at once, a later registration that
        /// reuses the same identifier replaces the global but not a Closure already returned.
        /// </summary>
        public Closure RegisterFunction(string functionCode, string identifier) {
            lua.DoString(functionCode);
            return DynValue.FromObject(lua, lua.Globals[identifier]).Function;
        }

        /// <summary>
        /// Returns true when the script failed, false on success. The error is shown on the level's
        /// first update, once the level being built is among the screens, so it shows above it.
        /// </summary>
        public bool RegisterScript(string script, string name = null) {
            try {
                if (name != null)
                    lua.DoString(script);
                else
                    lua.DoString(script);
            } catch (Exception e) {
                var luaException = new LuaExceptionWrapper(Lua, e, script);
                level.sprites.DelayAction(1, () => GameInfo.ScreenManager.ShowError(luaException, level));
                return true;
            }
            return false;
        }

        public LuaCompileResult RegisterConstructor(string code, string spriteID, string name = null) {

            // The name comes from spriteID, so two sprites with the same ID compile to the same
            // global name, and the later one replaces the global.
            string identifier = "constructor" + spriteID;
            string functionized = "function " + identifier + "()\n" +
                "obj = {}\n" +
                code + "\n" +
                "return obj\n" +
                "end";
            return RegisterConstructorOrUpdate(functionized, identifier, name);
        }

        public LuaCompileResult RegisterUpdate(string code, string spriteID, string name = null) {

            string identifier = "updatestep" + spriteID;
            string functionized = "function " + identifier + "()\n" + code + "\nend";
            return RegisterConstructorOrUpdate(functionized, identifier, name);
        }

        /// <summary>
        /// Compile errors throw out of RegisterFunction rather than being caught here, so every
        /// result returned has crashed set to false, and the caller's catch must handle failures.
        /// </summary>
        private LuaCompileResult RegisterConstructorOrUpdate(string functionized, string identifier, string name) {
            Closure fn = RegisterFunction(functionized, identifier);
            return new LuaCompileResult(fn, false, functionized);
        }

        public void CallFunction(string functionName, params object[] args) {
            lua.Call(lua.Globals[functionName], args);
        }

        public DynValue RunScript(string script) {
            // Unlike RegisterScript, this catches no errors and passes the chunk's return value
            // back to the caller.
            return lua.DoString(script);
        }

        public string this[int index] {
            get { return scripts[index]; }
        }
        public void Dispose() {

        }
    }

    public class LuaExceptionWrapper : Exception {

        private enum ExceptionType {
            LuaInterface,
            MoonSharpRuntime,
            MoonSharpSyntax
        }

        public readonly string crashedLine;
        public readonly int crashedLineNumber;
        public readonly Exception luaException;
        private readonly string luaStackTrace;
        private readonly ExceptionType exceptionType;

        public LuaExceptionWrapper(Script script, Exception e, string luaChunk) {
            luaException = e;
            crashedLineNumber = -1;
            // Runtime errors are tested before syntax errors. Anything that is neither, including
            // plain CLR exceptions, falls into the LuaInterface branch, which parses the line
            // number from the message text.
            var syntaxException = e as SyntaxErrorException;
            var runtimeException = e as ScriptRuntimeException;

            if (runtimeException != null)
                exceptionType = ExceptionType.MoonSharpRuntime;
            else if (syntaxException != null)
                exceptionType = ExceptionType.MoonSharpSyntax;
            else
                exceptionType = ExceptionType.LuaInterface;

            switch (exceptionType) {
                case ExceptionType.MoonSharpSyntax:
                    {
                        var Message = syntaxException.DecoratedMessage;
                        luaStackTrace = e.StackTrace;
                        luaException = new Exception(Message, syntaxException);
                        break;
                    }
                case ExceptionType.MoonSharpRuntime:
                    {
                        var Message = runtimeException.DecoratedMessage;
                        var traceMessage = "";
                        // Builds one block per Lua call frame: the source text of the frame's
                        // line, the function name when it is known, and the line number. A frame
                        // without a location gets an empty line text.
                        foreach (var stackTrace in runtimeException.CallStack) {
                            var name = stackTrace.Name;
                            var location = stackTrace.Location;
                            var line = location != null ? script.GetSourceCode(location.SourceIdx).Lines[location.ToLine] : "";
                            traceMessage += "\nProblem with the line  " + line;
                            if (name != null)
                                traceMessage += "\nIn the script: " + name;
                            if (location != null)
                                traceMessage += "\nAt line: " + location.ToLine + "\n\n";
                        }
                        luaStackTrace += traceMessage;
                        luaException = new Exception(Message, runtimeException);
                        break;
                    }
                case ExceptionType.LuaInterface:
                    {
                        var message = e.Message;
                        // Expects a message such as [string "chunk"]:12: error text. The number
                        // lies between the "]: marker and the next colon, so startIndex points at
                        // the 1, endIndex at the colon after the 2, and the substring is 12.
                        // Without the marker or the colon, crashedLineNumber stays -1.
                        var markerIndex = message.IndexOf("\"]:", StringComparison.Ordinal);
                        if (markerIndex < 0)
                            break;
                        var startIndex = markerIndex + 3;
                        // Math.Min keeps the search start at most at the string's length when the
                        // marker ends the message, since IndexOf throws for a start past the end.
                        var endIndex = message.IndexOf(':', Math.Min(startIndex + 1, message.Length));
                        if (endIndex < 0)
                            break;
                        var linenumberStr = message.Substring(startIndex, endIndex - startIndex);
                        var lineNumber = linenumberStr.AsInt();

                        if (luaChunk != null) {
                            var lines = luaChunk.Split('\n');
                            var index = lineNumber - 1;
                            var lineStr = lines[index];

                            crashedLineNumber = lineNumber;
                            crashedLine = lineStr;
                        }
                        break;
                    }
            }
        }

        public override string StackTrace {
            get {
                if (exceptionType == ExceptionType.MoonSharpRuntime || exceptionType == ExceptionType.MoonSharpSyntax)
                    return luaStackTrace;
                return luaException != null ? luaException.StackTrace : "";
            }
        }

        public override string Message {
            get {
                if (exceptionType == ExceptionType.MoonSharpRuntime || exceptionType == ExceptionType.MoonSharpSyntax)
                    return "Lua script crashed with the error: " + luaException.Message + "\n\n";
                else if (crashedLine == null || crashedLineNumber <= -1)
                    return "Lua script crashed with the error:\n \n" + luaException.Message + "\n \n";
                else
                    return "Lua script crashed at:\n \n" + crashedLine + "\n \nAt line: " + crashedLineNumber + "\n \nWith the error:\n \n" + luaException.Message + "\n \n";
            }
        }
    }



    /// <summary>
    /// Pairs a compiled function with the wrapped source it was built from, so error line numbers
    /// can be matched against that text.
    /// </summary>
    public class LuaCompileResult {
        public bool crashed;
        public Closure function;
        public string functionized;

        public LuaCompileResult(Closure function, bool crashed, string functionized) {
            this.functionized = functionized;
            this.function = function;
            this.crashed = crashed;
        }
    }
}
