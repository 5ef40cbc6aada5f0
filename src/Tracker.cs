using System.Collections.Generic;
using UnityEngine;

namespace UCHMatchStats
{
    /// <summary>Detects the game phase and records deaths, goals, coins and trap victims.</summary>
    internal class Tracker : MonoBehaviour
    {
        const float ScanInterval = 0.25f;
        /// <summary>
        /// A second report for the same victim within half a second is treated as the same death.
        /// </summary>
        const float SameDeathWindow = 0.5f;

        GameControl controller;
        GameControl.GamePhase phase;
        float nextScan;

        /// <summary>
        /// Static because the Harmony patches call the static handlers without an instance.
        /// </summary>
        static readonly Dictionary<int, float> lastDeath = new Dictionary<int, float>();
        static readonly HashSet<int> reachedGoal = new HashSet<int>();

        /// <summary>
        /// -1 means the match has not ended; StatsWindow waits for a positive value.
        /// </summary>
        internal static float EndedAt { get; private set; } = -1f;

        /// <summary>True while a round is actually being played.</summary>
        static bool InRun(GameControl.GamePhase p)
        {
            // Includes the countdown, so players are registered before the run starts.
            return p == GameControl.GamePhase.GAME_RUNNING || p == GameControl.GamePhase.GAME_COUNTDOWN;
        }

        void Update()
        {
            LobbyManager lm = LobbyManager.instance;
            GameControl gc = lm != null ? lm.CurrentGameController : null;

            /* Outside a session there is no controller */
            if (gc == null)
            {
                // Resetting the phase makes the first phase seen with the next controller count as
                // a change.
                controller = null;
                phase = GameControl.GamePhase.LOBBY;
                return;
            }

            /* New match: a different game controller took over */
            if (gc != controller)
            {
                // A new controller reference resets all stats, hides the window and reseeds the
                // highlights.
                controller = gc;
                phase = GameControl.GamePhase.LOBBY;
                MatchData.Reset();
                lastDeath.Clear();
                reachedGoal.Clear();
                EndedAt = -1f;
                StatsWindow.Hide();
                Plugin.LogVerbose("[Stats] New match, statistics reset");
            }

            GameControl.GamePhase now = gc.Phase;
            if (now != phase)
            {
                OnPhaseChanged(phase, now);
                phase = now;
            }

            /* CharacterSprite is delivered late and Goal is flipped over the network:
             * catch up during the round instead of relying only on the phase edges. */
            if (InRun(phase) && Time.unscaledTime >= nextScan)
            {
                nextScan = Time.unscaledTime + ScanInterval;
                ScanCharacters();
            }
        }

        void OnPhaseChanged(GameControl.GamePhase from, GameControl.GamePhase to)
        {
            // Every entry into GAME_RUNNING counts as a round, retries included. Clearing
            // reachedGoal lets goals count again.
            if (to == GameControl.GamePhase.GAME_RUNNING)
            {
                /* Either a fresh map or a retry */
                MatchData.Rounds++;
                MatchData.Version++;
                reachedGoal.Clear();
                ScanCharacters();
                Plugin.LogVerbose($"[Stats] Round {MatchData.Rounds} started");
            }
            else if (to == GameControl.GamePhase.REWARD && !MatchData.Ended)
            {
                MatchData.Ended = true;
                MatchData.Version++;
                EndedAt = Time.unscaledTime;
                Plugin.Log.LogInfo("[Stats] Match ended\n" + Report.BuildText(Plugin.HighlightCount.Value));
            }
        }

        static void ScanCharacters()
        {
            foreach (Character ch in FindObjectsOfType<Character>())
            {
                if (ch == null || ch.networkNumber <= 0) continue;
                PlayerStats ps = Register(ch);

                /* The flip of the public Success flag is what counts a goal, once per
                 * character and round. */
                if (ch.Success && reachedGoal.Add(ch.networkNumber))
                {
                    ps.Goals++;
                    MatchData.Version++;
                    Plugin.LogVerbose($"[Stats] {MatchData.NameOf(ps.Number)} reached the goal ({ps.Goals})");
                }
            }
        }

        /* ---------------- Deaths ---------------- */

        static PlayerStats Register(Character c)
        {
            PlayerStats ps = MatchData.Get(c.networkNumber);

            string name = null;
            if (c.AssociatedGamePlayer != null) name = c.AssociatedGamePlayer.playerName;
            if (string.IsNullOrEmpty(name) && c.AssociatedLobbyPlayer != null) name = c.AssociatedLobbyPlayer.playerName;
            // Only a non-empty, changed name replaces the stored one; Version is bumped only on a
            // real change.
            if (!string.IsNullOrEmpty(name) && name != ps.RawName)
            {
                ps.RawName = name;
                MatchData.Version++;
            }

            if (c.CharacterSprite != Character.Animals.NONE && c.CharacterSprite != ps.Animal)
            {
                ps.Animal = c.CharacterSprite;
                MatchData.Version++;
            }
            return ps;
        }

        internal static void OnDeath(Character victim, string cause, int killerNumber)
        {
            // Deaths after the match has ended are ignored.
            if (MatchData.Ended || victim == null || victim.networkNumber <= 0) return;
            if (string.IsNullOrEmpty(cause) || cause == "Retry") return;

            /* The same death can be reported twice in quick succession */
            int key = victim.networkNumber;
            // The timestamp is updated only for counted deaths. With reports every 0.4 s, the
            // second is dropped and the third, 0.8 s after the first, counts.
            if (lastDeath.TryGetValue(key, out float last) && Time.unscaledTime - last < SameDeathWindow) return;
            lastDeath[key] = Time.unscaledTime;

            PlayerStats v = Register(victim);
            v.Deaths++;
            // Recorded before classification, so every counted cause appears in DeathCauses.
            MatchData.Bump(v.DeathCauses, cause);

            string how;
            // Falls and give-ups are checked before the killer number, so they never count as a
            // kill even when one is reported.
            if (cause == "Falling" || cause == "Drowning" || cause == "Drowning_In_Lava")
            {
                v.FallDeaths++;
                how = "fell";
            }
            else if (cause == "Suicide" || cause == "Run Timer" || cause == "AFK Auto-Kill")
            {
                v.GaveUp++;
                how = "gave up / timed out";
            }
            else if (killerNumber == key)
            {
                v.OwnTrapDeaths++;
                MatchData.Bump(MatchData.TrapKills, cause);
                how = "own trap";
            }
            else if (killerNumber > 0)
            {
                MatchData.Bump(v.KilledBy, killerNumber);
                // The killer gets a stats entry here without a name; the name is filled in when a
                // scan or death registers their character.
                PlayerStats k = MatchData.Get(killerNumber);
                k.Kills++;
                MatchData.Bump(MatchData.TrapKills, cause);
                how = "trap of " + MatchData.NameOf(killerNumber);
            }
            else
            {
                how = "level hazard";
            }

            MatchData.Version++;
            Plugin.LogVerbose("[Stats] Death: " + MatchData.NameOf(key) + " by " + cause + " (" + how + ")");
        }

        /* ---------------- Coins ---------------- */

        internal static void OnPoint(PointBlock point)
        {
            if (MatchData.Ended || point == null || point.playerNumber <= 0) return;

            // Only red coins are counted; other point types are only logged.
            if (point.type == PointBlock.pointBlockType.COIN_RED)
            {
                MatchData.Get(point.playerNumber).Coins++;
                MatchData.Version++;
            }
            Plugin.LogVerbose($"[Stats] Point: {point.type} for {MatchData.NameOf(point.playerNumber)}");
        }

        /* ---------------- Blocks ---------------- */

        internal static void OnBlockPlaced(Placeable block, int playerNumber)
        {
            if (MatchData.Ended || block == null || playerNumber <= 0) return;

            /* One placed block can be several physical objects: count root blocks only. */
            Transform parent = block.transform.parent;
            // Skips any block that has a Placeable anywhere above it, so a composite block counts
            // once.
            if (parent != null && parent.GetComponentInParent<Placeable>() != null) return;

            MatchData.Get(playerNumber).Blocks++;
            Plugin.LogVerbose("[Stats] Block: " + MatchData.NameOf(playerNumber) + " placed '" + block.Name + "'");
            MatchData.Version++;
        }
    }
}
