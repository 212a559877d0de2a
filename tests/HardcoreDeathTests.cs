/*
 * Tests the plug-in against the stubbed game. xUnit makes a new instance per test: its constructor
 * fills a fresh save folder, captures console output, wakes the plug-in and enters Midgard as
 * Ragnar at 80 health, burning and poisoned, while Dispose calls OnDestroy and removes the folder.
 * The tests change the static Configs values, relying on each Awake to bind them anew at their
 * defaults.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace HardcoreDeath.Tests
{
    // The mod's state is static and Harmony's patches are global: all tests stay in this class, run one at a time.
    public class HardcoreDeathTests : IDisposable
    {
        /// <summary>
        /// Kept in the ordinal order that Files returns, so one string comparison checks the whole
        /// folder; '.' sorts before '_', which puts Ragnar.fch.old ahead of Ragnar_backup_1.fch.
        /// </summary>
        private const string AllFiles = "Asgard.fwl Astrid.fch Midgard.db Midgard.fwl Ragnar.fch Ragnar.fch.old Ragnar_backup_1.fch";
        private readonly Type pluginType = typeof(Configs).Assembly.GetTypes().Single(type => type.GetCustomAttribute<BepInPlugin>() != null);
        private readonly object plugin;
        private readonly string savePath = Directory.CreateTempSubdirectory().FullName;
        private readonly StringWriter output = new StringWriter();
        private Player player;

        // Loads the plug-in as BepInEx and Unity do, then opens the main menu and enters the world
        public HardcoreDeathTests()
        {
            // Logger and Character.Message both write to the console, so the message assertions
            // read this writer.
            Console.SetOut(output);
            SaveSystem.s_savePath = savePath;
            foreach (string file in AllFiles.Split(' '))
            {
                // Ragnar_backup_1.fch ends in .fch, so it lands in characters beside Ragnar.fch.
                string folder = Path.Combine(savePath, file.EndsWith(".fch") || file.EndsWith(".old") ? "characters" : "worlds_local");
                Directory.CreateDirectory(folder);
                File.WriteAllText(Path.Combine(folder, file), "");
            }
            plugin = Activator.CreateInstance(pluginType);
            Run("Awake");
            new FejdStartup().Start();
            EnterWorld(80);
        }

        public void Dispose()
        {
            Run("OnDestroy");
            Directory.Delete(savePath, true);
        }

        private void Run(string method)
        {
            pluginType.GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(plugin, null);
        }

        private void EnterWorld(float health)
        {
            // Logout clears these singletons and the local player, so entering again after a death
            // needs all of them set anew, with a new living player.
            ZNetScene.instance = new ZNetScene();
            ZNet.World = new World { m_name = "Midgard" };
            Game.instance = new Game();
            player = Player.m_localPlayer = new Player { m_playerName = "Ragnar" };
            player.SetHealth(health);
            player.GetSEMan().AddStatusEffect(SEMan.s_statusEffectBurning);
            player.GetSEMan().AddStatusEffect(SEMan.s_statusEffectPoison);
            FixedUpdate(0.02f);
        }

        private void FixedUpdate(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            player.CustomFixedUpdate(deltaTime);
        }

        private static void FinalBlow(Player target)
        {
            // Negative health followed by OnDeath is how the game's killing hit reaches the
            // patched OnDeath.
            target.SetHealth(-5);
            target.OnDeath();
        }

        private string Files()
        {
            return string.Join(" ", Directory.GetFiles(savePath, "*", SearchOption.AllDirectories).Select(Path.GetFileName).OrderBy(name => name, StringComparer.Ordinal));
        }

        [Fact]
        public void AwakeBindsTheSettingsAndPatchesTheGameUntilOnDestroy()
        {
            // These are the defaults: the mod, backup removal and merciful death on, world removal
            // off, cooldown 10 to 20, duration 2, minimum health 50.
            Assert.Equal(new object[] { true, true, false, true, 10, 20, 2, 50 }, new object[] {
                Configs.EnableMod.Value, Configs.RemoveBackups.Value, Configs.RemoveWorld.Value, Configs.EnableMercifulDeath.Value,
                Configs.MercifulDeathCooldownMin.Value, Configs.MercifulDeathCooldownMax.Value, Configs.MercifulDeathDuration.Value, Configs.MercifulDeathMinHealth.Value });
            Assert.Equal("CustomFixedUpdate OnDeath Start", string.Join(" ", Harmony.GetAllPatchedMethods().Select(method => method.Name).OrderBy(name => name)));

            // After OnDestroy the blow kills and the menu start deletes nothing, which shows the
            // patches are gone.
            Run("OnDestroy");
            FinalBlow(player);
            new FejdStartup().Start();
            Assert.True(player.IsDead());
            Assert.Equal(AllFiles, Files());
        }

        [Fact]
        public void ConfigKeysAreSpacedWithTheUnitInBrackets()
        {
            Assert.Equal("Merciful Death Cooldown Min (min)", Configs.GenerateConfigKey("MercifulDeathCooldownMin", "min"));
            Assert.Equal("Enable Mod", Configs.GenerateConfigKey("EnableMod"));
        }

        [Fact]
        public void MercifulDeathSavesFromFinalBlowsForItsDurationOnly()
        {
            // 80 health is at least the 50 minimum, so the blow leaves 1 health, clears burning
            // and poison, shows the message and keeps the game running.
            FinalBlow(player);
            Assert.False(player.IsDead());
            Assert.Equal(1, player.GetHealth());
            Assert.False(player.GetSEMan().HaveStatusEffect(SEMan.s_statusEffectBurning) || player.GetSEMan().HaveStatusEffect(SEMan.s_statusEffectPoison));
            Assert.Contains("[Center] $msg_softdeath", output.ToString());
            Assert.NotNull(Game.instance);

            output.GetStringBuilder().Clear();
            // A second blow within the 2-second duration is also survived, without a new message.
            FinalBlow(player);
            Assert.False(player.IsDead());
            Assert.DoesNotContain("$msg_softdeath", output.ToString());

            // Three 1-second steps pass the 2-second duration but not the 10-second least
            // cooldown, so the next blow kills and logs out.
            for (int i = 0; i < 3; i++)
            {
                FixedUpdate(1f);
            }
            FinalBlow(player);
            Assert.True(player.IsDead());
            Assert.Null(Game.instance);
        }

        [Fact]
        public void AFinalBlowKillsBelowTheMinHealthOrWithMercifulDeathOff()
        {
            // 30 is below the 50 minimum; the step lets the patched update run with that health
            // before the blow.
            player.SetHealth(30);
            FixedUpdate(0.02f);
            FinalBlow(player);
            Assert.True(player.IsDead());

            EnterWorld(80);
            Configs.EnableMercifulDeath.Value = false;
            FinalBlow(player);
            Assert.True(player.IsDead());
        }

        [Theory]
        [InlineData(true, false, "Asgard.fwl Astrid.fch Midgard.db Midgard.fwl")]
        [InlineData(false, false, "Asgard.fwl Astrid.fch Midgard.db Midgard.fwl Ragnar.fch.old Ragnar_backup_1.fch")]
        [InlineData(true, true, "Asgard.fwl Astrid.fch")]
        public void ADeathLogsOutAndTheMainMenuDeletesTheSave(bool removeBackups, bool removeWorld, string filesLeft)
        {
            Configs.RemoveBackups.Value = removeBackups;
            Configs.RemoveWorld.Value = removeWorld;
            Configs.EnableMercifulDeath.Value = false;
            // With merciful death off the blow kills and logs out. Ragnar.fch is deleted in every
            // case, his backups only with RemoveBackups, and Midgard.db and Midgard.fwl, the
            // current world's files, only with RemoveWorld; Asgard and Astrid stay.
            FinalBlow(player);
            Assert.Null(Game.instance);
            Assert.Equal(filesLeft, Files());
            Assert.Contains("[Info] File 'Ragnar.fch' deleted.", output.ToString());
        }

        [Fact]
        public void NothingIsDeletedWithoutASaveWithTheModOffOrForAnotherPlayer()
        {
            EnterWorld(30);
            // No save is named Nobody, so the deletion logs an error instead of removing files.
            player.m_playerName = "Nobody";
            FinalBlow(player);
            Assert.Contains("[Error] Error when attempting to delete player's save data 'Nobody'.", output.ToString());

            EnterWorld(30);
            Configs.EnableMod.Value = false;
            FinalBlow(player);
            new FejdStartup().Start();
            Assert.True(player.IsDead());

            EnterWorld(80);
            Configs.EnableMod.Value = true;
            // Astrid is not the local player, so her death neither logs out nor deletes anything;
            // the unchanged folder also shows that the two earlier deaths removed nothing.
            Player other = new Player { m_playerName = "Astrid" };
            FinalBlow(other);
            Assert.True(other.IsDead());
            Assert.NotNull(Game.instance);
            Assert.Equal(AllFiles, Files());
        }
    }
}
