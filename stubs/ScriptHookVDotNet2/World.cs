// Stand-in for the script host's API (GTA.World): a small world that answers what src/ asks.
// The ground is flat at height 0 with one straight road along the Y axis; peds are spheres of
// radius 1 and vehicles of radius 2.5 around their positions. It is no renderer: markers and the
// help text are only recorded for the frame.
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using GTA.Math;

namespace GTA
{
    public static class World
    {
        internal const float RoadHalfWidth = 5f;
        const float PedRadius = 1f, VehicleRadius = 2.5f;

        internal static List<Entity> Entities = new List<Entity>();
        internal static List<Camera> Cameras = new List<Camera>();
        internal static List<string> Markers = new List<string>();
        internal static string HelpText, HelpBuffer;
        /// <summary>The streaming focus: a position or an entity.</summary>
        internal static object Focus;
        internal static TaskSequence OpenSequence;

        /// <summary>Null is the game's own camera.</summary>
        public static Camera RenderingCamera { get; set; }

        /// <summary>Empties the world and makes the player's ped at the origin.</summary>
        internal static void Reset()
        {
            Entities.Clear();
            Cameras.Clear();
            Markers.Clear();
            HelpText = HelpBuffer = null;
            Focus = null;
            OpenSequence = null;
            RenderingCamera = null;
            Entity.NextHandle = 1;
            PedGroup.NextId = 1;
            Game.Reset(new Player(new Ped(Vector3.Zero, Game.GenerateHash("PLAYER"))));
        }

        public static Camera CreateCamera(Vector3 position, Vector3 rotation, float fov)
        {
            Camera camera = new Camera(position, rotation, fov);
            Cameras.Add(camera);
            return camera;
        }

        public static int AddRelationshipGroup(string name)
        {
            return Game.GenerateHash(name);
        }

        public static void DrawMarker(MarkerType type, Vector3 pos, Vector3 dir, Vector3 rot, Vector3 scale, Color color)
        {
            Markers.Add(type + " at " + pos + " " + color.Name);
        }

        /// <summary>Nearest first.</summary>
        public static Ped[] GetNearbyPeds(Vector3 position, float radius)
        {
            return Nearby<Ped>(position, radius);
        }

        public static Vehicle[] GetNearbyVehicles(Vector3 position, float radius)
        {
            return Nearby<Vehicle>(position, radius);
        }

        static T[] Nearby<T>(Vector3 position, float radius) where T : Entity
        {
            return Entities.OfType<T>().Where(e => e.Position.DistanceTo(position) <= radius).OrderBy(e => e.Position.DistanceTo(position)).ToArray();
        }

        public static Vector3 GetSafeCoordForPed(Vector3 position)
        {
            return new Vector3(position.X, position.Y, 0f);
        }

        public static RaycastResult Raycast(Vector3 source, Vector3 direction, float maxDistance, IntersectOptions options, Entity ignoreEntity)
        {
            direction.Normalize();
            return Raycast(source, source + direction * maxDistance, options, ignoreEntity);
        }

        /// <summary>
        /// The nearest of the ground and, with Everything, the entities on the segment; HitCoords
        /// is zero when nothing is hit.
        /// </summary>
        public static RaycastResult Raycast(Vector3 source, Vector3 target, IntersectOptions options, Entity ignoreEntity)
        {
            Vector3 ray = target - source;
            float nearest = float.MaxValue;
            Entity hit = null;
            if (source.Z >= 0f && target.Z <= 0f && source.Z > target.Z) nearest = source.Z / (source.Z - target.Z);
            if (options == IntersectOptions.Everything)
            {
                foreach (Entity entity in Entities)
                {
                    float t = SphereHit(source, ray, entity.Position, entity is Ped ? PedRadius : VehicleRadius);
                    if (entity != ignoreEntity && t < nearest)
                    {
                        nearest = t;
                        hit = entity;
                    }
                }
            }
            return nearest <= 1f ? new RaycastResult(source + ray * nearest, hit) : new RaycastResult();
        }

        /// <summary>Where on the ray a ray from outside enters the sphere, as a fraction of the ray.</summary>
        static float SphereHit(Vector3 source, Vector3 ray, Vector3 centre, float radius)
        {
            Vector3 m = source - centre;
            float a = Dot(ray, ray), b = Dot(m, ray), c = Dot(m, m) - radius * radius;
            float discriminant = b * b - a * c;
            if (a == 0f || c < 0f || discriminant < 0f) return float.MaxValue;
            float t = (-b - (float)System.Math.Sqrt(discriminant)) / a;
            return t >= 0f ? t : float.MaxValue;
        }

        static float Dot(Vector3 left, Vector3 right)
        {
            return left.X * right.X + left.Y * right.Y + left.Z * right.Z;
        }

        /// <summary>The point in the entity's own frame: X to its right, Y ahead, by its heading.</summary>
        internal static Vector3 OffsetFrom(Entity entity, Vector3 point)
        {
            Vector3 d = point - entity.Position;
            double heading = entity.Rotation.Z * System.Math.PI / 180.0;
            float cos = (float)System.Math.Cos(heading), sin = (float)System.Math.Sin(heading);
            return new Vector3(d.X * cos + d.Y * sin, -d.X * sin + d.Y * cos, d.Z);
        }

        /// <summary>
        /// Perspective projection through the rendering camera (the game's camera, null, looks
        /// from the player's ped): X and Y are 0..1 fractions of the screen from its top left;
        /// false behind the camera or off the screen. The camera looks along
        /// (-sin yaw cos pitch, cos yaw cos pitch, sin pitch), its field of view is vertical.
        /// </summary>
        internal static bool ToScreen(Vector3 point, out float x, out float y)
        {
            Camera camera = RenderingCamera ?? new Camera(Game.Player.Character.Position, Game.Player.Character.Rotation, 50f);
            double pitch = camera.Rotation.X * System.Math.PI / 180.0, yaw = camera.Rotation.Z * System.Math.PI / 180.0;
            Vector3 forward = new Vector3((float)(-System.Math.Sin(yaw) * System.Math.Cos(pitch)), (float)(System.Math.Cos(yaw) * System.Math.Cos(pitch)), (float)System.Math.Sin(pitch));
            Vector3 right = new Vector3((float)System.Math.Cos(yaw), (float)System.Math.Sin(yaw), 0f);
            Vector3 up = new Vector3(right.Y * forward.Z - right.Z * forward.Y, right.Z * forward.X - right.X * forward.Z, right.X * forward.Y - right.Y * forward.X);
            Vector3 d = point - camera.Position;
            float depth = Dot(d, forward);
            float tan = (float)System.Math.Tan(camera.FieldOfView * System.Math.PI / 360.0);
            Size screen = Game.ScreenResolution;
            x = 0.5f + Dot(d, right) / (depth * tan * screen.Width / screen.Height) / 2f;
            y = 0.5f - Dot(d, up) / (depth * tan) / 2f;
            return depth > 0f && x >= 0f && x <= 1f && y >= 0f && y <= 1f;
        }
    }
}
