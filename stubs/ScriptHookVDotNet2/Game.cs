// Stand-in for the script host's API (GTA): the game's clock, the player and the player's input,
// the script base class and on-screen notices, written from what src/ calls. The host in
// stubs/Host sets the input and runs the frames.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace GTA
{
    public static class Game
    {
        internal const int FrameTime = 50;

        internal static HashSet<Keys> HeldKeys = new HashSet<Keys>();
        internal static HashSet<Control> HeldControls = new HashSet<Control>();
        /// <summary>Controls pressed for the next frame only, and likewise the cheat and the mouse.</summary>
        internal static HashSet<Control> JustPressed = new HashSet<Control>();
        internal static string Cheat;
        internal static float MouseX, MouseY;

        public static Player Player { get; private set; }
        public static int GameTime { get; private set; }
        public static float TimeScale { get; set; }
        public static Size ScreenResolution { get { return Screen.PrimaryScreen.Bounds.Size; } }

        internal static void Reset(Player player)
        {
            Player = player;
            GameTime = 0;
            TimeScale = 1f;
            HeldKeys.Clear();
            HeldControls.Clear();
            JustPressed.Clear();
            Cheat = null;
            MouseX = MouseY = 0f;
        }

        /// <summary>One frame: the clock advances, each script ticks, then the frame's input is spent.</summary>
        internal static void Frame(IEnumerable<Script> scripts)
        {
            GameTime += FrameTime;
            World.Markers.Clear();
            World.HelpText = null;
            foreach (Script script in scripts) script.OnTick();
            JustPressed.Clear();
            Cheat = null;
            MouseX = MouseY = 0f;
        }

        public static bool IsKeyPressed(Keys key)
        {
            return HeldKeys.Contains(key);
        }

        public static bool IsControlPressed(int index, Control control)
        {
            return HeldControls.Contains(control) || JustPressed.Contains(control);
        }

        public static bool IsControlJustPressed(int index, Control control)
        {
            return JustPressed.Contains(control);
        }

        /// <summary>Jenkins' one-at-a-time hash of the lower-case text.</summary>
        public static int GenerateHash(string input)
        {
            uint hash = 0;
            foreach (char c in input.ToLowerInvariant())
            {
                hash += c;
                hash += hash << 10;
                hash ^= hash >> 6;
            }
            hash += hash << 3;
            hash ^= hash >> 11;
            hash += hash << 15;
            return unchecked((int)hash);
        }
    }

    public abstract class Script : IDisposable
    {
        public event EventHandler Tick;
        public event KeyEventHandler KeyDown;
        public event KeyEventHandler KeyUp;

        internal void OnTick()
        {
            if (Tick != null) Tick(this, EventArgs.Empty);
        }

        /// <summary>A key stroke: KeyDown, then KeyUp.</summary>
        internal void OnKey(Keys key)
        {
            if (KeyDown != null) KeyDown(this, new KeyEventArgs(key));
            if (KeyUp != null) KeyUp(this, new KeyEventArgs(key));
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    /// <summary>Notices and subtitles are printed on standard output.</summary>
    public static class UI
    {
        public static void Notify(string message)
        {
            Console.WriteLine("notice: " + message);
        }

        public static void ShowSubtitle(string message, int duration = 2500)
        {
            Console.WriteLine("subtitle: " + message);
        }
    }
}
