// Stand-in for the script host's API (GTA): entities, blips, groups, models, cameras and tasks,
// written from what src/ calls. One object stands for each entity, so == and List.Contains work;
// orders are recorded on the ped, not carried out.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GTA.Math;

namespace GTA
{
    /// <summary>
    /// Each entity takes the next handle, counting from 1, and joins World.Entities as it is built;
    /// Ped.Sit keeps a ped's CurrentVehicle and its vehicle's Driver and Seated list in step, and
    /// each Tasks call replaces the ped's one Order.
    /// </summary>
    public abstract class Entity
    {
        internal static int NextHandle = 1;

        internal Entity(Model model, Vector3 position)
        {
            Handle = NextHandle++;
            Model = model;
            Position = position;
            CurrentBlip = new Blip();
            World.Entities.Add(this);
        }

        public int Handle { get; private set; }
        public Model Model { get; private set; }
        public virtual Vector3 Position { get; set; }
        /// <summary>Degrees; Z is the heading.</summary>
        public Vector3 Rotation { get; set; }
        public bool IsDead { get; internal set; }
        public bool IsAlive { get { return !IsDead; } }
        public bool IsPersistent { get; set; }
        /// <summary>The ground is flat at height 0.</summary>
        public float HeightAboveGround { get { return Position.Z; } }
        public Blip CurrentBlip { get; private set; }

        public bool Exists()
        {
            return World.Entities.Contains(this);
        }

        public Blip AddBlip()
        {
            // Each entity owns one Blip, made with it, and AddBlip only marks it present and
            // returns that same object, whereas the library creates a new blip in the game on each
            // call.
            CurrentBlip.Present = true;
            return CurrentBlip;
        }

        public void MarkAsNoLongerNeeded()
        {
            // This only clears the flag, so the entity stays in World.Entities and Exists stays
            // true, whereas the game may then delete a released entity.
            IsPersistent = false;
        }
    }

    public sealed class Ped : Entity
    {
        internal Ped(Vector3 position, int relationshipGroup) : base(new Model("ped"), position)
        {
            RelationshipGroup = relationshipGroup;
            Task = new Tasks(this);
        }

        internal PedGroup Group;
        internal Vehicle LastVehicle;
        internal Order Order;

        /// <summary>A seated ped is where its vehicle is.</summary>
        public override Vector3 Position
        {
            get { return CurrentVehicle != null ? CurrentVehicle.Position : base.Position; }
            set { base.Position = value; }
        }
        public int RelationshipGroup { get; set; }
        public bool AlwaysKeepTask { get; set; }
        public bool IsPriorityTargetForEnemies { get; set; }
        public Tasks Task { get; private set; }
        public Vehicle CurrentVehicle { get; private set; }
        public bool IsPlayer { get { return this == Game.Player.Character; } }
        public bool IsOnFoot { get { return CurrentVehicle == null; } }
        /// <summary>A ped is in combat while its order is a fight.</summary>
        public bool IsInCombat { get { return Order != null && Order.IsFight; } }

        public bool IsInVehicle()
        {
            return CurrentVehicle != null;
        }

        public bool IsSittingInVehicle()
        {
            return CurrentVehicle != null;
        }

        public void LeaveGroup()
        {
            if (Group != null && Group.Leader == this) Group.Leader = null;
            Group = null;
        }

        /// <summary>Peds of one relationship group respect each other; others are neutral.</summary>
        public Relationship GetRelationshipWithPed(Ped ped)
        {
            return ped.RelationshipGroup == RelationshipGroup ? Relationship.Respect : Relationship.Neutral;
        }

        /// <summary>
        /// Takes the ped out of its seat (it then stands beside the vehicle) and, unless vehicle is
        /// null, into the driver's seat, whose driver gets out, or a passenger seat.
        /// </summary>
        internal void Sit(Vehicle vehicle, bool driver)
        {
            if (CurrentVehicle != null)
            {
                if (CurrentVehicle.Driver == this) CurrentVehicle.Driver = null;
                CurrentVehicle.Seated.Remove(this);
                base.Position = CurrentVehicle.Position + new Vector3(3f, 0f, 0f);
            }
            CurrentVehicle = vehicle;
            if (vehicle == null) return;
            LastVehicle = vehicle;
            if (!driver) vehicle.Seated.Add(this);
            else
            {
                if (vehicle.Driver != null) vehicle.Driver.Sit(null, false);
                vehicle.Driver = this;
            }
        }
    }

    public sealed class Vehicle : Entity
    {
        internal Vehicle(Model model, Vector3 position) : base(model, position)
        {
        }

        internal List<Ped> Seated = new List<Ped>();

        public Ped Driver { get; internal set; }
        public Ped[] Passengers { get { return Seated.ToArray(); } }
        /// <summary>There is no physics: a vehicle is stopped when it stands on the ground.</summary>
        public bool IsStopped { get { return HeightAboveGround < 1f; } }
        public string FriendlyName { get { return Model.Kind; } }
    }

    public sealed class Model
    {
        /// <summary>Kind: ped, car, bike, quad, heli or plane.</summary>
        internal Model(string kind)
        {
            Kind = kind;
        }

        internal string Kind;

        public bool IsPed { get { return Kind == "ped"; } }
        public bool IsVehicle { get { return !IsPed; } }
        public bool IsPlane { get { return Kind == "plane"; } }
    }

    public sealed class Blip
    {
        internal bool Present;

        public BlipColor Color { get; set; }

        public bool Exists()
        {
            return Present;
        }

        public void Remove()
        {
            Present = false;
        }
    }

    public sealed class PedGroup
    {
        internal static int NextId = 1;
        internal int Id = NextId++;
        internal Ped Leader;
    }

    public sealed class Player
    {
        internal Player(Ped character)
        {
            Character = character;
        }

        public Ped Character { get; private set; }
        public bool IgnoredByEveryone { get; set; }
    }

    public sealed class Camera
    {
        internal Camera(Vector3 position, Vector3 rotation, float fieldOfView)
        {
            Position = position;
            Rotation = rotation;
            FieldOfView = fieldOfView;
        }

        internal float FieldOfView;
        internal bool Destroyed;

        public Vector3 Position { get; set; }
        /// <summary>Degrees: X is the pitch, Z the yaw.</summary>
        public Vector3 Rotation { get; set; }

        public void Destroy()
        {
            Destroyed = true;
        }
    }

    public struct RaycastResult
    {
        internal RaycastResult(Vector3 hitCoords, Entity hitEntity)
        {
            HitCoords = hitCoords;
            HitEntity = hitEntity;
        }

        public Vector3 HitCoords { get; private set; }
        public Entity HitEntity { get; private set; }
        public bool DitHitEntity { get { return HitEntity != null; } }
    }

    /// <summary>An order as it was given: its name and its arguments (a sequence's are its steps).</summary>
    internal sealed class Order
    {
        internal Order(string name, params object[] arguments)
        {
            Name = name;
            Arguments = arguments;
        }

        internal string Name;
        internal object[] Arguments;

        internal bool IsFight
        {
            get { return Name == "FightAgainst" || Name.StartsWith("TASK_COMBAT") || Arguments.OfType<Order>().Any(step => step.IsFight); }
        }

        public override string ToString()
        {
            return Name + "(" + String.Join(", ", Arguments.Select(Format)) + ")";
        }

        static string Format(object argument)
        {
            if (argument is Entity) return "#" + ((Entity)argument).Handle;
            if (argument is Model) return ((Model)argument).Kind;
            if (argument is float) return ((float)argument).ToString("0.#", CultureInfo.InvariantCulture);
            return Convert.ToString(argument, CultureInfo.InvariantCulture);
        }
    }

    public sealed class Tasks
    {
        readonly Ped ped;

        internal Tasks(Ped ped)
        {
            this.ped = ped;
        }

        public void FightAgainst(Ped target)
        {
            ped.Order = new Order("FightAgainst", target);
        }

        public void EnterVehicle(Vehicle vehicle, VehicleSeat seat)
        {
            ped.Order = new Order("EnterVehicle", vehicle, seat);
        }

        public void FollowToOffsetFromEntity(Entity target, Vector3 offset, int timeout, float distanceToFollow)
        {
            ped.Order = new Order("FollowToOffsetFromEntity", target, offset, timeout, distanceToFollow);
        }

        public void LeaveVehicle()
        {
            ped.Order = new Order("LeaveVehicle");
        }

        public void PerformSequence(TaskSequence sequence)
        {
            ped.Order = new Order("PerformSequence", sequence.Steps.ToArray());
        }
    }

    /// <summary>While open, TASK_* natives given to ped 0 are recorded as its steps.</summary>
    public sealed class TaskSequence : IDisposable
    {
        internal List<Order> Steps = new List<Order>();

        public TaskSequence()
        {
            World.OpenSequence = this;
        }

        public void Close()
        {
            World.OpenSequence = null;
        }

        /// <summary>
        /// This does nothing here, while the library's Dispose clears the sequence in the game.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
