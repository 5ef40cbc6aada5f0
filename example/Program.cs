/* The host: loads the plugin as BepInEx does, runs Unity's frames and plays the game's part from a match script
 * (see README.md for its commands). */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UCHMatchStats;
using UnityEngine;
using UnityEngine.UI;

// The host takes exactly one argument, the path of the match script; any other count prints the
// usage and exits with code 1 before the plugin is loaded.
if (args.Length != 1)
{
    Console.WriteLine("usage: dotnet run --project example -- <match script>");
    return 1;
}

GameObject bepInEx = new GameObject("BepInEx_Manager");
// AddComponent runs the plugin's Awake at once, so it runs before LobbyManager.instance is set and
// before any script line is read.
bepInEx.AddComponent<Plugin>();

// A "phase" line writes to the controller made by the most recent "match" line, so a script needs
// a "match" before its first "phase".
LobbyManager.instance = new LobbyManager();
ScoreKeeper score = new ScoreKeeper();
// Keyed by network number: a second "player" line with the same number replaces the entry, while
// the earlier Character stays a live component.
Dictionary<int, Character> characters = new Dictionary<int, Character>();
// The latest "block". A "part" line hangs under it, so a script needs a "block" before its first
// "part", or lastBlock.transform throws on null.
Placeable lastBlock = null;

foreach (string raw in File.ReadAllLines(args[0]))
{
    string line = raw.Trim();
    if (line.Length == 0 || line.StartsWith("#")) continue;

    /* The last word of a line may hold spaces */
    string command = line.Split(' ')[0];
    // "player" and "death" split into at most four pieces and the rest into three, so the last
    // piece keeps its spaces: "death 2 5 fell off the edge" gives w[1] "2", w[2] "5" and w[3]
    // "fell off the edge".
    string[] w = line.Split(' ', command == "player" || command == "death" ? 4 : 3, StringSplitOptions.RemoveEmptyEntries);
    switch (command)
    {
        case "player":
            Character c = new GameObject("Character " + w[1]).AddComponent<Character>();
            c.networkNumber = int.Parse(w[1]);
            c.CharacterSprite = Enum.Parse<Character.Animals>(w[2]);
            c.AssociatedGamePlayer = new GamePlayer { playerName = w[3] };
            characters[c.networkNumber] = c;
            break;
        case "match":
            LobbyManager.instance.CurrentGameController = new GameControl();
            break;
        case "phase":
            GameControl.GamePhase phase = Enum.Parse<GameControl.GamePhase>(w[1]);
            LobbyManager.instance.CurrentGameController.Phase = phase;
            if (phase == GameControl.GamePhase.GAME_COUNTDOWN)
            {
                // At each countdown every character loses its goal flag, so a "goal" from one
                // round does not carry into the next.
                foreach (Character ch in characters.Values) ch.Success = false;
            }
            break;
        case "death":
            // The text that ends the line goes to setupDeath first, and the number in w[2] second.
            characters[int.Parse(w[1])].setupDeath(w[3], int.Parse(w[2]));
            break;
        case "point":
            score.addPointBlock(new PointBlock { playerNumber = int.Parse(w[1]), type = Enum.Parse<PointBlock.pointBlockType>(w[2]) });
            break;
        case "block":
        case "part":
            Placeable block = new GameObject(w[2]).AddComponent<Placeable>();
            block.Name = w[2];
            // The part is parented before Place runs, so during Place it already hangs under its
            // block.
            if (command == "part") block.transform.parent = lastBlock.transform;
            else lastBlock = block;
            block.Place(int.Parse(w[1]), false, false);
            break;
        case "goal":
            characters[int.Parse(w[1])].Success = true;
            break;
        case "font":
            Font font = new Font(w[2]);
            // Makes w[1] Text components, all sharing the one Font named by w[2].
            for (int i = 0; i < int.Parse(w[1]); i++) new GameObject("Text").AddComponent<Text>().font = font;
            break;
        case "wait":
            // Seconds are parsed with the invariant culture, and PlayerLoop turns them into 0.1 s
            // frames, rounding half to even: "wait 0.25" gives 2.5, so 2 frames.
            PlayerLoop.Run(float.Parse(w[1], CultureInfo.InvariantCulture));
            break;
        case "key":
            Input.Press(Enum.Parse<KeyCode>(w[1]));
            // Press only queues the key. This single frame makes GetKeyDown true for that frame's
            // Update and OnGUI, and the next frame clears it.
            PlayerLoop.Run(0.1f);
            break;
        case "show":
            // Prints the lines drawn by the last frame's OnGUI calls; an empty list is reported as
            // the panel being closed.
            Console.WriteLine(GUI.Drawn.Count == 0 ? "(the panel is closed)" : string.Join(Environment.NewLine, GUI.Drawn));
            break;
        default:
            Console.WriteLine("unknown command: " + line);
            // An unknown command stops the script at that line with exit code 1, and the plugin's
            // object is not destroyed.
            return 1;
    }
}

/* The game quits */
UnityEngine.Object.Destroy(bepInEx);
return 0;
