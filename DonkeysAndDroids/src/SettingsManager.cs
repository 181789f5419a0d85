/*
 * Keeps master, music and effects volumes in decibels plus a game speed value, persisted to a
 * settings file in Godot's user data folder. When it enters the tree it registers itself as the
 * static Instance, and a second node frees itself while another is registered. On ready it loads
 * the file, or writes defaults if loading fails, then pushes the volumes to the audio buses. Each
 * setter stores its value and rewrites the whole file, and the volume setters also reapply all
 * three buses.
 */
using Godot;

public partial class SettingsManager : Node
{
    public static SettingsManager Instance { get; private set; }

    public float MasterVolumeDb { get; private set; }
    public float MusicVolumeDb { get; private set; }
    public float SfxVolumeDb { get; private set; }

    public float GameSpeed { get; private set; }


    private const float c_DefaultMusicVolume = -16f;
    private const float c_DefaultSfxVolume = 0f;
    private const float c_DefaultMasterVolume = 0f;
    private const float c_DefaultGameSpeed = 1.0f;

    private const string c_ConfigPath = "user://settings.cfg";
    private const string c_SectionAudio = "audio";
    private const string c_SectionGame = "game";

    public override void _EnterTree()
    {
        // Returning before the assignment keeps Instance pointing at the node that registered
        // first.
        if (Instance != null && Instance != this)
        {
            QueueFree();
            return;
        }

        Instance = this;
    }

    public override void _Ready()
    {
        LoadSettings();
        ApplyVolumes();
    }

    private void LoadSettings()
    {
        var configFile = new ConfigFile();
        // Any load error, such as the file not existing yet, takes the defaults branch.
        var err = configFile.Load(c_ConfigPath);
        if (err == Error.Ok)
        {
            // GetValue falls back to the given default when a key is missing, so a partial file
            // still fills every property.
            MasterVolumeDb = (float)configFile.GetValue(c_SectionAudio, "master_db", c_DefaultMasterVolume);
            MusicVolumeDb = (float)configFile.GetValue(c_SectionAudio, "music_db", c_DefaultMusicVolume);
            SfxVolumeDb = (float)configFile.GetValue(c_SectionAudio, "sfx_db", c_DefaultSfxVolume);
            GameSpeed = (float)configFile.GetValue(c_SectionGame, "speed", c_DefaultGameSpeed);
        }
        else
        {
            // Defaults
            MasterVolumeDb = c_DefaultMasterVolume;
            MusicVolumeDb = c_DefaultMusicVolume;
            SfxVolumeDb = c_DefaultSfxVolume;
            GameSpeed = c_DefaultGameSpeed;
            // Writing defaults here means the next start finds a readable file.
            SaveSettings();
        }
    }

    private void SaveSettings()
    {
        // A fresh ConfigFile means each save writes exactly these four keys and replaces the file
        // contents.
        var configFile = new ConfigFile();
        configFile.SetValue(c_SectionAudio, "master_db", MasterVolumeDb);
        configFile.SetValue(c_SectionAudio, "music_db", MusicVolumeDb);
        configFile.SetValue(c_SectionAudio, "sfx_db", SfxVolumeDb);
        configFile.SetValue(c_SectionGame, "speed", GameSpeed);
        configFile.Save(c_ConfigPath);

    }

    public void SetMasterVolume(float db)
    {
        MasterVolumeDb = db;
        ApplyVolumes();
        SaveSettings();
    }

    public void SetMusicVolume(float db)
    {
        MusicVolumeDb = db;
        ApplyVolumes();
        SaveSettings();
    }

    public void SetSfxVolume(float db)
    {
        SfxVolumeDb = db;
        ApplyVolumes();
        SaveSettings();
    }

    public void SetGameSpeed(float gameSpeed) {
        GameSpeed = gameSpeed;
        // Speed is only stored here and has no effect on audio.
        SaveSettings(); 
    }

    private void ApplyVolumes()
    {
        int masterIdx = AudioServer.GetBusIndex("Master");
        int musicIdx = AudioServer.GetBusIndex("Music");
        int sfxIdx = AudioServer.GetBusIndex("Sfx");

        // GetBusIndex returns -1 for an unknown bus name, so absent buses are skipped.
        if (masterIdx != -1)
            AudioServer.SetBusVolumeDb(masterIdx, MasterVolumeDb);

        if (musicIdx != -1)
            AudioServer.SetBusVolumeDb(musicIdx, MusicVolumeDb);

        if (sfxIdx != -1)
            AudioServer.SetBusVolumeDb(sfxIdx, SfxVolumeDb);
    }
}
