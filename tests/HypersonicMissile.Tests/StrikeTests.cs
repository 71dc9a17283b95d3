/*
 * Exercises the HypersonicMissile script through the Host stub, frame by frame, and checks it by
 * the event log, the help text, the entities and the running effects. Host state is static, so
 * each case starts with Start, which wipes the world and creates a new script. Fire, Tap and
 * Confirm play the player's hand with frames between presses, and Run and RunUntil let game time
 * pass. Confirm chains these steps to reach a confirmed strike, which the later cases build on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GTA;
using GTA.Math;
using HypersonicMissileMod;
using Xunit;

public class StrikeTests
{
    /// <summary>
    /// Puts the flare 40 units out along +Y, the way heading 0 faces, from the player, who stays at
    /// the origin.
    /// </summary>
    private static readonly Vector3 FlareAt = new Vector3(0f, 40f, 0f);

    /// <summary>A fresh world with the script created as the game would, and a flare gun in hand.</summary>
    private static void Start(WeaponHash weapon = WeaponHash.FlareGun)
    {
        Host.Reset();
        new HypersonicMissile();
        Host.Equip(weapon);
    }

    private static void Run(int ms)
    {
        // Whole frames run until the time is reached: Run(600) runs 38 frames of 16 ms and ends
        // 608 ms later.
        for (int end = Game.GameTime + ms; Game.GameTime < end;) Host.Frame();
    }

    /// <summary>Runs frames, 30 s at most, until <paramref name="found"/> gives something.</summary>
    private static T RunUntil<T>(Func<T> found) where T : class
    {
        // The check comes before each frame, so something already there is returned without
        // running one; after 30000 ms it gives null.
        for (int end = Game.GameTime + 30000; Game.GameTime < end; Host.Frame())
        {
            if (found() is T result) return result;
        }
        return null;
    }

    private static void Fire()
    {
        Host.Press(Control.Attack);
        Host.Frame();
        // The release is seen as JustReleased in the next frame that the caller runs.
        Host.Release(Control.Attack);
    }

    private static void Tap()
    {
        Host.Press(Control.Context);
        Host.Frame();
        Host.Release(Control.Context);
        Host.Frame();
    }

    /// <summary>Fires, throws a flare there, waits for the prompt and confirms the strike.</summary>
    private static Projectile Confirm(Vector3 at)
    {
        Fire();
        Projectile flare = Host.AddFlare(at);
        // 600 ms is enough for the script to track the flare and show the confirm prompt that the
        // tap answers.
        Run(600);
        Tap();
        return flare;
    }

    private static List<Host.Event> Notes(string text) =>
        Host.Log.Where(e => e.Kind == "notification" && e.Text.Contains(text)).ToList();

    private static Host.Event Blast() => Host.Log.FirstOrDefault(e => e.Kind == "explosion");

    private static Vector3 Point(object[] args, int i) => new Vector3((float)args[i], (float)args[i + 1], (float)args[i + 2]);

    [Fact]
    public void AttackCallsInOnlyWithAFlareWeapon()
    {
        Start(WeaponHash.Pistol);
        Fire();
        // Firing with a pistol logs nothing at all, not even a native call.
        Assert.Empty(Host.Log);

        Host.Equip(WeaponHash.Flare);
        Fire();
        Assert.Single(Notes("~y~Flare deployed. Acquiring targeting data..."));
    }

    [Fact]
    public void TracksAFlareInFlightOrLandedWithin300UnitsElseGivesUpAfter4500Ms()
    {
        Start();
        Fire();
        // 299 and 301 sit on either side of the 300-unit limit named in the test.
        Host.AddFlare(new Vector3(0f, 299f, 0f));
        Run(100);
        Assert.Single(Notes("~g~Flare tracked! Waiting for impact..."));

        Start();
        Fire();
        Host.AddLandedFlare(FlareAt);
        Run(100);
        Assert.Single(Notes("~g~Landed flare tracked!"));

        Start();
        int thrown = Game.GameTime;
        Fire();
        Host.AddFlare(new Vector3(0f, 301f, 0f));
        Host.Event error = RunUntil(() => Notes("~r~Error: Could not track flare signal.").FirstOrDefault());
        // The error comes more than 4500 ms after the throw, but no more than one 16 ms frame
        // later.
        Assert.InRange(error.Time - thrown, 4501, 4500 + Host.FrameTime);
        Assert.Empty(Notes("tracked"));
        // After giving up, a new fire calls in again.
        Fire();
        Assert.Equal(2, Notes("Flare deployed").Count);
    }

    [Fact]
    public void TapConfirmsHoldCancelsAndAGoneFlareDropsTheStrike()
    {
        Start();
        Fire();
        Host.AddFlare(FlareAt);
        Run(600);
        Assert.Equal("Press ~INPUT_CONTEXT~ to Confirm Strike.~n~Hold ~INPUT_CONTEXT~ to Cancel.", Host.HelpText);
        Tap();
        Assert.Single(Notes("Merryweather | Air Support | "));
        Vehicle decoy = Assert.Single(World.GetAllVehicles());
        Assert.Equal("raiju", decoy.Model.ToString());
        Assert.False(decoy.IsVisible);

        Start();
        Fire();
        Projectile flare = Host.AddFlare(FlareAt);
        Run(600);
        Host.Press(Control.Context);
        // After 400 ms of holding, the strike still stands; by 600 ms the hold has cancelled it
        // and deleted the flare.
        Run(400);
        Assert.True(flare.Exists());
        Run(200);
        Assert.False(flare.Exists());
        Assert.Single(Notes("~r~Airstrike aborted."));

        Start();
        Fire();
        Host.AddFlare(FlareAt);
        Run(600);
        Host.RemoveFlares();
        Run(100);
        Assert.Null(Host.HelpText);
        // With the flare gone before the tap, the prompt goes, and only "deployed" and "tracked"
        // are logged, with no abort note.
        Assert.Equal(2, Host.Log.Count(e => e.Kind == "notification"));
        Fire();
        Assert.Equal(2, Notes("Flare deployed").Count);
    }

    [Fact]
    public void BarrageShoots8RocketsAroundTheFlareFromOneBearing()
    {
        // The ground that the probe finds, else the flare's height when the ground is above the probe's start.
        foreach ((float ground, float flareZ, float aimZ) in new[] { (3f, 10f, -47f), (150f, 20f, -30f) })
        {
            Start();
            Host.Ground = ground;
            Vector3 flare = new Vector3(0f, 40f, flareZ);
            Confirm(flare);
            Run(3000);
            List<Host.Event> shots = Host.Log.Where(e => e.Text == "SHOOT_SINGLE_BULLET_BETWEEN_COORDS").ToList();
            Assert.Equal(8, shots.Count);
            // Start minus target of the first rocket: 70 units across and 250 up.
            Vector3 bearing = Point(shots[0].Args, 0) - Point(shots[0].Args, 3);
            Assert.Equal(70f, new Vector3(bearing.X, bearing.Y, 0f).Length(), 2);
            Assert.Equal(250f, bearing.Z, 2);
            for (int i = 0; i < 8; i++)
            {
                Vector3 to = Point(shots[i].Args, 3);
                Assert.InRange(to.X - flare.X, -25f, 25f);
                Assert.InRange(to.Y - flare.Y, -25f, 25f);
                // The aim is 50 below the height found: 3 − 50 = −47, and with the ground at 150
                // the flare's 20 gives −30.
                Assert.Equal(aimZ, to.Z, 3);
                // Every rocket keeps the first one's offset, so all of them come in from the same
                // bearing.
                Assert.True((Point(shots[i].Args, 0) - to - bearing).Length() < 0.01f);
                // Rockets are 150 ms apart, counted to the end of the frame in which that time
                // passes.
                if (i > 0) Assert.InRange(shots[i].Time - shots[i - 1].Time, 151, 150 + Host.FrameTime);
            }
        }
    }

    [Fact]
    public void JetDivesOntoTheFlareAndTheBlastPushesWhatIsNear()
    {
        Start();
        // The scene sits at height 300, so the jet's 2700 is 2400 above it.
        Host.Ground = 300f;
        Host.PlacePlayer(new Vector3(0f, 0f, 300f), 0f);
        Vector3 flareAt = new Vector3(0f, 40f, 300f);
        // The near ped is about 11.2 units from the flare, the near car about 22.4, and both far
        // ones 38, so the blast reaches the near ones and not the far ones.
        Ped near = Host.AddPed(new Vector3(10f, 45f, 300f));
        Ped far = Host.AddPed(new Vector3(0f, 78f, 300f));
        Vehicle nearCar = Host.AddVehicle(new Vector3(20f, 30f, 300f));
        Vehicle farCar = Host.AddVehicle(new Vector3(-38f, 40f, 300f));
        Projectile flare = Confirm(flareAt);
        Vehicle decoy = World.GetAllVehicles().Single(v => v.Model.ToString() == "raiju");

        Vehicle jet = RunUntil(() => World.GetAllVehicles().FirstOrDefault(v => v.Model.ToString() == "lazer"));
        Assert.Equal(2700f, jet.Position.Z, 2);
        Assert.Equal(700f, new Vector3(jet.Position.X - flareAt.X, jet.Position.Y - flareAt.Y, 0f).Length(), 1);
        // The jet carries three looped effects while it flies; at the end none are left.
        Assert.Equal(3, Host.Effects.Count);

        Host.Event blast = RunUntil(Blast);
        Assert.Equal(flareAt, (Vector3)blast.Args[0]);
        // The last explosion is the jet's crash, which must land within 15 units of the flare.
        Vector3 crash = (Vector3)Host.Log.Last(e => e.Kind == "explosion").Args[0];
        Assert.True(crash.DistanceTo(flareAt) < 15f);
        foreach (Entity pushed in new Entity[] { near, nearCar })
        {
            Vector3 outward = pushed.Position - flareAt;
            // Being pushed means moving upward and outward, that is, a positive horizontal dot
            // product with the offset from the flare.
            Assert.True(pushed.Velocity.Z > 0f && pushed.Velocity.X * outward.X + pushed.Velocity.Y * outward.Y > 0f);
        }
        List<object> ragdolled = Host.Log.Where(e => e.Text == "SET_PED_TO_RAGDOLL").Select(e => e.Args[0]).ToList();
        Assert.Contains(near, ragdolled);
        Assert.DoesNotContain(far, ragdolled);
        Assert.Equal(default, far.Velocity);
        Assert.Equal(default, farCar.Velocity);
        Assert.Equal(default, jet.RotationVelocity);
        Assert.Empty(Host.Effects);
        Assert.False(decoy.Exists());
        Assert.False(flare.Exists());
    }

    [Fact]
    public void StrikeReportFollows4500MsAfterImpactAndANewStrikeCanBeCalledIn()
    {
        Start();
        Confirm(FlareAt);
        Host.Event blast = RunUntil(Blast);
        Host.Event report = RunUntil(() => Notes("Merryweather HQ | Strike Report | ").FirstOrDefault());
        // The report follows the first blast by more than 4500 ms, but by no more than one frame
        // over.
        Assert.InRange(report.Time - blast.Time, 4501, 4500 + Host.FrameTime);
        Fire();
        Assert.Equal(2, Notes("Flare deployed").Count);
    }
}
