// Stand-in for ScriptHookVDotNet v3 and the game (Grand Theft Auto V), which can't be had here:
// only the members that the script, the example and the tests call.
using System;
using System.Linq;
using GTA.Math;

namespace GTA
{
    public sealed class Player
    {
        internal Player(Ped character) => Character = character;

        public Ped Character { get; }
    }

    public static class Game
    {
        public static Player Player { get; internal set; }

        /// <summary>Milliseconds of game time.</summary>
        public static int GameTime { get; internal set; }

        public static bool IsControlPressed(Control control) => Host.Pressed.Contains(control);

        public static bool IsControlJustPressed(Control control) => Host.JustPressed.Contains(control);

        public static bool IsControlJustReleased(Control control) => Host.JustReleased.Contains(control);

        /// <summary>The one hash of names in the game (Jenkins' one-at-a-time, case-insensitive).</summary>
        public static int GenerateHash(string text)
        {
            uint hash = 0;
            foreach (char c in text.ToLowerInvariant())
            {
                hash += c;
                hash += hash << 10;
                hash ^= hash >> 6;
            }
            hash += hash << 3;
            hash ^= hash >> 11;
            hash += hash << 15;
            return (int)hash;
        }
    }

    /// <summary>Base of a script: creating one registers it, and each frame raises its Tick.</summary>
    public abstract class Script
    {
        protected Script() => Host.Scripts.Add(this);

        public event EventHandler Tick;

        internal void RaiseTick() => Tick?.Invoke(this, EventArgs.Empty);

        /// <summary>Lets the world run, without ticking scripts, for at least one frame.</summary>
        public static void Wait(int ms)
        {
            int end = Game.GameTime + ms;
            do
            {
                Host.Advance();
            }
            while (Game.GameTime < end);
        }
    }

    public static class World
    {
        public static Projectile[] GetAllProjectiles() => Host.Entities.OfType<Projectile>().ToArray();

        public static Ped[] GetAllPeds() => Host.Entities.OfType<Ped>().ToArray();

        public static Vehicle[] GetAllVehicles() => Host.Entities.OfType<Vehicle>().ToArray();

        public static Prop[] GetNearbyProps(Vector3 position, float radius) =>
            Host.Entities.OfType<Prop>().Where(prop => prop.Position.DistanceTo(position) <= radius).ToArray();

        /// <summary>Null for a model that is not a vehicle.</summary>
        public static Vehicle CreateVehicle(Model model, Vector3 position, float heading)
        {
            if (!model.IsVehicle) return null;
            var vehicle = new Vehicle(model, position, heading);
            Host.Record("vehicle", model.ToString(), vehicle);
            return vehicle;
        }

        public static void AddExplosion(Vector3 position, ExplosionType type, float radius, float cameraShake) =>
            Host.Record("explosion", type.ToString(), position, radius, cameraShake);
    }

    public static class Audio
    {
        public static void PlaySoundFrontend(string sound, string soundSet) => Host.Record("sound", sound, soundSet);
    }
}

namespace GTA.UI
{
    public enum NotificationIcon { CharMerryweather }

    public static class Notification
    {
        public static void Show(string message) => Host.Record("notification", message);

        public static void Show(NotificationIcon icon, string sender, string subject, string message) =>
            Host.Record("notification", $"{sender} | {subject} | {message}", icon);
    }

    public static class Screen
    {
        /// <summary>The text shows for the frame in which this is called.</summary>
        public static void ShowHelpTextThisFrame(string text) => Host.HelpText = text;
    }
}
