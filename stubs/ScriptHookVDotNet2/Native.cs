// Stand-in for the script host's API (GTA.Native): native calls, written from what src/ calls.
// Natives that src/ reads back are answered from the small world in World.cs; TASK_* natives, and
// natives not named here whose first argument is a ped, are recorded as that ped's order (or as a
// step of the open TaskSequence when called with ped 0); drawing and control natives are accepted.
using System;
using System.Linq;
using GTA.Math;

namespace GTA.Native
{
    /// <summary>
    /// Members here take sequential values from zero, unlike the library's Hash, whose members
    /// carry the natives' own hash numbers. Only the names matter in this stub, and a value cast
    /// from any other number counts as unnamed.
    /// </summary>
    public enum Hash : ulong
    {
        CREATE_GROUP,
        REMOVE_PED_FROM_GROUP,
        SET_PED_NEVER_LEAVES_GROUP,
        SET_PED_AS_GROUP_LEADER,
        GET_PED_AS_GROUP_LEADER,
        SET_PED_AS_GROUP_MEMBER,
        SET_PED_TO_INFORM_RESPECTED_FRIENDS,
        SET_PED_COMBAT_MOVEMENT,
        SET_PED_HEARING_RANGE,
        SET_PED_SEEING_RANGE,
        SET_PED_VISUAL_FIELD_MIN_ELEVATION_ANGLE,
        SET_PED_VISUAL_FIELD_MAX_ELEVATION_ANGLE,
        SET_BLOCKING_OF_NON_TEMPORARY_EVENTS,
        SET_FOCUS_POS_AND_VEL,
        SET_FOCUS_ENTITY,
        DRAW_LINE,
        DISABLE_ALL_CONTROL_ACTIONS,
        ENABLE_CONTROL_ACTION,
        GET_CONTROL_NORMAL,
        GET_OFFSET_FROM_ENTITY_GIVEN_WORLD_COORDS,
        GET_SCREEN_COORD_FROM_WORLD_COORD,
        GET_VEHICLE_PED_IS_IN,
        BEGIN_TEXT_COMMAND_DISPLAY_HELP,
        ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME,
        END_TEXT_COMMAND_DISPLAY_HELP,
        HAS_CHEAT_STRING_JUST_BEEN_ENTERED,
        IS_THIS_MODEL_A_HELI,
        IS_THIS_MODEL_A_CAR,
        IS_THIS_MODEL_A_BIKE,
        IS_THIS_MODEL_A_QUADBIKE,
        IS_POINT_ON_ROAD,
        TASK_VEHICLE_ESCORT,
        TASK_HELI_MISSION,
        TASK_LEAVE_VEHICLE,
        TASK_VEHICLE_DRIVE_TO_COORD,
        TASK_VEHICLE_DRIVE_TO_COORD_LONGRANGE,
        TASK_FOLLOW_NAV_MESH_TO_COORD,
        TASK_COMBAT_HATED_TARGETS_AROUND_PED,
    }

    public class InputArgument
    {
        internal object Value;

        internal InputArgument(object value)
        {
            Value = value;
        }

        public static implicit operator InputArgument(int value) { return new InputArgument(value); }
        public static implicit operator InputArgument(float value) { return new InputArgument(value); }
        public static implicit operator InputArgument(bool value) { return new InputArgument(value); }
        public static implicit operator InputArgument(string value) { return new InputArgument(value); }
        public static implicit operator InputArgument(Entity value) { return new InputArgument(value); }
        public static implicit operator InputArgument(PedGroup value) { return new InputArgument(value); }
        public static implicit operator InputArgument(Model value) { return new InputArgument(value); }
    }

    public class OutputArgument : InputArgument
    {
        internal object Result;

        public OutputArgument() : base(null)
        {
        }

        /// <summary>
        /// Only the screen-coordinate native sets Result here. After any other call it stays null,
        /// and GetResult of a value type then throws, where the library reads back what the native
        /// wrote.
        /// </summary>
        public T GetResult<T>()
        {
            return (T)Result;
        }
    }

    public static class Function
    {
        public static void Call(Hash hash, params InputArgument[] arguments)
        {
            Invoke(hash, arguments);
        }

        public static T Call<T>(Hash hash, params InputArgument[] arguments)
        {
            object result = Invoke(hash, arguments);
            // A native that this stub neither answers nor records yields default(T), such as 0,
            // false or null, where the game would return the native's own result.
            return result == null ? default(T) : (T)result;
        }

        static object Invoke(Hash hash, InputArgument[] a)
        {
            switch (hash)
            {
                case Hash.CREATE_GROUP:
                    return new PedGroup();
                case Hash.SET_PED_AS_GROUP_LEADER:
                    ((PedGroup)a[1].Value).Leader = PedOf(a[0]);
                    ((PedGroup)a[1].Value).Leader.Group = (PedGroup)a[1].Value;
                    return null;
                case Hash.SET_PED_AS_GROUP_MEMBER:
                    PedOf(a[0]).Group = (PedGroup)a[1].Value;
                    return null;
                case Hash.GET_PED_AS_GROUP_LEADER:
                    return ((PedGroup)a[0].Value).Leader;
                case Hash.REMOVE_PED_FROM_GROUP:
                    PedOf(a[0]).LeaveGroup();
                    return null;
                case Hash.GET_VEHICLE_PED_IS_IN:
                    return (bool)a[1].Value ? PedOf(a[0]).LastVehicle : PedOf(a[0]).CurrentVehicle;
                case Hash.IS_THIS_MODEL_A_HELI:
                    return ((Model)a[0].Value).Kind == "heli";
                case Hash.IS_THIS_MODEL_A_CAR:
                    return ((Model)a[0].Value).Kind == "car";
                case Hash.IS_THIS_MODEL_A_BIKE:
                    return ((Model)a[0].Value).Kind == "bike";
                case Hash.IS_THIS_MODEL_A_QUADBIKE:
                    return ((Model)a[0].Value).Kind == "quad";
                case Hash.IS_POINT_ON_ROAD:
                    return System.Math.Abs(Number(a[0])) <= World.RoadHalfWidth;
                case Hash.GET_OFFSET_FROM_ENTITY_GIVEN_WORLD_COORDS:
                    return World.OffsetFrom((Entity)a[0].Value, new Vector3(Number(a[1]), Number(a[2]), Number(a[3])));
                case Hash.GET_SCREEN_COORD_FROM_WORLD_COORD:
                    float x, y;
                    bool onScreen = World.ToScreen(new Vector3(Number(a[0]), Number(a[1]), Number(a[2])), out x, out y);
                    ((OutputArgument)a[3]).Result = x;
                    ((OutputArgument)a[4]).Result = y;
                    return onScreen;
                case Hash.GET_CONTROL_NORMAL:
                    return (int)a[1].Value == 1 ? Game.MouseX : (int)a[1].Value == 2 ? Game.MouseY : 0f;
                case Hash.HAS_CHEAT_STRING_JUST_BEEN_ENTERED:
                    return Game.Cheat != null && Game.GenerateHash(Game.Cheat) == (int)a[0].Value;
                case Hash.SET_FOCUS_POS_AND_VEL:
                    World.Focus = new Vector3(Number(a[0]), Number(a[1]), Number(a[2]));
                    return null;
                case Hash.SET_FOCUS_ENTITY:
                    World.Focus = a[0].Value;
                    return null;
                case Hash.BEGIN_TEXT_COMMAND_DISPLAY_HELP:
                    World.HelpBuffer = "";
                    return null;
                case Hash.ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME:
                    World.HelpBuffer += (string)a[0].Value;
                    return null;
                case Hash.END_TEXT_COMMAND_DISPLAY_HELP:
                    World.HelpText = World.HelpBuffer;
                    return null;
            }
            bool named = Enum.IsDefined(typeof(Hash), hash);
            if (a.Length > 0 && (!named || hash.ToString().StartsWith("TASK_")))
            {
                Order order = new Order(named ? hash.ToString() : "0x" + ((ulong)hash).ToString("X16"), a.Skip(1).Select(arg => arg.Value).ToArray());
                Ped ped = PedOf(a[0]);
                if (World.OpenSequence != null && 0.Equals(a[0].Value)) World.OpenSequence.Steps.Add(order);
                else if (ped != null) ped.Order = order;
            }
            return null;
        }

        static float Number(InputArgument argument)
        {
            return Convert.ToSingle(argument.Value);
        }

        /// <summary>
        /// A ped argument is either the Ped itself or its handle.
        /// </summary>
        static Ped PedOf(InputArgument argument)
        {
            if (argument.Value is int) return World.Entities.OfType<Ped>().FirstOrDefault(ped => ped.Handle == (int)argument.Value);
            return argument.Value as Ped;
        }
    }
}
