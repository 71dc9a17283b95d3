// Stand-in for ScriptHookVDotNet v3 and the game (Grand Theft Auto V), which can't be had here:
// only the members that the script, the example and the tests call.
using System;
using System.Collections.Generic;
using GTA.Math;

namespace GTA
{
    public enum Control { Attack, Context }

    public enum WeaponHash : uint { Unarmed, Pistol, Flare, FlareGun }

    /// <summary>Each value is <see cref="Game.GenerateHash"/> of the model's name.</summary>
    public enum VehicleHash : uint { Lazer = 0xB39B0AE6 }

    public enum VehicleSeat { Driver }

    public enum ExplosionType { Plane, Blimp, Tanker }

    /// <summary>A model of the game's content, known by the hash of its name.</summary>
    public readonly struct Model
    {
        // The game's content that this stand-in knows; the first three are vehicles.
        private static readonly string[] Names =
        {
            "lazer", "raiju", "blista", "s_m_y_pilot_01", "player_zero", "a_m_y_business_01",
            "w_ex_flare", "prop_flare_01", "prop_flare_01b"
        };

        public Model(string name) : this(Game.GenerateHash(name)) { }

        public Model(VehicleHash hash) : this((int)hash) { }

        private Model(int hash) => Hash = hash;

        public int Hash { get; }

        private int Index
        {
            get
            {
                int hash = Hash;
                return Array.FindIndex(Names, name => Game.GenerateHash(name) == hash);
            }
        }

        public bool IsValid => Index >= 0;

        public bool IsVehicle => Index is >= 0 and < 3;

        public bool IsLoaded => Host.Loaded.Contains(Hash);

        public void Request()
        {
            if (IsValid) Host.Loaded.Add(Hash);
        }

        public void MarkAsNoLongerNeeded() => Host.Loaded.Remove(Hash);

        public override string ToString() => IsValid ? Names[Index] : Hash.ToString();
    }

    public abstract class Entity
    {
        private static int lastHandle;

        protected Entity(Model model, Vector3 position)
        {
            Model = model;
            Position = position;
            Handle = ++lastHandle;
            Host.Entities.Add(this);
        }

        public int Handle { get; }
        public Model Model { get; }
        public virtual Vector3 Position { get; set; }
        public Vector3 Velocity { get; set; }
        public Vector3 RotationVelocity { get; set; }
        public Vector3 Rotation { get; set; }
        /// <summary>Degrees: 0 faces +Y, and it grows turning left.</summary>
        public float Heading { get; set; }
        public float Speed => Velocity.Length();
        /// <summary>True for the frame in which the entity reached the ground.</summary>
        public bool HasCollided { get; internal set; }
        public bool IsInvincible { get; set; }
        public bool IsVisible { get; set; } = true;
        public bool IsCollisionEnabled { get; set; } = true;
        public bool IsPersistent { get; set; }

        public Vector3 ForwardVector => new Vector3(-Sin(Heading), Cos(Heading), 0f);

        public Vector3 RightVector => new Vector3(Cos(Heading), Sin(Heading), 0f);

        public bool Exists() => Host.Entities.Contains(this);

        public void Delete()
        {
            if (Host.Entities.Remove(this)) Host.Record("deleted", Model.ToString(), this);
        }

        public void MarkAsNoLongerNeeded() => IsPersistent = false;

        private static float Sin(float degrees) => (float)System.Math.Sin(degrees * System.Math.PI / 180.0);

        private static float Cos(float degrees) => (float)System.Math.Cos(degrees * System.Math.PI / 180.0);
    }

    public sealed class Ped : Entity
    {
        internal Ped(Model model, Vector3 position, Vehicle vehicle = null) : base(model, position) => Vehicle = vehicle;

        /// <summary>The vehicle this ped sits in, whose position it takes.</summary>
        internal Vehicle Vehicle { get; }

        public override Vector3 Position
        {
            get => Vehicle != null ? Vehicle.Position : base.Position;
            set => base.Position = value;
        }

        public bool IsAlive { get; } = true;
        public bool BlockPermanentEvents { get; set; }
        public WeaponCollection Weapons { get; } = new WeaponCollection();
    }

    public sealed class WeaponCollection
    {
        public Weapon Current { get; } = new Weapon();
    }

    public sealed class Weapon
    {
        public WeaponHash Hash { get; internal set; }
    }

    public sealed class Vehicle : Entity
    {
        private readonly Dictionary<VehicleSeat, Ped> seats = new Dictionary<VehicleSeat, Ped>();

        internal Vehicle(Model model, Vector3 position, float heading) : base(model, position) => Heading = heading;

        public bool IsEngineRunning { get; set; }
        public float CurrentRPM { get; set; }

        /// <summary>Sets the velocity along the forward vector.</summary>
        public float ForwardSpeed
        {
            set => Velocity = ForwardVector * value;
        }

        public bool IsSeatFree(VehicleSeat seat) => GetPedOnSeat(seat) == null;

        public Ped GetPedOnSeat(VehicleSeat seat) => seats.TryGetValue(seat, out Ped ped) && ped.Exists() ? ped : null;

        public Ped CreatePedOnSeat(VehicleSeat seat, Model model) => seats[seat] = new Ped(model, Position, this);

        /// <summary>The vehicle blows up where it is.</summary>
        public void Explode() => World.AddExplosion(Position, ExplosionType.Plane, 10f, 1f);
    }

    public sealed class Prop : Entity
    {
        internal Prop(Model model, Vector3 position) : base(model, position) { }
    }

    public sealed class Projectile : Entity
    {
        internal Projectile(Model model, Vector3 position) : base(model, position) { }
    }
}
