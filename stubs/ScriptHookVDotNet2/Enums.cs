// Stand-in for the script host's API (GTA): the enums that src/ calls, with only the members it
// names.
namespace GTA
{
    public enum Control
    {
        Aim,
        Attack,
        Context,
        Jump,
        MoveDownOnly,
        MoveLeftOnly,
        MoveRightOnly,
        MoveUpOnly,
        Sprint,
        WeaponWheelNext,
        WeaponWheelPrev,
    }

    public enum MarkerType
    {
        ChevronUpx1,
        ChevronUpx2,
        UpsideDownCone,
    }

    public enum BlipColor
    {
        White,
        Red,
        Green,
        Blue,
        Yellow,
    }

    public enum Relationship
    {
        Neutral,
        Respect,
    }

    public enum VehicleSeat
    {
        Driver,
        Passenger,
    }

    public enum IntersectOptions
    {
        Everything,
        Map,
    }
}
