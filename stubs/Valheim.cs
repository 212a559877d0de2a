// Stand-in for Valheim's own classes (the game's assembly, publicized as mods compile against it):
// only the members the mod, the tests and the example call. SaveSystem works on real files in s_savePath.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

public class Character
{
    private float m_health = 100f;
    private float m_maxHealth = 100f;
    private readonly SEMan m_seman = new SEMan();
    protected bool m_dead;

    public float GetHealth()
    {
        return m_health;
    }

    public void SetHealth(float health)
    {
        m_health = health;
    }

    public float GetMaxHealth()
    {
        return m_maxHealth;
    }

    public SEMan GetSEMan()
    {
        return m_seman;
    }

    public bool IsDead()
    {
        return m_dead;
    }

    public void Message(MessageHud.MessageType type, string msg)
    {
        Console.WriteLine($"[{type}] {msg}");
    }

    // The engine's physics step
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CustomFixedUpdate(float fixedDeltaTime)
    {
    }
}

public class Player : Character
{
    public static Player m_localPlayer;
    public string m_playerName = "";

    public string GetPlayerName()
    {
        return m_playerName;
    }

    /// <summary>
    /// OnDeath here only sets the dead flag; Valheim's own OnDeath does much more, such as leaving
    /// a tombstone.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnDeath()
    {
        m_dead = true;
    }
}

public class SEMan
{
    public static readonly int s_statusEffectLightning = "Lightning".GetHashCode();
    /// <summary>
    /// string.GetHashCode is randomized per process in .NET, so these ids differ between runs,
    /// unlike Valheim's, which come from its stable hash of the name.
    /// </summary>
    public static readonly int s_statusEffectBurning = "Burning".GetHashCode();
    public static readonly int s_statusEffectPoison = "Poison".GetHashCode();
    public static readonly int s_statusEffectFrost = "Frost".GetHashCode();
    private readonly HashSet<int> m_statusEffects = new HashSet<int>();

    public void AddStatusEffect(int nameHash)
    {
        m_statusEffects.Add(nameHash);
    }

    public bool HaveStatusEffect(int nameHash)
    {
        return m_statusEffects.Contains(nameHash);
    }

    public bool RemoveStatusEffect(int nameHash)
    {
        return m_statusEffects.Remove(nameHash);
    }
}

public class MessageHud
{
    public enum MessageType
    {
        Center = 2
    }
}

public class ZNetScene
{
    public static ZNetScene instance;
}

public class ZNet
{
    public static World World;
}

public class World
{
    public string m_name;
}

public class Game
{
    public static Game instance;

    // Leaves the world; the game's scene goes with it
    public void Logout(bool save, bool changeToStartScene)
    {
        // The save argument is ignored, and instead of loading the start scene this calls
        // FejdStartup.Start at once.
        instance = null;
        ZNetScene.instance = null;
        Player.m_localPlayer = null;
        if (changeToStartScene)
        {
            new FejdStartup().Start();
        }
    }
}

public class FejdStartup
{
    // The main menu's start
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Start()
    {
    }
}

public static class SaveSystem
{
    public static string s_savePath;

    public enum SaveDataType
    {
        World,
        Character
    }

    public class SaveFile
    {
        public readonly string m_path;

        public SaveFile(string path)
        {
            m_path = path;
        }

        public string Name => Path.GetFileName(m_path);

        public bool IsBackup => Name.EndsWith(".old") || Name.Contains("_backup_");
    }

    public class SaveWithBackups
    {
        public SaveFile[] AllFiles;

        public SaveFile[] BackupFiles => AllFiles.Where(file => file.IsBackup).ToArray();

        public bool IsDeleted => AllFiles.All(file => file.IsBackup);
    }

    // A save is NAME.* with its backups NAME.*.old and NAME_backup_*, in characters/ or worlds_local/
    public static bool TryGetSaveByName(string name, SaveDataType dataType, out SaveWithBackups save)
    {
        string folder = Path.Combine(s_savePath, dataType == SaveDataType.Character ? "characters" : "worlds_local");
        string[] paths = Directory.Exists(folder) ? Directory.GetFiles(folder, name + ".*").Concat(Directory.GetFiles(folder, name + "_backup_*")).ToArray() : new string[0];
        save = new SaveWithBackups { AllFiles = paths.Select(path => new SaveFile(path)).ToArray() };
        return paths.Length > 0;
    }

    public static bool Delete(SaveFile file)
    {
        try
        {
            File.Delete(file.m_path);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }
}
