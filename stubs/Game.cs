/* Stands in for Ultimate Chicken Horse's own classes, written from the mod's calls to them. The game's methods do
 * nothing of their own here: the mod's Harmony patches are what records, and NoInlining keeps every call patchable. */
using System.Runtime.CompilerServices;
using UnityEngine;

public class Character : MonoBehaviour
{
    public enum Animals { NONE, CHICKEN, HORSE }

    public int networkNumber;
    public bool Success;
    public GamePlayer AssociatedGamePlayer;
    public LobbyPlayer AssociatedLobbyPlayer;
    public Animals CharacterSprite;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void setupDeath(string cause, int causedByPlayerNumber) { }
}

public class GamePlayer
{
    public string playerName;
}

public class LobbyPlayer
{
    public string playerName;
}

public class GameControl
{
    public enum GamePhase { LOBBY, GAME_COUNTDOWN, GAME_RUNNING, REWARD }

    public GamePhase Phase;
}

public class LobbyManager
{
    public static LobbyManager instance;

    public GameControl CurrentGameController;
}

public class ScoreKeeper
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void addPointBlock(PointBlock pointBlock) { }
}

public class PointBlock
{
    public enum pointBlockType { COIN_RED, GOAL }

    public int playerNumber;
    public pointBlockType type;
}

public class Placeable : MonoBehaviour
{
    public string Name;

    /* The two flags of the game's method are not read by the mod */
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Place(int playerNumber, bool first, bool second) { }
}
