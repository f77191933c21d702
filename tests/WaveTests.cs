using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class WaveTests : ZombieWaveTest
{
    private static int Sun => Find<SunlightManager>().CurrentSunlight;

    private static bool Won => Commands.FindButton("LevelCompletionButton") != null;

    // Level 1's waves come after their delay, in their row and interval, pay their reward once,
    // and the level-complete button shows only when the last wave is cleared, even though wave 2 reuses wave 1's pooled zombie.
    [Fact]
    public void WavesSpawnPayAndEndTheLevelOnlyWhenTheLastIsCleared()
    {
        GameScenes.Levels[0].sunDropInterval = 0f; // no sky sun: the counter moves only by rewards
        StartLevel(1, "Peashooter");
        Do("wait 5");
        Assert.Empty(Manager.GetAllActiveZombies());
        WaitFor(() => Manager.GetAllActiveZombies().Count == 1, 4f);
        BaseZombie first = Manager.GetAllActiveZombies()[0];
        Assert.Equal("NormalZombie", first.name);
        Assert.Equal(2, first.GridPosition.y);
        Assert.Equal(0f, first.transform.position.y, 2);

        KillAll();
        WaitFor(() => Sun == 175, 3f);
        Do("wait 3");
        Assert.Empty(Manager.GetAllActiveZombies());
        Assert.False(Won);

        WaitFor(() => Manager.GetAllActiveZombies().Count == 1, 4f);
        Do("wait 3.5");
        Assert.Single(Manager.GetAllActiveZombies());
        Do("wait 1");
        List<BaseZombie> wave2 = Manager.GetAllActiveZombies();
        Assert.Equal(2, wave2.Count);
        Assert.Contains(first, wave2);
        Assert.All(wave2, z => Assert.Equal(2, z.GridPosition.y));

        first.TakeDamage(1000f);
        Do("wait 3");
        Assert.Equal(175, Sun);
        Assert.False(Won);
        KillAll();
        Do("wait 3");
        Assert.Equal(225, Sun);
        Assert.True(Won);
        Do("wait 3");
        Assert.Equal(225, Sun);
    }

    private static ZombieWaveController Waves => Find<ZombieWaveController>();

    // A wave forced complete while its zombies stay spawns nothing more, and killing the kept zombie pays no second reward.
    [Fact]
    public void ForcedWaveStopsSpawningAndPaysOnce()
    {
        GameScenes.Levels[0].sunDropInterval = 0f;
        StartLevel(1, "Peashooter");
        WaitFor(() => Manager.GetAllActiveZombies().Count == 1, 10f);
        KillAll();
        WaitFor(() => Manager.GetAllActiveZombies().Count == 0, 3f);
        WaitFor(() => Manager.GetAllActiveZombies().Count == 1, 10f);
        Waves.ForceCompleteWave(false);
        Assert.Equal(225, Sun);
        Do("wait 5");
        Assert.Single(Manager.GetAllActiveZombies());
        KillAll();
        Do("wait 3");
        Assert.Equal(225, Sun);
    }

    // Skipping the delay spawns the wave at once; skipping once it is spawning spawns it no second time.
    [Fact]
    public void SkippedDelaySpawnsAtOnceButNeverTwice()
    {
        StartLevel(1, "Peashooter");
        Waves.SkipWaveDelay();
        Do("wait 0.1");
        Assert.Single(Manager.GetAllActiveZombies());
        KillAll();
        WaitFor(() => Manager.GetAllActiveZombies().Count == 0, 3f);
        WaitFor(() => Manager.GetAllActiveZombies().Count == 1, 10f);
        Waves.SkipWaveDelay();
        Do("wait 5");
        Assert.Equal(2, Manager.GetAllActiveZombies().Count);
    }

    // A stall after progress starts the recovery over at its first stage, correcting the count, and forces nothing.
    [Fact]
    public void StallAfterProgressRestartsRecovery()
    {
        StartLevel(1, "Peashooter");
        WaitFor(() => Manager.GetAllActiveZombies().Count == 1, 10f);
        Manager.GetAllActiveZombies()[0].ApplyFreeze(1000f);
        Do("wait 60");
        Assert.Contains("已修正僵尸计数为实际数量: 1", Log);
        KillAll();
        WaitFor(() => Manager.GetAllActiveZombies().Count == 2, 15f);
        Manager.GetAllActiveZombies().ForEach(z => z.ApplyFreeze(1000f));
        Do("wait 60");
        Assert.Contains("已修正僵尸计数为实际数量: 2", Log);
        Assert.DoesNotContain("强制完成当前波次", Log);
    }

    // Level 4: wave 1 sends its types on cycling rows unannounced; the boss wave is announced as a huge wave.
    [Fact]
    public void TypesCycleRowsAndTheMajorWaveIsAnnounced()
    {
        StartUnlockedLevel(4, "Peashooter");
        WaitFor(() => Manager.GetAllActiveZombies().Count == 2, 10f);
        Assert.Equal(0, Manager.GetActiveZombiesOfType("NormalZombie")[0].GridPosition.y);
        Assert.Single(Manager.GetActiveZombiesOfType("RoadConeZombie"));
        Do("wait 3.2");
        List<BaseZombie> normals = Manager.GetActiveZombiesOfType("NormalZombie");
        Assert.Equal(2, normals.Count);
        Assert.Contains(normals, z => z.GridPosition.y == 1 && Mathf.Approximately(z.transform.position.y, -1f));
        Assert.DoesNotContain("一大波僵尸即将来袭", Log);

        KillAll();
        WaitFor(() => Manager.GetActiveZombiesOfType("DaveIceCarBoss").Count == 1, 16f);
        Assert.Contains("一大波僵尸即将来袭", Log);
        Assert.Equal(2, Manager.GetActiveZombiesOfType("DaveIceCarBoss")[0].GridPosition.y);
        Assert.Single(Manager.GetActiveZombiesOfType("BucketZombie"));
    }
}
