// Stand-in for the script host: it loads the script dll named on the command line, creates each
// Script subclass in it, plays the commands read from standard input to it (one a line, see
// README) and at the end of input disposes the scripts.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using GTA;
using GTA.Math;
using Control = GTA.Control;

namespace Host
{
    static class Program
    {
        internal static List<Script> Scripts = new List<Script>();
        static Dictionary<int, string> groupNames = new Dictionary<int, string>();

        static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: Host.exe SCRIPT.dll");
                return 2;
            }
            Start(Assembly.LoadFrom(args[0]));
            string line;
            while ((line = Console.ReadLine()) != null) Run(line);
            Stop();
            return 0;
        }

        /// <summary>A new world with the player's ped, then the scripts of the assembly.</summary>
        internal static void Start(Assembly assembly)
        {
            World.Reset();
            groupNames[Game.GenerateHash("PLAYER")] = "PLAYER";
            Scripts = assembly.GetTypes().Where(type => type.IsSubclassOf(typeof(Script)) && !type.IsAbstract).Select(type => (Script)Activator.CreateInstance(type)).ToList();
        }

        internal static void Stop()
        {
            foreach (Script script in Scripts) script.Dispose();
            Scripts.Clear();
        }

        /// <summary>Runs one command; a mistake, or what a script throws, is printed as one line.</summary>
        internal static void Run(string line)
        {
            string[] words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#")) return;
            try
            {
                Execute(words);
            }
            catch (Exception e)
            {
                if (e is TargetInvocationException) e = e.InnerException;
                Console.WriteLine("error: " + e.Message);
            }
        }

        static void Execute(string[] w)
        {
            switch (w[0])
            {
                case "ped":
                    Args(w, 4, 5);
                    string group = w.Length > 4 ? w[4] : "CIVMALE";
                    groupNames[Game.GenerateHash(group)] = group;
                    Console.WriteLine(new Ped(Point(w, 1), Game.GenerateHash(group)).Handle);
                    break;
                case "vehicle":
                    Args(w, 5, 5);
                    if (!new[] { "car", "bike", "quad", "heli", "plane" }.Contains(w[1])) throw new ArgumentException("no vehicle kind " + w[1]);
                    Console.WriteLine(new Vehicle(new Model(w[1]), Point(w, 2)).Handle);
                    break;
                case "seat":
                    Args(w, 4, 4);
                    if (!new[] { "driver", "passenger", "out" }.Contains(w[3])) throw new ArgumentException("no seat " + w[3]);
                    Find<Ped>(w[1]).Sit(w[3] == "out" ? null : Find<Vehicle>(w[2]), w[3] == "driver");
                    break;
                case "kill":
                    Args(w, 2, 2);
                    Find<Entity>(w[1]).IsDead = true;
                    break;
                case "cheat":
                    Args(w, 2, 2);
                    Game.Cheat = w[1];
                    break;
                case "key":
                    Args(w, 2, 2);
                    // The key command raises KeyDown and KeyUp in one step with no frame between
                    // them. The game raises them separately, as the real key goes down and later
                    // up.
                    foreach (Script script in Scripts) script.OnKey(Name<Keys>(w[1]));
                    break;
                case "hold":
                case "release":
                    Args(w, 2, 2);
                    Control control;
                    bool hold = w[0] == "hold";
                    if (Enum.TryParse(w[1], out control) && Enum.IsDefined(typeof(Control), control))
                    {
                        if (hold) Game.HeldControls.Add(control);
                        else Game.HeldControls.Remove(control);
                    }
                    else if (hold) Game.HeldKeys.Add(Name<Keys>(w[1]));
                    else Game.HeldKeys.Remove(Name<Keys>(w[1]));
                    break;
                case "press":
                    Args(w, 2, 2);
                    Game.JustPressed.Add(Name<Control>(w[1]));
                    break;
                case "mouse":
                    Args(w, 3, 3);
                    Game.MouseX = Number(w[1]);
                    Game.MouseY = Number(w[2]);
                    break;
                case "cursor":
                    Args(w, 3, 3);
                    Cursor.Position = new System.Drawing.Point((int)Number(w[1]), (int)Number(w[2]));
                    break;
                case "tick":
                    Args(w, 1, 2);
                    int frames = w.Length > 1 ? int.Parse(w[1], CultureInfo.InvariantCulture) : 1;
                    // Frames advance only when a tick command asks for them, each by a fixed 50 ms
                    // of game time. The game instead ticks scripts continuously on its own clock.
                    for (int i = 0; i < frames; i++) Game.Frame(Scripts);
                    break;
                case "show":
                    Args(w, 1, 1);
                    Show();
                    break;
                default:
                    throw new ArgumentException("unknown command " + w[0]);
            }
        }

        static void Show()
        {
            foreach (Camera camera in World.Cameras)
            {
                string state = camera.Destroyed ? "destroyed" : World.RenderingCamera == camera ? "rendered" : "not rendered";
                Console.WriteLine("camera " + state + " at " + camera.Position + " rotation " + camera.Rotation);
            }
            Console.WriteLine("focus: " + (World.Focus is Entity ? "#" + ((Entity)World.Focus).Handle : World.Focus ?? "none"));
            Console.WriteLine("time scale: " + Game.TimeScale.ToString(CultureInfo.InvariantCulture));
            Console.WriteLine("help: " + World.HelpText);
            foreach (string marker in World.Markers) Console.WriteLine("marker: " + marker);
            foreach (Entity entity in World.Entities)
            {
                string line = "#" + entity.Handle + " " + entity.Model.Kind + " at " + entity.Position + (entity.IsAlive ? " alive" : " dead");
                Ped ped = entity as Ped;
                if (ped != null)
                {
                    if (ped.IsPlayer) line += " player rotation " + ped.Rotation + (Game.Player.IgnoredByEveryone ? " ignored" : "");
                    line += " rel " + (groupNames.ContainsKey(ped.RelationshipGroup) ? groupNames[ped.RelationshipGroup] : ped.RelationshipGroup.ToString());
                    if (ped.Group != null) line += " group " + ped.Group.Id + (ped.Group.Leader == ped ? " leader" : "");
                    if (ped.CurrentVehicle != null) line += (ped.CurrentVehicle.Driver == ped ? " driver of #" : " passenger of #") + ped.CurrentVehicle.Handle;
                    if (ped.IsPersistent) line += " persistent";
                    if (ped.AlwaysKeepTask) line += " keeps task";
                }
                if (entity.CurrentBlip.Exists()) line += " blip " + entity.CurrentBlip.Color;
                if (ped != null && ped.Order != null) line += " order " + ped.Order;
                Console.WriteLine(line);
            }
        }

        static void Args(string[] w, int least, int most)
        {
            if (w.Length < least || w.Length > most) throw new ArgumentException(w[0] + " takes " + (least - 1) + (most > least ? " to " + (most - 1) : "") + " arguments");
        }

        static float Number(string text)
        {
            return float.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        static Vector3 Point(string[] w, int first)
        {
            return new Vector3(Number(w[first]), Number(w[first + 1]), Number(w[first + 2]));
        }

        static T Name<T>(string text) where T : struct
        {
            T value;
            if (!Enum.TryParse(text, out value) || !Enum.IsDefined(typeof(T), value)) throw new ArgumentException("no " + typeof(T).Name + " named " + text);
            return value;
        }

        static T Find<T>(string handle) where T : Entity
        {
            T entity = World.Entities.OfType<T>().FirstOrDefault(e => e.Handle == int.Parse(handle, CultureInfo.InvariantCulture));
            if (entity == null) throw new ArgumentException("no " + typeof(T).Name.ToLowerInvariant() + " #" + handle);
            return entity;
        }
    }
}
