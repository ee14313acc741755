/*
 * Runs a top-down strategy camera: each tick OnTick draws the click marker, keeps world focus on
 * the camera, updates or removes teams, clamps the camera tuning values, calls HandleRTSCam, then
 * toggles between the normal view and the RTS camera. While the camera renders, HandleRTSCam hides
 * the player under it and either flies the camera from the move and look controls or, with Ctrl
 * held, turns cursor clicks into rays through ScreenRelToWorld and RaycastGeneral. A left click
 * builds and selects teams of peds; a right click sends each selected team's leader to a point,
 * vehicle or ped through GoThereSmart, DriveTo, Escort and LeaveVehicle.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using GTA;
using GTA.Native;
using GTA.Math;
using Control = GTA.Control;

namespace RTSCamPAstebin
{
    /// <summary>
    /// Script subclass whose three handlers are attached in the constructor; all state lives in
    /// instance fields shared across ticks, so the camera and the Teams list persist until the
    /// script is disposed.
    /// </summary>
    public class ScriptTest : Script
    {
        // CAMERA STUFF////////////////////////////////////////////////////////////////////////////////
        Camera RTSCam = World.CreateCamera(Game.Player.Character.Position, new Vector3(0f, 0f, 0f), 60);

        /// <summary>
        /// Per-tick movement step, built up by each pressed direction and dropped back to 0 at the
        /// end of every camera-move tick.
        /// </summary>
        float modifier = 1f;
        /// <summary>
        /// Vertical speed added to the camera's Z each tick while height is auto-adjusted; nudged
        /// in steps of 0.05 and clamped to -0.5..0.5 in OnTick.
        /// </summary>
        float smoothcam;
        /// <summary>
        /// Only clamped from above at 2 in OnTick; no other code here reads or writes it.
        /// </summary>
        float smoothcamHoriz;
        /// <summary>
        /// Target clearance between the camera and the ground below it, kept within 3..95 by OnTick
        /// and also used to place the player under the camera.
        /// </summary>
        int DesiredHeight = 10;

        // DEBUG STUFF
        public static bool Debug = true;

        /// <summary>
        /// Set true while Ctrl is held in the RTS view and false in camera-move mode.
        /// </summary>
        bool IsCursorOn;

        /// <summary>
        /// Game time after which the next focus update may run; pushed 500 ms ahead each time it
        /// fires.
        /// </summary>
        int GameTimeRef;

        /// <summary>
        /// Point of the last click; Vector3.Zero means no marker is pending.
        /// </summary>
        Vector3 clickon = Vector3.Zero;
        /// <summary>
        /// Game time until which the click marker stays visible, set 1000 ms ahead on each click.
        /// </summary>
        int clickreftime = Game.GameTime;

        // TEAM STUFF//////////////////////////////////////////////////////////////////////////////////

        public static int TeamsRLGroup = World.AddRelationshipGroup("TeamsRLGroup");

        /// <summary>
        /// Every team created by left clicks, in creation order; the count also picks the colour of
        /// the next team.
        /// </summary>
        List<Team> Teams = new List<Team>();

        ////////////////////////////////////////////////////////////////////////////////////////////////
        public ScriptTest()
        {
            // Ticks drive the camera and teams, KeyDown handles the slow-motion toggle and KeyUp
            // does nothing.
            Tick += OnTick;
            KeyDown += OnKeyDown;
            KeyUp += OnKeyUp;
        }

        /// <summary>
        /// Order per tick: marker, focus, teams, clamping, camera handling, then the view toggle,
        /// so the toggle check sees the camera state HandleRTSCam has just used.
        /// </summary>
        private void OnTick(object sender, EventArgs e)
        {
            // just handles clickon
            
            if (clickon != Vector3.Zero)
            {
                // The cone sits 2 units above the hit point and is drawn every tick until
                // clickreftime passes, after which clickon is reset so the check stops.
                if (clickreftime > Game.GameTime) World.DrawMarker(MarkerType.UpsideDownCone, clickon + new Vector3(0f, 0f, 2f), new Vector3(0f, 0f, 0f), new Vector3(0f, 0f, 0f), new Vector3(1f, 1f, 1f), Color.White);
                else clickon = Vector3.Zero;
            }

            // Throttles the focus update to once every 500 ms rather than every tick.
            if (Game.GameTime > GameTimeRef)
            {
                // E.g. at game time 12000 the next update runs once the time exceeds 12500.
                GameTimeRef = Game.GameTime + 500;

                // makes the camera hear something lol
                if (World.RenderingCamera == RTSCam)
                {
                    var pos = RTSCam.Position;
                    // Moves the world focus to the camera with zero velocity; leaving the RTS view
                    // hands focus back to the player character.
                    Function.Call(Hash.SET_FOCUS_POS_AND_VEL, pos.X, pos.Y, pos.Z, 0.0f, 0.0f, 0.0f);
                }
            }

            // Handles teams (which also handles entering and exiting vehicles)
            for (int i = 0; i < Teams.Count; i++)
            {
                // At most one removed team is handled per tick: after removing it the loop breaks,
                // so teams after it are not handled until the next tick.
                Team team = Teams[i];
                if (team.RemoveMe)
                {
                    // Clear runs before the team is taken out of the list, while the Team is still
                    // reachable from here.
                    team.Clear();
                    Teams.Remove(team);
                    break;
                }
                else team.Handle();
            }

            // makes sure everything's in the right bounds
            if (smoothcam > 0.5f) smoothcam = 0.5f;
            // Applied before HandleRTSCam, so a value pushed past ±0.5 there is used once and then
            // clamped on the next tick.
            if (smoothcam < -0.5f) smoothcam = -0.5f;

            if (smoothcamHoriz > 2f) smoothcamHoriz = 2f;

            // DesiredHeight can change by 5 per tick under the height keys; these two lines pull
            // it back, e.g. 97 becomes 95.
            if (DesiredHeight < 3) DesiredHeight = 3;
            if (DesiredHeight > 95) DesiredHeight = 95;

            // handles rts camera control functions
            HandleRTSCam();

            // puts you in this cam if you use the cheat "rts"
            if (WasCheatStringJustEntered("rts") || (Game.IsControlJustPressed(2, Control.Context) && RTSCam == World.RenderingCamera))
            {
                // Entering the cheat again, or the Context control while in the RTS view, switches
                // back to the normal view.
                if (World.RenderingCamera == RTSCam)
                {
                    // Focus goes back to the player before rendering leaves the RTS camera,
                    // undoing the focus set every 500 ms.
                    Function.Call(Hash.SET_FOCUS_ENTITY, Game.Player.Character);
                    Function.Call((Hash)0x8183455E16C42E3A);
                    Function.Call((Hash)0x3E93E06DB8EF1F30);
                    World.RenderingCamera = null;
                    // Drops the player just below the camera, e.g. with DesiredHeight 10 at 9
                    // units under it, rather than at the hidden spot HandleRTSCam kept them at.
                    Game.Player.Character.Position = RTSCam.Position + new Vector3(0, 0, -DesiredHeight + 1f);
                    // Lifted here because entering the RTS view sets it, so other peds ignore the
                    // hidden player only while the camera is active.
                    Game.Player.IgnoredByEveryone = false;
                }
                else
                {
                    // The camera starts at the player's position and is lifted to DesiredHeight
                    // afterwards by the smoothcam steps in HandleRTSCam.
                    RTSCam.Position = Game.Player.Character.Position;
                    World.RenderingCamera = RTSCam;
                    Game.Player.IgnoredByEveryone = true;
                }
            }
        }

        // slowmo feature
        bool ShouldSlowmo;
        /// <summary>
        /// Only reacts while the RTS camera renders, so Space keeps its normal role elsewhere.
        /// </summary>
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (World.RenderingCamera == RTSCam)
            {
                if (e.KeyCode == Keys.Space)
                {
                    // The scale is set from the flag before it flips: starting from false, the
                    // first press sets 1, the second 0.1, the third 1 again.
                    if (ShouldSlowmo) Game.TimeScale = 0.1f;
                    else Game.TimeScale = 1f;
                    ShouldSlowmo = !ShouldSlowmo;
                }
            }
        }

        private void OnKeyUp(object sender, KeyEventArgs e)
        {
        }

        public static void DrawLine(Vector3 from, Vector3 to)
        {
            // Draws a single-frame line in opaque yellow (255, 255, 0, 255), so it has to be
            // called every tick to stay visible.
            Function.Call(Hash.DRAW_LINE, from.X, from.Y, from.Z, to.X, to.Y, to.Z, 255, 255, 0, 255);
        }

        // this function is all you
        Vector3 LastCamPos;
        /// <summary>
        /// Called every tick; it does nothing unless the RTS camera is rendering. With Ctrl held it
        /// handles clicks for team selection and orders, otherwise it flies the camera.
        /// </summary>
        private void HandleRTSCam()
        {
            Vector2 cursorPosScaled = new Vector2(Cursor.Position.X, Cursor.Position.Y);

            // Maps pixels to -1..1, the same range WorldToScreenRel returns; e.g. X 1440 on a
            // 1920-wide screen gives 1440/1920*2-1 = 0.5.
            cursorPosScaled = new Vector2(cursorPosScaled.X / Game.ScreenResolution.Width * 2 - 1, cursorPosScaled.Y / Game.ScreenResolution.Height * 2 - 1); // Scale it to -1 <-> 1
            
            // Stored before any movement so a tick without movement input can put the camera back
            // where it started.
            LastCamPos = RTSCam.Position;

            if (World.RenderingCamera == RTSCam)
            {
                // The player is held DesiredHeight+5 below the camera each tick, e.g. 15 units
                // under it for height 10, and faces the negated camera yaw.
                Game.Player.Character.Position = RTSCam.Position + new Vector3(0, 0, -DesiredHeight - 5);
                Game.Player.Character.Rotation = new Vector3(0, 0, -RTSCam.Rotation.Z);

                // team overview
                string helptext = "Teams: " + Teams.Count;
                foreach (Team team in Teams)
                {
                    // Each team adds one line of colour and member count to the help text, shown
                    // for this frame only.
                    helptext = helptext + "~n~" + team.color + "-" + team.PedTeam.Count + "-";
                }
                DisplayHelpTextThisFrame(helptext);

                Function.Call((Hash)0xCB7CC0D58405AD41, 200f);
                Function.Call((Hash)0x1279E861A329E73F, RTSCam.Position.X, RTSCam.Position.Y);

                // only allow the controls the camera needs
                Function.Call(Hash.DISABLE_ALL_CONTROL_ACTIONS, 0);
                // 1 and 2 are the same control indices read below for look left/right and up/down;
                // everything else stays disabled while the RTS camera is active.
                Function.Call(Hash.ENABLE_CONTROL_ACTION, 0, 1);
                Function.Call(Hash.ENABLE_CONTROL_ACTION, 0, 2);
                Function.Call(Hash.ENABLE_CONTROL_ACTION, 0, 239);
                Function.Call(Hash.ENABLE_CONTROL_ACTION, 0, 240);
                Function.Call(Hash.ENABLE_CONTROL_ACTION, 0, 200);
                Function.Call(Hash.ENABLE_CONTROL_ACTION, 0, 15);
                Function.Call(Hash.ENABLE_CONTROL_ACTION, 0, 14);

                // debug thing
                if (Game.IsKeyPressed(Keys.ControlKey))
                {
                    Function.Call((Hash)0xAAE7CE1D63167423);

                    if (!IsCursorOn)
                    {
                        IsCursorOn = true;
                    }

                    // claim ped
                    if (Game.IsControlJustPressed(2, Control.Attack))
                    {
                        // Cast from the camera through the cursor; HitCoords is Vector3.Zero when
                        // nothing was hit, which the checks below treat as no hit.
                        RaycastResult CursorRay = RaycastGeneral(cursorPosScaled);

                        clickreftime = Game.GameTime + 1000;
                        clickon = CursorRay.HitCoords;

                        Entity CursorEntity = null;

                        if (CursorRay.DitHitEntity) CursorEntity = CursorRay.HitEntity;
                        else if (CursorRay.HitCoords != Vector3.Zero)
                        {
                            // try to find something nearby
                            float searchrad = 1f;
                            // Beyond 30 units from the camera the ped search radius grows from 1
                            // to 4, since a click is less precise at distance.
                            if(RTSCam.Position.DistanceTo(clickon) > 30) searchrad = 4f;

                            Ped[] collided = World.GetNearbyPeds(CursorRay.HitCoords, searchrad);
                            // Peds are preferred; vehicles within 5 units are tried only when no
                            // ped is found.
                            if (collided.Length > 0) CursorEntity = collided[0];
                            else
                            {
                                Vehicle[] collidedVEH = World.GetNearbyVehicles(CursorRay.HitCoords, 5f);
                                if (collidedVEH.Length > 0) CursorEntity = collidedVEH[0];
                            }
                        }
                        
                        if (CanWeUse(CursorEntity))
                        {
                            // A clicked vehicle is swapped for its driver, or else its first
                            // passenger; an empty vehicle stays a vehicle and is then ignored by
                            // the ped check below.
                            if(CursorEntity.Model.IsVehicle)
                            {
                                Vehicle veh = CursorEntity as Vehicle;
                                Ped driver = veh.Driver;
                                if (CanWeUse(driver)) CursorEntity = driver;
                                else
                                {
                                    foreach(Ped pass in veh.Passengers)
                                    {
                                        CursorEntity = pass;
                                        break;
                                    }
                                }
                            }
                            if(CanWeUse(CursorEntity))
                            {
                                if (CursorEntity.Model.IsPed)
                                {
                                    Ped CursorPed = CursorEntity as Ped;

                                    bool NoTeamsYet = false;

                                    if (Teams.Count == 0) NoTeamsYet = true;
                                    
                                    // check if ped is in the selected team already
                                    int TeamValue = 0;

                                    // Checks teams in order. A team holding the ped toggles it:
                                    // removed if the team is selected, otherwise the team is
                                    // selected. A selected team not holding it takes the ped
                                    // unless another team has it. Otherwise TeamValue counts a
                                    // team where the ped is absent.
                                    foreach(Team team in Teams)
                                    {
                                        if (team.PedTeam.Contains(CursorPed))
                                        {
                                            if (team.Selected == true)
                                            {
                                                // The break skips the other teams, and TeamValue
                                                // stays below Teams.Count, so no new team is made.
                                                if (Debug) UI.Notify("Ped removed from selected team.");
                                                team.RemoveMember(CursorPed);
                                                break;
                                            }
                                            else
                                            {
                                                team.Selected = true;
                                                break;
                                            }
                                        }
                                        else if(team.Selected == true)
                                        {
                                            // go through all the teams again to make sure this ped isnt any other team, or if it is, move it to this team
                                            bool PedFoundInNothing = true;
                                            foreach(Team team2 in Teams)
                                            {
                                                // Finding the ped in another team ends HandleRTSCam
                                                // for this tick, so the right-click check below is
                                                // also skipped.
                                                if(team2.PedTeam.Contains(CursorPed) && team2 != team)
                                                {
                                                    PedFoundInNothing = false;
                                                    if (team2.Selected == true)
                                                    {
                                                        UI.Notify("This ped is already part of a selected team");
                                                        return;
                                                    }
                                                    else
                                                    {
                                                        team2.Selected = true;
                                                        return;
                                                    }
                                                }
                                            }
                                            if(PedFoundInNothing == false) continue;

                                            // Reached only when no other team holds the ped, so
                                            // the ped ends up in one team at a time.
                                            team.AddMember(CursorPed);
                                            if (Debug) UI.Notify("Ped added to selected team.");
                                            break;
                                        }
                                        else
                                        {
                                            bool PedFoundInOtherTeam = false;
                                            foreach (Team team2 in Teams)
                                            {
                                                if (team2.PedTeam.Contains(CursorPed) && team2 != team)
                                                {
                                                    PedFoundInOtherTeam = true;
                                                    if (team2.Selected == true)
                                                    {
                                                        if (Debug) UI.Notify("Ped removed from th other selected team.");
                                                        team2.RemoveMember(CursorPed);
                                                        return;
                                                    }
                                                    else
                                                    {
                                                        team2.Selected = true;
                                                        return;
                                                    }
                                                }
                                            }
                                            
                                            // Counted only for an unselected team when no other
                                            // team holds the ped either.
                                            if (PedFoundInOtherTeam == false)
                                            {
                                                TeamValue++;
                                                if (Debug) UI.Notify("No other teams contain this ped, creating new team");
                                            }
                                        }
                                    }

                                    // makes sure we can add team
                                    if ((TeamValue == Teams.Count || NoTeamsYet) && CanWeUse(CursorPed))
                                    {
                                        Color color = Color.Yellow;
                                        // Colour follows the count before adding: 0 Yellow, 1 Red,
                                        // 2 White, 3 Green, 4 Blue, 5 or more Black.
                                        if (Teams.Count == 1) color = Color.Red;
                                        if (Teams.Count == 2) color = Color.White;
                                        if (Teams.Count == 3) color = Color.Green;
                                        if (Teams.Count == 4) color = Color.Blue;
                                        if (Teams.Count > 4) color = Color.Black;

                                        Team newTeam = new Team(CursorPed, color);
                                        Teams.Add(newTeam);
                                        // The new team is selected, so further clicks with it
                                        // selected add peds to it.
                                        newTeam.Selected = true;
                                        if (Debug) UI.Notify("New Team added, Color" + color.ToString() + ".");
                                    }
                                }
                            }
                        }
                        else
                        {
                            // A click that finds no usable entity deselects every team.
                            foreach (Team team in Teams)
                            {
                                team.Selected = false;
                            }
                            if (Debug) UI.Notify("Teams deselected");
                        }
                    }

                    // tell ped what to do
                    if (Game.IsControlJustPressed(2, Control.Aim))
                    {
                        // Uses the same ray as selection, but with no nearby search, so only a
                        // direct entity hit counts as a target.
                        RaycastResult CursorRay = RaycastGeneral(cursorPosScaled);

                        clickreftime = Game.GameTime + 1000;
                        clickon = CursorRay.HitCoords;

                        Entity CursorEntity = null;

                        if (CursorRay.DitHitEntity) CursorEntity = CursorRay.HitEntity;

                        foreach (Team team in Teams)
                        {
                            // Each selected team with a usable leader gets the same order; only
                            // the leader is tasked here.
                            if (team.Selected && CanWeUse(team.Leader()))
                            {
                                if (CanWeUse(CursorEntity))
                                {
                                    if (CursorEntity.Model.IsVehicle)
                                    {
                                        Vehicle veh = CursorEntity as Vehicle;

                                        if (CanWeUse(team.Leader().CurrentVehicle))
                                        {
                                            // Clicking the leader's own vehicle orders it out;
                                            // another vehicle with a friendly or respected driver
                                            // is escorted, a hostile driver is fought.
                                            if (team.Leader().CurrentVehicle.Handle == CursorEntity.Handle) LeaveVehicle(team);
                                            else
                                            {
                                                Ped driver = veh.Driver;
                                                if (CanWeUse(driver))
                                                {
                                                    if (team.Leader().RelationshipGroup == driver.RelationshipGroup || team.Leader().GetRelationshipWithPed(driver) == Relationship.Respect) Escort(team, driver);
                                                    else team.Leader().Task.FightAgainst(driver);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            Ped driver = veh.Driver;
                                            if (CanWeUse(driver))
                                            {
                                                // Friendly means same relationship group or a
                                                // Respect relationship; friends' vehicles are
                                                // boarded as passenger, strangers' drivers are
                                                // fought.
                                                if (team.Leader().RelationshipGroup == driver.RelationshipGroup || team.Leader().GetRelationshipWithPed(driver) == Relationship.Respect)
                                                {
                                                    UI.Notify("Enter as passenger");
                                                    team.Leader().Task.EnterVehicle(veh, VehicleSeat.Passenger);
                                                }
                                                else
                                                {
                                                    UI.Notify("Fight that driver");
                                                    team.Leader().Task.FightAgainst(driver);
                                                }
                                            }
                                            else
                                            {
                                                Function.Call((Hash)0x0DC7CABAB1E9B67E, veh, true);
                                                // A driverless vehicle is taken as driver.
                                                team.Leader().Task.EnterVehicle(veh, VehicleSeat.Driver);
                                            }
                                        }
                                    }
                                    if (CursorEntity.Model.IsPed)
                                    {
                                        Ped ped = CursorEntity as Ped;
                                        if (CanWeUse(ped))
                                        {
                                            // Follows a friendly ped at zero offset with no
                                            // timeout and 3 units of stopping range; any other ped
                                            // is fought.
                                            if (team.Leader().RelationshipGroup == ped.RelationshipGroup || team.Leader().GetRelationshipWithPed(ped) == Relationship.Respect) team.Leader().Task.FollowToOffsetFromEntity(ped, Vector3.Zero, -1, 3f);
                                            else team.Leader().Task.FightAgainst(ped);
                                        }
                                    }
                                }
                                else if(CursorRay.HitCoords != Vector3.Zero)
                                {
                                    if(CanWeUse(team.Leader().CurrentVehicle))
                                    {
                                        // A ground click within 5 units of a leader sitting in a
                                        // vehicle means leave it; the continue skips moving that
                                        // team.
                                        if (CursorRay.HitCoords.DistanceTo(team.Leader().Position) < 5f)
                                        {
                                            LeaveVehicle(team);
                                            continue;
                                        }
                                    }

                                    GoThereSmart(team, CursorRay.HitCoords);
                                }
                            }
                        }
                    }
                }
                else // allows us to move the RTS camera
                {
                    // updates rotation
                    float Xaxis = Function.Call<float>(Hash.GET_CONTROL_NORMAL, 0, 1); // look left/right
                    float Yaxis = Function.Call<float>(Hash.GET_CONTROL_NORMAL, 0, 2); // look up/down

                    // Each full stick deflection turns the camera 5 degrees per tick, with both
                    // axes inverted by the minus sign.
                    RTSCam.Rotation = RTSCam.Rotation + new Vector3(Yaxis * -5f, 0, Xaxis * -5f);
                    // Pitch past ±90 is pushed back by 1 degree per tick, not clamped at once, so
                    // it can exceed the limit briefly.
                    if (RTSCam.Rotation.X < -90f) RTSCam.Rotation = RTSCam.Rotation + new Vector3(1, 0, 0); // so cam doesnt flip vertically
                    if (RTSCam.Rotation.X > 90f) RTSCam.Rotation = RTSCam.Rotation + new Vector3(-1, 0, 0);

                    if (IsCursorOn)
                    {
                        IsCursorOn = false;
                    }

                    // simple height adjust
                    bool adjustHeight = !Game.IsControlPressed(2, Control.Jump); // if you jump the height is locked
                    
                    if (Game.IsControlPressed(2, Control.Sprint))
                    {
                        // Gives a base of 3, so each pressed direction below adds on top of it,
                        // e.g. sprint plus forward at mid height moves 3+1 = 4 units.
                        modifier = 3f; // decceleration
                    }

                    // Each pressed direction adds this amount to modifier, scaled by clearance
                    // below: 0.4 under 6 units, 2 above 20, else 1.
                    float heightincrimants = 1f;
                    
                    if (adjustHeight) // adjust height
                    {
                        // Looks up to 100 units straight down at map geometry only, ignoring the
                        // player kept under the camera.
                        RaycastResult GroundRay = World.Raycast(RTSCam.Position, new Vector3(0, 0, -1), 100f, IntersectOptions.Map, Game.Player.Character);
                        // A dead band keeps the camera between DesiredHeight-2 and DesiredHeight;
                        // e.g. with 10, a clearance of 7 makes smoothcam climb by 0.05 per tick,
                        // 12 makes it sink.
                        if (RTSCam.Position.Z - GroundRay.HitCoords.Z < DesiredHeight - 2)
                        {
                            smoothcam += 0.05f;
                        }
                        else if (RTSCam.Position.Z - GroundRay.HitCoords.Z > DesiredHeight)
                        {
                            smoothcam -= 0.05f;
                        }
                        else // while the cam *generally* is the right height
                        {
                            // smoothcam should always eventually reach 0
                            if (smoothcam > 0f) smoothcam -= 0.05f;
                            else if (smoothcam < 0f) smoothcam += 0.05f;
                        }
                        // Rounding to two places keeps repeated ±0.05 steps on exact hundredths,
                        // so the decay can land on 0 instead of swinging around it.
                        smoothcam = (float)Math.Round(smoothcam, 2);

                        // less sensitive when low
                        if (RTSCam.Position.Z - GroundRay.HitCoords.Z < 6f) heightincrimants = 0.4f;

                        // more sensitive when high
                        if (RTSCam.Position.Z - GroundRay.HitCoords.Z > 20f) heightincrimants = 2f;
                    }
                    else if (smoothcam != 0f) smoothcam = 0f;



                    // ok i dont know what this part does tbh
                    Vector3 newPos = RTSCam.Position;
                    // Unit vector the camera looks along; forward and back move along it.
                    Vector3 dir = RotationToDirection(RTSCam.Rotation);
                    float currentHeight = RTSCam.Position.Z;

                    Vector3 rotRight = RTSCam.Rotation + new Vector3(0, 0, -10);
                    // Difference of directions 10 degrees to each side of the yaw: a horizontal
                    // vector pointing left of about 2·sin 10° ≈ 0.35 times cos(pitch) long.
                    Vector3 leftChord = RotationToDirection(RTSCam.Rotation + new Vector3(0, 0, 10)) - RotationToDirection(rotRight);

                    bool moved = false;

                    if (Game.IsControlPressed(0, Control.MoveUpOnly))
                    {
                        // Each pressed direction adds again, so diagonal input moves further:
                        // forward then left gives modifier 1 then 2 at mid height.
                        modifier = modifier + (1f * heightincrimants);
                        newPos += dir * modifier;
                        moved = true;
                    }

                    if (Game.IsControlPressed(0, Control.MoveDownOnly))
                    {
                        modifier = modifier + (1f * heightincrimants);
                        newPos -= dir * modifier;
                        moved = true;
                    }

                    if (Game.IsControlPressed(0, Control.MoveLeftOnly))
                    {
                        modifier = modifier + (1f * heightincrimants);
                        // Sideways moves use twice the modifier because leftChord is a short
                        // chord, not a unit vector.
                        newPos += leftChord * (modifier * 2);
                        moved = true;
                    }

                    if (Game.IsControlPressed(0, Control.MoveRightOnly))
                    {
                        modifier = modifier + (1f * heightincrimants);
                        newPos -= leftChord * (modifier * 2);
                        moved = true;
                    }

                    if (moved == false)
                    {
                        // This equals LastCamPos, so with no move input the camera keeps its
                        // position from the start of the tick.
                        newPos = newPos + (LastCamPos - newPos);
                       
                    }

                    // key bindings for camera height
                    if (Game.IsControlPressed(2, Control.WeaponWheelPrev))
                    {
                        // Sprint speeds the change to 5 per tick; OnTick clamps the result to
                        // 3..95.
                        if (Game.IsControlPressed(2, Control.Sprint)) DesiredHeight += 5;
                        else DesiredHeight += 1;
                    }
                    if (Game.IsControlPressed(2, Control.WeaponWheelNext))
                    {
                        if (Game.IsControlPressed(2, Control.Sprint)) DesiredHeight -= 5;
                        else DesiredHeight -= 1;
                    }
                    
                    // update position
                    if (!adjustHeight) RTSCam.Position = newPos;
                    else RTSCam.Position = new Vector3(newPos.X, newPos.Y, currentHeight + smoothcam);
                    // Let the modifier slow down
                    if (modifier > 0) modifier = 0;
                }
            }
        }

        /// <summary>
        /// Returns coords in the entity's local frame, as IsPosBehindEntity computes inline.
        /// </summary>
        private Vector3 EntityOffsetGivenWorldCoords(Entity ent, Vector3 coords)
        {
            return Function.Call<Vector3>(Hash.GET_OFFSET_FROM_ENTITY_GIVEN_WORLD_COORDS, ent, coords.X, coords.Y, coords.Z);
        }

        public static bool CanWeUse(Entity entity)
        {
            // Null-safe existence check that guards every entity access in this script.
            return entity != null && entity.Exists();
        }





        /// <summary>
        /// Rendering returns to the normal view before the camera is destroyed, so it never points
        /// at a destroyed camera.
        /// </summary>
        protected override void Dispose(bool dispose)
        {
            World.RenderingCamera = null;
            RTSCam.Destroy();
            base.Dispose(dispose);
        }

        void DisplayHelpTextThisFrame(string text)
        {
            // Help text assembled from one substring; it shows for the current frame only, so
            // HandleRTSCam rebuilds it every tick.
            Function.Call(Hash.BEGIN_TEXT_COMMAND_DISPLAY_HELP, "STRING");
            Function.Call(Hash.ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME, text);
            Function.Call(Hash.END_TEXT_COMMAND_DISPLAY_HELP, 0, 0, 0, -1);
        }





        /// <summary>
        /// Like RaycastGeneral, but ignores the player's character or its vehicle, draws the ray in
        /// yellow and returns only an entity hit or null.
        /// </summary>
        public Entity RaycastEverything(Vector2 screenCoord)
        {
            var camPos = RTSCam.Position;
            var camRot = RTSCam.Rotation;
            var point3D = ScreenRelToWorld(camPos, camRot, screenCoord);
            Entity CurrEnt = Game.Player.Character;
            // If the player is in a vehicle, the vehicle is the one excluded from the ray instead
            // of the character.
            if (Game.Player.Character.IsInVehicle()) CurrEnt = Game.Player.Character.CurrentVehicle; // just to make sure you dont target your own vehicle
            
            Vector3 dir = point3D - camPos;
            dir.Normalize();

            RaycastResult ray = World.Raycast(camPos + dir * 1f, camPos + dir * 100f, IntersectOptions.Everything, CurrEnt);

            if (ray.HitCoords != Vector3.Zero) DrawLine(World.RenderingCamera.Position, ray.HitCoords);

            if (ray.DitHitEntity) return ray.HitEntity;

            return null;
        }
        
        /// <summary>
        /// Casts from 1 to 100 units along the cursor direction against everything; if that hits
        /// nothing it tries the map only from 100 to 500, and returns whichever result it last got.
        /// </summary>
        public RaycastResult RaycastGeneral(Vector2 screenCoord)
        {
            var camPos = RTSCam.Position;
            var camRot = RTSCam.Rotation;
            var point3D = ScreenRelToWorld(camPos, camRot, screenCoord);
            
            Vector3 dir = point3D - camPos;
            dir.Normalize();

            // Starting 1 unit out keeps the ray from hitting geometry right at the camera.
            RaycastResult ray = World.Raycast(camPos + dir * 1f, camPos + dir * 100f, IntersectOptions.Everything, null);

            if (ray.HitCoords == Vector3.Zero) ray = World.Raycast(camPos + dir * 100f, camPos + dir * 500f, IntersectOptions.Map, null);

            return ray;
        }

        /// <summary>
        /// Compares against the hash of the given text, so the cheat string is matched by its hash.
        /// </summary>
        public static bool WasCheatStringJustEntered(String cheat)
        {
            return Function.Call<bool>(Hash.HAS_CHEAT_STRING_JUST_BEEN_ENTERED, Game.GenerateHash(cheat));
        }
        
        /// <summary>
        /// Builds screen axes from chords 10 degrees either side of the view, rotated by the roll,
        /// projects a reference point and the centre 10 units ahead, then maps coord linearly
        /// between them; off-screen or near-equal projections fall back to the point straight
        /// ahead.
        /// </summary>
        public static Vector3 ScreenRelToWorld(Vector3 camPos, Vector3 camRot, Vector2 coord)
        {
            Vector3 forwardDirection = RotationToDirection(camRot);
            Vector3 rotUp = camRot + new Vector3(10, 0, 0);
            Vector3 rotDown = camRot + new Vector3(-10, 0, 0);
            Vector3 rotRight = camRot + new Vector3(0, 0, -10);
            Vector3 rotLeft = camRot + new Vector3(0, 0, 10);
            Vector3 leftChord = RotationToDirection(rotLeft) - RotationToDirection(rotRight);
            Vector3 upChord = RotationToDirection(rotUp) - RotationToDirection(rotDown);
            // The roll (Y) angle rotates the two chords so the axes match how the tilted view
            // appears on screen.
            double rotationAngle = -DegToRad(camRot.Y);
            float sr = (float)Math.Sin(rotationAngle);
            float cr = (float)Math.Cos(rotationAngle);
            Vector3 xAxis = leftChord * cr - upChord * sr;
            Vector3 yAxis = leftChord * sr + upChord * cr;
            Vector2 v;
            var isOnScreen = WorldToScreenRel(camPos + forwardDirection * 10 + xAxis + yAxis, out v);
            if (!isOnScreen) return camPos + forwardDirection * 10;

            Vector2 w;
            var isOnScreenCentre = WorldToScreenRel(camPos + forwardDirection * 10, out w);
            if (!isOnScreenCentre) return camPos + forwardDirection * 10;

            // A near-zero screen gap on either axis would blow up the division below, so the point
            // straight ahead is used instead.
            if (Math.Abs(v.X - w.X) < 0.001 || Math.Abs(v.Y - w.Y) < 0.001) return camPos + forwardDirection * 10;

            // Linear interpolation between the projected centre and a point offset by
            // xAxis+yAxis. A cursor at the reference's own screen position gives x = y = 1.
            float x = (coord.X - w.X) / (v.X - w.X), y = (coord.Y - w.Y) / (v.Y - w.Y);
            // The result lies on a plane 10 units ahead; callers use only its direction from the
            // camera.
            return camPos + forwardDirection * 10 + xAxis * x + yAxis * y;
        }

        public static bool WorldToScreenRel(Vector3 worldCoords, out Vector2 screenCoords)
        {
            OutputArgument screenX = new OutputArgument(), screenY = new OutputArgument();
            // Fails when the point does not project onto the screen, and the caller then falls
            // back.
            if (!Function.Call<bool>(Hash.GET_SCREEN_COORD_FROM_WORLD_COORD, worldCoords.X, worldCoords.Y, worldCoords.Z, screenX, screenY))
            {
                screenCoords = new Vector2();
                return false;
            }
            // Converts 0..1 screen fractions to -1..1, e.g. 0.75 becomes 0.5, matching the cursor
            // scaling in HandleRTSCam.
            screenCoords = new Vector2((screenX.GetResult<float>() - 0.5f) * 2, (screenY.GetResult<float>() - 0.5f) * 2);
            return true;
        }

        public static double DegToRad(double deg)
        {
            return deg * Math.PI / 180.0;
        }

        public static double RadToDeg(double rad)
        {
            return rad * 180.0 / Math.PI;
        }

        /// <summary>
        /// X is pitch and Z is yaw in degrees; e.g. (0,0,0) gives (0,1,0), yaw 90 gives (-1,0,0)
        /// and pitch -90 points straight down.
        /// </summary>
        public static Vector3 RotationToDirection(Vector3 rotation)
        {
            var rotationZ = DegToRad(rotation.Z);
            var rotationX = DegToRad(rotation.X);
            // Abs keeps the horizontal part non-negative so the direction never reverses past
            // vertical pitch.
            var multXy = Math.Abs(Math.Cos(rotationX));
            return new Vector3
            {
                X = (float)(-Math.Sin(rotationZ) * multXy),
                Y = (float)(Math.Cos(rotationZ) * multXy),
                Z = (float)(Math.Sin(rotationX))
            };
        }

        /// <summary>
        /// Needs a living leader seated in a vehicle; helicopters and road vehicles are handled by
        /// two separate checks.
        /// </summary>
        private void Escort(Team team, Ped target)
        {
            Ped Leader = team.Leader();

            if (CanWeUse(Leader) && Leader.IsAlive)
            {
                if (Leader.IsSittingInVehicle())
                {
                    if (Function.Call<bool>(Hash.IS_THIS_MODEL_A_HELI, Leader.CurrentVehicle.Model))
                    {
                        UI.ShowSubtitle("Protect him (Heli)", 1000);
                        Function.Call((Hash)0x1E09C32048FEFD1C, Leader, Leader.CurrentVehicle, target, 50f, 32, 50f, 35, 1);
                    }
                    if (Function.Call<bool>(Hash.IS_THIS_MODEL_A_CAR, Leader.CurrentVehicle.Model) || Function.Call<bool>(Hash.IS_THIS_MODEL_A_BIKE, Leader.CurrentVehicle.Model) || Function.Call<bool>(Hash.IS_THIS_MODEL_A_QUADBIKE, Leader.CurrentVehicle.Model))
                    {
                        UI.ShowSubtitle("Escort that " + target.CurrentVehicle.FriendlyName + ".", 1000);
                        // A target seated in a vehicle is escorted by its vehicle, otherwise by
                        // the ped itself.
                        if (target.IsSittingInVehicle()) Function.Call(Hash.TASK_VEHICLE_ESCORT, Leader, Leader.CurrentVehicle, target.CurrentVehicle, -1, 200f, 53, 0f, 0f, 20f);
                        else Function.Call(Hash.TASK_VEHICLE_ESCORT, Leader, Leader.CurrentVehicle, target, -1, 200f, 53, 0f, 0f, 20f);
                    }

                }
                else
                {
                    UI.ShowSubtitle("The Squad Leader needs to be in a vehicle to escort that.");
                }
            }
            else
            {
                UI.ShowSubtitle("There is no Squad Leader to give orders.", 2000);
            }
        }

        /// <summary>
        /// Does nothing unless the leader sits in a vehicle; a stopped helicopter is left, a moving
        /// one is landed first, other vehicles are left at once.
        /// </summary>
        private void LeaveVehicle(Team team)
        {
            if (team.Leader().IsSittingInVehicle())
            {
                if (Function.Call<bool>(Hash.IS_THIS_MODEL_A_HELI, team.Leader().CurrentVehicle.Model))
                {
                    if (team.Leader().CurrentVehicle.IsStopped)
                    {
                        team.Leader().Task.LeaveVehicle();
                        UI.ShowSubtitle("Leave the " + team.Leader().CurrentVehicle.FriendlyName + ".", 1000);
                    }
                    else
                    {
                        UI.ShowSubtitle("Land the " + team.Leader().CurrentVehicle.FriendlyName + ".", 1000);
                        // Lands at a safe spot if one lies within 300 units; otherwise the
                        // helicopter is sent to a point 10 units below where the leader is.
                        Vector3 Land = World.GetSafeCoordForPed(team.Leader().Position);
                        if (Land.DistanceTo(team.Leader().Position) < 300)
                        {
                            if (team.Leader().IsInCombat)
                            {
                                // In combat the order is wrapped in a task sequence, with ped 0
                                // meaning the sequence being built, then given to the leader.
                                TaskSequence closeSequence = new TaskSequence();
                                Function.Call(Hash.TASK_HELI_MISSION, 0, team.Leader().CurrentVehicle.Handle, 0, 0, Land.X, Land.Y, Land.Z, 20, 40f, 1f, 36f, 15, 15, -1f, 1);
                                closeSequence.Close();
                                team.Leader().Task.PerformSequence(closeSequence);
                                closeSequence.Dispose();
                            }
                            else Function.Call(Hash.TASK_HELI_MISSION, team.Leader().Handle, team.Leader().CurrentVehicle.Handle, 0, 0, Land.X, Land.Y, Land.Z, 20, 40f, 1f, 36f, 15, 15, -1f, 1);

                        }
                        else Function.Call(Hash.TASK_HELI_MISSION, team.Leader().Handle, team.Leader().CurrentVehicle.Handle, 0, 0, team.Leader().Position.X, team.Leader().Position.Y, team.Leader().Position.Z - 10, 20, 40f, 1f, 36f, 15, 15, -1f, 1);
                    }
                }
                else
                {
                    Function.Call(Hash.TASK_LEAVE_VEHICLE, team.Leader(), team.Leader().CurrentVehicle, 0);
                    UI.ShowSubtitle("Leave the " + team.Leader().CurrentVehicle.FriendlyName + ".", 1000);
                }
            }
        }

        /// <summary>
        /// Chooses a driving style, speed and stop distance from the distance and road state, then
        /// issues a flight order for helicopters and planes or a long-range drive for cars, bikes
        /// and quads.
        /// </summary>
        private void DriveTo(Ped RecieveOrder, Vehicle veh, Vector3 coord, float stopdistance)
        {
            if (CanWeUse(veh))
            {
                int Style = 262708;
                // Off-road at either end adds 4194304 to the base style; beyond 60 units and a
                // target behind the vehicle each replace it with another style.
                if (!IsOnRoad(coord) || !IsOnRoad(veh.Position)) Style = 262708 + 4194304;
                float Speed = 5f;
                if (veh.Position.DistanceTo(coord) > 40) Speed = 20f;

                if (veh.Position.DistanceTo(coord) > 60)
                {
                    Style = 262711;
                    Speed = 20f;
                }

                // Targets 0 to 30 units behind the vehicle take precedence over every earlier
                // style choice.
                if (IsPosBehindEntity(coord, veh, 0f, 30f)) Style = 1024;
                // A non-positive stop distance selects a default: 5, 4 beyond 100 units, 50 beyond
                // 300; e.g. 150 units away gives 4.
                if (stopdistance <= 0f)
                {
                    stopdistance = 5;
                    if (veh.Position.DistanceTo(coord) > 100) stopdistance = 4;
                    if (veh.Position.DistanceTo(coord) > 300) stopdistance = 50;
                }
                if (Function.Call<bool>(Hash.IS_THIS_MODEL_A_HELI, veh.Model) || veh.Model.IsPlane)
                {
                    float Height = 5f;
                    // Altitude offset grows with distance relative to height above ground; e.g. 10
                    // units up and 65 away gives 15, since 65 > 60 but not > 70.
                    if (veh.Position.DistanceTo(coord) > 50 + veh.HeightAboveGround) Height = 15f;
                    if (veh.Position.DistanceTo(coord) > 60 + veh.HeightAboveGround) Height = 30f;
                    
                    Speed = 15f;
                    if (veh.Position.DistanceTo(coord) > 100) Speed = 20f;
                    if (veh.Position.DistanceTo(coord) > 200) Speed = 200f;
                    
                    if (RecieveOrder.IsInCombat) // leader is in combat so they should use combat movement
                    {
                        TaskSequence closeSequence = new TaskSequence();
                        Function.Call(Hash.TASK_VEHICLE_DRIVE_TO_COORD, 0, veh.Handle, coord.X, coord.Y, coord.Z + Height, Speed, 0, veh.Model, 6, 200, stopdistance);
                        closeSequence.Close();
                        RecieveOrder.Task.PerformSequence(closeSequence);
                        closeSequence.Dispose();
                    }
                    else Function.Call(Hash.TASK_VEHICLE_DRIVE_TO_COORD, RecieveOrder.Handle, veh.Handle, coord.X, coord.Y, coord.Z + Height, Speed, 0, veh.Model, 6, 200f, stopdistance);
                }
                if (Function.Call<bool>(Hash.IS_THIS_MODEL_A_CAR, veh.Model) || Function.Call<bool>(Hash.IS_THIS_MODEL_A_BIKE, veh.Model) || Function.Call<bool>(Hash.IS_THIS_MODEL_A_QUADBIKE, veh.Model))
                {
                    if (RecieveOrder.IsInCombat)
                    {
                        TaskSequence closeSequence = new TaskSequence();
                        // In combat ground vehicles get a fixed speed of 30 rather than the
                        // computed Speed.
                        Function.Call(Hash.TASK_VEHICLE_DRIVE_TO_COORD_LONGRANGE, 0, veh.Handle, coord.X, coord.Y, coord.Z, 30f, Style, stopdistance);
                        closeSequence.Close();
                        RecieveOrder.Task.PerformSequence(closeSequence);
                        closeSequence.Dispose();
                    }
                    else Function.Call(Hash.TASK_VEHICLE_DRIVE_TO_COORD_LONGRANGE, RecieveOrder.Handle, veh.Handle, coord.X, coord.Y, coord.Z, Speed, Style, stopdistance);
                }
            }
        }

        private bool IsOnRoad(Vector3 pos)
        {
            // Passes the player's character as the native's extra argument.
            return Function.Call<bool>(Hash.IS_POINT_ON_ROAD, pos.X, pos.Y, pos.Z, Game.Player.Character);
        }

        /// <summary>
        /// Needs a living leader: seated leaders drive; on foot, a usable vehicle is driven to
        /// targets over 200 units away, otherwise the leader walks.
        /// </summary>
        private void GoThereSmart(Team team, Vector3 coord)
        {
            if (CanWeUse(team.Leader()) && team.Leader().IsAlive)
            {
                if (team.Leader().IsSittingInVehicle()) DriveTo(team.Leader(), team.Leader().CurrentVehicle, coord, -1);
                if (team.Leader().IsOnFoot)
                {
                    Vehicle Transport = Function.Call<Vehicle>(Hash.GET_VEHICLE_PED_IS_IN, team.Leader(), false);
                    // Falls back to the same query with the second argument true when the first
                    // finds no usable vehicle.
                    if (!CanWeUse(Transport)) Transport = Function.Call<Vehicle>(Hash.GET_VEHICLE_PED_IS_IN, team.Leader(), true);
                    if (team.Leader().Position.DistanceTo(coord) > 200 && CanWeUse(Transport) && Transport.IsAlive) DriveTo(team.Leader(), Transport, coord, -1);
                    else
                    {
                        float Speed = 1f;
                        // Walk speed is 1 within 10 units and 4 beyond; in combat a fixed 5 is
                        // used instead.
                        if (team.Leader().Position.DistanceTo(coord) > 10) Speed = 4f;
                        if (team.Leader().IsInCombat)
                        {
                            TaskSequence closeSequence = new TaskSequence();
                            // In combat the move is followed by re-enabling event reactions and
                            // fighting hated targets within 50 units, all in one sequence; both
                            // branches end facing the camera's yaw.
                            Function.Call(Hash.TASK_FOLLOW_NAV_MESH_TO_COORD, 0, coord.X, coord.Y, coord.Z, 5f, 30000, 0f, 0, RTSCam.Rotation.Z);
                            Function.Call(Hash.SET_BLOCKING_OF_NON_TEMPORARY_EVENTS, 0, false);
                            Function.Call(Hash.TASK_COMBAT_HATED_TARGETS_AROUND_PED, 0, 50f, 0);
                            closeSequence.Close();
                            team.Leader().Task.PerformSequence(closeSequence);
                            closeSequence.Dispose();
                        }
                        else Function.Call(Hash.TASK_FOLLOW_NAV_MESH_TO_COORD, team.Leader(), coord.X, coord.Y, coord.Z, Speed, 30000, 0f, 0, RTSCam.Rotation.Z);
                    }
                }
            }
        }

        public static bool IsPosBehindEntity(Vector3 pos, Entity ent, float MinBehindDistance, float MaxBehindDistance)
        {
            // A negative local Y means behind the entity; the check passes when that depth is
            // strictly between the two limits, e.g. Y -12 gives 12, inside 0..30.
            bool isBeyondMin = Function.Call<Vector3>(Hash.GET_OFFSET_FROM_ENTITY_GIVEN_WORLD_COORDS, ent, pos.X, pos.Y, pos.Z).Y * -1 > MinBehindDistance;
            bool isWithinMax = Function.Call<Vector3>(Hash.GET_OFFSET_FROM_ENTITY_GIVEN_WORLD_COORDS, ent, pos.X, pos.Y, pos.Z).Y * -1 < MaxBehindDistance;
            return isBeyondMin && isWithinMax;
        }
    }
}
