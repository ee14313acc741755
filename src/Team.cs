/*
 * Turns a set of game peds into a squad that shares one in-game ped group, with the first entry of
 * PedTeam as its leader. The constructor creates the group before adding the first ped, because
 * AddMember joins every ped to Group and makes the first one its leader. Handle draws markers over
 * members and sets blip colours from Selected and color. It also drops dead peds and promotes the
 * next ped when the leader dies. It sets RemoveMe when the team has emptied or its only remaining
 * leader is dead, and Clear releases every ped back to the game.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GTA.Math;
using GTA.Native;
using GTA;

namespace RTSCamPAstebin
{
    public class Team
    {
        /// <summary>
        /// Order matters: index 0 is treated as the leader by AddMember, Handle and Leader.
        /// </summary>
        public List<Ped> PedTeam = new List<Ped>();
        public Vehicle Car;
        /// <summary>
        /// Set by Handle when the team has no usable members left; nothing in this class resets it.
        /// </summary>
        public bool RemoveMe = false;
        /// <summary>
        /// Game ped group created once in the constructor and shared by all members.
        /// </summary>
        public PedGroup Group;
        public bool Selected;
        /// <summary>
        /// Only Red, Yellow, Green, Blue and White map to blip colours; any other value leaves
        /// blips at whatever colour they already have.
        /// </summary>
        public System.Drawing.Color color = System.Drawing.Color.Red;

        public Team(Ped ped, System.Drawing.Color teamcolor)
        {
            // Must run before AddMember, which uses Group to assign leadership.
            Group = Function.Call<PedGroup>(Hash.CREATE_GROUP);
            this.AddMember(ped);      
            color = teamcolor;
        }

        public void AddMember(Ped ped)
        {
            // Detaches the ped from any earlier group so it can join this team's group cleanly.
            ped.LeaveGroup();
            ped.AlwaysKeepTask = true;
            ped.IsPersistent = true;
            ped.RelationshipGroup = Game.GenerateHash("PLAYER");
            Function.Call(Hash.REMOVE_PED_FROM_GROUP, ped.Handle);
            // The first ped added becomes the group leader; every later ped is a plain member.
            if (PedTeam.Count == 0)
            {
                Function.Call(Hash.SET_PED_NEVER_LEAVES_GROUP, ped, true);
                Function.Call(Hash.SET_PED_AS_GROUP_LEADER, ped.Handle, Group);
                // Reads the leader back from the game to confirm the assignment took effect; the
                // result is only reported when debugging.
                if (ped.Handle == Function.Call<Ped>(Hash.GET_PED_AS_GROUP_LEADER, Group).Handle)
                {
                    if (ScriptTest.Debug)
                        GTA.UI.Notify("Ped set as team ~g~leader");
                }
                else
                {
                    if (ScriptTest.Debug)
                        GTA.UI.Notify("error: couldn't set as leader");
                }
            }
            else
            {
                Function.Call(Hash.SET_PED_NEVER_LEAVES_GROUP, ped, true);
                Function.Call(Hash.SET_PED_AS_GROUP_MEMBER, ped.Handle, Group);
                if (ScriptTest.Debug)
                    GTA.UI.Notify("Ped set as team ~b~member");
            }
            // Combat and perception settings applied to every member: 20 for informing friends,
            // 100 for hearing range and 150 for seeing range, with a full -90 to 90 degree
            // vertical view.
            ped.IsPriorityTargetForEnemies = true;
            Function.Call(Hash.SET_PED_TO_INFORM_RESPECTED_FRIENDS, ped, 20f, 20);
            Function.Call(Hash.SET_PED_COMBAT_MOVEMENT, ped, 2);
            Function.Call(Hash.SET_PED_HEARING_RANGE, ped, 100f);
            Function.Call(Hash.SET_PED_SEEING_RANGE, ped, 150.0f);
            Function.Call(Hash.SET_PED_VISUAL_FIELD_MIN_ELEVATION_ANGLE, ped, -90.0f);
            Function.Call(Hash.SET_PED_VISUAL_FIELD_MAX_ELEVATION_ANGLE, ped, 90.0f);
            PedTeam.Add(ped);
            // A blip is created only if the ped lacks one, so re-adding a ped keeps its existing
            // blip and just recolours it.
            if (!ped.CurrentBlip.Exists())
            {
                ped.AddBlip();
            }
            if (color == System.Drawing.Color.Red)
            {
                ped.CurrentBlip.Color = BlipColor.Red;
            }
            if (color == System.Drawing.Color.Yellow)
            {
                ped.CurrentBlip.Color = BlipColor.Yellow;
            }
            if (color == System.Drawing.Color.Green)
            {
                ped.CurrentBlip.Color = BlipColor.Green;
            }
            if (color == System.Drawing.Color.Blue)
            {
                ped.CurrentBlip.Color = BlipColor.Blue;
            }
            if (color == System.Drawing.Color.White)
            {
                ped.CurrentBlip.Color = BlipColor.White;
            }
        }
        /// <summary>
        /// Callable for a ped not in PedTeam; the group and blip release still run, and the list is
        /// left unchanged.
        /// </summary>
        public void RemoveMember(Ped ped)
        {
            ped.LeaveGroup();
            Function.Call(Hash.REMOVE_PED_FROM_GROUP, ped.Handle);
            if (PedTeam.Contains(ped))
            {
                PedTeam.Remove(ped);
            }
            // Releases what AddMember set up, as Clear does, so a dropped or dead ped loses its
            // blip and goes back to the game.
            if (ped.CurrentBlip.Exists()) ped.CurrentBlip.Remove();
            if (!ped.IsPlayer)
            {
                ped.AlwaysKeepTask = false;
                ped.MarkAsNoLongerNeeded();
            }
        }

        /// <summary>
        /// Dead non-leaders are removed only while the team is Selected, and at most one per call.
        /// </summary>
        public void Handle()
        {
            if (Selected)
            {
                foreach (Ped member in PedTeam)
                {
                    // Reset for each member, so only the leader's marker is raised the extra 2
                    // units, and only when it is not on foot.
                    float vehicleOffset = 0;

                    if (member.CurrentBlip.Exists() && member.CurrentBlip.Color != BlipColor.White)
                    {
                        member.CurrentBlip.Color = BlipColor.White;
                    }

                    // Compared against index 0 on each iteration, so the leader gets the double
                    // chevron.
                    if (member == PedTeam[0])
                    {
                        //is leader
                        if (!member.IsOnFoot) vehicleOffset = 2f;
                        World.DrawMarker(MarkerType.ChevronUpx2,
                                member.Position + new Vector3(0, 0, 2f + vehicleOffset),
                                new Vector3(0, 0, 0),
                                new Vector3(0, 180, 0),
                                new Vector3(1, 1, 1),
                                color);
                    }
                    else
                    {
                        World.DrawMarker(MarkerType.ChevronUpx1,
                                     member.Position + new Vector3(0, 0, 2f + vehicleOffset),
                                     new Vector3(0, 0, 0),
                                     new Vector3(0, 180, 0),
                                     new Vector3(1, 1, 1),
                                     color);
                        if (!member.IsAlive)
                        {
                            //remove member incase dead
                            RemoveMember(member);
                            // Leaves the loop at once, because removing from PedTeam mid-foreach
                            // would make the enumerator throw on its next step.
                            break;

                        }
                    }
                }
            }
            else
            {
                // When not selected, restores each blip from white to the team colour; a colour
                // outside the five mapped ones changes nothing.
                foreach (Ped member in PedTeam)
                {
                    if (member.CurrentBlip.Exists())
                    {
                        if (color == System.Drawing.Color.Red && member.CurrentBlip.Color != BlipColor.Red)
                        {
                            member.CurrentBlip.Color = BlipColor.Red;
                        }
                        if (color == System.Drawing.Color.Yellow && member.CurrentBlip.Color != BlipColor.Yellow)
                        {
                            member.CurrentBlip.Color = BlipColor.Yellow;
                        }
                        if (color == System.Drawing.Color.Green && member.CurrentBlip.Color != BlipColor.Green)
                        {
                            member.CurrentBlip.Color = BlipColor.Green;
                        }
                        if (color == System.Drawing.Color.Blue && member.CurrentBlip.Color != BlipColor.Blue)
                        {
                            member.CurrentBlip.Color = BlipColor.Blue;
                        }
                        if (color == System.Drawing.Color.White && member.CurrentBlip.Color != BlipColor.White)
                        {
                            member.CurrentBlip.Color = BlipColor.White;
                        }
                    }
                }
            }
            // Checked after the loops, so a team emptied by RemoveMember above is flagged on this
            // same call.
            if (PedTeam.Count == 0)
            {
                RemoveMe = true;
                return;
            }

            // A dead leader with others left is replaced by the next ped in the list. For example,
            // with 3 members and the leader dead, 2 remain and the former index 1 becomes the
            // leader.
            if (PedTeam[0].IsDead)
            {
                if (PedTeam.Count > 1)
                {
                    // PedTeam[1] becomes both the game group leader and, after RemoveMember drops
                    // the dead leader, PedTeam[0]. The dead leader leaves the game group too and is
                    // released.
                    Function.Call(Hash.SET_PED_AS_GROUP_LEADER, PedTeam[1].Handle, Group);
                    RemoveMember(PedTeam[0]);
                }
                else
                {
                    // The lone dead leader stays in PedTeam; only the flag is set.
                    RemoveMe = true;
                }
            }

        }
        /// <summary>
        /// Throws ArgumentOutOfRangeException when PedTeam is empty.
        /// </summary>
        public Ped Leader()
        {
            return PedTeam[0];
        }
        /// <summary>
        /// Peds that fail ScriptTest.CanWeUse are skipped for release but are still dropped from
        /// the list by the final Clear.
        /// </summary>
        public void Clear()
        {
            foreach (Ped ped in PedTeam)
            {
                if (ScriptTest.CanWeUse(ped))
                {
                    ped.LeaveGroup();
                    Function.Call(Hash.REMOVE_PED_FROM_GROUP, ped.Handle);
                    if (ped.CurrentBlip.Exists()) ped.CurrentBlip.Remove();
                    if (!ped.IsPlayer)
                    {
                        ped.AlwaysKeepTask = false;
                        ped.MarkAsNoLongerNeeded();
                    }
                }
                // Inside the loop, so the debug notice repeats once per member and never appears
                // for an empty team.
                if (ScriptTest.Debug)
                    GTA.UI.Notify("Team " + color.ToString() + " removed.");
            }
            PedTeam.Clear();
        }
    }
}
