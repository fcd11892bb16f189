// The host's part: turns typed commands into keyboard and mouse input, runs frames, and prints a status
// line after each command.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;

// Makes float.TryParse read "0.5" with a dot, and makes the status line print dots, whatever the
// machine's locale.
CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
var scene = new Scene();
const string Commands = "move H V SECONDS, aim X Y, click, key O, key P, wait SECONDS, quit";
string line;
// Ends at the end of input or at a line that is "quit" after trimming. Every other line, including
// an unknown one, gets a status line.
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
{
    string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    // Each word after the first becomes a number, or NaN when it does not parse. The command
    // checks below reject any NaN, so "move 1 x 2" is reported as unknown.
    float[] numbers = words.Skip(1).Select(w => float.TryParse(w, out float n) ? n : float.NaN).ToArray();
    // A command matches only when it has exactly count numbers after its name, all of them parsed.
    // For example, "move 1 0" has two numbers where three are needed, so it matches nothing.
    bool fits(string name, int count) => words.Length == count + 1 && words[0] == name && !numbers.Any(float.IsNaN);
    if (fits("move", 3))
    {
        Input.Horizontal = numbers[0];
        Input.Vertical = numbers[1];
        // Runs about SECONDS / 0.02 frames. For example, "move 1 0 0.5" holds the stick right for
        // 25 frames.
        Engine.Run(numbers[2]);
        // Releases the axes, or the player would keep moving through every later command.
        Input.Horizontal = Input.Vertical = 0;
    }
    else if (fits("aim", 2))
    {
        // Screen pixels on the stub camera's 800 x 600 screen. One frame is run so the scripts see
        // the new aim.
        Input.mousePosition = new Vector3(numbers[0], numbers[1], 0);
        Engine.Step();
    }
    else if (fits("click", 0))
    {
        // Engine.Step clears LeftButtonDown at the end of the frame, so the click lasts exactly
        // this one frame.
        Input.LeftButtonDown = true;
        Engine.Step();
    }
    else if (words.Length == 2 && words[0] == "key" && Enum.TryParse(words[1], out KeyCode key))
    {
        // Enum.TryParse is case sensitive here, so "key o" is not accepted.
        Input.KeyDown = key;
        Engine.Step();
    }
    else if (fits("wait", 1))
    {
        Engine.Run(numbers[0]);
    }
    else
    {
        Console.WriteLine($"unknown command: {line}\ncommands: {Commands}");
    }
    Console.WriteLine(Status());
}

// One decimal for each component.
string Vector(Vector3 v) => $"({v.x:0.0},{v.y:0.0},{v.z:0.0})";

string Status()
{
    // These are used only in the branches below that run while their object still exists. A
    // destroyed GameObject converts to false, which gives "player=dead" or "drone=dead".
    var player = scene.Player.GetComponent<PlayerScript>();
    var drone = scene.Drone.GetComponent<AIDroneScript>();
    FieldOfView fov = scene.View;
    // Yaw is rounded after eulerAngles, so 359.6 becomes 360, and the % 360 turns that into 0.
    string playerPart = scene.Player
        ? $"player={Vector(player.transform.position)} yaw={Mathf.RoundToInt(player.transform.eulerAngles.y) % 360} hp={player.Health} gun={scene.Player.GetComponent<ShootingScript>().SelGun} recoil={player.RecoilMode}"
        : "player=dead";
    string dronePart = scene.Drone ? $"drone={Vector(drone.transform.position)} hp={drone.Health} pathing={drone.Pathing}" : "drone=dead";
    // The inactive Bullet prefab also has a BulletScript, so activeSelf keeps it out of the count.
    int bullets = Engine.Objects.Count(o => o.activeSelf && o.GetComponent<BulletScript>() != null);
    // Counts only copies, because Instantiate appends "(Clone)" (for example "HitEffect(Clone)"),
    // while the prefabs keep their bare names.
    int effects = Engine.Objects.Count(o => o.name.EndsWith("Effect(Clone)"));
    // points is the vertex count of the light mesh, or 0 while no mesh is assigned yet.
    return $"t={Time.time:0.00} {playerPart} | {dronePart} | bullets={bullets} effects={effects} | fov seen={fov.VisibleTargets.Count} points={fov.ViewMeshFilterLight.mesh?.vertices.Length ?? 0} | camera={Vector(scene.Camera.transform.position)}";
}
