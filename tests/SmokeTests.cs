using Xunit;

public class SmokeTests : GameTest
{
    [Fact]
    public void PlantsAPeashooter()
    {
        StartLevel(1, "Peashooter");
        Do("click Peashooter", "press " + Cell(2, 2), "wait 0.5");
        Assert.NotNull(GridManager.Instance.GetPlantAt(new UnityEngine.Vector2Int(2, 2)));
    }
}
