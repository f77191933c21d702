using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ToolTests : GameTest
{
    private static bool Shown(string name) => GameObject.Find(name) != null;

    // Test mode, Level 1: a Sunflower at (2,2) and a Peashooter at (4,2), all 150 sun spent.
    private void PlantTwo()
    {
        Do("testmode on");
        StartLevel(1, "Sunflower", "Peashooter");
        Do("click Sunflower", "press " + Cell(2, 2), "click Peashooter", "press " + Cell(4, 2), "wait 0.1");
    }

    // The shovel button digs up a plant and frees its cell.
    [Fact]
    public void ShovelDigsUpAPlant()
    {
        StartLevel(1, "Peashooter");
        Do("click Peashooter", "press " + Cell(2, 2));
        GameObject plant = PlantAt(2, 2);
        Do("click ShovelButton", "press " + Cell(2, 2), "wait 0.1");
        Assert.Null(PlantAt(2, 2));
        Assert.True(plant == null);
        Assert.False(Shown("ShovelObject"));
    }

    // Q shows the shovel, right click cancels it; Q again digs.
    [Fact]
    public void ShovelKeyAndRightClickCancel()
    {
        StartLevel(1, "Peashooter");
        Do("click Peashooter", "press " + Cell(2, 2), "key Q");
        Assert.True(Shown("ShovelObject"));
        Do("rpress " + Cell(2, 2), "press " + Cell(2, 2), "wait 0.1");
        Assert.False(Shown("ShovelObject"));
        Assert.NotNull(PlantAt(2, 2));

        Do("key Q", "press " + Cell(2, 2), "wait 0.1");
        Assert.Null(PlantAt(2, 2));
    }

    // A copy (by card key) next to it with the same health share; 15 s cooldown refuses F.
    [Fact]
    public void FertilizerCopiesAPlantThenCoolsDown()
    {
        StartLevel(1, "HealingSunflower");
        Do("click HealingSunflower", "press " + Cell(4, 2));
        BasePlant original = PlantAt(4, 2).GetComponent<BasePlant>();
        original.TakeDamage(60f);
        Do("click FertilizerButton", "press " + Cell(4, 2));

        BasePlant copy = Object.FindObjectsOfType<HealingSunflower>().Single(p => p != original);
        Assert.Equal(original.GetHealthPercentage(), copy.GetHealthPercentage(), 3);
        Assert.True(copy.GetHealthPercentage() < 0.6f);
        Vector2Int cell = copy.GridPosition;
        Assert.Equal(1, Mathf.Abs(cell.x - 4) + Mathf.Abs(cell.y - 2));
        Assert.Same(copy.gameObject, PlantAt(cell.x, cell.y));

        Button button = GameObject.Find("FertilizerButton").GetComponent<Button>();
        Assert.False(button.interactable);
        Do("key F");
        Assert.False(Shown("FertilizerObject"));
        Do("wait 15", "key F");
        Assert.True(button.interactable);
        Assert.True(Shown("FertilizerObject"));
    }

    // The glove button picks a plant up and puts it down on a free cell.
    [Fact]
    public void GloveMovesAPlantToAFreeCell()
    {
        PlantTwo();
        GameObject sunflower = PlantAt(2, 2);
        Do("click GloveButton", "press " + Cell(2, 2));
        Assert.Null(PlantAt(2, 2));
        Do("press " + Cell(3, 3), "wait 0.5");
        Assert.Same(sunflower, PlantAt(3, 3));
        Assert.Equal(new Vector2Int(3, 3), sunflower.GetComponent<BasePlant>().GridPosition);
        Assert.Equal(new Vector3(-1f, 1f, 0f), sunflower.transform.position);
        Assert.False(Shown("GloveObject"));
    }

    // W picks up; an occupied cell is refused; right click puts the plant back.
    [Fact]
    public void GloveRefusesAnOccupiedCellAndRightClickPutsItBack()
    {
        PlantTwo();
        GameObject sunflower = PlantAt(2, 2);
        GameObject peashooter = PlantAt(4, 2);
        Do("key W", "press " + Cell(2, 2), "press " + Cell(4, 2), "wait 0.1");
        Assert.Same(peashooter, PlantAt(4, 2));
        Assert.Null(PlantAt(2, 2));

        Do("rpress " + Cell(4, 2), "wait 0.5");
        Assert.Same(sunflower, PlantAt(2, 2));
        Assert.True(Shown("GloveObject"));
        Assert.Equal(new Vector3(-2f, 0f, 0f), sunflower.transform.position);
        Assert.True(sunflower.GetComponent<Collider2D>().enabled);
    }
}
