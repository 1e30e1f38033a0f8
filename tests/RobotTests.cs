/*
 * Tests of the air hockey agent that build the scene with Program.BuildScene, drive it with
 * Program.Step and Program.Hit, and then read the step reward, the completed episodes, the disk's
 * state and the servo hinge targets. GameObject keeps one static scene list that is never emptied,
 * and Find returns the newest object of a name, so each test reads the objects of the scene it
 * built last. A hit name the scene lacks, such as "goal1" or "wall", makes a new object of that
 * name.
 */
using Unity.MLAgents.Sensors;
using UnityEngine;
using Xunit;

/**
 * RobotTests
 * One test a job of the air hockey agent, through the scene that the start builds.
 */
public class RobotTests
{
    private static readonly Vector3 zero = new Vector3(0, 0, 0);
    /// <summary>
    /// Its x of 0.5 lies outside the [-0.27, 0.27] range that a reset gives, so a disk found back
    /// inside that range shows that a reset took place.
    /// </summary>
    private static readonly Vector3 far_half = new Vector3(0.5f, 0.01f, 0.2f);    // Off the reset's range, so a reset shows

    /**Function FarHalfScene
     * Builds the scene and places the disk in the far half, where only the drift term adds
     */
    private static RobotAgent FarHalfScene(bool train)
    {
        RobotAgent agent = Program.BuildScene(train);
        GameObject.Find("Disk").transform.position = far_half;
        return agent;
    }

    /// <summary>
    /// Reads the hinge target of the newest servo of that name.
    /// </summary>
    private static float Target(string servo)
    {
        return GameObject.Find(servo).GetComponent<HingeJoint>().spring.targetPosition;
    }

    [Fact]
    public void ResetPlacesTheDiskTowardTheFarGoalAndTheArmAtRest()
    {
        RobotAgent agent = Program.BuildScene(true);
        // Moves the servos and the arm away from rest, so the reset has something to undo.
        Program.Step(agent, 1, 1, null, zero);
        GameObject.Find("End-Effector").transform.position = new Vector3(1, 1, 1);
        agent.OnEpisodeBegin();

        Vector3 disk = GameObject.Find("Disk").transform.position;
        Vector3 velocity = GameObject.Find("Disk").GetComponent<Rigidbody>().velocity;
        Assert.InRange(disk.x, -0.27f, 0.27f);
        Assert.InRange(disk.z, -0.2f, 0.3f);
        Assert.Equal(0.01f, disk.y);
        Assert.InRange(velocity.z, 0.8f, 1.5f);
        // The velocity must point along the line from Goal2 at z = -0.5 through the disk, to four
        // places. For example, a disk at x 0.1, z 0 gives a ratio of 0.1 / 0.5 = 0.2.
        Assert.Equal(disk.x / (disk.z + 0.5f), velocity.x / velocity.z, 4);
        Assert.Equal(new Vector3(0.0390623f, -0.0699575f, -0.233345f), GameObject.Find("End-Effector").transform.position);
        Assert.Equal(13f, Target("servo_left"));
        Assert.Equal(-5f, Target("servo_right"));
    }

    [Fact]
    public void ObservationsAreThirteenInTheScriptsOrder()
    {
        RobotAgent agent = Program.BuildScene(true);
        // Read before the step, because Step runs the disk's FixedUpdate before it collects the
        // observations.
        Vector3 disk = GameObject.Find("Disk").transform.position;
        Vector3 velocity = GameObject.Find("Disk").GetComponent<Rigidbody>().velocity;

        VectorSensor sensor = Program.Step(agent, 0, 0, null, zero);

        Assert.Equal(13, sensor.observations.Count);
        Assert.Equal(0.558f, sensor.observations[0], 3);
        Assert.Equal(-0.325f, sensor.observations[1], 3);
        // Indices 4 to 9 hold the disk's x and z, its velocity's x and z, and the arm's x and z at
        // rest.
        Assert.Equal(new float[] { disk.x, disk.z, velocity.x, velocity.z, 0.0390623f, -0.233345f }, sensor.observations.GetRange(4, 6));
    }

    [Fact]
    public void ActionsAreClampedAndMappedToTheHingeTargets()
    {
        RobotAgent agent = Program.BuildScene(true);
        Program.Step(agent, 1, -1, null, zero);
        Assert.Equal(88f, Target("servo_left"));
        Assert.Equal(-80f, Target("servo_right"));

        // An action of 3 gives the same 88 as an action of 1, so values above 1 are held at 1.
        Program.Step(agent, 3, 0, null, zero);
        Assert.Equal(88f, Target("servo_left"));
    }

    [Fact]
    public void RewardPaysAHitOnceAndPenalisesDrift()
    {
        RobotAgent agent = FarHalfScene(true);
        // A hit by the arm pays 0.2 in the step it happens and 0 in the next step.
        Program.Step(agent, 0, 0, "End-Effector", new Vector3(0, 0, -1));
        Assert.Equal(0.2f, agent.StepReward, 5);
        Program.Step(agent, 0, 0, null, zero);
        Assert.Equal(0f, agent.StepReward, 5);

        Transform end_effector = GameObject.Find("End-Effector").transform;
        // Moving the arm 0.18 along x in the far half gives a reward of -0.1.
        end_effector.position = end_effector.position - new Vector3(0.18f, 0, 0);
        Program.Step(agent, 0, 0, null, zero);
        Assert.Equal(-0.1f, agent.StepReward, 5);

        // With training off, the same hit pays 0.
        agent = FarHalfScene(false);
        Program.Step(agent, 0, 0, "End-Effector", new Vector3(0, 0, -1));
        Assert.Equal(0f, agent.StepReward);
    }

    [Fact]
    public void GoalsAndAStoppedDiskEndTheEpisode()
    {
        RobotAgent agent = FarHalfScene(true);
        Program.Step(agent, 0, 0, "goal1", new Vector3(0, 0, -1));
        Assert.Equal(1f, agent.StepReward, 5);
        Assert.Equal(1, agent.CompletedEpisodes);
        Assert.InRange(GameObject.Find("Disk").transform.position.x, -0.27f, 0.27f);

        GameObject.Find("Disk").transform.position = far_half;
        Program.Step(agent, 0, 0, "goal2", new Vector3(0, 0, 1));
        Assert.Equal(-1f, agent.StepReward, 5);
        Assert.Equal(2, agent.CompletedEpisodes);

        // A stopped disk ends the episode with no goal.
        GameObject.Find("Disk").GetComponent<Rigidbody>().velocity = zero;
        Program.Step(agent, 0, 0, null, zero);
        Assert.Equal(3, agent.CompletedEpisodes);
    }

    [Fact]
    public void AGoalOrAHitSurvivesALaterContactInTheSameStep()
    {
        RobotAgent agent = FarHalfScene(true);
        // The goal contact comes before Step's FixedUpdate and the wall contact, and its reward
        // and episode end must still stand.
        Program.Hit("goal1", new Vector3(0, 0, -1));
        Program.Step(agent, 0, 0, "wall", new Vector3(-1, 0, 0));
        Assert.Equal(1f, agent.StepReward, 5);
        Assert.Equal(1, agent.CompletedEpisodes);

        GameObject.Find("Disk").transform.position = far_half;
        Program.Hit("End-Effector", new Vector3(0, 0, -1));
        Program.Step(agent, 0, 0, "ground", new Vector3(0, 1, 0));
        Assert.Equal(0.2f, agent.StepReward, 5);
    }

    [Fact]
    public void WallsReflectTheDiskAndTheGroundDoesNot()
    {
        RobotAgent agent = Program.BuildScene(true);
        Rigidbody disk = GameObject.Find("Disk").GetComponent<Rigidbody>();
        disk.velocity = new Vector3(0.3f, 0, 0.4f);
        // Mirroring (0.3, 0, 0.4) about the normal (-1, 0, 0) gives (0.3, 0, 0.4) - (-1, 0, 0) *
        // (2 * -0.3) = (-0.3, 0, 0.4).
        Program.Step(agent, 0, 0, "wall", new Vector3(-1, 0, 0));
        Assert.Equal(-0.3f, disk.velocity.x, 5);
        Assert.Equal(0.4f, disk.velocity.z, 5);

        Program.Step(agent, 0, 0, "ground", new Vector3(0, 1, 0));
        Assert.Equal(-0.3f, disk.velocity.x, 5);
        Assert.Equal(0.4f, disk.velocity.z, 5);

        // One rendered frame holding two physics steps, each with a bounce
        GameObject.Find("Disk").SendMessage("Update");
        // Both bounces must count within one frame: z turns from 0.4 to -0.4, then x turns from
        // -0.3 to 0.3.
        Program.Step(agent, 0, 0, "wall", new Vector3(0, 0, -1));
        Program.Step(agent, 0, 0, "wall", new Vector3(1, 0, 0));
        Assert.Equal(0.3f, disk.velocity.x, 5);
        Assert.Equal(-0.4f, disk.velocity.z, 5);
    }
}
