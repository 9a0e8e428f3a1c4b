/*
 * Builds a StatSnapshot of a player's numbers. Take fills it in a fixed order: catalog fields read
 * straight off the game objects, then the derived rows, then every other numeric field on those
 * objects, then fields of mod components on the player and weapon, then the objects returned by
 * GetAdditionalData getters found across loaded assemblies. The class keeps static caches of field
 * lists per type, vanilla field lookups and the getter list, which is built on the first call. Any
 * field or getter that throws once goes into a shared broken set and is skipped after that.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx.Logging;
using FriendsCardBar.Logic;
using UnityEngine;

namespace FriendsCardBar.Game
{
    /// Snapshots a player's effective numbers: vanilla's computed bases and
    /// modifier fields, the other numbers on the Gun, GunAmmo,
    /// CharacterStatModifiers, CharacterData, Block, Gravity and HealthHandler
    /// objects, mod-added components on the player and on the weapon, and the
    /// mods' GetAdditionalData objects. FieldInfos cache per type.
    internal static class Snapshotter
    {
        /// <summary>
        /// Non-public fields are included so that private [SerializeField] fields can be found;
        /// NumericFields and ListFields apply the real filters.
        /// </summary>
        private const BindingFlags Inst =
            BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        // Fields the curated and derived rows already cover, so they are not
        // repeated as plain numbers.
        private static readonly string[] NotExtras =
        {
            "Gun|damage", "Gun|bulletDamageMultiplier", "Gun|attackSpeed",
            "Gun|attackSpeedMultiplier", "Gun|defaultCooldown", "Gun|lockGunToDefault",
            "GunAmmo|reloadTime", "GunAmmo|reloadTimeAdd", "GunAmmo|reloadTimeMultiplier",
            "Block|cooldown", "Block|cdAdd", "Block|cdMultiplier",
            "CharacterData|health", "HealthHandler|flyingFor",
        };

        private static readonly Dictionary<Type, List<FieldInfo>> numericFields =
            new Dictionary<Type, List<FieldInfo>>();
        private static readonly Dictionary<Type, List<FieldInfo>> listFields =
            new Dictionary<Type, List<FieldInfo>>();
        /// <summary>
        /// Holds both FieldInfos and MethodInfos that threw; entries are never removed, so a
        /// failing member is not read again.
        /// </summary>
        private static readonly HashSet<MemberInfo> broken = new HashSet<MemberInfo>();
        /// <summary>
        /// Keyed by type full name plus field name; a null lookup result is stored too, so a
        /// missing field is not searched for again.
        /// </summary>
        private static readonly Dictionary<string, FieldInfo> vanilla =
            new Dictionary<string, FieldInfo>();

        /// The gun the Holding component has in hand (null when nothing is held).
        public static Gun GunOf(Player p)
        {
            try
            {
                // Null-conditional access gives null when there is no Holding component or it
                // holds nothing; any exception also gives null.
                return p.GetComponent<Holding>()?.holdable?.GetComponent<Gun>();
            }
            catch { return null; }
        }

        public static StatSnapshot Take(Player p, Gun gun)
        {
            var s = new StatSnapshot();
            // A null player gives an empty snapshot with no values.
            if (p == null) return s;
            CharacterData data = p.data;
            // The ammo component is searched among the gun's children and is null when there is no
            // gun.
            GunAmmo ammo = gun != null ? gun.GetComponentInChildren<GunAmmo>() : null;
            CharacterStatModifiers mods = p.GetComponent<CharacterStatModifiers>();
            Block block = p.GetComponent<Block>();
            Gravity gravity = p.GetComponent<Gravity>();
            // The names here must match the middle segment of catalog keys and the type part of
            // the Mod| keys. Null objects stay in the map and are skipped where they are read.
            var scannable = new Dictionary<string, object>
            {
                { "Gun", gun }, { "GunAmmo", ammo }, { "CharacterStatModifiers", mods },
                { "CharacterData", data }, { "Block", block }, { "Gravity", gravity },
                { "HealthHandler", data != null ? data.healthHandler : null },
            };

            // Drops everything up to the first '|' of each catalog key, so a key like a|Gun|damage
            // contributes Gun|damage. This matches the NotExtras format and the e.Key + "|" +
            // f.Name check below.
            var done = new HashSet<string>(StatCatalog.Known.Select(k =>
                k.Key.Substring(k.Key.IndexOf('|') + 1)));
            done.UnionWith(NotExtras);

            // Curated = vanilla's fields, read straight off the objects.
            for (int i = 0; i < StatCatalog.Known.Count; i++)
            {
                StatInfo k = StatCatalog.Known[i];
                string[] parts = k.Key.Split('|');
                // Derived rows have no backing field and are filled in separately below.
                if (parts[1] == "Derived") continue;
                object obj;
                // A missing object leaves its rows unset; with no gun, for example, all Gun and
                // GunAmmo rows are absent.
                if (!scannable.TryGetValue(parts[1], out obj) || obj == null) continue;
                FieldInfo f = VanillaField(obj.GetType(), parts[2]);
                if (f == null) continue;
                double v;
                if (TryNumber(f, obj, out v)) s.Values[k.Key] = v;
            }

            // The damage a bullet deals: damage * 55 * bulletDamageMultiplier.
            if (gun != null) s.Values[StatCatalog.DamageKey] =
                gun.damage * 55f * gun.bulletDamageMultiplier;
            // Each derived row is written only when its source object exists, so consumers must
            // allow these keys to be absent.
            if (gun != null) s.Values[StatCatalog.ShotsKey] = Derived.ShotsPerSecond(
                gun.attackSpeed, gun.defaultCooldown,
                gun.lockGunToDefault, gun.attackSpeedMultiplier);
            if (ammo != null) s.Values[StatCatalog.ReloadKey] = Derived.Reload(
                ammo.reloadTime, ammo.reloadTimeAdd, ammo.reloadTimeMultiplier);
            if (block != null) s.Values[StatCatalog.BlockCooldownKey] = Derived.BlockCooldown(
                block.cooldown, block.cdAdd, block.cdMultiplier);

            // Every other number on the scanned objects, minus the ones above.
            foreach (KeyValuePair<string, object> e in scannable)
            {
                if (e.Value == null) continue;
                foreach (FieldInfo f in NumericFields(e.Value.GetType()))
                {
                    double v;
                    // Fields already covered by the catalog or by NotExtras are skipped. The rest
                    // are stored as Mod|Gun|fieldName and similar keys.
                    if (done.Contains(e.Key + "|" + f.Name)) continue;
                    if (TryNumber(f, e.Value, out v))
                        s.Values["Mod|" + e.Key + "|" + f.Name] = v;
                }
            }

            // Scans two hosts, the player object and the gun object; the gun entry is null without
            // a gun and is skipped.
            foreach (GameObject host in new[] { p.gameObject, gun != null ? gun.gameObject : null })
            {
                if (host == null) continue;
                foreach (MonoBehaviour a in host.GetComponents<MonoBehaviour>())
                {
                    if (a == null || !IsModType(a.GetType())) continue;
                    string owner = a.GetType().FullName;
                    // One Effects entry per component instance, so two components of the same type
                    // add the same name twice.
                    s.Effects.Add(owner);
                    ReadObject(s, owner, a, "");
                }
            }

            foreach (MethodInfo m in AdditionalDataGetters())
            {
                // Maps the getter's parameter type to the matching object. HealthHandler is
                // reached through the character data.
                object target = TargetFor(m.GetParameters()[0].ParameterType,
                    p, data, mods, gun, ammo, block);
                if (target == null || broken.Contains(m)) continue;
                object d;
                // A getter that throws is marked broken and is never invoked again.
                try { d = m.Invoke(null, new object[] { target }); }
                catch { broken.Add(m); continue; }
                // Fields of the returned object are keyed under its type's full name.
                if (d != null) ReadObject(s, d.GetType().FullName, d, "");
            }
            return s;
        }

        // Parameter types a GetAdditionalData getter may take.
        private static readonly Type[] Targets = { typeof(Player), typeof(CharacterData),
            typeof(CharacterStatModifiers), typeof(Gun), typeof(GunAmmo), typeof(Block),
            typeof(HealthHandler) };

        /// <summary>
        /// Returns null for any type outside Targets. AdditionalDataGetters only keeps methods with
        /// those parameter types anyway.
        /// </summary>
        private static object TargetFor(Type t, Player p, CharacterData d,
            CharacterStatModifiers st, Gun g, GunAmmo a, Block b)
        {
            if (t == typeof(Player)) return p;
            if (t == typeof(CharacterData)) return d;
            if (t == typeof(CharacterStatModifiers)) return st;
            if (t == typeof(Gun)) return g;
            if (t == typeof(GunAmmo)) return a;
            if (t == typeof(Block)) return b;
            if (t == typeof(HealthHandler)) return d != null ? d.healthHandler : null;
            return null;
        }

        /// Walks `o`: the object's own numerics, plus one level of object
        /// lists (the effect scripts' inner children).
        private static void ReadObject(StatSnapshot s, string owner, object o, string prefix)
        {
            Type t = o.GetType();
            foreach (FieldInfo f in NumericFields(t))
            {
                double v;
                // Keys look like Mod|Owner|field at the top level and Mod|Owner|effects[2].field
                // for the third item of a list field named effects.
                if (TryNumber(f, o, out v)) s.Values["Mod|" + owner + "|" + prefix + f.Name] = v;
            }
            // Nested calls pass a non-empty prefix, so recursion stops after one level of lists.
            if (prefix.Length > 0) return;
            foreach (FieldInfo f in ListFields(t))
            {
                IList list;
                try { list = f.GetValue(o) as IList; }
                catch { broken.Add(f); continue; }
                if (list == null) continue;
                // Reads at most 20 items per list.
                int count = Mathf.Min(20, list.Count);
                for (int i = 0; i < count; i++)
                {
                    object item = list[i];
                    // Unity objects are skipped here; only plain managed objects are walked.
                    if (item == null || item is UnityEngine.Object) continue;
                    ReadObject(s, owner, item, f.Name + "[" + i + "].");
                }
            }
        }

        /// <summary>
        /// Reads a field as a double: bools become 1 or 0, and NaN or infinite floats and doubles
        /// return false. Any other type returns false. If the read throws, the field is marked
        /// broken.
        /// </summary>
        private static bool TryNumber(FieldInfo f, object o, out double v)
        {
            v = 0.0;
            if (broken.Contains(f)) return false;
            try
            {
                object val = f.GetValue(o);
                if (val is float) { float x = (float)val; v = x;
                    return !float.IsNaN(x) && !float.IsInfinity(x); }
                if (val is int) { v = (int)val; return true; }
                if (val is double) { v = (double)val;
                    return !double.IsNaN(v) && !double.IsInfinity(v); }
                if (val is long) { v = (long)val; return true; }
                if (val is bool) { v = (bool)val ? 1.0 : 0.0; return true; }
                return false;
            }
            catch { broken.Add(f); return false; }
        }

        /// Cached lookup of a type's instance field by name.
        private static FieldInfo VanillaField(Type t, string name)
        {
            string key = t.FullName + "." + name;
            FieldInfo f;
            if (!vanilla.TryGetValue(key, out f))
                vanilla[key] = f = t.GetField(name, Inst);
            return f;
        }

        private static bool IsNumeric(Type t)
        {
            return t == typeof(float) || t == typeof(int) || t == typeof(double)
                || t == typeof(long) || t == typeof(bool);
        }

        /// Instance numeric fields that are public or [SerializeField], skipping
        /// compiler backing fields and noise — cached per type.
        private static List<FieldInfo> NumericFields(Type t)
        {
            List<FieldInfo> cached;
            if (numericFields.TryGetValue(t, out cached)) return cached;
            // Keeps bool and numeric fields that are public or carry [SerializeField]. Names
            // containing '<' are auto-property backing fields and are left out, and so are names
            // NoiseFilter rejects.
            cached = t.GetFields(Inst)
                .Where(f => IsNumeric(f.FieldType)
                    && (f.IsPublic || f.GetCustomAttributes(typeof(SerializeField), true).Length > 0)
                    && f.Name.IndexOf('<') < 0
                    && !NoiseFilter.IsNoise(f.Name)).ToList();
            numericFields[t] = cached;
            return cached;
        }

        private static List<FieldInfo> ListFields(Type t)
        {
            List<FieldInfo> cached;
            if (listFields.TryGetValue(t, out cached)) return cached;
            // Keeps public generic IList fields whose first type argument is a class other than
            // string and not a Unity object, for example List<SomeEffect>. Arrays are not generic
            // types, so they are excluded.
            cached = t.GetFields(Inst)
                .Where(f => f.IsPublic && typeof(IList).IsAssignableFrom(f.FieldType)
                    && f.FieldType.IsGenericType
                    && !typeof(UnityEngine.Object).IsAssignableFrom(f.FieldType.GetGenericArguments()[0])
                    && f.FieldType.GetGenericArguments()[0].IsClass
                    && f.FieldType.GetGenericArguments()[0] != typeof(string)).ToList();
            listFields[t] = cached;
            return cached;
        }

        /// Whether the type comes from an assembly other than the game's, its
        /// engine and core libraries, or this mod.
        private static bool IsModType(Type t)
        {
            // Compares the assembly's simple name against the game, Unity, Photon, InControl,
            // Sonigon and mscorlib names, and against this mod and SmarterBots.
            string a = t.Assembly.GetName().Name;
            return a != "Assembly-CSharp" && !a.StartsWith("Unity") && !a.StartsWith("Photon")
                && !a.StartsWith("Assembly-CSharp-firstpass") && a != "FriendsCardBar"
                && a != "SmarterBots" && !a.StartsWith("Sonigon") && !a.StartsWith("InControl")
                && !a.StartsWith("mscorlib");
        }

        private static List<MethodInfo> additional;

        private static List<MethodInfo> AdditionalDataGetters()
        {
            // The list is built once, so assemblies loaded after the first call are never scanned.
            if (additional != null) return additional;
            additional = new List<MethodInfo>();
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = asm.GetTypes(); }
                catch (ReflectionTypeLoadException e)
                { types = e.Types.Where(x => x != null).ToArray(); }
                catch { continue; }
                foreach (Type t in types)
                {
                    // Only static classes qualify, since they compile as abstract and sealed.
                    if (!t.IsAbstract || !t.IsSealed) continue;
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Public | BindingFlags.Static))
                    {
                        // Accepts a non-generic public static GetAdditionalData with exactly one
                        // parameter of a Targets type that returns a class.
                        if (m.Name != "GetAdditionalData" || m.IsGenericMethod) continue;
                        ParameterInfo[] ps = m.GetParameters();
                        if (ps.Length != 1) continue;
                        if (!Targets.Contains(ps[0].ParameterType)) continue;
                        if (!m.ReturnType.IsClass) continue;
                        additional.Add(m);
                    }
                }
            }
            // Logs the number of sources found and their return type names once, after the scan.
            Plugin.Log.LogInfo(string.Format("[fcb] stats: {0} mod data sources: ", additional.Count)
                + string.Join(", ", additional.Select(m => m.ReturnType.Name)));
            return additional;
        }
    }
}
