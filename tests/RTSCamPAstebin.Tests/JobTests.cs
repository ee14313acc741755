/*
 * Checks the camera script through the stub host, one test for each job. Each test feeds host
 * commands through Run and then asserts on the stub world's cameras, peds, markers, help text,
 * focus and time scale. Input set by hold, press, mouse or cheat is read only during a tick, and
 * press, cheat and mouse last for that one frame only. A key command instead reaches the scripts
 * at once, with no tick. Each tick advances game time by 50 ms and clears the markers and help
 * text first, so assertions see only what the last tick drew.
 */
using GTA;
using GTA.Math;
using Xunit;

namespace RTSCamPAstebin.Tests
{
    /// <summary>One test a job of ../shared/JOBS.md, through the host's commands.</summary>
    public class JobTests : Scene
    {
        [Fact]
        public void StartMakesTheCameraAndUnloadRestoresTheGameCamera()
        {
            // Before any tick, Cam is expected to sit at the player's position. Stop then disposes
            // the loaded scripts, after which the game's own camera (null) must render again and
            // Cam must be destroyed.
            Assert.Equal(Player.Position, Cam.Position);
            Run("cheat rts", "tick");
            Host.Program.Stop();
            Assert.Null(World.RenderingCamera);
            Assert.True(Cam.Destroyed);
        }

        [Fact]
        public void RtsCheatEntersAndLeavesTheCameraAndContextLeavesToo()
        {
            Player.Position = new Vector3(3f, 4f, 0f);
            Run("cheat rts", "tick");
            Assert.Same(Cam, World.RenderingCamera);
            Assert.Equal(new Vector3(3f, 4f, 0f), Cam.Position);
            Assert.True(Game.Player.IgnoredByEveryone);

            // tick 60 lets 60 frames (3000 ms of game time) pass before the cheat is entered a
            // second time. After that, the player is expected 9 below the camera height it left
            // and to be the focus again.
            Run("tick 60", "cheat rts", "tick");
            Assert.Null(World.RenderingCamera);
            Assert.Same(Player, World.Focus);
            Assert.Equal(Cam.Position.Z - 9f, Player.Position.Z, 3);
            Assert.False(Game.Player.IgnoredByEveryone);

            // The Context press lasts for the second tick only, and that single frame must be
            // enough to leave the camera.
            Run("cheat rts", "tick", "press Context", "tick");
            Assert.Null(World.RenderingCamera);
        }

        [Fact]
        public void MouseTurnsAndMoveKeysFlyTheCamera()
        {
            EnterCamera();
            // Frame clears the mouse after the first of the two ticks, so the expected rotation
            // (-60, 0, -10) and player heading of 10 must come from that one frame of input.
            Run("mouse 2 0", "tick 2");
            Assert.Equal(new Vector3(-60f, 0f, -10f), Cam.Rotation);
            Assert.InRange(Cam.Position.Z, 8f, 10f);
            Assert.Equal(Cam.Position.Z - 15f, Player.Position.Z, 3);
            Assert.Equal(10f, Player.Rotation.Z);

            Vector3 before = Cam.Position;
            Vector3 ahead = ScriptTest.RotationToDirection(Cam.Rotation);
            // A held control stays held for every tick until it is released, so this single tick
            // must move the camera by exactly one ahead vector in X and Y.
            Run("hold MoveUpOnly", "tick");
            Assert.Equal(before.X + ahead.X, Cam.Position.X, 3);
            Assert.Equal(before.Y + ahead.Y, Cam.Position.Y, 3);
            before = Cam.Position;
            // With Sprint also held, the same single tick must move four times as far along Y.
            Run("hold Sprint", "tick", "release Sprint", "release MoveUpOnly");
            Assert.Equal(before.Y + 4f * ahead.Y, Cam.Position.Y, 3);

            before = Cam.Position;
            Run("hold MoveDownOnly", "tick", "release MoveDownOnly");
            Assert.Equal(before.Y - ahead.Y, Cam.Position.Y, 3);
            before = Cam.Position;
            // The 12 extra ticks after the release check that the focus ends on the camera's final
            // position, not only that the camera moved right.
            Run("hold MoveRightOnly", "tick", "release MoveRightOnly", "tick 12");
            Assert.True(Cam.Position.X > before.X + 0.1f);
            Assert.Equal(Cam.Position, World.Focus);

            // A downward mouse push on the next frame is expected to leave the pitch at exactly
            // -99.
            Run("mouse 0 8", "tick");
            Assert.Equal(-99f, Cam.Rotation.X);
        }

        [Fact]
        public void SpaceAlternatesTheTimeScaleOnlyInTheCamera()
        {
            // Outside the camera, Space must leave a preset 0.5 alone. Inside, each stroke goes
            // from 1 to 0.1 and back without any tick, because the key command raises KeyDown and
            // KeyUp directly.
            Game.TimeScale = 0.5f;
            Run("key Space");
            Assert.Equal(0.5f, Game.TimeScale);
            EnterCamera();
            Run("key Space");
            Assert.Equal(1f, Game.TimeScale);
            Run("key Space");
            Assert.Equal(0.1f, Game.TimeScale);
            Run("key Space");
            Assert.Equal(1f, Game.TimeScale);
        }

        [Fact]
        public void HelpTextCountsTheTeamsAndTheirPeds()
        {
            EnterCamera();
            Claim(NewPed(0f, 5f));
            Claim(NewPed(2f, 6f));
            Deselect();
            Claim(NewPed(-2f, 7f));
            Run("tick");
            // The first two claims land in one selected team. After Deselect, the third claim
            // starts a second team. In the text, ~n~ separates the lines, and the teams are listed
            // in creation order, Yellow with 2 peds and then Red with 1.
            Assert.Equal("Teams: 2~n~Color [Yellow]-2-~n~Color [Red]-1-", World.HelpText);
        }

        [Fact]
        public void ClickingAPedMakesItLeaderOfANewSelectedTeam()
        {
            EnterCamera();
            Ped ped = NewPed(0f, 5f);
            string said = Claim(ped);
            Assert.Contains("New Team added, ColorColor [Yellow].", said);
            Run("tick");
            Assert.Same(ped, ped.Group.Leader);
            Assert.True(ped.IsPersistent && ped.AlwaysKeepTask && ped.IsPriorityTargetForEnemies);
            Assert.Equal(Game.GenerateHash("PLAYER"), ped.RelationshipGroup);
            Assert.Equal(BlipColor.White, ped.CurrentBlip.Color);
            Assert.Contains(World.Markers, m => m.StartsWith("UpsideDownCone"));
            // Markers are cleared at the start of every frame. The cone must be drawn on the first
            // tick, then be absent from the frame drawn 20 ticks (1000 ms) later.
            Run("tick 20");
            Assert.DoesNotContain(World.Markers, m => m.StartsWith("UpsideDownCone"));
        }

        [Fact]
        public void AimingAtTheGroundSendsTheLeaderThere()
        {
            EnterCamera();
            Ped ped = NewPed(0f, 5f);
            Claim(ped);
            // Recorded arguments leave out the ped, so index 1 is the target's Y. Index 3 must be
            // 1 when the leader is 7 away (5 to 12) and 4 when it is 17 away (-5 to 12).
            Click("Aim", new Vector3(0f, 12f, 0f));
            Assert.Equal("TASK_FOLLOW_NAV_MESH_TO_COORD", ped.Order.Name);
            Assert.Equal(12f, (float)ped.Order.Arguments[1], 1);
            Assert.Equal(1f, ped.Order.Arguments[3]);

            ped.Position = new Vector3(0f, -5f, 0f);
            Click("Aim", new Vector3(0f, 12f, 0f));
            Assert.Equal(4f, ped.Order.Arguments[3]);
        }

        [Fact]
        public void SelectedTeamsAreMarkedAndLoseTheirDead()
        {
            EnterCamera();
            Ped leader = NewPed(0f, 5f), member = NewPed(2f, 6f);
            Claim(leader);
            Claim(member);
            Run("tick");
            // Markers are expected 2 above each ped, ChevronUpx2 on the leader and ChevronUpx1 on
            // the member. Their text comes from DrawMarker with Vector3's two-decimal form.
            Assert.Contains(World.Markers, m => m.StartsWith("ChevronUpx2 at (0, 5, 2)"));
            Assert.Contains(World.Markers, m => m.StartsWith("ChevronUpx1 at (2, 6, 2)"));
            Assert.Equal(BlipColor.White, member.CurrentBlip.Color);

            // One tick after the member dies, the count must fall to one. The member must lose
            // persistence, its kept task and its blip.
            Run("kill " + member.Handle, "tick");
            Assert.Equal("Teams: 1~n~Color [Yellow]-1-", World.HelpText);
            Assert.False(member.IsPersistent || member.AlwaysKeepTask || member.CurrentBlip.Exists());
            Deselect();
            Run("tick");
            // While its team is selected, the leader's blip shows White, as the member's did
            // above. Once deselected, the blip takes the team colour, Yellow.
            Assert.Equal(BlipColor.Yellow, leader.CurrentBlip.Color);
        }

        [Fact]
        public void CursorPointsMapThroughTheCamera()
        {
            EnterCamera();
            Ped ped = NewPed(1f, 7f);
            Vector2 screen;
            Assert.True(ScriptTest.WorldToScreenRel(ped.Position, out screen));
            // The ray from the camera back through the ped's screen point must point at the ped
            // within 0.001 once both directions are normalised.
            Vector3 aim = ScriptTest.ScreenRelToWorld(Cam.Position, Cam.Rotation, screen) - Cam.Position;
            Vector3 toPed = ped.Position - Cam.Position;
            aim.Normalize();
            toPed.Normalize();
            Assert.True(aim.DistanceTo(toPed) < 0.001f);

            // The first loaded script is expected to be the ScriptTest instance, and its raycast
            // through the ped's screen point must hit that ped.
            ScriptTest script = (ScriptTest)Host.Program.Scripts[0];
            Assert.Same(ped, script.RaycastEverything(screen));
            Assert.Null(script.RaycastEverything(new Vector2(0.9f, -0.9f)));
            // The point opposite the ped, behind the camera, must not be reported on screen.
            Assert.False(ScriptTest.WorldToScreenRel(Cam.Position - toPed, out screen));
        }
    }
}
