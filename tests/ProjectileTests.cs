using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class ProjectileTests : PlantJobTest
{
    // A pea flies right into the zombie ahead; in shotgun mode a volley fans out.
    [Fact]
    public void ShooterHitsTheZombieAheadAndShotgunFans()
    {
        Begin("Peashooter", "Threepeater");
        Plant<ShooterPlant>("Peashooter", 1, 0);
        BaseZombie zombie = Zombie(3f, 0);
        Assert.True(WaitUntil(() => Hp(zombie) < 100f, 2f));
        Assert.Equal(90f, Hp(zombie), 3);
        Assert.Contains("正在播放子弹击中音效: thud", Log);
        Assert.DoesNotContain("未设置击中音效名称", Log);

        Do("key Q", "press " + Cell(1, 0), "wait 1");
        ShooterPlant shooter = Plant<ShooterPlant>("Threepeater", 1, 0);
        Assert.True(WaitUntil(() => Peas("Default").Count == 3, 2f));
        Do("wait 0.2");
        List<Projectile> fan = Peas("Default");
        Assert.Contains(fan, p => p.transform.position.y > -1.9f);
        Assert.Contains(fan, p => p.transform.position.y < -2.1f);
        Assert.All(fan, p => Assert.True(p.transform.position.x > shooter.transform.position.x + 0.5f));
    }

    // An ice pea damages, slows and tints the zombie, which recovers after the slow.
    [Fact]
    public void IcePeaSlowsAndTintsUntilTheZombieRecovers()
    {
        Begin("SnowPea");
        Plant<ShooterPlant>("SnowPea", 1, 0);
        BaseZombie zombie = Zombie(3f, 0);
        SpriteRenderer sprite = zombie.GetComponent<SpriteRenderer>();
        Assert.True(WaitUntil(() => zombie.IsInState(BaseZombie.ZombieState.Slowed), 2f));
        Do("key Q", "press " + Cell(1, 0));
        Assert.Null(PlantAt(1, 0));
        Assert.Equal(90f, Hp(zombie), 3);
        Assert.Equal(0.5f, zombie.GetComponent<Animator>().speed);
        Assert.True(sprite.color.r < 0.9f && sprite.color.b > 0.9f);
        float x = zombie.transform.position.x;
        Do("wait 1");
        Assert.InRange(x - zombie.transform.position.x, 0.1f, 0.3f);

        Assert.True(WaitUntil(() => !zombie.IsInState(BaseZombie.ZombieState.Slowed), 6f));
        Assert.Equal(Color.white, sprite.color);
        Assert.Equal(1f, zombie.GetComponent<Animator>().speed);
    }

    // An exploding pea damages the zombie, then rings of plain peas fly out.
    [Fact]
    public void ExplodingPeaSendsOutRings()
    {
        Begin("ExplodingPeashooter");
        Plant<ShooterPlant>("ExplodingPeashooter", 1, 0);
        BaseZombie zombie = Zombie(3f, 0);
        Assert.True(WaitUntil(() => Hp(zombie) < 100f, 2f));
        Assert.Equal(90f, Hp(zombie), 3);
        Assert.True(WaitUntil(() => Peas("Default").Count >= 24, 0.5f));
    }

    // A cherry pea hurts the zombie hit and every zombie in its blast, none outside.
    [Fact]
    public void CherryPeaBlastsZombiesInItsRadius()
    {
        Begin("CherryPeashooter");
        Plant<ShooterPlant>("CherryPeashooter", 1, 0);
        BaseZombie hit = Zombie(3f, 0);
        BaseZombie near = Zombie(3f, 1);
        BaseZombie far = Zombie(3f, 2);
        Assert.True(WaitUntil(() => Hp(hit) < 100f, 2f));
        Assert.Equal(70f, Hp(hit), 3);
        Assert.Equal(80f, Hp(near), 3);
        Assert.Equal(100f, Hp(far), 3);
    }

    // Shooters fire only at a zombie ahead in their own row.
    [Fact]
    public void ShooterIgnoresZombiesBehindOrInOtherRows()
    {
        Begin("Peashooter");
        Plant<ShooterPlant>("Peashooter", 4, 0);
        Zombie(-2f, 0);
        Zombie(3f, 1);
        Do("wait 2");
        Assert.Empty(Peas("Default"));
    }

    // A pea flies through plants, goes back to its pool on a hit and is reused for the next shot.
    [Fact]
    public void PeaPassesPlantsAndReturnsToThePool()
    {
        Begin("Peashooter", "Sunflower");
        Plant<ShooterPlant>("Peashooter", 1, 0);
        BasePlant sunflower = Plant<BasePlant>("Sunflower", 3, 0);
        BaseZombie zombie = Zombie(4f, 0);
        Assert.True(WaitUntil(() => Peas("Default").Count == 1, 1f));
        Projectile first = Peas("Default")[0];
        Assert.True(WaitUntil(() => Hp(zombie) < 100f, 2f));
        Assert.False(first.gameObject.activeSelf);
        Assert.Equal(100f, Hp(sunflower), 3);
        Assert.True(WaitUntil(() => Peas("Default").Count == 1, 2f));
        Assert.Same(first, Peas("Default")[0]);
    }

    // A pea that hits nothing returns after its lifetime; an unknown type gets no projectile.
    [Fact]
    public void ProjectileManagerRecyclesExpiredPeasAndRefusesUnknownTypes()
    {
        Begin("Peashooter");
        Projectile pea = ProjectileManager.Instance.GetProjectile("Default", new Vector3(0f, 3f, 0f), Quaternion.identity);
        pea.SetDirection(Vector2.up);
        Do("wait 2.5");
        Assert.True(pea.gameObject.activeSelf);
        Do("wait 1");
        Assert.False(pea.gameObject.activeSelf);
        Assert.Same(pea, ProjectileManager.Instance.GetProjectile("Default", Vector3.zero, Quaternion.identity));
        Assert.Null(ProjectileManager.Instance.GetProjectile("Banana", Vector3.zero, Quaternion.identity));
        Assert.Contains("未找到子弹类型: Banana", Log);
    }
}
