/*
 * Checks the camera script's team and order rules by driving it the way the host does. Each test
 * spawns peds and vehicles, clicks them with Ctrl held through Scene, and then compares four
 * things: the printed messages, the help-text team summary, the blip colours and the task each
 * leader was given. Overview reads the summary only after a tick, so changes made by clicks are
 * checked once the script has updated. Expected strings such as "#3" rely on handles counting up
 * in creation order after the player.
 */
using System.Linq;
using GTA;
using GTA.Math;
using Xunit;

namespace RTSCamPAstebin.Tests
{
    /// <summary>The rules that the jobs rest on, grouped.</summary>
    public class RuleTests : Scene
    {
        /// <summary>
        /// Every test starts from the settled camera, so the world points passed to Click map to
        /// the same screen positions each run.
        /// </summary>
        public RuleTests()
        {
            EnterCamera();
        }

        /// <summary>
        /// One tick lets the script rebuild the help text: the team count, then one "Color
        /// [name]-members-" entry per team, joined by ~n~.
        /// </summary>
        static string Overview()
        {
            Run("tick");
            return World.HelpText;
        }

        [Fact]
        public void TeamColoursFollowTheNumberOfTeams()
        {
            // Deselecting after each claim makes every ped lead its own team; seven teams is more
            // than the five distinct colours, so the sixth and seventh both show Black.
            for (int i = 0; i < 7; i++)
            {
                Claim(NewPed(-3f + i, 4f + i));
                Deselect();
            }
            Assert.Equal("Teams: 7~n~Color [Yellow]-1-~n~Color [Red]-1-~n~Color [White]-1-~n~Color [Green]-1-~n~Color [Blue]-1-~n~Color [Black]-1-~n~Color [Black]-1-", Overview());
            // Skip(1) passes over the player, who exists before any spawned ped; only the first
            // five leaders have distinct colours to compare.
            Assert.Equal(new[] { BlipColor.Yellow, BlipColor.Red, BlipColor.White, BlipColor.Green, BlipColor.Blue }, World.Entities.OfType<Ped>().Skip(1).Take(5).Select(p => p.CurrentBlip.Color).ToArray());
        }

        [Fact]
        public void ClicksJoinLeaveAndSelectTeams()
        {
            Ped a = NewPed(0f, 5f), b = NewPed(2f, 6f), c = NewPed(-2f, 7f), d = NewPed(1f, 10f);
            // With no team selected, a starts a new yellow team, and that team stays selected for
            // the next clicks.
            Claim(a);
            Assert.Contains("Ped added to selected team.", Claim(b));
            Assert.Equal("Teams: 1~n~Color [Yellow]-2-", Overview());
            // A second click on a member of the selected team removes it and clears its group, so
            // the count drops back from 2 to 1.
            Assert.Contains("Ped removed from selected team.", Claim(b));
            Assert.Null(b.Group);
            Assert.Equal("Teams: 1~n~Color [Yellow]-1-", Overview());

            // Deselecting first makes c lead a new red team, which d then joins.
            Deselect();
            Claim(c);
            Claim(d);
            Assert.Equal("Teams: 2~n~Color [Yellow]-1-~n~Color [Red]-2-", Overview());
            // Clicking yellow's leader while red is selected leaves the counts unchanged, and
            // after a tick a's blip is white; c's click then reports a selected team instead of
            // removing it.
            Claim(a);
            Run("tick");
            Assert.Equal(BlipColor.White, a.CurrentBlip.Color);
            Assert.Contains("This ped is already part of a selected team", Claim(c));
            Assert.Equal("Teams: 2~n~Color [Yellow]-1-~n~Color [Red]-2-", Overview());
        }

        [Fact]
        public void AClickFindsTheDriverElseThePassengerElseANearbyPed()
        {
            Vehicle car = NewVehicle("car", 0f, 8f), empty = NewVehicle("car", 5f, 12f);
            Ped driver = NewPed(9f, 9f), passenger = NewPed(9f, 20f);
            Seat(driver, car, "driver");
            Seat(passenger, car, "passenger");
            // The click lands on the car, and the script picks its driver as the new leader.
            Click("Attack", car);
            Assert.Same(driver, driver.Group.Leader);
            Seat(driver, car, "out");
            driver.Position = new Vector3(20f, 20f, 0f);
            Deselect();
            // With the driver out and 20 units away, the same click on the car falls back to its
            // passenger.
            Click("Attack", car);
            Assert.Same(passenger, passenger.Group.Leader);
            // A click on ground a few units from the car must not clear the selection; both teams
            // remain.
            Assert.DoesNotContain("Teams deselected", Click("Attack", new Vector3(5f, 8.5f, 0f)));
            Assert.StartsWith("Teams: 2", Overview());

            Ped far = NewPed(0f, 38f);
            // Turning the camera brings the far ped into view; the click lands 3.5 units from it,
            // close enough to add it to the selected passenger team.
            Run("mouse 0 -9", "tick");
            Click("Attack", new Vector3(0f, 34.5f, 0f));
            Assert.Same(passenger.Group, far.Group);
        }

        [Fact]
        public void DeadLeadersAreReplacedAndDeadOrEmptyTeamsRemoved()
        {
            Ped a = NewPed(0f, 5f), b = NewPed(2f, 6f), c = NewPed(-2f, 7f);
            Claim(a);
            Claim(b);
            // After a tick, the dead leader's team passes to b, and a is released with no group,
            // persistence, keep-task flag or blip.
            Run("kill " + a.Handle, "tick");
            Assert.Same(b, b.Group.Leader);
            Assert.Equal("Teams: 1~n~Color [Yellow]-1-", Overview());
            Assert.Null(a.Group);
            Assert.False(a.IsPersistent || a.AlwaysKeepTask || a.CurrentBlip.Exists());

            // Killing the last member takes two ticks before the team disappears from the summary.
            Run("kill " + b.Handle, "tick 2");
            Assert.Equal("Teams: 0", Overview());
            Assert.Null(b.Group);
            Assert.False(b.IsPersistent || b.AlwaysKeepTask || b.CurrentBlip.Exists());

            // Claiming c twice first makes it a leader and then removes it, leaving an empty team
            // that the next tick drops.
            Claim(c);
            Claim(c);
            Run("tick");
            Assert.Equal("Teams: 0", Overview());
        }

        [Fact]
        public void OnFootLeadersFollowFriendsFightFoesAndBoardVehicles()
        {
            // The "PLAYER" group marks a ped as a friend; the default "CIVMALE" group makes it a
            // foe.
            Ped leader = NewPed(0f, 5f), friend = NewPed(2f, 6f, "PLAYER"), foe = NewPed(-2f, 7f);
            Vehicle empty = NewVehicle("car", 4f, 12f), friendCar = NewVehicle("car", -4f, 12f), foeCar = NewVehicle("bike", 0f, 14f);
            Ped friendDriver = NewPed(20f, 20f, "PLAYER"), foeDriver = NewPed(20f, 30f);
            Seat(friendDriver, friendCar, "driver");
            Seat(foeDriver, foeCar, "driver");
            Claim(leader);

            // The expected handles are leader 2, friend 3, foe 4, empty car 5, friend's car 6,
            // foe's bike 7, then the drivers 8 and 9.
            Click("Aim", friend);
            Assert.Equal("FollowToOffsetFromEntity(#3, (0, 0, 0), -1, 3)", leader.Order.ToString());
            Click("Aim", foe);
            Assert.Equal("FightAgainst(#4)", leader.Order.ToString());
            Click("Aim", empty);
            Assert.Equal("EnterVehicle(#5, Driver)", leader.Order.ToString());
            Assert.Contains("Enter as passenger", Click("Aim", friendCar));
            Assert.Equal("EnterVehicle(#6, Passenger)", leader.Order.ToString());
            // Aiming at a foe's vehicle orders a fight against its driver (#9), not against the
            // vehicle.
            Assert.Contains("Fight that driver", Click("Aim", foeCar));
            Assert.Equal("FightAgainst(#9)", leader.Order.ToString());

            // Ground clicks build a sequence: walk to the point, then fight hated targets around
            // it.
            Click("Aim", new Vector3(-1f, 9f, 0f));
            Assert.Equal("PerformSequence(TASK_FOLLOW_NAV_MESH_TO_COORD(-1, 9, 0, 5, 30000, 0, 0, 0), TASK_COMBAT_HATED_TARGETS_AROUND_PED(50, 0))", leader.Order.ToString());
        }

        [Fact]
        public void LeadersInVehiclesEscortFriendsFightFoesAndGetOut()
        {
            Ped leader = NewPed(0f, 5f);
            Vehicle own = NewVehicle("car", 3f, 9f), friendCar = NewVehicle("car", -4f, 12f), foeCar = NewVehicle("quad", -1f, 15f);
            Ped friendDriver = NewPed(20f, 20f, "PLAYER"), foeDriver = NewPed(20f, 30f);
            Seat(friendDriver, friendCar, "driver");
            Seat(foeDriver, foeCar, "driver");
            Claim(leader);
            // Once the leader is seated, a tick draws its marker above the vehicle it drives.
            Seat(leader, own, "driver");
            Run("tick");
            Assert.Contains(World.Markers, m => m.StartsWith("ChevronUpx2 at (3, 9, 4)"));

            Assert.Contains("Escort that car.", Click("Aim", friendCar));
            // Handles here are leader 2, own car 3, friend's car 4, foe's quad 5, then drivers 6
            // and 7, so the escort names both cars.
            Assert.Equal("TASK_VEHICLE_ESCORT(#3, #4, -1, 200, 53, 0, 0, 20)", leader.Order.ToString());
            Click("Aim", foeCar);
            Assert.Equal("FightAgainst(#7)", leader.Order.ToString());
            Assert.Contains("Leave the car.", Click("Aim", own));
            Assert.Equal("TASK_LEAVE_VEHICLE(#3, 0)", leader.Order.ToString());
            // Clearing the order proves that the next click alone sets it again: ground 4 units
            // from the leader's own car counts as a click on that car.
            leader.Order = null;
            Click("Aim", own.Position + new Vector3(0f, 4f, 0f));
            Assert.Equal("TASK_LEAVE_VEHICLE(#3, 0)", leader.Order.ToString());
        }

        [Fact]
        public void HeliLeadersProtectFriendsAndLandBeforeLeaving()
        {
            Ped leader = NewPed(0f, 5f), friendDriver = NewPed(20f, 20f, "PLAYER");
            Vehicle heli = NewVehicle("heli", 3f, 9f, 4f), friendCar = NewVehicle("car", -4f, 12f);
            Ped foe = NewPed(-2f, 7f);
            Seat(friendDriver, friendCar, "driver");
            Claim(leader);
            Seat(leader, heli, "driver");

            Assert.Contains("Protect him (Heli)", Click("Aim", friendCar));
            // The protect order targets the friend's driver rather than the car.
            Assert.Same(friendDriver, leader.Order.Arguments[1]);
            Assert.Contains("Land the heli.", Click("Aim", heli));
            Assert.Equal("TASK_HELI_MISSION(4, 0, 0, 3, 9, 0, 20, 40, 1, 36, 15, 15, -1, 1)", leader.Order.ToString());
            Click("Aim", foe);
            // Once the leader is fighting, a land order is issued as a one-step sequence.
            Click("Aim", heli);
            Assert.Equal("PerformSequence(TASK_HELI_MISSION(4, 0, 0, 3, 9, 0, 20, 40, 1, 36, 15, 15, -1, 1))", leader.Order.ToString());
            // Only with the heli down at ground height does aiming at it give a plain leave order.
            heli.Position = new Vector3(3f, 9f, 0f);
            Assert.Contains("Leave the heli.", Click("Aim", heli));
            Assert.Equal("LeaveVehicle()", leader.Order.ToString());
        }

        [Fact]
        public void DrivingPicksStyleSpeedAndStopDistanceByTheWay()
        {
            Ped leader = NewPed(0f, 5f);
            Vehicle car = NewVehicle("car", 0f, 0f);
            Claim(leader);
            Seat(leader, car, "driver");
            Vector3 target = new Vector3(0f, 12f, 0f);
            // Five car positions relative to the target at (0, 12), each with the expected speed,
            // style and stop distance; for example, from (0, -20) the car is 32 away and gets
            // speed 5 and stop 5, while from (0, 320) it is 308 away and gets stop 50.
            var cases = new[]
            {
                new { At = new Vector3(0f, -20f, 0f), Speed = 5f, Style = 262708, Stop = 5f },
                new { At = new Vector3(30f, -20f, 0f), Speed = 20f, Style = 262708 + 4194304, Stop = 5f },
                new { At = new Vector3(0f, -100f, 0f), Speed = 20f, Style = 262711, Stop = 4f },
                new { At = new Vector3(0f, 320f, 0f), Speed = 20f, Style = 262711, Stop = 50f },
                new { At = new Vector3(0f, 30f, 0f), Speed = 5f, Style = 1024, Stop = 5f },
            };
            foreach (var way in cases)
            {
                car.Position = way.At;
                Click("Aim", target);
                Assert.Equal("TASK_VEHICLE_DRIVE_TO_COORD_LONGRANGE", leader.Order.Name);
                // Arguments 1 to 3 hold the target, rounded to one decimal so that float error in
                // the picked point still matches 0, 12, 0.
                Assert.Equal(new object[] { car.Handle, 0f, 12f, 0f, way.Speed, way.Style, way.Stop }, leader.Order.Arguments.Select((a, i) => i >= 1 && i <= 3 ? (object)(float)System.Math.Round((float)a, 1) : a));
            }

            Vehicle heli = NewVehicle("heli", 0f, -50f, 30f);
            Seat(leader, heli, "driver");
            Click("Aim", target);
            Assert.Equal("TASK_VEHICLE_DRIVE_TO_COORD", leader.Order.Name);
            // From the fifth argument on, the Model is compared by its kind so that the array
            // holds plain values.
            Assert.Equal(new object[] { 15f, 0, "heli", 6, 200f, 5f }, leader.Order.Arguments.Skip(4).Select(a => a is Model ? ((Model)a).Kind : a));

            // Even with the leader out of the heli, 250 units away on foot, the order is still a
            // vehicle drive-to-coord.
            Seat(leader, heli, "out");
            heli.Position = new Vector3(0f, -250f, 0f);
            leader.Position = heli.Position;
            Click("Aim", target);
            Assert.Equal("TASK_VEHICLE_DRIVE_TO_COORD", leader.Order.Name);
        }

        [Fact]
        public void WheelSetsTheHeightBandWithin3And95()
        {
            // Holding Sprint with the wheel moves the height band to its top: the camera ends up
            // 100 above the player, and Z stays within 93 to 95.
            Run("hold Sprint", "hold WeaponWheelPrev", "tick 30", "release WeaponWheelPrev", "release Sprint", "tick 300");
            Assert.InRange(Cam.Position.Z, 93f, 95f);
            Assert.Equal(100f, Cam.Position.Z - Player.Position.Z, 3);
            Vector3 ahead = ScriptTest.RotationToDirection(Cam.Rotation);
            Vector3 before = Cam.Position;
            Run("hold MoveUpOnly", "tick", "release MoveUpOnly");
            // At the top band, one tick of MoveUpOnly moves 2 units along the view direction.
            Assert.Equal(before.Y + 2f * ahead.Y, Cam.Position.Y, 3);

            // Wheeling the other way moves the band to its bottom, 8 above the player, where one
            // step is only 0.4 units.
            Run("hold WeaponWheelNext", "hold Sprint", "tick 30", "release Sprint", "release WeaponWheelNext", "tick 300");
            Assert.InRange(Cam.Position.Z, 1f, 3f);
            Assert.Equal(8f, Cam.Position.Z - Player.Position.Z, 3);
            before = Cam.Position;
            Run("hold MoveUpOnly", "tick");
            Assert.Equal(before.Y + 0.4f * ahead.Y, Cam.Position.Y, 3);
            // One wheel notch up raises the height to 9; with Jump held, MoveUpOnly then also
            // moves along the view's Z component.
            Run("release MoveUpOnly", "hold WeaponWheelPrev", "tick", "release WeaponWheelPrev", "hold Jump", "tick");
            Assert.Equal(9f, Cam.Position.Z - Player.Position.Z, 3);
            before = Cam.Position;
            Run("hold MoveUpOnly", "tick");
            Assert.Equal(before.Z + ahead.Z, Cam.Position.Z, 3);
        }
    }
}
