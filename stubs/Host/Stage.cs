// The host's scene: three players (the local human first), the game's managers, a card pool
// and card bar, a default font; then the stand-in mods and the plug-in, loaded as the mod loader
// does. The start program and the tests both build their scene with this.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using Photon.Pun;
using TMPro;
using UnboundLib.Utils;
using UnityEngine;

namespace Host
{
    public static class Stage
    {
        /// <summary>Plug-in assemblies in the loader's order: what is depended on comes first.</summary>
        private static readonly string[] Mods =
            { "UnboundLib", "RarityLib", "ModdingUtils", "CardsPlus", "CardDeletion", "BetterChat", "FriendsCardBar" };

        public static void Start(string configPath)
        {
            Directory.CreateDirectory(configPath);
            // Paths.ConfigPath is set by hand here, while the loader fills it in from its own
            // install folder.
            Paths.ConfigPath = configPath;
            Build();
            // The load order comes from the fixed Mods list, not from the BepInDependency
            // attributes, which the loader sorts by.
            foreach (string mod in Mods)
            {
                // Any non-abstract BaseUnityPlugin subclass is loaded. The loader instead needs
                // the BepInPlugin attribute and skips types without it.
                foreach (System.Type t in Assembly.Load(mod).GetTypes()
                             .Where(t => typeof(BaseUnityPlugin).IsAssignableFrom(t) && !t.IsAbstract))
                {
                    // Each plugin gets its own GameObject here, whereas the loader adds every
                    // plugin to one shared manager object.
                    var holder = new GameObject(t.FullName);
                    Object.DontDestroyOnLoad(holder);
                    holder.AddComponent(t);
                }
            }
        }

        private static void Build()
        {
            TMP_Settings.defaultFontAsset = new TMP_FontAsset("Stand-in Sans",
                string.Concat(Enumerable.Range(32, 95).Select(c => (char)c)) + "·‹›–†");
            new GameObject("GameManager").AddComponent<GameManager>();
            var manager = new GameObject("PlayerManager").AddComponent<PlayerManager>();
            manager.players = new List<Player>();
            new GameObject("CardChoice").AddComponent<CardChoice>().cards = Pool();
            var bar = new GameObject("CardBarHandler").AddComponent<CardBarHandler>();
            foreach (int id in new[] { 0, 1, 2 })
                new GameObject("Bar" + id).AddComponent<CardBar>().transform.SetParent(bar.transform, false);
            // The local human is player 1, so the bar has to move them ahead of player 0.
            manager.players.Add(NewPlayer(1, "Ada", true));
            manager.players.Add(NewPlayer(0, "Bram", false));
            manager.players.Add(NewPlayer(2, "Cyd", false));
        }

        private static Player NewPlayer(int id, string nick, bool local)
        {
            var go = new GameObject("Player" + id);
            go.transform.position = new Vector3(id * 10f, 0f, 0f);
            var view = go.AddComponent<PhotonView>();
            view.ViewID = 1001 + id;
            view.IsMine = local;
            view.Owner = new Photon.Realtime.Player { NickName = nick };
            var data = go.AddComponent<CharacterData>();
            var player = go.AddComponent<Player>();
            player.playerID = id;
            player.data = data;
            data.player = player;
            data.view = view;
            data.input = new GeneralInput();
            data.isPlaying = true;
            data.currentCards = new List<CardInfo>();
            go.AddComponent<CharacterStatModifiers>();
            go.AddComponent<Gravity>();
            data.block = go.AddComponent<Block>();
            data.healthHandler = go.AddComponent<HealthHandler>();

            var gun = new GameObject("Gun");
            gun.transform.SetParent(go.transform, false);
            gun.AddComponent<Gun>();
            var ammo = new GameObject("Ammo");
            ammo.transform.SetParent(gun.transform, false);
            ammo.AddComponent<GunAmmo>();
            go.AddComponent<Holding>().holdable = gun.AddComponent<Holdable>();
            return player;
        }

        private static CardInfo[] Pool()
        {
            CardManager.cards["Static Shot"] = new Card { category = "Sparks" };
            return new[]
            {
                NewCard("Quick Hands", CardInfo.Rarity.Common, "Reload faster.",
                    new[] { Stat("Reload time", "-30%", true) }, Change("GunAmmo", "reloadTimeMultiplier", 0.7f, 0f)),
                NewCard("Light Step", CardInfo.Rarity.Common, "A spring in every step.",
                    new[] { Stat("Movement speed", "+20%", true) }, Change("CharacterStatModifiers", "movementSpeed", 1.2f, 0f)),
                NewCard("Glass Cannon", CardInfo.Rarity.Rare, "Hit hard, break easily.",
                    new[] { Stat("Damage", "+100%", true), Stat("HP", "-50%", false) },
                    Change("Gun", "damage", 2f, 0f), Change("CharacterData", "maxHealth", 0.5f, 0f)),
                NewCard("Hardened", CardInfo.Rarity.Uncommon, "Take more punishment.",
                    new[] { Stat("HP", "+50%", true) }, Change("CharacterData", "maxHealth", 1.5f, 0f)),
                NewCard("Static Shot", CardInfo.Rarity.Uncommon, "Bullets bounce off walls.",
                    new[] { Stat("Bounces", "+2", true) }, Change("Gun", "reflects", 1f, 2f)),
                NewCard("Second Wind", CardInfo.Rarity.Rare, "Get back up once.",
                    new[] { Stat("Life", "+1", true) }, Change("CharacterStatModifiers", "respawns", 1f, 1f)),
                NewCard("Deep Pockets", CardInfo.Rarity.Uncommon, "Carry more rounds.",
                    new[] { Stat("Ammo", "+3", true) }, Change("GunAmmo", "maxAmmo", 1f, 3f)),
            };
        }

        private static CardInfo NewCard(string title, CardInfo.Rarity rarity, string description,
            CardInfoStat[] stats, params CardStatChange[] changes)
        {
            var card = new GameObject(title).AddComponent<CardInfo>();
            card.cardName = title;
            card.rarity = rarity;
            card.cardDestription = description;
            card.cardStats = stats;
            card.statChanges = changes;
            return card;
        }

        private static CardInfoStat Stat(string stat, string amount, bool positive) =>
            new CardInfoStat { stat = stat, amount = amount, positive = positive };

        private static CardStatChange Change(string component, string field, float multiply, float add) =>
            new CardStatChange { component = component, field = field, multiply = multiply, add = add };
    }
}
