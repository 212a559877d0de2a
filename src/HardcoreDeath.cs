/*
 * Makes death permanent for the local player: after a death the character's save files, and
 * optionally the world and the backups, are deleted, unless a merciful death cancels it by leaving
 * the player at 1 health. A postfix on Character.CustomFixedUpdate records the local player's
 * health and counts down two timers. The Player.OnDeath prefix may cancel the death; otherwise its
 * postfix records what to delete and logs out. The FejdStartup.Start prefix then deletes those
 * saves and resets all shared static state.
 */
using BepInEx;
using Jotunn.Utils;
using Jotunn;
using HarmonyLib;
using System;
using UnityEngine;
using System.Linq;
using static SaveSystem;

namespace HardcoreDeath
{
    /// <summary>
    /// Jotunn requires every client and server to run this mod, comparing PluginVersion at the
    /// strictness given here.
    /// </summary>
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    [BepInDependency(Jotunn.Main.ModGuid)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.Minor)]
    internal class HardcoreDeath : BaseUnityPlugin
    {
        public const string PluginGUID = "HardcoreDeath";
        public const string PluginName = "HardcoreDeath";
        public const string PluginVersion = "1.5.1";
        /// <summary>
        /// Names recorded at death and consumed by the start-screen patch; null means no deletion
        /// is pending.
        /// </summary>
        private static string characterToRemove = null;
        private static string worldToRemove = null;
        static Harmony harmony;

        /// <summary>
        /// Timers are in seconds and count as inactive at 0 or below, so -1 leaves merciful death
        /// available. lastHealth stays -1 until the first update after the start screen.
        /// </summary>
        private static float lastHealth = -1;
        private static float mercifulDeathCooldown = -1;
        private static float mercifulDeathDuration = -1;
        private static bool justTriggeredMercifulDeath = false;

        /// <summary>
        /// Binding runs before patching so every ConfigEntry exists before a patched method reads
        /// it.
        /// </summary>
        void Awake()
        {
            Configs.SetupConfigs(Config);
            harmony = Harmony.CreateAndPatchAll(System.Reflection.Assembly.GetExecutingAssembly(), PluginGUID);
        }

        void OnDestroy()
        {
            harmony?.UnpatchSelf();
        }

        /// <summary>
        /// Example: max health 100, lastHealth 60 and a setting of 50 give 0.6 &gt;= 0.5, so death
        /// is avoided. With lastHealth still -1 the ratio is negative and the check fails. Dividing
        /// by 100f keeps the threshold fractional.
        /// </summary>
        private static bool CanAvoidDeath(Player player)
        {
            if (Configs.EnableMercifulDeath.Value &&
                (lastHealth / player.GetMaxHealth()) >= (Configs.MercifulDeathMinHealth.Value / 100f))
            {
                return true;
            }
            return false;
        }

        private static void AvoidDeath(Player player, bool showMessage = false)
        {
            if (showMessage)
            {
                player.Message(MessageHud.MessageType.Center, "$msg_softdeath");
            }
            // Removes all status effects that deal damage
            player.GetSEMan().RemoveStatusEffect(SEMan.s_statusEffectLightning);
            player.GetSEMan().RemoveStatusEffect(SEMan.s_statusEffectBurning);
            player.GetSEMan().RemoveStatusEffect(SEMan.s_statusEffectPoison);
            player.GetSEMan().RemoveStatusEffect(SEMan.s_statusEffectFrost);
            // The prefix cancels death by skipping Player.OnDeath, yet Harmony still runs the
            // postfix; this flag tells that postfix not to delete the saves.
            player.SetHealth(1);
            justTriggeredMercifulDeath = true;
        }

        [HarmonyPatch(typeof(Character), nameof(Character.CustomFixedUpdate))]
        public static class Character_CustomFixedUpdate_Patch
        {
            public static void Postfix(Character __instance)
            {
                if (__instance == Player.m_localPlayer)
                {
                    if (ZNetScene.instance != null)
                    {
                        if (mercifulDeathCooldown > 0)
                        {
                            mercifulDeathCooldown -= Time.deltaTime;
                        }
                        if (mercifulDeathDuration > 0)
                        {
                            mercifulDeathDuration -= Time.deltaTime;
                        }
                        // Recorded after each update, so OnDeath sees the value from the most
                        // recent completed update.
                        lastHealth = __instance.GetHealth();
                    }
                }
            }
        }

        [HarmonyPatch(typeof(Player), nameof(Player.OnDeath))]
        public static class Player_OnDeath_Patch
        {
            /// <summary>
            /// Returning false skips the original death. With the cooldown expired, a qualifying
            /// death starts a new cooldown and duration window and shows the message; while the
            /// cooldown runs, only the short duration window cancels further deaths, silently and
            /// without the health check. Every other case lets the death proceed.
            /// </summary>
            public static bool Prefix(Player __instance)
            {
                if (Configs.EnableMod.Value && Configs.EnableMercifulDeath.Value)
                {
                    if (__instance == Player.m_localPlayer)
                    {
                        if (mercifulDeathCooldown <= 0)
                        {
                            if (CanAvoidDeath(__instance))
                            {
                                // Minutes become seconds and the bounds are ordered: Min 10 and
                                // Max 20 give Range(600, 1200), whose integer overload excludes
                                // the maximum, so 600 to 1199 seconds.
                                int minCooldown = Mathf.Min(Configs.MercifulDeathCooldownMin.Value * 60, Configs.MercifulDeathCooldownMax.Value * 60);
                                int maxCooldown = Mathf.Max(Configs.MercifulDeathCooldownMin.Value * 60, Configs.MercifulDeathCooldownMax.Value * 60);
                                mercifulDeathCooldown = UnityEngine.Random.Range(minCooldown, maxCooldown);
                                mercifulDeathDuration = Configs.MercifulDeathDuration.Value;
                                AvoidDeath(__instance, true);
                                Jotunn.Logger.LogInfo($"Player '{__instance.GetPlayerName()}' has triggered merciful death effect. Cooldown: {mercifulDeathCooldown} seconds, Duration: {mercifulDeathDuration} seconds.");
                                return false;
                            }
                        }
                        else if (mercifulDeathDuration > 0)
                        {
                            AvoidDeath(__instance, false);
                            Jotunn.Logger.LogInfo($"Player '{__instance.GetPlayerName()}' is still under merciful death effect. Cooldown: {mercifulDeathCooldown} seconds, Duration: {mercifulDeathDuration} seconds.");
                            return false;
                        }
                    }
                }
                return true;
            }

            /// <summary>
            /// Runs after OnDeath whether or not the prefix skipped it. The world name is captured
            /// only if RemoveWorld is on at death, while RemoveBackups is read again when the files
            /// are deleted.
            /// </summary>
            public static void Postfix(Player __instance)
            {
                if (!Configs.EnableMod.Value)
                {
                    return;
                }

                bool isLocal = Player.m_localPlayer != null && Player.m_localPlayer == __instance;
                if (isLocal)
                {
                    if (justTriggeredMercifulDeath)
                    {
                        justTriggeredMercifulDeath = false;
                        return;
                    }
                    characterToRemove = __instance.GetPlayerName();
                    Jotunn.Logger.LogInfo($"Player '{characterToRemove}' has died. All save files will be deleted...");
                    if (Configs.RemoveWorld.Value)
                    {
                        worldToRemove = ZNet.World.m_name;
                        Jotunn.Logger.LogInfo($"World '{worldToRemove}' will also be deleted.");
                    }
                    if (Configs.RemoveBackups.Value)
                    {
                        Jotunn.Logger.LogInfo("Backup files will also be removed.");
                    }
                    // Deletion is left to the start-screen patch, which reads characterToRemove
                    // after this logout.
                    Game.instance.Logout(false, true);
                }
            }
        }

        [HarmonyPatch(typeof(FejdStartup), nameof(FejdStartup.Start))]
        public static class FejdStartup_Start_Patch
        {
            /// <summary>
            /// The merciful-death state is reset on every start screen, even with the mod disabled,
            /// so each session begins with no cooldown.
            /// </summary>
            public static void Prefix()
            {
                lastHealth = -1;
                mercifulDeathCooldown = -1;
                mercifulDeathDuration = -1;
                justTriggeredMercifulDeath = false;

                if (!Configs.EnableMod.Value || characterToRemove == null) return;

                bool gotSave = SaveSystem.TryGetSaveByName(characterToRemove, SaveDataType.Character, out SaveWithBackups saveData);
                if (gotSave && !saveData.IsDeleted)
                {
                    // Deletes each file of the save that is not a backup, and the backups too when
                    // RemoveBackups is on.
                    var whitelist = saveData.BackupFiles;
                    foreach (var saveFile in saveData.AllFiles)
                    {
                        if (!whitelist.Contains(saveFile) || Configs.RemoveBackups.Value)
                        {
                            if (SaveSystem.Delete(saveFile))
                            {
                                Jotunn.Logger.LogInfo($"File '{saveFile.Name}' deleted.");
                            }
                            else
                            {
                                Jotunn.Logger.LogError($"Error when attempting to delete file '{saveFile.Name}'.");
                            }
                        }
                    }
                    // The world is handled only after the character's save was found, so a missing
                    // character save leaves the world untouched.
                    if (Configs.RemoveWorld.Value && worldToRemove != null)
                    {
                        gotSave = SaveSystem.TryGetSaveByName(worldToRemove, SaveDataType.World, out saveData);
                        if (gotSave && !saveData.IsDeleted)
                        {
                            whitelist = saveData.BackupFiles;
                            foreach (var saveFile in saveData.AllFiles)
                            {
                                if (!whitelist.Contains(saveFile) || Configs.RemoveBackups.Value)
                                {
                                    if (SaveSystem.Delete(saveFile))
                                    {
                                        Jotunn.Logger.LogInfo($"File '{saveFile.Name}' deleted.");
                                    }
                                    else
                                    {
                                        Jotunn.Logger.LogError($"Error when attempting to delete file '{saveFile.Name}'.");
                                    }
                                }
                            }
                        }
                        else
                        {
                            Jotunn.Logger.LogError($"Error when attempting to delete world's save data '{worldToRemove}'.");
                        }
                    }
                }
                else
                {
                    Jotunn.Logger.LogError($"Error when attempting to delete player's save data '{characterToRemove}'.");
                }
                // Cleared whatever the outcome, so a failed deletion is not retried on the next
                // start screen.
                characterToRemove = null;
                worldToRemove = null;
            }
        }
    }
}
