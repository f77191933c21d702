/*
 * Sets up plant tests on level 1: Begin must run first, turning test mode on, starting with the
 * given cards and adding 5000 sun so placing cards costs nothing that matters; Plant, Zombie and
 * Peas then place, spawn and count objects in that scene.
 */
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
        GameObject plant = PlantAt(column, row);
        Assert.NotNull(plant);
        return plant.GetComponent<T>();
    }

    protected static BaseZombie Zombie(float x, int row)
    {
        // World y is row - 2 and grid x is x + 4 rounded; for example, x 0.5 in row 0 gives y -2
        // and column 4, because 4.5 rounds to even.
        return Find<ZombieManager>().SpawnZombie("NormalZombie", new Vector3(x, row - 2, 0f), Quaternion.identity,
            new Vector2Int(Mathf.RoundToInt(x + 4f), row));
    }

    protected static List<Projectile> Peas(string type)
    {
        List<Projectile> peas = new List<Projectile>();
        foreach (Projectile pea in UnityEngine.Object.FindObjectsOfType<Projectile>())
        {
            // Only peas of the given type in the active hierarchy are counted.
            if (pea.gameObject.activeInHierarchy && pea.ProjectileType == type)
            {
                peas.Add(pea);
            }
        }
        return peas;
    }
}
