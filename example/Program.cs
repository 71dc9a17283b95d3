// Does the host's part, as ScriptHookVDotNet would in the game: creates the script, plays the
// player's hand and the world from commands, one a line, runs the frames, and prints what the game
// would show. Input: the file named as the argument, else standard input.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using GTA;
using GTA.Math;
using HypersonicMissileMod;

// With the invariant culture, float.TryParse reads "1.5" the same on every machine, and times and
// positions print with a dot.
CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
Host.Reset();
// Reset clears Host.Scripts, so the script must be created after it; its constructor registers it,
// and from then on every Host.Frame ticks it.
new HypersonicMissile();
string help = null;
int printed = 0;
// Ticked runs after the scripts' Tick and before Advance, so this frame's events print with
// positions from before the move. HelpText is set to null at the start of each frame, so a prompt
// that stops being shown prints once as "none".
Host.Ticked += () =>
{
    Print();
    if (Host.HelpText != help)
    {
        help = Host.HelpText;
        Console.WriteLine($"{Game.GameTime / 1000.0:0.000} help: {help ?? "none"}");
    }
};

TextReader input = args.Length > 0 ? File.OpenText(args[0]) : Console.In;
for (string line; (line = input.ReadLine()) != null;)
{
    // Everything from '#' on is a comment; a blank or comment-only line gives no words and is
    // skipped.
    string[] words = line.Split('#')[0].Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length > 0 && !Run(words[0], words.Skip(1).ToArray())) Console.WriteLine($"bad line: {line}");
}
Print();
foreach (Entity entity in World.GetAllPeds().Concat<Entity>(World.GetAllVehicles()))
{
    Console.WriteLine($"end: {entity.Model} at {At(entity.Position)} velocity {At(entity.Velocity)}");
}

bool Run(string command, string[] words)
{
    // A word that is not a number becomes NaN. Only "weapon" takes a name, so for every other
    // command one NaN makes the line bad.
    float[] n = words.Select(w => float.TryParse(w, out float f) ? f : float.NaN).ToArray();
    if (command != "weapon" && n.Any(float.IsNaN)) return false;
    Vector3 at = n.Length >= 3 ? new Vector3(n[0], n[1], n[2]) : default;
    switch (command, n.Length)
    {
        case ("player", 3 or 4): Host.PlacePlayer(at, n.Length == 4 ? n[3] : 0f); break;
        // TryParse also accepts a bare number such as "7" as a WeaponHash; IsDefined turns that
        // down. Names match in any case.
        case ("weapon", 1) when Enum.TryParse(words[0], true, out WeaponHash weapon) && Enum.IsDefined(weapon): Host.Equip(weapon); break;
        case ("ground", 1): Host.Ground = n[0]; break;
        case ("ped", 3): Host.AddPed(at); break;
        case ("vehicle", 3): Host.AddVehicle(at); break;
        case ("flare", 3): Host.AddFlare(at); break;
        case ("landed", 3): Host.AddLandedFlare(at); break;
        case ("burnout", 0): Host.RemoveFlares(); break;
        // The press is JustPressed only in the one frame run here; the release's JustReleased is
        // seen in the next frame, which a later command runs.
        case ("fire", 0): Host.Press(Control.Attack); Host.Frame(); Host.Release(Control.Attack); break;
        case ("press", 0): Host.Press(Control.Context); break;
        case ("release", 0): Host.Release(Control.Context); break;
        // The second frame lets the script see the release, so a tap ends with the Context control
        // up and its release handled.
        case ("tap", 0): Host.Press(Control.Context); Host.Frame(); Host.Release(Control.Context); Host.Frame(); break;
        case ("wait", 1) when n[0] >= 0:
            // Whole frames run until the time is reached, so "wait 100" runs 7 frames of 16 ms and
            // ends at 112 ms.
            for (int end = Game.GameTime + (int)n[0]; Game.GameTime < end;) Host.Frame();
            break;
        default: return false;
    }
    return true;
}

// Prints what has happened since the last call; positions are those of this moment, before the frame's movement.
void Print()
{
    foreach (Host.Event e in Host.Log.Skip(printed))
    {
        string text = e.Kind switch
        {
            "notification" or "sound" or "deleted" => e.Text,
            "vehicle" when e.Args[0] is Vehicle v => $"{e.Text} at {At(v.Position)}{(v.IsVisible ? "" : " hidden")}",
            "explosion" => $"{e.Text} at {At((Vector3)e.Args[0])}",
            "call" when e.Text == "SHOOT_SINGLE_BULLET_BETWEEN_COORDS" => $"{At(Point(e.Args, 0))} -> {At(Point(e.Args, 3))}",
            "call" when e.Text == "TASK_PLANE_LAND" => e.Text,
            "call" when e.Text == "SET_PED_TO_RAGDOLL" && e.Args[0] is Ped p => $"{p.Model} at {At(p.Position)}",
            _ => null
        };
        // The three natives get short labels; any other event keeps its kind as its label.
        string kind = e.Text switch { "SHOOT_SINGLE_BULLET_BETWEEN_COORDS" => "rocket", "TASK_PLANE_LAND" => "task", "SET_PED_TO_RAGDOLL" => "ragdoll", _ => e.Kind };
        if (text != null) Console.WriteLine($"{e.Time / 1000.0:0.000} {kind}: {text}");
    }
    // Remembering the log's length makes each event print once, whichever of the two callers
    // reaches it first.
    printed = Host.Log.Count;
}

// The bullet native's arguments hold the start point at 0 to 2 and the target at 3 to 5.
static Vector3 Point(object[] args, int i) => new Vector3((float)args[i], (float)args[i + 1], (float)args[i + 2]);

static string At(Vector3 v) => $"({v.X:0.0}, {v.Y:0.0}, {v.Z:0.0})";
