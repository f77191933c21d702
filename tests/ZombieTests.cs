using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>Helpers shared by ZombieTests and WaveTests.</summary>
public abstract class ZombieWaveTest : GameTest
{
    protected static ZombieManager Manager => Find<ZombieManager>();

    protected static object Field(object target, string name)
    {
        for (Type t = target.GetType(); t != null; t = t.BaseType)
        {
            FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
            if (f != null)
            {
                return f.GetValue(target);
            }
        }
        throw new MissingFieldException(name);
    }

    /// <summary>Lets the game run in 0.1 s steps until the condition holds (at most the given seconds).</summary>
    protected void WaitFor(Func<bool> condition, float seconds)
    {
        Assert.True(WaitUntil(condition, seconds), "timed out");
    }

    /// <summary>Like StartLevel, with the levels before it marked complete in the level select as the game does.</summary>
    protected void StartUnlockedLevel(int level, params string[] plants)
    {
        Do("click StartButton", "wait 1");
        for (int i = 0; i < level - 1; i++)
        {
            LevelManager.Instance.CompleteLevel(i, true);
        }
        Do("click Level" + level + "Button", "wait 2");
        foreach (string plant in plants)
        {
            Do("click " + plant, "wait 0.5");
        }
        Do("wait 1", "click StartGameButton", "wait 2");
    }

    /// <summary>Kills every active zombie, as enough hits would.</summary>
    protected static void KillAll()
    {
        foreach (BaseZombie zombie in Manager.GetAllActiveZombies())
        {
            zombie.TakeDamage(100000f);
        }
    }
}

public class ZombieTests : ZombieWaveTest
{
    private BaseZombie Spawn(string type, int column, int row)
    {
        return Manager.SpawnZombie(type, new Vector3(column - 4, row - 2, 0f), Quaternion.identity, new Vector2Int(column, row));
    }

    // The wave's zombie walks left, stops at the sunflower, bites it every second until it dies, then is pooled when killed.
    [Fact]
    public void ZombieWalksBitesAPlantEverySecondAndDiesIntoThePool()
    {
        Do("testmode on");
        StartLevel(1, "Sunflower");
        Do("click Sunflower", "press " + Cell(6, 2));
        BasePlant sunflower = GridManager.Instance.GetPlantAt(new Vector2Int(6, 2)).GetComponent<BasePlant>();
        WaitFor(() => Manager.GetAllActiveZombies().Count == 1, 10f);
        BaseZombie zombie = Manager.GetAllActiveZombies()[0];
        float startX = zombie.transform.position.x;
        Do("wait 2");
        Assert.True(zombie.transform.position.x < startX - 0.6f);
        Assert.Equal(0f, zombie.transform.position.y, 2);

        WaitFor(() => zombie.IsInState(BaseZombie.ZombieState.Attacking), 8f);
        float stopX = zombie.transform.position.x;
        Do("wait 2.5");
        Assert.Equal(stopX, zombie.transform.position.x, 2);
        Assert.Equal(60f, Hp(sunflower), 1);
        WaitFor(() => GridManager.Instance.GetPlantAt(new Vector2Int(6, 2)) == null, 4f);
        Do("wait 0.5");
        Assert.True(zombie.IsInState(BaseZombie.ZombieState.Walking));

        zombie.TakeDamage(100f);
        Assert.False(zombie.IsAlive());
        Do("wait 2");
        Assert.False(zombie.gameObject.activeInHierarchy);
        Assert.Empty(Manager.GetAllActiveZombies());
    }

    // A cone or bucket soaks the damage until it breaks, the body takes only what is left over, then the hits.
    [Fact]
    public void ConeAndBucketTakeDamageFirstAndBreak()
    {
        StartLevel(1, "Peashooter");
        RoadConeZombie cone = (RoadConeZombie)Manager.SpawnZombieInRow("RoadConeZombie", 1);
        cone.TakeDamage(50f);
        Assert.Equal(100f, Hp(cone), 1);
        Assert.True(cone.HasArmor());
        Assert.True(cone.GetRoadConeSpriteRenderer().enabled);
        cone.TakeDamage(30f);
        Assert.False(cone.HasArmor());
        Assert.False(cone.GetRoadConeSpriteRenderer().enabled);
        Assert.Equal(95f, Hp(cone), 1);

        BucketZombie bucket = (BucketZombie)Manager.SpawnZombieInRow("BucketZombie", 3);
        bucket.TakeDamage(149f);
        Assert.Equal(100f, Hp(bucket), 1);
        Assert.True(bucket.GetBucketSpriteRenderer().enabled);
        bucket.TakeDamage(1f);
        Assert.Equal(ArmorType.None, bucket.GetArmorType());
        Assert.False(bucket.GetBucketSpriteRenderer().enabled);
        Assert.Contains("播放音效: bucket_break", Log);
        Assert.Equal(100f, Hp(bucket), 1);
        bucket.TakeDamage(20f);
        Assert.Equal(80f, Hp(bucket), 1);
    }

    // A zombie back from the pool is alive, whole, walking and hittable again.
    [Fact]
    public void PooledZombieComesBackReset()
    {
        StartLevel(1, "Peashooter");
        BaseZombie zombie = Manager.SpawnZombieInRow("NormalZombie", 0);
        zombie.ApplyFreeze(10f);
        zombie.TakeDamage(100f);
        Do("wait 2");
        Assert.False(zombie.gameObject.activeInHierarchy);

        BaseZombie again = Manager.SpawnZombieInRow("NormalZombie", 4);
        Assert.Same(zombie, again);
        Assert.True(again.IsAlive());
        Assert.Equal(100f, Hp(again), 1);
        Assert.True(again.IsInState(BaseZombie.ZombieState.Walking));
        Assert.True(again.GetComponent<Collider2D>().enabled);
        Assert.Equal(4, again.GridPosition.y);
        float x = again.transform.position.x;
        Do("wait 1");
        Assert.True(again.transform.position.x < x - 0.2f);
    }

    // A cone or bucket zombie back from the pool wears full armour again
    [Fact]
    public void PooledConeAndBucketComeBackArmoured()
    {
        StartLevel(1, "Peashooter");
        RoadConeZombie cone = (RoadConeZombie)Manager.SpawnZombieInRow("RoadConeZombie", 0);
        BucketZombie bucket = (BucketZombie)Manager.SpawnZombieInRow("BucketZombie", 1);
        cone.TakeDamage(75f);
        bucket.TakeDamage(150f);
        cone.TakeDamage(100f);
        bucket.TakeDamage(100f);
        Do("wait 2");

        Assert.Same(cone, Manager.SpawnZombieInRow("RoadConeZombie", 3));
        Assert.Same(bucket, Manager.SpawnZombieInRow("BucketZombie", 4));
        Assert.Equal(1f, cone.GetArmorHealthPercentage());
        Assert.Equal(1f, bucket.GetArmorHealthPercentage());
        Assert.True(cone.GetRoadConeSpriteRenderer().enabled);
        Assert.True(bucket.GetBucketSpriteRenderer().enabled);
    }

    // A walking zombie is found, and hit by area effects, in the cell it has walked to
    [Fact]
    public void WalkingZombieIsFoundWhereItIs()
    {
        StartLevel(1, "Peashooter");
        BaseZombie zombie = Spawn("NormalZombie", 7, 0);
        WaitFor(() => zombie.transform.position.x < 1.2f, 20f);
        Assert.Same(zombie, Manager.GetZombieAt(new Vector2Int(5, 0)));
        Manager.ApplyAreaFreeze(new Vector2Int(7, 0), 0, 3f);
        Assert.False(zombie.IsInState(BaseZombie.ZombieState.Frozen));
        Manager.ApplyAreaFreeze(new Vector2Int(5, 0), 0, 3f);
        Assert.True(zombie.IsInState(BaseZombie.ZombieState.Frozen));
    }

    // The pool gives its zombies the game's "Plants" layer without a missing-layer warning.
    [Fact]
    public void PoolCreatedZombiesUseThePlantsLayer()
    {
        StartLevel(1, "Peashooter");
        Assert.DoesNotContain("未找到plant层", Log);
    }

    // Queries by row, cell and area; area damage, stun, slow and freeze hit only the zombies in range; clear all.
    [Fact]
    public void ManagerQueriesAndAreaEffects()
    {
        StartLevel(1, "Peashooter");
        BaseZombie a = Spawn("NormalZombie", 8, 2);
        BaseZombie b = Spawn("RoadConeZombie", 7, 2);
        BaseZombie c = Spawn("NormalZombie", 8, 0);
        ZombieManager manager = Manager;

        Assert.Equal(new HashSet<BaseZombie> { a, b }, new HashSet<BaseZombie>(manager.GetZombiesInRow(2)));
        Assert.Same(b, manager.GetZombieAt(new Vector2Int(7, 2)));
        Assert.Null(manager.GetZombieAt(new Vector2Int(6, 2)));
        Assert.Equal(new HashSet<BaseZombie> { a, b }, new HashSet<BaseZombie>(manager.GetZombiesInArea(new Vector2Int(8, 2), 1)));

        manager.ApplyAreaDamage(new Vector2Int(8, 2), 0, 40f);
        Assert.Equal(60f, Hp(a), 1);
        Assert.Equal(100f, Hp(b), 1);
        Assert.Equal(100f, Hp(c), 1);

        manager.ApplyAreaStun(new Vector2Int(8, 2), 0, 3f);
        manager.ApplyAreaSlow(new Vector2Int(7, 2), 0, 3f);
        manager.ApplyAreaFreeze(new Vector2Int(8, 0), 0, 3f);
        Assert.True(a.IsInState(BaseZombie.ZombieState.Stunned));
        Assert.True(b.IsInState(BaseZombie.ZombieState.Slowed));
        Assert.Equal(0.5f, b.GetComponent<Animator>().speed, 2);
        Assert.True(c.IsInState(BaseZombie.ZombieState.Frozen));

        manager.ClearAllZombies();
        Assert.Empty(manager.GetAllActiveZombies());
        Assert.False(a.gameObject.activeInHierarchy || b.gameObject.activeInHierarchy || c.gameObject.activeInHierarchy);
    }

    // Stun, slow and freeze wear off after their duration; a frozen zombie ignores a slow.
    [Fact]
    public void StunSlowAndFreezeWearOff()
    {
        StartLevel(1, "Peashooter");
        BaseZombie stunned = Spawn("NormalZombie", 8, 0);
        BaseZombie slowed = Spawn("NormalZombie", 8, 1);
        BaseZombie frozen = Spawn("NormalZombie", 8, 3);
        stunned.ApplyStun(1f);
        slowed.ApplySlow(1f, 0.3f);
        frozen.ApplyFreeze(1f);
        frozen.ApplySlow(5f);
        Assert.True(frozen.IsInState(BaseZombie.ZombieState.Frozen));
        float x = stunned.transform.position.x;
        Do("wait 0.5");
        Assert.Equal(x, stunned.transform.position.x, 3);

        Do("wait 1");
        foreach (BaseZombie zombie in new[] { stunned, slowed, frozen })
        {
            Assert.True(zombie.IsInState(BaseZombie.ZombieState.Walking));
            Assert.Equal(1f, zombie.GetComponent<Animator>().speed, 2);
        }
    }

    private static string CarState(BaseZombie boss) => Field(boss, "iceCarState").ToString();

    // In level 4's boss wave Dave dashes over a plant, halves damage while dashing, then waits his cooldown out
    // after the crash, driving left drifting up and down, and rages at half health.
    [Fact]
    public void BossCrushesDriftsHalvesDashDamageAndRages()
    {
        StartUnlockedLevel(4, "Peashooter");
        Do("click Peashooter", "press " + Cell(3, 2));
        Assert.NotNull(GridManager.Instance.GetPlantAt(new Vector2Int(3, 2)));
        WaitFor(() => Manager.GetAllActiveZombies().Count == 3, 16f);
        KillAll();
        WaitFor(() => Manager.GetActiveZombiesOfType("DaveIceCarBoss").Count == 1, 16f);
        BaseZombie boss = Manager.GetActiveZombiesOfType("DaveIceCarBoss")[0];
        Assert.Equal(0f, boss.transform.position.y, 2);

        WaitFor(() => CarState(boss) == "Dashing", 1f);
        float health = Hp(boss);
        boss.TakeDamage(1000f);
        Assert.Equal(health - 500f, Hp(boss), 0);
        WaitFor(() => GridManager.Instance.GetPlantAt(new Vector2Int(3, 2)) == null, 1f); // crushed by the dash, not bitten
        Assert.Equal("Crashed", CarState(boss));
        WaitFor(() => CarState(boss) == "Moving", 1.5f);
        health = Hp(boss);
        boss.TakeDamage(1000f);
        Assert.Equal(health - 1000f, Hp(boss), 0);

        float x = boss.transform.position.x;
        Do("wait 1.5");
        Assert.Equal("Moving", CarState(boss));
        Assert.True(boss.transform.position.x < x - 1f);
        Assert.True(Mathf.Abs(boss.transform.position.y) > 0.05f);

        Assert.False((bool)Field(boss, "hasTriggeredSpecialAttack"));
        boss.TakeDamage(Hp(boss) - boss.maxHealth / 2f);
        Do("wait 0.1");
        Assert.True((bool)Field(boss, "hasTriggeredSpecialAttack"));
        Assert.Equal(5f, (float)Field(boss, "dashCooldown"), 2);
        Assert.Contains("播放音效: boss_rage", Log);
    }

    // On level 4 the boss backs up at the lawn's left edge before the house, waits its pause out, then drives on
    [Fact]
    public void BossReversesAtTheLeftEdgeAndPauses()
    {
        StartUnlockedLevel(4, "Peashooter");
        WaitFor(() => Manager.GetAllActiveZombies().Count == 3, 16f);
        KillAll();
        WaitFor(() => Manager.GetActiveZombiesOfType("DaveIceCarBoss").Count == 1, 16f);
        BaseZombie boss = Manager.GetActiveZombiesOfType("DaveIceCarBoss")[0];
        WaitFor(() => CarState(boss) == "Reversing", 30f);
        Assert.InRange(boss.transform.position.x, -3.6f, -3.4f);
        WaitFor(() => CarState(boss) == "Paused", 2f);
        float x = boss.transform.position.x;
        Do("wait 4.5");
        Assert.Equal(x, boss.transform.position.x, 1);
        Do("wait 1.5");
        Assert.True(boss.transform.position.x < x - 0.3f);
        Assert.Equal(GameManager.GameState.Playing, GameManager.Instance.CurrentState);
    }
}
