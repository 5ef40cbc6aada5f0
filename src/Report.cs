using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UCHMatchStats
{
    /// <summary>Generates the text summary and the match highlights.</summary>
    internal static class Report
    {
        /// <summary>
        /// Every Highlights call starts a fresh Random from this seed, so the same stats always
        /// yield the same wording. The log text and the window therefore agree.
        /// </summary>
        static int seed = 1;

        /// <summary>
        /// Called through StatsWindow.Hide at each new match, so wording varies between matches but
        /// stays fixed within one.
        /// </summary>
        internal static void NewSeed() { seed = Environment.TickCount; }

        static string Pick(System.Random rng, params string[] variants)
        {
            // variants must be non-empty; Next(n) returns 0 to n-1.
            return variants[rng.Next(variants.Length)];
        }

        /// <summary>
        /// Zero and negative values fall through to the numeric form, e.g. "0 times".
        /// </summary>
        static string Times(int n)
        {
            switch (n)
            {
                case 2: return "twice";
                case 1: return "once";
                default: return n + " times";
            }
        }

        /// <summary>First letter uppercased, for sentence starts.</summary>
        static string Cap(string s)
        {
            // Used on Times output at a sentence start, e.g. "once" becomes "Once".
            return string.IsNullOrEmpty(s) ? s : char.ToUpperInvariant(s[0]) + s.Substring(1);
        }

        /// <summary>
        /// Text is chosen when the line is added; Weight only decides its rank.
        /// </summary>
        class Line { public float Weight; public string Text; }

        /// <summary>
        /// Returns at most max lines, highest weight first; max of zero or less gives an empty
        /// list.
        /// </summary>
        internal static List<string> Highlights(int max)
        {
            var pool = new List<Line>();
            var rng = new System.Random(seed);
            // Sorted by Number so the order of Pick calls, and with it the wording, does not
            // depend on dictionary order.
            var players = MatchData.Players.Values.OrderBy(p => p.Number).ToList();
            int rounds = MatchData.Rounds;

            foreach (PlayerStats p in players)
            {
                string who = MatchData.NameOf(p.Number);

                if (p.KilledBy.Count > 0)
                {
                    // Ties keep the KilledBy insertion order, since OrderByDescending is stable.
                    var nemesis = p.KilledBy.OrderByDescending(k => k.Value).First();
                    if (nemesis.Value >= 2)
                    {
                        string killer = MatchData.NameOf(nemesis.Key);
                        // Three deaths to the same player give weight 50 + 30 = 80.
                        pool.Add(new Line { Weight = 50 + nemesis.Value * 10, Text = Pick(rng,
                            who + " was owned by " + killer + ". Died " + Times(nemesis.Value) + " to their traps.",
                            killer + " lives rent-free in " + who + "'s head: " + nemesis.Value + " kills.",
                            who + " kept walking into " + killer + "'s traps. " + Cap(Times(nemesis.Value)) + ".") });
                    }
                }

                if (p.OwnTrapDeaths >= 1)
                {
                    // A single own-trap death already weighs 57, above most one-off lines.
                    pool.Add(new Line { Weight = 45 + p.OwnTrapDeaths * 12, Text = Pick(rng,
                        who + " played themselves: died " + Times(p.OwnTrapDeaths) + " to their own traps.",
                        who + " built a trap. " + who + " found the trap. " + Cap(Times(p.OwnTrapDeaths)) + ".",
                        who + "'s worst enemy was " + who + ": " + p.OwnTrapDeaths + " self-inflicted deaths.") });
                }

                if (p.FallDeaths >= 2)
                {
                    pool.Add(new Line { Weight = 30 + p.FallDeaths * 6, Text = Pick(rng,
                        who + " lost " + p.FallDeaths + " fights against gravity.",
                        who + " forgot how jumping works " + Times(p.FallDeaths) + ".",
                        "The floor was optional for " + who + ": fell " + Times(p.FallDeaths) + ".") });
                }

                if (p.GaveUp >= 2)
                {
                    pool.Add(new Line { Weight = 26 + p.GaveUp * 5, Text = Pick(rng,
                        who + " gave up on the round " + Times(p.GaveUp) + ".",
                        who + " hit the panic button " + Times(p.GaveUp) + ".") });
                }

                int wheel;
                // The key must match the cause string exactly as Tracker.OnDeath records it.
                if (p.DeathCauses.TryGetValue("LuckyWheel", out wheel) && wheel >= 1)
                {
                    pool.Add(new Line { Weight = 42 + wheel * 8, Text = Pick(rng,
                        who + " gambled at the Lucky Wheel and lost " + Times(wheel) + ".",
                        "The house always wins. Ask " + who + ": " + wheel + " lost spins.") });
                }

                // Needs at least three rounds, so a player is not called out after the first map
                // or two.
                if (rounds >= 3 && p.Goals == 0)
                {
                    pool.Add(new Line { Weight = 38, Text = Pick(rng,
                        who + " has not seen the goal up close. Not once.",
                        who + " heard rumours of a goal. Never confirmed.") });
                }

                if (p.Blocks >= 3 && p.Kills == 0)
                {
                    pool.Add(new Line { Weight = 28 + p.Blocks, Text = Pick(rng,
                        who + " placed " + p.Blocks + " blocks and hurt nobody. Interior designer.",
                        who + " placed " + p.Blocks + " blocks. All of them harmless.") });
                }
            }

            /* Rivalries between player pairs */
            for (int i = 0; i < players.Count; i++)
            {
                for (int j = i + 1; j < players.Count; j++)
                {
                    int ab, ba;
                    // A missing pair leaves the count at 0, which fails the >= 2 test. ba is how
                    // often a killed b, so the text lists a's kills first.
                    players[i].KilledBy.TryGetValue(players[j].Number, out ab);
                    players[j].KilledBy.TryGetValue(players[i].Number, out ba);
                    if (ab >= 2 && ba >= 2)
                    {
                        string a = MatchData.NameOf(players[i].Number);
                        string b = MatchData.NameOf(players[j].Number);
                        // Kills of 2 and 3 give weight 58 + 5 * 4 = 78.
                        pool.Add(new Line { Weight = 58 + (ab + ba) * 4, Text = Pick(rng,
                            a + " and " + b + " have beef: " + ba + " to " + ab + " in kills.",
                            a + " vs " + b + " got personal: " + ba + " to " + ab + ".") });
                    }
                }
            }

            if (players.Count >= 2)
            {
                // On equal kills the lowest player Number wins, since players is sorted and the
                // ordering is stable.
                var killer = players.OrderByDescending(p => p.Kills).First();
                // If every kill went to one victim, that victim's KilledBy holds at least that
                // count, so the nemesis line already covers it and this line is skipped.
                bool oneVictim = players.Any(p => p != killer &&
                    p.KilledBy.TryGetValue(killer.Number, out int kb) && kb == killer.Kills);
                if (killer.Kills >= 2 && !oneVictim)
                {
                    string k = MatchData.NameOf(killer.Number);
                    pool.Add(new Line { Weight = 55 + killer.Kills * 5, Text = Pick(rng,
                        k + " is the trap master with " + killer.Kills + " kills.",
                        k + " chose violence: " + killer.Kills + " kills.",
                        "Nobody was safe from " + k + ": " + killer.Kills + " kills.") });
                }

                var magnet = players.OrderByDescending(p => p.Deaths).First();
                if (magnet.Deaths >= 3)
                {
                    string m = MatchData.NameOf(magnet.Number);
                    pool.Add(new Line { Weight = 35 + magnet.Deaths * 4, Text = Pick(rng,
                        m + " died " + Times(magnet.Deaths) + ". Someone check on them.",
                        m + " found " + magnet.Deaths + " different ways to not finish.") });
                }

                if (rounds >= 3)
                {
                    // When everyone has the same death count, both orderings return the first
                    // player, so tough == magnet and the line is skipped.
                    var tough = players.OrderBy(p => p.Deaths).First();
                    if (tough != magnet)
                    {
                        string t = MatchData.NameOf(tough.Number);
                        pool.Add(new Line { Weight = tough.Deaths == 0 ? 44 : 30, Text = tough.Deaths == 0
                            ? Pick(rng, t + " never died. Suspicious.",
                                t + " went the whole match without dying. Show-off.")
                            : Pick(rng,
                                t + " barely got a scratch: only " + tough.Deaths + " deaths.",
                                t + " was hard to kill: just " + tough.Deaths + " deaths.") });
                    }
                }

                var finisher = players.OrderByDescending(p => p.Goals).First();
                if (finisher.Goals >= 2)
                {
                    string f = MatchData.NameOf(finisher.Number);
                    pool.Add(new Line { Weight = 32 + finisher.Goals * 3, Text = Pick(rng,
                        f + " reached the goal " + Times(finisher.Goals) + ". Show-off.",
                        f + " made it look easy: " + finisher.Goals + " finishes.") });
                }

                var grabber = players.OrderByDescending(p => p.Coins).First();
                if (grabber.Coins >= 2)
                {
                    string g = MatchData.NameOf(grabber.Number);
                    pool.Add(new Line { Weight = 30 + grabber.Coins * 4, Text = Pick(rng,
                        g + " is the coin goblin: " + grabber.Coins + " coins.",
                        g + " only came for the money: " + grabber.Coins + " coins.") });
                }
            }

            // Keyed by cause string and turned into a display name by TrapName.
            if (MatchData.TrapKills.Count > 0)
            {
                var trap = MatchData.TrapKills.OrderByDescending(t => t.Value).First();
                if (trap.Value >= 2)
                {
                    string n = MatchData.TrapName(trap.Key);
                    pool.Add(new Line { Weight = 40 + trap.Value * 5, Text = Pick(rng,
                        "Deadliest trap: " + n + " with " + trap.Value + " victims.",
                        "The " + n + " did most of the work: " + trap.Value + " victims.") });
                }
            }

            // Equal weights keep insertion order: per-player lines come first, then rivalries,
            // then match-wide lines.
            return pool.OrderByDescending(l => l.Weight).Take(max).Select(l => l.Text).ToList();
        }

        internal static string BuildText(int maxHighlights)
        {
            var text = new StringBuilder();
            text.AppendLine("=== MATCH STATS (" + MatchData.Rounds + " round" + (MatchData.Rounds == 1 ? "" : "s") + ") ===");
            // The header and the rows must use the same format string to line up. Names longer
            // than 24 characters push the later columns to the right.
            text.AppendLine(string.Format("{0,-24}{1,7}{2,7}{3,6}{4,7}{5,7}{6,7}{7,8}",
                "Player", "Deaths", "Kills", "Own", "Falls", "Goals", "Coins", "Blocks"));
            foreach (PlayerStats p in MatchData.Players.Values.OrderBy(x => x.Number))
            {
                text.AppendLine(string.Format("{0,-24}{1,7}{2,7}{3,6}{4,7}{5,7}{6,7}{7,8}",
                    MatchData.NameOf(p.Number), p.Deaths, p.Kills, p.OwnTrapDeaths,
                    p.FallDeaths, p.Goals, p.Coins, p.Blocks));
            }

            // Uses the same seed as the window, so the logged highlights match what is shown on
            // screen.
            List<string> highlights = Highlights(maxHighlights);
            if (highlights.Count > 0)
            {
                text.AppendLine("--- Highlights ---");
                foreach (string h in highlights) text.AppendLine(h);
            }
            return text.ToString();
        }
    }
}
