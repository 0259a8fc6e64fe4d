// Stand-in for SDL2-CS, the SDL2 bindings that ship with FNA (SDL2.SDL; FNA is served by no
// registry here). There is no window: message boxes print to standard error, the preferences
// folder is a real folder under the user's data folder, and window calls do nothing.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace SDL2
{
    public static class SDL
    {
        public enum SDL_bool { SDL_FALSE = 0, SDL_TRUE = 1 }

        [Flags]
        public enum SDL_MessageBoxFlags : uint
        {
            SDL_MESSAGEBOX_ERROR = 0x10,
            SDL_MESSAGEBOX_WARNING = 0x20,
            SDL_MESSAGEBOX_INFORMATION = 0x40
        }

        private static string clipboard = "";

        public static int SDL_ShowSimpleMessageBox(SDL_MessageBoxFlags flags, string title, string message, IntPtr window)
        {
            Console.Error.WriteLine(title);
            Console.Error.WriteLine(message);
            return 0;
        }

        public static string SDL_GetPlatform()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                return "Windows";
            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                return "Mac OS X";
            return "Linux";
        }

        public static string SDL_GetPrefPath(string org, string app)
        {
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData,
                Environment.SpecialFolderOption.Create), org, app);
            Directory.CreateDirectory(path);
            return path + Path.DirectorySeparatorChar;
        }

        public static int SDL_SetClipboardText(string text)
        {
            clipboard = text;
            return 0;
        }

        public static void SDL_SetWindowGrab(IntPtr window, SDL_bool grabbed) { }

        public static int SDL_SetWindowInputFocus(IntPtr window) { return 0; }
    }
}
