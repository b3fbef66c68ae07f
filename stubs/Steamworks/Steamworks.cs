// Stand-in for Facepunch.Steamworks' SteamClient, SteamUserStats, Achievement and Stat (Facepunch.Steamworks for
// Steam; not rebuilt here): no Steam client; achievements and stats are kept for the session only, and what is
// triggered, set or stored is printed (`Steam achievement triggered: <name>`, `Steam stat set: <name> = <value>`,
// `Steam stats stored`).
// SteamUserStats.Achievements lists every achievement named so far in the session, in first-use order.
using System.Collections.Generic;
using UnityEngine;

namespace Steamworks
{
    public static partial class SteamClient
    {
        public static void Init(uint appid, bool asyncCallbacks = true) { }
        public static void Shutdown() { }
    }

    public static partial class SteamUserStats
    {
        internal static readonly Dictionary<string, bool> Achieved = new Dictionary<string, bool>();
        internal static readonly Dictionary<string, int> Stats = new Dictionary<string, int>();

        public static bool StoreStats()
        {
            Debug.Log("Steam stats stored");
            return true;
        }

        public static IEnumerable<Data.Achievement> Achievements
        {
            get { foreach (var name in new List<string>(Achieved.Keys)) yield return new Data.Achievement(name); }
        }
    }
}

namespace Steamworks.Data
{
    public partial struct Achievement
    {
        public string Name { get; }

        public Achievement(string name)
        {
            Name = name;
            SteamUserStats.Achieved.TryAdd(name, false);
        }

        public bool State => SteamUserStats.Achieved[Name];

        public void Trigger(bool apply = true)
        {
            SteamUserStats.Achieved[Name] = true;
            Debug.Log($"Steam achievement triggered: {Name}");
        }
    }

    public partial struct Stat
    {
        private readonly string _name;

        public Stat(string name) { _name = name; }

        public int GetInt() => SteamUserStats.Stats.TryGetValue(_name, out var v) ? v : 0;

        public void Set(int value)
        {
            SteamUserStats.Stats[_name] = value;
            Debug.Log($"Steam stat set: {_name} = {value}");
        }
    }
}
