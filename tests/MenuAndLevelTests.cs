using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class MenuAndLevelTests : GameTest
{
    private static string Scene => SceneManager.GetActiveScene().name;

    // true when one of AudioManager's sources is playing the clip
    private static bool Playing(string clip)
    {
        return AudioManager.Instance.GetComponents<AudioSource>().Any(s => s.isPlaying && s.clip != null && s.clip.name == clip);
    }

    private static GameObject Named(string name)
    {
        return Host.LiveObjects().First(go => go.name == name);
    }

    // Start plays "gravebutton" and loads LevelSelectScene with MainTheme
    [Fact]
    public void StartButtonOpensLevelSelect()
    {
        Do("click StartButton");
        Assert.True(Playing("gravebutton"));
        Do("wait 1");
        Assert.Equal("LevelSelectScene", Scene);
        Assert.Equal("MainTheme", AudioManager.Instance.GetCurrentMusicName());
        Assert.True(AudioManager.Instance.IsMusicPlaying());
    }

    // Options panel opens and closes; UI scale is applied, saved and restored on the next start
    [Fact]
    public void OptionsSetUiScaleThatTheNextStartRestores()
    {
        GameObject panel = Named("OptionsPanel");
        Do("click OptionsButton", "wait 1");
        Assert.True(panel.activeSelf);
        Do("slide UIScaleSlider 0.25");
        Assert.Equal(0.9f, Find<CanvasScaler>().scaleFactor, 3);
        Assert.Equal(0.9f, PlayerPrefs.GetFloat("UIScale"), 3);
        Do("click CloseOptionsButton", "wait 1");
        Assert.False(panel.activeSelf);

        Host.Reset();
        Commands.Start(PrefsFile);
        Assert.Equal(0.9f, Find<CanvasScaler>().scaleFactor, 3);
        Assert.Equal(0.25f, Named("UIScaleSlider").GetComponent<Slider>().value, 3);
    }

    // The website button opens the URL, quit ends the program
    [Fact]
    public void WebsiteOpensUrlAndQuitEnds()
    {
        Do("click WebsiteButton");
        Assert.Contains("OpenURL: https://plantsvszombies.fandom.com/", Log);
        Assert.False(Host.QuitRequested);
        Do("click QuitButton");
        Assert.True(Host.QuitRequested);
    }

    // Pointing at a menu button plays "bleep"
    [Fact]
    public void HoverPlaysBleep()
    {
        Assert.False(Playing("bleep"));
        Do("hover OptionsButton");
        Assert.True(Playing("bleep"));
    }

    // An unlocked level loads GameScene with its config; a locked one is refused
    [Fact]
    public void ChoosesUnlockedLevelOnly()
    {
        Do("click StartButton", "wait 1", "click Level2Button", "wait 1");
        Assert.Equal("LevelSelectScene", Scene);
        Assert.Contains("关卡 1 尚未解锁", Log);
        Do("click Level1Button", "wait 1");
        Assert.Equal("GameScene", Scene);
        Assert.Equal(0, LevelManager.Instance.CurrentLevelIndex);
        Assert.Same(GameScenes.Levels[0], Find<ZombieWaveController>().LevelConfig);
    }

    // Win level 1, click the completion button: winmusic, progress kept across runs, LevelSelectScene
    [Fact]
    public void LevelCompleteUnlocksNextLevelAcrossRuns()
    {
        StartLevel(1, "Peashooter");
        Do("click Peashooter", "press " + Cell(1, 2), "wait 20");
        for (int i = 0; i < 10 && Find<SunlightManager>().CurrentSunlight < 100; i++)
        {
            Do("wait 1");
        }
        Do("click Peashooter", "press " + Cell(0, 2));
        for (int i = 0; i < 90 && Commands.FindButton("LevelCompletionButton") == null; i++)
        {
            Do("wait 1");
        }
        Assert.NotNull(Commands.FindButton("LevelCompletionButton"));
        Do("click LevelCompletionButton");
        Assert.True(Playing("winmusic"));
        Assert.Equal(1, LevelManager.Instance.GetHighestUnlockedLevel());
        Do("wait 1");
        Assert.Equal("LevelSelectScene", Scene);

        Host.Reset();
        Commands.Start(PrefsFile);
        Do("click StartButton", "wait 1", "click Level2Button", "wait 1");
        Assert.Equal("GameScene", Scene);
        Assert.Equal(1, LevelManager.Instance.CurrentLevelIndex);
    }

    // A zombie reaching the house shows the game-over panel; its restart reloads GameScene
    [Fact]
    public void ZombieAtHouseLosesAndRestartReloads()
    {
        StartLevel(1, "Peashooter");
        GameManager first = GameManager.Instance;
        for (int i = 0; i < 60 && first.CurrentState != GameManager.GameState.Lost; i++)
        {
            Do("wait 1");
        }
        Assert.Equal(GameManager.GameState.Lost, first.CurrentState);
        Assert.True(GameOverPanel.Instance.gameObject.activeInHierarchy);
        Assert.Equal(0f, Time.timeScale);
        Do("click GameOverRestartButton", "wait 1");
        Assert.Equal("GameScene", Scene);
        Assert.NotSame(first, GameManager.Instance);
        Assert.Equal(GameManager.GameState.Playing, GameManager.Instance.CurrentState);
        Assert.Equal(1f, Time.timeScale);
    }

    // Pause (once a click, also after the menu button is set again), sliders, resume at the chosen speed
    // (also after reopening mid-close), restart and main menu
    [Fact]
    public void PauseMenuWorks()
    {
        StartLevel(1, "Peashooter");
        GameMenuPanel menu = Object.FindObjectsOfType<GameMenuPanel>(true)[0];
        menu.SetMenuButton(menu.menuButton);
        Do("click MenuButton");
        Assert.Equal(1, Log.Split("游戏状态切换为: Paused").Length - 1);
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal(GameManager.GameState.Paused, GameManager.Instance.CurrentState);
        Do("slide SpeedSlider 3", "slide MusicSlider 0.4", "slide SoundSlider 0.3");
        Assert.Equal(0.4f, AudioManager.Instance.GetMusicVolume(), 3);
        Assert.Equal(0.3f, AudioManager.Instance.GetSFXVolume(), 3);
        Do("click ResumeButton", "wait 1");
        Assert.Equal(3f, Time.timeScale);
        Assert.Null(Commands.FindButton("ResumeButton"));
        Do("click MenuButton", "click ResumeButton", "wait 0.1", "click MenuButton", "wait 1", "click ResumeButton", "wait 1");
        Assert.Equal(3f, Time.timeScale);

        GameManager first = GameManager.Instance;
        Do("click MenuButton", "click RestartButton", "wait 1");
        Assert.Equal("GameScene", Scene);
        Assert.NotSame(first, GameManager.Instance);
        Assert.Equal(1f, Time.timeScale);

        Do("wait 1", "click Peashooter", "wait 1", "click StartGameButton", "wait 2");
        Do("click MenuButton", "click MainMenuButton", "wait 1");
        Assert.Equal("Main_menu", Scene);
        Assert.Equal(1f, Time.timeScale);
    }

    // Level data of the levels example/ builds
    [Fact]
    public void LevelConfigCountsWavesAndZombies()
    {
        LevelConfig level3 = GameScenes.Levels[2];
        Assert.Equal(3, level3.GetTotalWaves());
        Assert.Equal(1, level3.GetMajorWaveCount());
        Assert.Equal(12, level3.GetTotalZombieCount());
        Assert.Equal(7, level3.GetZombieCountInWave(2));
        Assert.Equal(2, level3.GetZombieCountByType(2, "BucketZombie"));
        Assert.Equal(2, level3.EstimateDifficulty());
        Assert.Equal(1, GameScenes.Levels[0].EstimateDifficulty());
    }

    // LevelConfig: out-of-range waves and unknown types count 0; difficulty climbs with zombies and major waves
    [Fact]
    public void LevelConfigEdgesAndDifficultySteps()
    {
        LevelConfig level = GameScenes.Levels[2];
        Assert.Equal(0, level.GetZombieCountInWave(3));
        Assert.Equal(0, level.GetZombieCountByType(3, "NormalZombie"));
        Assert.Equal(0, level.GetZombieCountByType(0, "BucketZombie"));

        LevelConfig custom = ScriptableObject.CreateInstance<LevelConfig>();
        LevelConfig.WaveData wave = new LevelConfig.WaveData { isMajorWave = true };
        LevelConfig.ZombieSpawnData spawn = new LevelConfig.ZombieSpawnData { zombieType = "NormalZombie", count = 10 };
        wave.zombies.Add(spawn);
        custom.waves.Add(wave);
        custom.waves.Add(wave);
        Assert.Equal(3, custom.EstimateDifficulty());   // 20 zombies, but 2 major waves
        custom.waves.Add(wave);
        custom.waves.Add(wave);
        Assert.Equal(5, custom.EstimateDifficulty());   // 40 zombies, but 4 major waves
        spawn.count = 2;
        Assert.Equal(1, custom.EstimateDifficulty());   // under 10 zombies
    }

    // UnlockPlant adds the card and saves "UnlockedPlants", which the next GameScene reads back; unknown names warn or are skipped
    [Fact]
    public void UnlockPlantAddsCardAndSaves()
    {
        StartLevel(1, "Peashooter");
        CardManager cards = CardManager.Instance;
        cards.UnlockPlant("SnowPea");
        Assert.Contains(cards.GetAllAvailablePlantCards(), c => c.plantName == "SnowPea");
        Assert.Equal("Peashooter,HealingSunflower,SnowPea", PlayerPrefs.GetString("UnlockedPlants"));
        int count = cards.GetAllAvailablePlantCards().Count;
        cards.UnlockPlant("NoSuchPlant");
        Assert.Contains("找不到植物 NoSuchPlant", Log);
        Assert.Equal(count, cards.GetAllAvailablePlantCards().Count);

        PlayerPrefs.SetString("UnlockedPlants", "SnowPea,NoSuchPlant");
        Do("click MenuButton", "click RestartButton", "wait 1");
        Assert.NotSame(cards, CardManager.Instance);
        Assert.Equal(count, CardManager.Instance.GetAllAvailablePlantCards().Count);
        Assert.NotNull(Commands.FindButton("SnowPea"));
    }

    // LevelManager: a missing level is refused; progress never goes back or past the last level
    [Fact]
    public void LevelManagerRefusesAndKeepsProgress()
    {
        Do("click StartButton", "wait 1");
        LevelManager levels = LevelManager.Instance;
        levels.SelectLevel(4);
        Do("wait 1");
        Assert.Equal("LevelSelectScene", Scene);
        Assert.Contains("关卡 4 不存在", Log);

        levels.CompleteLevel(0, false);
        Assert.Equal(0, levels.GetHighestUnlockedLevel());
        levels.CompleteLevel(2, true);
        levels.CompleteLevel(0, true);
        Assert.Equal(3, levels.GetHighestUnlockedLevel());
        levels.CompleteLevel(3, true);
        Assert.Equal(3, levels.GetHighestUnlockedLevel());
        Assert.False(levels.IsLevelUnlocked(4));
        Assert.Equal(3, PlayerPrefs.GetInt("HighestUnlockedLevel"));
    }

    // GameManager: after a win a zombie at the house changes nothing, and the completion button stays
    [Fact]
    public void WinThenLoseKeepsTheWin()
    {
        StartLevel(1, "Peashooter");
        GameManager.Instance.WinLevel(false);
        GameManager.Instance.LoseLevel();
        Do("wait 0.5");
        Assert.Equal(GameManager.GameState.Won, GameManager.Instance.CurrentState);
        Assert.NotNull(Commands.FindButton("LevelCompletionButton"));
        Assert.False(GameOverPanel.Instance.gameObject.activeSelf);
        Assert.Equal(1f, Time.timeScale);
    }

    // GameManager: after a loss a win shows no completion button and records nothing
    [Fact]
    public void LoseThenWinKeepsTheLoss()
    {
        StartLevel(1, "Peashooter");
        GameManager.Instance.LoseLevel();
        GameManager.Instance.WinLevel(true);
        Do("wait 0.5");
        Assert.Equal(GameManager.GameState.Lost, GameManager.Instance.CurrentState);
        Assert.Null(Commands.FindButton("LevelCompletionButton"));
        Assert.Equal(0, LevelManager.Instance.GetHighestUnlockedLevel());
    }
}
