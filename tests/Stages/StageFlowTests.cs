/*
 * Tests the flow between stages by building a stage in code, loading it through the registered
 * build list and advancing the engine host by time. One test puts the diver on the exit and checks
 * that Finish is broadcast, a grade is recorded and the game passes through the loading scene to
 * the dive stage. The other checks that touching the floor and dying each raise OnRestart, and
 * that the diver ends up back at the restart point.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class StageFlowTests : EngineTest
{
    /// <summary>
    /// BuildStage sets these when the scene loads, and the tests use them afterwards to move the
    /// player and read what it received.
    /// </summary>
    private GameObject player, exit, floor;
    private MessageProbe entity;
    private OxygenTank tank;
    private Diver diver;

    // A stage as its scene file holds it: game manager, the diver with its tank, an exit and a floor.
    private void BuildStage()
    {
        var managerObject = new GameObject("GameManager");
        var gameManager = managerObject.AddComponent<GameManager>();
        player = Make("Player", new Vector3(0, 1, 0));
        player.tag = "Player";
        player.AddComponent<CharacterController>();
        player.AddComponent<Rigidbody>();
        player.AddComponent<Pedometer>();
        var controller = player.AddComponent<PlayerController>();
        entity = player.AddComponent<MessageProbe>();
        tank = player.AddComponent<OxygenTank>();
        diver = player.AddComponent<Diver>();
        diver.playerTransform = player.transform;
        diver.restartTransform = Make("RestartPoint", new Vector3(0, 1, 0)).transform;
        diver.eyesFader = Make("Eyes").AddComponent<EyesFade>();
        diver.player = controller;
        // The tests expect Finish and Restart on the player's MessageProbe, and the player is the
        // only entity listed here.
        gameManager.gameEntities = new[] { player };
        exit = Make("Exit", new Vector3(0, 1, 20));
        Box(exit, new Vector3(2, 2, 2), true);
        exit.AddComponent<Exit>();
        floor = Make("Floor", new Vector3(0, -20, 0));
        Box(floor, new Vector3(50, 1, 50), false);
        floor.AddComponent<Floor>();
    }

    [Fact]
    public void A1_PlayerAtExitSavesScoreBroadcastsFinishAndLoadsNextStage()
    {
        // Both build slots use the same builder, so the stage loaded next also has a diver and an
        // exit.
        RegisterBuildList(firstStage: BuildStage, dive: BuildStage);
        MakeManagers();
        SceneManager.LoadScene(FirstStage);
        // Lets the loaded stage run its start-up before the oxygen level is set.
        Host.Run(0.5f);
        // The grade of 2 asserted below is read after finishing with this oxygen level.
        tank.OxygenLevel = 80f;

        player.transform.position = exit.transform.position;
        Host.Run(0.05f);

        Assert.Contains("Finish", entity.received);
        Assert.Equal(2, ScorePersistor.Instance.ScoreToGrade("FirstStage"));
        // The scene stays on FirstStage for 1.8 s after the finish and switches to Loading within
        // the next 0.2 s.
        Host.Run(1.8f);
        Assert.Equal(FirstStage, SceneManager.GetActiveScene().buildIndex);
        Host.Run(0.2f);
        Assert.Equal(Loading, SceneManager.GetActiveScene().buildIndex);
        // The loading scene is active for no fixed number of frames, so the test runs until it
        // leaves it.
        RunUntil(() => SceneManager.GetActiveScene().buildIndex != Loading);
        Assert.Equal(Dive, SceneManager.GetActiveScene().buildIndex);
    }

    [Fact]
    public void A2_FloorHitAndDeathBroadcastRestart()
    {
        RegisterBuildList(firstStage: BuildStage);
        MakeManagers();
        SceneManager.LoadScene(FirstStage);
        int restarts = 0;
        // Subscribes before the stage runs so that the floor hit is counted.
        GameManager.Instance.OnRestart += () => restarts++;
        Host.Run(0.2f);

        player.transform.position = floor.transform.position + Vector3.up;
        Host.Run(0.05f);
        Assert.Equal(1, restarts);
        Assert.Contains("Restart", entity.received);

        // Moves the diver off the floor first, so the second restart can come only from Die.
        player.transform.position = new Vector3(5, 1, 5);
        player.SendMessage("Die");
        Host.Run(1.9f);
        // The restart after Die comes between 1.9 s and 2.1 s later, not at once.
        Assert.Equal(1, restarts);
        Host.Run(0.2f);
        Assert.Equal(2, restarts);
        Assert.True(Vector3.Distance(diver.restartTransform.position, player.transform.position) < 0.5f);
    }
}
