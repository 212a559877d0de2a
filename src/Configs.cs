/*
 * Declares the mod's eight settings and binds them in the "General" section of the given BepInEx
 * config file. Each binding gets a display key built from its field name plus an optional unit,
 * and ConfigurationManager attributes for list order and the admin-only flag. SetupConfigs must
 * run before any entry's Value is read, because every ConfigEntry field stays null until then; the
 * plugin calls it first in Awake.
 */
using BepInEx.Configuration;
using System.Linq;

namespace HardcoreDeath
{
    /*
     * Note that I didn't just put the pair <(description, ConfigurationManagerAttributes)> to each ConfigEntry since I want to provide the locations in which I bound each ConfigEntry using SetupConfigs();
     */
    public static class Configs
    {
        /// <summary>
        /// Preset attributes that set only the admin-only flag, with no order; each binding below
        /// gets its own instance from SetOrder instead.
        /// </summary>
        public static ConfigurationManagerAttributes IsAdminOnly = new ConfigurationManagerAttributes { IsAdminOnly = true };

        /// <summary>
        /// Null until SetupConfigs binds them; callers read Value at each use, so a changed setting
        /// applies at the next read.
        /// </summary>
        public static ConfigEntry<bool> EnableMod;
        public static ConfigEntry<bool> RemoveBackups;
        public static ConfigEntry<bool> RemoveWorld;
        public static ConfigEntry<bool> EnableMercifulDeath;
        public static ConfigEntry<int> MercifulDeathCooldownMin;
        public static ConfigEntry<int> MercifulDeathCooldownMax;
        public static ConfigEntry<int> MercifulDeathDuration;
        public static ConfigEntry<int> MercifulDeathMinHealth;


        /// <summary>
        /// Orders run from 7 down to 0 so ConfigurationManager, which lists higher orders first,
        /// shows the settings in the sequence they are bound here. Every call keeps SetOrder's
        /// default of admin-only.
        /// </summary>
        public static void SetupConfigs(ConfigFile config)
        {
            EnableMod = config.Bind<bool>("General",
                GenerateConfigKey(nameof(EnableMod)),
                true,
                new ConfigDescription(
                    "Determines if the mod should run at all. This is important for when switching characters!",
                    null, SetOrder(7))
            );
            RemoveBackups = config.Bind<bool>("General",
                GenerateConfigKey(nameof(RemoveBackups)),
                true,
                new ConfigDescription(
                    "Enable this to also delete the backups.",
                    null, SetOrder(6))
            );
            RemoveWorld = config.Bind<bool>("General",
                GenerateConfigKey(nameof(RemoveWorld)),
                false,
                new ConfigDescription(
                    "Enable this to also delete the world on death.",
                    null, SetOrder(5))
            );
            EnableMercifulDeath = config.Bind<bool>("General",
                GenerateConfigKey(nameof(EnableMercifulDeath)),
                true,
                new ConfigDescription(
                    "If enabled, when receiving a final blow, your health will go down to 1 point instead. Can only be triggered once in a while.",
                    null, SetOrder(4))
            );
            // Min and Max are each limited to 10 to 60 on their own, so Min may exceed Max; the
            // death patch takes the smaller and larger of the two, so swapped values still form a
            // valid range.
            MercifulDeathCooldownMin = config.Bind<int>("General",
                GenerateConfigKey(nameof(MercifulDeathCooldownMin), "min"),
                10,
                new ConfigDescription(
                    "Minimum cooldown, in minutes, between merciful death effect triggers.",
                    new AcceptableValueRange<int>(10, 60), SetOrder(3))
            );
            MercifulDeathCooldownMax = config.Bind<int>("General",
                GenerateConfigKey(nameof(MercifulDeathCooldownMax), "min"),
                20,
                new ConfigDescription(
                    "Maximum cooldown, in minutes, between merciful death effect triggers.",
                    new AcceptableValueRange<int>(10, 60), SetOrder(2))
            );
            MercifulDeathDuration = config.Bind<int>("General",
                GenerateConfigKey(nameof(MercifulDeathDuration), "sec"),
                2,
                new ConfigDescription(
                    "Duration, in seconds, you will avoid death once the merciful death effect has been triggered (only if enabled).",
                    new AcceptableValueRange<int>(1, 5), SetOrder(1))
            );
            // Compared with the health before the fatal blow divided by max health; 0 lets any
            // lethal hit qualify, and 100 requires full health beforehand.
            MercifulDeathMinHealth = config.Bind<int>("General",
                GenerateConfigKey(nameof(MercifulDeathMinHealth), "%"),
                50,
                new ConfigDescription(
                    "Minimum health, in percentage, a single hit must take from the player in order to trigger merciful death effect.",
                    new AcceptableValueRange<int>(0, 100), SetOrder(0))
           );
        }

        // This is required for ConfigurationManager to work properly with this mod
        public static string GenerateConfigKey(string key)
        {
            // A null unit means no suffix is added.
            return GenerateConfigKey(key, null);
        }

        // This turns ColdDeath into Cold Death
        public static string GenerateConfigKey(string key, string unit)
        {
            // Puts a space before each capital letter, then trims the leading one: "RemoveBackups"
            // becomes " Remove Backups", then "Remove Backups". Renaming a field changes the
            // stored key, so its old value in the config file no longer applies.
            key = string.Concat(key.Select(x => char.IsUpper(x) ? $" {x}" : x.ToString())).TrimStart(' ');
            if (!string.IsNullOrEmpty(unit))
            {
                // For example "MercifulDeathDuration" with "sec" gives "Merciful Death Duration
                // (sec)".
                key = key + $" ({unit})";
            }
            return key;
        }

        public static ConfigurationManagerAttributes SetOrder(int order, bool isAdvanced = false, bool isAdminOnly = true)
        {
            return new ConfigurationManagerAttributes
            {
                Order = order,
                IsAdvanced = isAdvanced,
                IsAdminOnly = isAdminOnly,
            };
        }
    }
}
