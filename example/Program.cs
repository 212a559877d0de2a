/*
 * Plays both host and game around the plug-in and prints what it sees. A temporary save folder
 * gets Ragnar's character with two backups, Astrid's character and world Midgard. The plug-in is
 * woken by reflection, the main menu opens, and Ragnar takes three killing blows in Midgard. It
 * then lists the surviving files, calls OnDestroy and deletes the folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using UnityEngine;

namespace HardcoreDeath.Example
{
    // Does the host's part: loads the plug-in as BepInEx does and plays the game's part
    internal static class Program
    {
        private static void Main()
        {
            // The stubbed SaveSystem looks only under s_savePath, so pointing it at a fresh
            // temporary folder keeps the run away from any real saves.
            string savePath = Directory.CreateTempSubdirectory("HardcoreDeath").FullName;
            SaveSystem.s_savePath = savePath;
            Directory.CreateDirectory(Path.Combine(savePath, "characters"));
            Directory.CreateDirectory(Path.Combine(savePath, "worlds_local"));
            // By the stub's IsBackup rule, the .old file and the _backup_ file count as Ragnar's
            // backups; Astrid and Midgard are other saves beside his.
            foreach (string file in new[] { "characters/Ragnar.fch", "characters/Ragnar.fch.old", "characters/Ragnar_backup_auto-20260101120000.fch", "characters/Astrid.fch", "worlds_local/Midgard.db", "worlds_local/Midgard.fwl" })
            {
                File.WriteAllText(Path.Combine(savePath, file), "");
            }
            Console.WriteLine($"Save folder: {savePath}");

            Console.WriteLine("Loading the plug-in and opening the main menu");
            // Single throws unless exactly one type in the mod's assembly carries BepInPlugin.
            Type pluginType = typeof(Configs).Assembly.GetTypes().Single(type => type.GetCustomAttribute<BepInPlugin>() != null);
            object plugin = Activator.CreateInstance(pluginType);
            pluginType.GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(plugin, null);
            new FejdStartup().Start();

            Console.WriteLine("Entering world Midgard as Ragnar, 80 of 100 health, burning");
            ZNetScene.instance = new ZNetScene();
            ZNet.World = new World { m_name = "Midgard" };
            Game.instance = new Game();
            Player player = Player.m_localPlayer = new Player { m_playerName = "Ragnar" };
            player.SetHealth(80);
            player.GetSEMan().AddStatusEffect(SEMan.s_statusEffectBurning);
            FixedUpdates(player, 5);

            for (int blow = 1; blow <= 3; blow++)
            {
                if (blow == 3)
                {
                    Console.WriteLine("Waiting for the merciful death to wear off");
                    // 150 steps of 0.02 seconds make 3 seconds, longer than the 2-second default
                    // duration that the tests check.
                    FixedUpdates(player, 150);
                }
                Console.WriteLine($"Final blow {blow}");
                // Health below zero followed by OnDeath imitates the game's killing blow.
                player.SetHealth(-20);
                player.OnDeath();
                Console.WriteLine($"Dead: {player.IsDead()}, health: {player.GetHealth()}, burning: {player.GetSEMan().HaveStatusEffect(SEMan.s_statusEffectBurning)}, in the world: {Game.instance != null}");
            }

            Console.WriteLine("Files left:");
            foreach (string file in Directory.GetFiles(savePath, "*", SearchOption.AllDirectories).OrderBy(file => file))
            {
                Console.WriteLine($"  {Path.GetRelativePath(savePath, file)}");
            }
            pluginType.GetMethod("OnDestroy", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(plugin, null);
            Directory.Delete(savePath, true);
        }

        private static void FixedUpdates(Player player, int count)
        {
            Time.deltaTime = 0.02f;
            for (int i = 0; i < count; i++)
            {
                player.CustomFixedUpdate(Time.deltaTime);
            }
        }
    }
}
