/*
 * Drives the game through GameTest's typed commands, from a level's card selection through
 * planting and sun collection, and then checks the resulting state through the managers' getters
 * and the scene's objects. Each test starts a new game, so sun begins at 150, the value implied by
 * the spends and totals asserted below. Cell turns a lawn column and row into the world point that
 * press takes, so Cell(2, 2) gives "-2 0".
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;

public class CardAndPlantingTests : GameTest
{
    private static CardManager Cards => Find<CardManager>();

    private static SunlightManager Sun => Find<SunlightManager>();

    /// <summary>
    /// Sorts the names so that assertions do not depend on the order in which FindObjectsOfType
    /// returns objects.
    /// </summary>
    private static List<string> Names<T>(System.Func<T, string> name) where T : Object
    {
        return Object.FindObjectsOfType<T>().Select(name).OrderBy(n => n).ToList();
    }

    // List, refused empty start, add, remove, start shows the bar, waves and sun drops.
    [Fact]
    public void CardSelectionChoosesCardsAndStartsTheLevel()
    {
        Do("click StartButton", "wait 1", "click Level1Button", "wait 2");
        Assert.Equal(new[] { "HealingSunflower", "Peashooter" }, Names<PlantSelectorItem>(i => i.GetPlantName()));
        // Starting with no card chosen is refused, so the state stays Selection.
        Do("click StartGameButton", "wait 1");
        Assert.Equal(CardManager.GameState.Selection, Cards.GetCurrentGameState());

        // Clicking card:HealingSunflower clicks the copy in the chosen row, which removes it and
        // leaves only Peashooter.
        Do("click Peashooter", "wait 0.5", "click HealingSunflower", "wait 0.5", "click card:HealingSunflower", "wait 1");
        Assert.Equal(new[] { "Peashooter" }, Cards.GetSelectedCards().Select(c => c.plantName));
        Do("click StartGameButton", "wait 2");
        Assert.Equal(CardManager.GameState.Gameplay, Cards.GetCurrentGameState());
        Assert.Equal(new[] { "Peashooter" }, Names<CardButton>(c => c.PlantName));
        Assert.Equal("CardContainer", Find<CardButton>().transform.parent.name);
        Assert.Equal(0, Find<ZombieWaveController>().CurrentWaveIndex);
        Assert.Null(Camera.main.GetComponent<OriginalPositionHolder>());
        // Six seconds of play are enough for a sky sun to fall, whereas ten seconds of card
        // selection drop none.
        Do("wait 6");
        Assert.NotNull(Find<Sunlight>());

        Cards.ReturnToCardSelection();
        Do("wait 2", "click HealingSunflower", "wait 0.5");
        Assert.Contains("HealingSunflower", Cards.GetSelectedCards().Select(c => c.plantName));
    }

    // Test mode lists every card; an eighth card shakes the row.
    [Fact]
    public void SelectionRefusesAnEmptyStartAndAnEighthCard()
    {
        Do("testmode on", "click StartButton", "wait 1", "click Level1Button", "wait 2");
        List<string> all = Names<PlantSelectorItem>(i => i.GetPlantName());
        Assert.Equal(GameScenes.PlantNames.OrderBy(n => n), all);
        // Needs at least eight plant names, since all[7] is the refused eighth card.
        foreach (string plant in all.Take(7))
        {
            Do("click " + plant, "wait 0.5");
        }
        Transform row = GameObject.Find("SelectedCardsContainer").transform;
        Vector3 rest = row.localPosition;
        // Checked with no wait, while the shake still has the row away from its rest position;
        // after the wait the selection holds only the first seven.
        Do("click " + all[7]);
        Assert.NotEqual(rest, row.localPosition);
        Do("wait 1");
        Assert.Equal(all.Take(7), Cards.GetSelectedCards().Select(c => c.plantName).OrderBy(n => n));
    }

    // Same card deselects; select shows the preview; a free cell plants, spends and cools down.
    [Fact]
    public void CardSelectsAndPlantsOnAFreeCell()
    {
        StartLevel(1, "Peashooter");
        Do("click Peashooter", "click Peashooter");
        Assert.Null(Cards.GetCurrentlySelectedPlant());
        Assert.Null(GameObject.Find("PeashooterPreview(Clone)"));

        Do("click Peashooter");
        Assert.Equal("Peashooter", Cards.GetCurrentlySelectedPlant());
        Assert.NotNull(GameObject.Find("PeashooterPreview(Clone)"));
        Do("press " + Cell(2, 2), "wait 0.1");
        Assert.Equal("Peashooter", PlantAt(2, 2).GetComponent<BasePlant>().plantName);
        // 150 less Peashooter's cost leaves 50, which puts that cost at 100.
        Assert.Equal(50, Sun.CurrentSunlight);
        Assert.True(Cards.IsPlantInCooldown("Peashooter"));
        Assert.Null(Cards.GetCurrentlySelectedPlant());
        Assert.Null(GameObject.Find("PeashooterPreview(Clone)"));
    }

    // Short of sun and cooling down play tap2; occupied and off-lawn cells plant nothing.
    [Fact]
    public void PlantingRefusals()
    {
        Do("testmode on");
        StartLevel(1, "Sunflower", "Peashooter", "SnowPea");
        ClearLog();
        Do("click SnowPea");
        Assert.Contains("卡片 SnowPea 不可用", Log);
        Assert.Contains("播放音效: tap2", Log);
        Assert.Null(Cards.GetCurrentlySelectedPlant());

        Do("click Sunflower", "press " + Cell(2, 2), "wait 0.1");
        ClearLog();
        Do("click Sunflower");
        Assert.Contains("卡片 Sunflower 不可用", Log);
        Assert.Null(Cards.GetCurrentlySelectedPlant());

        // Both presses fail: Cell(2, 2) holds the Sunflower and "6 0" lies off the lawn, so sun
        // stays at 100 (150 less Sunflower's 50) and Peashooter stays selected.
        Do("click Peashooter", "press " + Cell(2, 2), "press 6 0", "wait 0.1");
        Assert.Equal("Sunflower", PlantAt(2, 2).GetComponent<BasePlant>().plantName);
        Assert.Single(PlantManager.Instance.GetAllActivePlants());
        Assert.Equal(100, Sun.CurrentSunlight);
        Assert.Equal("Peashooter", Cards.GetCurrentlySelectedPlant());
    }

    // TrySpendSunlight refuses more than held (and negatives); the placed plant is then removed.
    [Fact]
    public void PlantingWithoutTheSunIsUndone()
    {
        StartLevel(1, "Peashooter");
        Do("click Peashooter");
        Assert.Equal("Peashooter", Cards.GetCurrentlySelectedPlant());
        // Spending 100 of the 150 leaves 50, so 51 is refused; the negative amount is refused as
        // well and changes nothing.
        Assert.True(Sun.TrySpendSunlight(100));
        Assert.False(Sun.TrySpendSunlight(51));
        Assert.False(Sun.TrySpendSunlight(-10));
        Assert.Equal(50, Sun.CurrentSunlight);

        Do("press " + Cell(2, 2), "wait 0.1");
        Assert.Null(PlantAt(2, 2));
        Assert.Empty(PlantManager.Instance.GetAllActivePlants());
        Assert.Equal(50, Sun.CurrentSunlight);
    }

    // No sun during card selection; a dropped sun clicked adds 25.
    [Fact]
    public void SunDropsOnlyInPlayAndAClickCollectsIt()
    {
        Do("click StartButton", "wait 1", "click Level1Button", "wait 10");
        Assert.Null(Find<Sunlight>());
        Do("click Peashooter", "wait 1", "click StartGameButton", "wait 8");
        Sunlight sun = Find<Sunlight>();
        Assert.NotNull(sun);
        Vector3 p = sun.transform.position;
        // InvariantCulture keeps the typed coordinates independent of the machine's culture.
        Do(string.Format(CultureInfo.InvariantCulture, "press {0} {1}", p.x, p.y), "wait 1");
        // 150 plus one collected sun of 25.
        Assert.Equal(175, Sun.CurrentSunlight);
    }

    // With the sky drops paused, Sunflower and HealingSunflower drop sun at their cells; unclicked sun is collected by itself.
    [Fact]
    public void PlantsMakeSunAndUnclickedSunCollectsItself()
    {
        Do("testmode on");
        StartLevel(1, "Sunflower", "HealingSunflower");
        // With sky drops paused, any sun found afterwards comes from the two plants.
        Sun.PauseSunlightGeneration(true);
        Do("click Sunflower", "press " + Cell(2, 2), "click HealingSunflower", "press " + Cell(5, 2));
        // 150 less Sunflower's 50 and HealingSunflower's 75 leaves 25.
        Assert.Equal(25, Sun.CurrentSunlight);
        Do("wait 16.5");
        List<float> xs = Object.FindObjectsOfType<Sunlight>().Select(s => s.transform.position.x).ToList();
        // Cell(2, 2) and Cell(5, 2) have x values of -2 and 1, so each plant's sun appears at its
        // own cell.
        Assert.Contains(-2f, xs);
        Assert.Contains(1f, xs);
        Do("wait 8");
        // Nothing was clicked, yet two 25-point suns were collected, taking 25 to 75.
        Assert.Equal(75, Sun.CurrentSunlight);
    }
}
