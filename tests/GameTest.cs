using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game as the start command does (example/'s Commands and GameScenes), with its own
/// prefs file, and drives it with the same typed commands. The engine is static, so tests run one
/// at a time and each begins with Host.Reset().
/// </summary>
public abstract class GameTest : IDisposable
{
    private readonly StringWriter log = new StringWriter();
    private readonly TextWriter console = Console.Out;
    protected readonly string PrefsFile = Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid().ToString("N") + ".txt");

    protected GameTest()
    {
        Console.SetOut(log);
        Host.Reset();
        Time.timeScale = 1f;
        GameScenes.TestMode = false;
        Commands.Start(PrefsFile);
    }

    /// <summary>Everything printed so far: command answers and Debug output.</summary>
    protected string Log => log.ToString();

    protected void ClearLog() => log.GetStringBuilder().Clear();

    /// <summary>Runs typed commands, one a line, as the start reads them.</summary>
    protected void Do(params string[] lines)
    {
        foreach (string line in lines)
        {
            Commands.Execute(line, log);
        }
    }

    /// <summary>Menu to GameScene for a level, picks the cards and starts the game.</summary>
    protected void StartLevel(int level, params string[] plants)
    {
        Do("click StartButton", "wait 1", "click Level" + level + "Button", "wait 2");
        foreach (string plant in plants)
        {
            Do("click " + plant, "wait 0.5");
        }
        Do("wait 1", "click StartGameButton", "wait 2");
    }

    /// <summary>World point of a lawn cell, as typed after press.</summary>
    protected static string Cell(int column, int row) => (column - 4) + " " + (row - 2);

    protected static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();

    protected static GameObject PlantAt(int column, int row) => GridManager.Instance.GetPlantAt(new Vector2Int(column, row));

    protected static float Hp(BaseZombie zombie) => zombie.GetHealthPercentage() * zombie.maxHealth;

    protected static float Hp(BasePlant plant) => plant.GetHealthPercentage() * plant.maxHealth;

    /// <summary>Lets the game run until the condition holds or the seconds are up.</summary>
    protected bool WaitUntil(Func<bool> condition, float seconds)
    {
        for (float t = 0f; t < seconds && !condition(); t += 0.05f)
        {
            Do("wait 0.05");
        }
        return condition();
    }

    public void Dispose()
    {
        Host.Reset();
        Console.SetOut(console);
        File.Delete(PrefsFile);
    }
}
