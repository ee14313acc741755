using System;
using System.Drawing;
using System.IO;
using System.Linq;
using GTA;
using GTA.Math;
using Host;
using Xunit;

// The stand-in's world is static, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RTSCamPAstebin.Tests
{
    /// <summary>
    /// Starts the script the way the host does, in a new world, plays host commands to it, and
    /// unloads it after the test.
    /// </summary>
    public abstract class Scene : IDisposable
    {
        protected Scene()
        {
            Program.Start(typeof(ScriptTest).Assembly);
        }

        public void Dispose()
        {
            Program.Stop();
        }

        protected static Camera Cam { get { return World.Cameras[0]; } }
        protected static Ped Player { get { return Game.Player.Character; } }

        /// <summary>Runs host commands and returns what they printed.</summary>
        protected static string Run(params string[] lines)
        {
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                foreach (string line in lines) Program.Run(line);
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        protected static T Made<T>(string command) where T : Entity
        {
            int handle = int.Parse(Run(command).Trim());
            return World.Entities.OfType<T>().Single(e => e.Handle == handle);
        }

        protected static Ped NewPed(float x, float y, string group = "CIVMALE")
        {
            return Made<Ped>(FormattableString.Invariant($"ped {x} {y} 0 {group}"));
        }

        protected static Vehicle NewVehicle(string kind, float x, float y, float z = 0f)
        {
            return Made<Vehicle>(FormattableString.Invariant($"vehicle {kind} {x} {y} {z}"));
        }

        protected static void Seat(Ped ped, Vehicle vehicle, string seat)
        {
            Run("seat " + ped.Handle + " " + vehicle.Handle + " " + seat);
        }

        /// <summary>The camera settles about 9 above the origin, looking north 60 degrees down.</summary>
        protected static void EnterCamera()
        {
            Run("cheat rts", "tick", "mouse 0 12", "tick 60");
        }

        /// <summary>Holds Ctrl and clicks the control where the point shows on the screen.</summary>
        protected static string Click(string control, Vector3 point)
        {
            Vector2 screen;
            Assert.True(ScriptTest.WorldToScreenRel(point, out screen));
            Size size = Game.ScreenResolution;
            return Run("hold ControlKey", "cursor " + (int)((screen.X + 1) / 2 * size.Width) + " " + (int)((screen.Y + 1) / 2 * size.Height), "press " + control, "tick", "release ControlKey");
        }

        protected static string Click(string control, Entity entity)
        {
            return Click(control, entity.Position);
        }

        /// <summary>Claims the ped as a new team's leader, or into the selected team.</summary>
        protected static string Claim(Ped ped)
        {
            return Click("Attack", ped);
        }

        protected static void Deselect()
        {
            Assert.Contains("Teams deselected", Click("Attack", new Vector3(-3f, 14f, 0f)));
        }
    }
}
