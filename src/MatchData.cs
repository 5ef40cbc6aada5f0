using System.Collections.Generic;

namespace UCHMatchStats
{
    /// <summary>
    /// Everything the mod records, it belongs to the current match and is wiped when the next one starts.
    /// </summary>
    internal class PlayerStats
    {
        public int Number;
        public string RawName = "";                  // the name as the game holds it
        public Character.Animals Animal;
        public int Deaths;
        public int Kills;
        public int OwnTrapDeaths;                    // died in his own trap
        public int FallDeaths;
        public int GaveUp;
        public int Goals;
        public int Coins;
        public int Blocks;
        public readonly Dictionary<int, int> KilledBy = new Dictionary<int, int>();
        public readonly Dictionary<string, int> DeathCauses = new Dictionary<string, int>();
    }

    internal static class MatchData
    {
        internal static readonly Dictionary<int, PlayerStats> Players = new Dictionary<int, PlayerStats>();
        internal static readonly Dictionary<string, int> TrapKills = new Dictionary<string, int>();

        internal static int Rounds;
        internal static bool Ended;
        internal static int Version; // rises on every change

        internal static void Reset()
        {
            Players.Clear();
            TrapKills.Clear();
            Rounds = 0;
            Ended = false;
            Version++;
        }

        internal static PlayerStats Get(int number)
        {
            PlayerStats stats;
            if (!Players.TryGetValue(number, out stats))
            {
                stats = new PlayerStats { Number = number };
                Players[number] = stats;
                Version++;
            }
            return stats;
        }

        internal static void Bump(Dictionary<string, int> map, string key)
        {
            int count;
            map.TryGetValue(key, out count);
            map[key] = count + 1;
        }

        internal static void Bump(Dictionary<int, int> map, int key)
        {
            int count;
            map.TryGetValue(key, out count);
            map[key] = count + 1;
        }

        /// <summary>
        /// Display name for a number. Several players on one machine share the same account name (the game appends a number),
        /// so when another tracked player has the same base name the animal is shown instead, with the player number added
        /// when another of them is on the same animal.
        /// </summary>
        internal static string NameOf(int number)
        {
            PlayerStats stats;
            if (!Players.TryGetValue(number, out stats))
            {
                return "Player " + number;
            }

            string animal = AnimalName(stats.Animal);
            if (string.IsNullOrEmpty(stats.RawName))
            {
                return animal ?? "Player " + number;
            }
            if (animal != null && Plugin.AnimalNamesForLocal.Value)
            {
                string baseName = BaseName(stats.RawName);
                foreach (PlayerStats other in Players.Values)
                {
                    if (other != stats && BaseName(other.RawName) == baseName)
                    {
                        // another player with the same base name on the same animal needs the number to tell them apart
                        foreach (PlayerStats twin in Players.Values)
                        {
                            if (twin != stats && twin.Animal == stats.Animal && BaseName(twin.RawName) == baseName)
                            {
                                return animal + " " + number;
                            }
                        }
                        return animal;
                    }
                }
            }
            return stats.RawName;
        }

        /// <summary>Takes a trailing number separated by a space off a name.</summary>
        private static string BaseName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return "";
            }
            int end = name.Length;
            while (end > 0 && char.IsDigit(name[end - 1]))
            {
                end--;
            }
            return end < name.Length && end > 0 && name[end - 1] == ' ' ? name.Substring(0, end - 1) : name;
        }

        private static string AnimalName(Character.Animals animal)
        {
            if (animal == Character.Animals.NONE)
            {
                return null;
            }
            string raw = animal.ToString().ToLowerInvariant();
            return char.ToUpperInvariant(raw[0]) + raw.Substring(1);
        }

        /// <summary>An enum name as shown text: SpikeBall -> Spikey Ball, LuckyWheel -> Lucky Wheel ...</summary>
        internal static string TrapName(string cause)
        {
            switch (cause)
            {
                case "SpikeBall": return "Spikey Ball";
                case "BarbedWire": return "Barbed Wire";
                case "LinearSaw": return "Saw";
                case "TennisBallLauncher": return "Ball Launcher";
                case "PunchingBlock": return "Boxing Glove";
                case "PunchingPlant": return "Punching Plant";
                case "LuckyWheel": return "Lucky Wheel";
                case "Drowning_In_Lava": return "Lava";
            }
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            for (int i = 0; i < cause.Length; i++)
            {
                char c = cause[i];
                if (c == '_')
                {
                    sb.Append(' ');
                    continue;
                }
                if (i > 0 && char.IsUpper(c) && char.IsLower(cause[i - 1]))
                {
                    sb.Append(' ');
                }
                sb.Append(c);
            }
            return sb.ToString();
        }
    }
}
