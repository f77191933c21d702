using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>Level 1 in test mode with sun to spare; plants by card and press, zombies by ZombieManager.</summary>
public abstract class PlantJobTest : GameTest
{
    protected void Begin(params string[] plants)
    {
        Do("testmode on");
        StartLevel(1, plants);
        Find<SunlightManager>().AddSunlight(5000);
    }

    protected T Plant<T>(string name, int column, int row) where T : BasePlant
    {
        Do("click " + name, "press " + Cell(column, row));
        GameObject plant = At(column, row);
        Assert.NotNull(plant);
        return plant.GetComponent<T>();
    }

    protected static GameObject At(int column, int row) => GridManager.Instance.GetPlantAt(new Vector2Int(column, row));

    protected static BaseZombie Zombie(float x, int row)
    {
        return Find<ZombieManager>().SpawnZombie("NormalZombie", new Vector3(x, row - 2, 0f), Quaternion.identity,
            new Vector2Int(Mathf.RoundToInt(x + 4f), row));
    }

    protected static float Hp(BaseZombie zombie) => zombie.GetHealthPercentage() * zombie.maxHealth;

    protected static float Hp(BasePlant plant) => plant.GetHealthPercentage() * plant.maxHealth;

    protected static List<Projectile> Peas(string type)
    {
        List<Projectile> peas = new List<Projectile>();
        foreach (Projectile pea in UnityEngine.Object.FindObjectsOfType<Projectile>())
        {
            if (pea.gameObject.activeInHierarchy && pea.ProjectileType == type)
            {
                peas.Add(pea);
            }
        }
        return peas;
    }

    /// <summary>Lets the game run until the condition holds or the seconds are up.</summary>
    protected bool WaitUntil(Func<bool> condition, float seconds)
    {
        for (float t = 0f; t < seconds && !condition(); t += 0.05f)
        {
            Do("wait 0.05");
        }
        return condition();
    }
}
