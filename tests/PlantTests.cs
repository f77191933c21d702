using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class PlantTests : PlantJobTest
{
    // Hurt plants within the radius are healed every interval, up to their maximum.
    [Fact]
    public void HealingSunflowerHealsHurtNeighboursUpToMax()
    {
        Begin("Sunflower", "Peashooter", "HealingSunflower");
        BasePlant near = Plant<BasePlant>("Sunflower", 4, 0);
        BasePlant far = Plant<BasePlant>("Peashooter", 5, 0);
        near.TakeDamage(25f);
        far.TakeDamage(25f);
        Plant<HealingSunflower>("HealingSunflower", 3, 0);
        Do("wait 0.2");
        float healed = Hp(near);
        Assert.True(healed > 75f);
        Do("wait 2");
        Assert.Equal(healed, Hp(near), 3);
        Do("wait 4");
        Assert.Equal(100f, Hp(near), 3);
        Assert.Equal(75f, Hp(far), 3);
    }

    // A bite takes 20, a bite may stun the eater for 3 s, and no stun follows within the cooldown.
    [Fact]
    public void ButterWallnutStunsItsEaterThenCoolsDown()
    {
        Random.InitState(3);
        Begin("ButterWallnut");
        BasePlant wallnut = Plant<ButterWallnut>("ButterWallnut", 3, 0);
        BaseZombie zombie = Zombie(0.5f, 0);
        Assert.True(WaitUntil(() => Hp(wallnut) < 1000f, 4f));
        Assert.Equal(980f, Hp(wallnut), 3);
        Assert.True(WaitUntil(() => zombie.IsInState(BaseZombie.ZombieState.Stunned), 15f));
        Assert.Equal(0f, zombie.GetComponent<Animator>().speed);
        float bitten = Hp(wallnut);
        Do("wait 2.8");
        Assert.True(zombie.IsInState(BaseZombie.ZombieState.Stunned));
        Assert.Equal(bitten, Hp(wallnut), 3);
        Do("wait 1.6");
        Assert.Equal(bitten - 20f, Hp(wallnut), 3);
        Assert.True(zombie.IsInState(BaseZombie.ZombieState.Attacking));
    }

    // After its fuse the bomb hurts zombies in its radius, fires rings of peas and frees its cell.
    [Fact]
    public void ChainCherryBombExplodesAfterItsFuse()
    {
        Begin("ChainCherryBomb");
        Plant<ChainCherryBomb>("ChainCherryBomb", 5, 0);
        BaseZombie zombie = Zombie(1.5f, 1);
        Do("wait 2.5");
        Assert.NotNull(PlantAt(5, 0));
        Assert.True(WaitUntil(() => PlantAt(5, 0) == null, 1f));
        Assert.True(Hp(zombie) <= 40f);
        Do("wait 0.2");
        Assert.True(Peas("Default").Count >= 20);
    }

    // The mine zaps a zombie in range, and blows up when a zombie steps on it.
    [Fact]
    public void LightningMineZapsThenExplodesUnderfoot()
    {
        Begin("LightningPotatoMine");
        Plant<LightningPotatoMine>("LightningPotatoMine", 4, 0);
        BaseZombie zapped = Zombie(2.5f, 0);
        Do("wait 1");
        Assert.InRange(Hp(zapped), 90f, 98f);
        Assert.NotNull(PlantAt(4, 0));
        BaseZombie stepping = Zombie(0f, 0);
        Do("wait 0.3");
        Assert.Null(PlantAt(4, 0));
        Assert.False(stepping.IsAlive());
    }

    // The log rolls to the end of its run, hurting and pushing back the zombie once, then is gone.
    [Fact]
    public void LogRollerRollsThroughZombies()
    {
        Begin("LogRoller");
        BaseZombie zombie = Zombie(0f, 0);
        BasePlant log = Plant<LogRoller>("LogRoller", 0, 0);
        float farthest = log.transform.position.x;
        float pushed = zombie.transform.position.x;
        for (int frame = 0; frame < 300 && log != null; frame++)
        {
            farthest = Mathf.Max(farthest, log.transform.position.x);
            pushed = Mathf.Max(pushed, zombie.transform.position.x);
            Do("wait 0.016");
        }
        Assert.True(log == null);
        Assert.Null(PlantAt(0, 0));
        Assert.True(farthest >= 10.5f, "the log stopped at x=" + farthest);
        Assert.Equal(80f, Hp(zombie), 1);
        Assert.True(pushed > 1.5f);
    }

    // Zombies within the radius are pulled toward the plant, again after the cooldown.
    [Fact]
    public void WhirlwindPullsNearbyZombies()
    {
        Begin("WhirlwindPlant");
        BaseZombie near = Zombie(-1f, 3);
        BaseZombie far = Zombie(3f, 4);
        Plant<WhirlwindPlant>("WhirlwindPlant", 2, 1);
        Do("wait 1.5");
        float y = near.transform.position.y;
        Assert.True(y < 0f, "pulled to y=" + y);
        Assert.Equal(2f, far.transform.position.y);
        Do("wait 4");
        Assert.Equal(y, near.transform.position.y);
        Do("wait 1.5");
        Assert.True(near.transform.position.y < y - 0.1f);
    }

    // Bites wear a plant down, Damaged at half, and at 0 it dies and frees its cell.
    [Fact]
    public void BitesWearAPlantDownUntilItDies()
    {
        Begin("Sunflower");
        BasePlant plant = Plant<BasePlant>("Sunflower", 3, 0);
        Zombie(-0.3f, 0);
        Assert.True(WaitUntil(() => Hp(plant) < 61f, 4f));
        Assert.Equal(BasePlant.PlantState.Normal, plant.GetCurrentState());
        Assert.True(WaitUntil(() => Hp(plant) < 41f, 1.5f));
        Assert.Equal(BasePlant.PlantState.Damaged, plant.GetCurrentState());
        Assert.True(WaitUntil(() => PlantAt(3, 0) == null, 2.5f));
        Assert.True(plant == null);
        Assert.Empty(PlantManager.Instance.GetAllActivePlants());
    }

    // Health rules: exactly half is Damaged, healing past half is Normal again, heals cap at max, death happens once.
    [Fact]
    public void PlantHealthBoundaries()
    {
        Begin("Sunflower");
        BasePlant plant = Plant<BasePlant>("Sunflower", 3, 0);
        int deaths = 0;
        plant.OnPlantDestroyed += () => deaths++;
        plant.TakeDamage(50f);
        Assert.Equal(BasePlant.PlantState.Damaged, plant.GetCurrentState());
        plant.Heal(1f);
        Assert.Equal(BasePlant.PlantState.Normal, plant.GetCurrentState());
        plant.Heal(500f);
        Assert.Equal(100f, Hp(plant), 3);
        plant.TakeDamage(100f);
        plant.TakeDamage(10f);
        plant.Heal(50f);
        Assert.Equal(1, deaths);
        Assert.Equal(0f, Hp(plant), 3);
        Assert.Null(PlantAt(3, 0));
    }

    // A hit cuts the chain cherry bomb's fuse to 0.5 s and sets the lightning mine off at once.
    [Fact]
    public void HitsSetOffTheBombsEarly()
    {
        Begin("ChainCherryBomb", "LightningPotatoMine");
        BasePlant bomb = Plant<ChainCherryBomb>("ChainCherryBomb", 1, 0);
        BasePlant mine = Plant<LightningPotatoMine>("LightningPotatoMine", 1, 4);
        bomb.TakeDamage(1f);
        mine.TakeDamage(1f);
        Do("wait 0.1");
        Assert.Null(PlantAt(1, 4));
        Assert.NotNull(PlantAt(1, 0));
        Do("wait 0.5");
        Assert.Null(PlantAt(1, 0));
    }
}
