// Stand-in for ScriptHookVDotNet v3 and the game (Grand Theft Auto V), which can't be had here:
// the host's side, which the example and the tests use to play the world and the player's hand.
using System;
using System.Collections.Generic;
using System.Linq;
using GTA.Math;

namespace GTA
{
    public static class Host
    {
        /// <summary>Milliseconds of game time in one frame.</summary>
        public const int FrameTime = 16;

        /// <summary>What happened, at what game time: kinds "notification", "sound", "vehicle" (created
        /// by a script), "explosion", "deleted" and "call" (a native, Text its name, Args its arguments).</summary>
        public sealed record Event(int Time, string Kind, string Text, object[] Args);

        public static readonly List<Event> Log = new List<Event>();

        /// <summary>Handles of the particle effects that are running.</summary>
        public static readonly HashSet<int> Effects = new HashSet<int>();

        internal static readonly List<Script> Scripts = new List<Script>();
        internal static readonly List<Entity> Entities = new List<Entity>();
        internal static readonly HashSet<int> Loaded = new HashSet<int>();
        internal static readonly HashSet<Control> Pressed = new HashSet<Control>();
        internal static readonly HashSet<Control> JustPressed = new HashSet<Control>();
        internal static readonly HashSet<Control> JustReleased = new HashSet<Control>();

        /// <summary>Raised in each frame after the scripts' Tick, before anything moves.</summary>
        public static event Action Ticked;

        /// <summary>The help text shown in the last frame, or null.</summary>
        public static string HelpText { get; internal set; }

        /// <summary>The height of the flat ground.</summary>
        public static float Ground { get; set; }

        /// <summary>An empty world at game time 0, no scripts, the player at the origin and unarmed.</summary>
        public static void Reset()
        {
            Log.Clear();
            Effects.Clear();
            Scripts.Clear();
            Entities.Clear();
            Loaded.Clear();
            Pressed.Clear();
            JustPressed.Clear();
            JustReleased.Clear();
            HelpText = null;
            Ground = 0f;
            Game.GameTime = 0;
            Game.Player = new Player(new Ped(new Model("player_zero"), default));
        }

        public static void PlacePlayer(Vector3 position, float heading)
        {
            Game.Player.Character.Position = position;
            Game.Player.Character.Heading = heading;
        }

        public static void Equip(WeaponHash weapon) => Game.Player.Character.Weapons.Current.Hash = weapon;

        public static Ped AddPed(Vector3 position) => new Ped(new Model("a_m_y_business_01"), position);

        public static Vehicle AddVehicle(Vector3 position) => new Vehicle(new Model("blista"), position, 0f);

        /// <summary>A flare in flight, as firing one makes.</summary>
        public static Projectile AddFlare(Vector3 position) => new Projectile(new Model("w_ex_flare"), position);

        public static Prop AddLandedFlare(Vector3 position) => new Prop(new Model("w_ex_flare"), position);

        /// <summary>Every flare in flight or landed burns out and is gone.</summary>
        public static void RemoveFlares()
        {
            foreach (Entity flare in Entities.Where(e => e is Projectile || e is Prop).ToList()) flare.Delete();
        }

        public static void Press(Control control)
        {
            if (Pressed.Add(control)) JustPressed.Add(control);
        }

        public static void Release(Control control)
        {
            if (Pressed.Remove(control)) JustReleased.Add(control);
        }

        /// <summary>One frame: every script ticks, then the world runs on.</summary>
        public static void Frame()
        {
            HelpText = null;
            foreach (Script script in Scripts.ToList()) script.RaiseTick();
            Ticked?.Invoke();
            Advance();
        }

        /// <summary>Moves every entity by its velocity (an entity that reaches the ground stops there),
        /// ends the controls' presses and releases, and lets the frame's game time pass.</summary>
        internal static void Advance()
        {
            foreach (Entity entity in Entities)
            {
                entity.HasCollided = false;
                if (entity.Speed == 0f) continue;
                Vector3 next = entity.Position + entity.Velocity * (FrameTime / 1000f);
                if (next.Z <= Ground && entity.Velocity.Z < 0f)
                {
                    next.Z = Ground;
                    entity.Velocity = default;
                    entity.HasCollided = true;
                }
                entity.Position = next;
            }
            JustPressed.Clear();
            JustReleased.Clear();
            Game.GameTime += FrameTime;
        }

        internal static void Record(string kind, string text, params object[] args) =>
            Log.Add(new Event(Game.GameTime, kind, text, args));
    }
}
