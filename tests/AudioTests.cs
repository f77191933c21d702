using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class AudioTests : GameTest
{
    private static AudioManager Audio => AudioManager.Instance;

    private static AudioSource MusicSource()
    {
        FieldInfo field = typeof(AudioManager).GetField("musicSource", BindingFlags.NonPublic | BindingFlags.Instance);
        return (AudioSource)field.GetValue(Audio);
    }

    // volumes of the sources playing the clip, loudest first
    private static float[] PlayingVolumes(string clip)
    {
        return Audio.GetComponents<AudioSource>()
            .Where(s => s.isPlaying && s.clip != null && s.clip.name == clip)
            .Select(s => s.volume).OrderByDescending(v => v).ToArray();
    }

    // Entering GameScene cross-fades to its mapped music; one AudioManager survives the scenes
    [Fact]
    public void SceneMusicCrossFadesByTheMap()
    {
        Do("click StartButton", "wait 1");
        Assert.Equal("MainTheme", Audio.GetCurrentMusicName());
        Do("click Level1Button", "wait 0.5");
        AudioSource music = MusicSource();
        Assert.Equal("MainTheme", music.clip.name);
        Assert.InRange(music.volume, 0.5f, 0.8f);
        float[] incoming = PlayingVolumes("Chooseyourseeds");
        Assert.Single(incoming);
        Assert.InRange(incoming[0], 0.2f, 0.5f);

        Do("wait 1.5");
        Assert.Equal("Chooseyourseeds", Audio.GetCurrentMusicName());
        Assert.True(Audio.IsMusicPlaying());
        Assert.Equal(1f, music.volume, 3);
        Assert.Single(PlayingVolumes("Chooseyourseeds"));
        Assert.Single(Object.FindObjectsOfType<AudioManager>());
    }

    // Level music started while the scene's cross-fade still runs ends alone and at full volume
    [Fact]
    public void MusicChangedMidCrossFadeEndsWhole()
    {
        Do("click StartButton", "wait 1", "click Level1Button", "wait 0.7", "click Peashooter", "wait 0.5");
        Do("click StartGameButton", "wait 3");
        Assert.Equal("Grasswalk", Audio.GetCurrentMusicName());
        Assert.Equal(new[] { 1f }, PlayingVolumes("Grasswalk"));
        Assert.Empty(PlayingVolumes("Chooseyourseeds"));
    }

    // A sound repeated within its cooldown plays at most 3 times, each quieter; after the cooldown it is fresh
    [Fact]
    public void RepeatedSoundIsLimitedAndQuieter()
    {
        for (int i = 0; i < 5; i++)
        {
            Audio.PlaySFX("tap");
        }
        float[] volumes = PlayingVolumes("tap");
        Assert.Equal(3, volumes.Length);
        Assert.Equal(1f, volumes[0], 3);
        Assert.Equal(0.7f, volumes[1], 3);
        Assert.Equal(0.49f, volumes[2], 3);

        Do("wait 0.5");
        Assert.Empty(PlayingVolumes("tap"));
        Audio.PlaySFX("tap");
        Assert.Equal(new[] { 1f }, PlayingVolumes("tap"));
    }

    // Jobs 28 and 29: the sound cooldown runs on real time, so slider sounds play on in the pause menu
    [Fact]
    public void PausedSoundsKeepPlaying()
    {
        StartLevel(1, "Peashooter");
        Do("click MenuButton");
        ClearLog();
        foreach (string speed in new[] { "2", "1", "2", "3" })
        {
            Do("slide SpeedSlider " + speed, "wait 1");
        }
        Assert.Equal(4, Log.Split("播放音效: tap2").Length - 1);
    }

    // Unknown sound or music names warn and play nothing
    [Fact]
    public void UnknownNamesWarn()
    {
        Audio.PlaySFX("nosuchsound");
        Audio.PlayMusic("NoSuchMusic", 1f);
        Assert.Contains("未找到音效: nosuchsound", Log);
        Assert.Contains("未找到音乐: NoSuchMusic", Log);
        Assert.Equal("MainTheme", Audio.GetCurrentMusicName());
    }

    // Volumes are clamped; a muted category stays silent until unmuted, then takes the stored volume
    [Fact]
    public void VolumesAndMutes()
    {
        AudioSource music = MusicSource();
        Audio.SetMusicVolume(1.5f);
        Assert.Equal(1f, Audio.GetMusicVolume());
        Audio.ToggleMusicMute();
        Audio.SetMusicVolume(0.5f);
        Assert.Equal(0f, music.volume);
        Audio.ToggleMusicMute();
        Assert.Equal(0.5f, music.volume, 3);

        Audio.SetSFXVolume(0.6f);
        Audio.ToggleSFXMute();
        Audio.PlaySFX("tap");
        Audio.PlaySFX("tap");
        Assert.Equal(new[] { 0f, 0f }, PlayingVolumes("tap"));
        Audio.ToggleSFXMute();
        Assert.Equal(new[] { 0.6f, 0.6f }, PlayingVolumes("tap"));
        Audio.SetSFXVolume(-1f);
        Assert.Equal(0f, Audio.GetSFXVolume());
    }
}
