// The start: plays the host's part, the Unity scene and the ML-Agents trainer, on the stand-ins in
// stubs/. Each line of standard input is one step: "left right [name nx nz]".
using System;
using System.Globalization;
using Unity.MLAgents.Actuators;
using Unity.MLAgents.Sensors;
using UnityEngine;

/**
 * Program
 * Builds the air hockey scene, begins the first episode and makes one step for each line of input.
 */
public static class Program
{
    /**Function BuildScene
     * Builds the scene, calls the scripts in the host's order and returns the agent
     * @param train Whether training is on, as ticked in the inspector
     */
    public static RobotAgent BuildScene(bool train)
    {
        new GameObject("ground");
        new GameObject("Goal1").transform.position = new Vector3(0, 0, 0.5f);
        new GameObject("Goal2").transform.position = new Vector3(0, 0, -0.5f);

        GameObject disk = new GameObject("Disk");
        disk.transform.position = new Vector3(0, 0.01f, 0);
        disk.AddComponent<CheckColision>().disk = disk.AddComponent<Rigidbody>();
        GameObject end_effector = new GameObject("End-Effector");
        end_effector.AddComponent<Rigidbody>();
        foreach (string link in new string[] { "S_l", "S_r", "l3", "l4" })
        {
            new GameObject(link);
        }
        GameObject[] servos = { new GameObject("servo_left"), new GameObject("servo_right") };
        foreach (GameObject servo in servos)
        {
            servo.AddComponent<Rigidbody>();
            servo.AddComponent<HingeJoint>();
        }

        GameObject robot = new GameObject("Robot");
        RobotManager manager = robot.AddComponent<RobotManager>();
        manager.End_effector = end_effector;
        manager.disk = disk;
        manager.Goal_1 = GameObject.Find("Goal1");
        manager.Goal_2 = GameObject.Find("Goal2");
        manager.Servo_motor_L = servos[0];
        manager.Servo_motor_R = servos[1];
        manager.train = train;
        RobotAgent agent = robot.AddComponent<RobotAgent>();

        agent.Initialize();
        disk.SendMessage("Start");
        robot.SendMessage("Start");
        agent.OnEpisodeBegin();
        return agent;
    }

    /**Method Hit
     * Brings the disk into contact with the object of that name, a new object where the scene lacks it
     * @param normal Contact normal
     */
    public static void Hit(string name, Vector3 normal)
    {
        GameObject.Find("Disk").SendMessage("OnCollisionEnter", new Collision(GameObject.Find(name) ?? new GameObject(name), normal));
    }

    /**Function Step
     * Makes one physics step: the disk's sample, the hit if any, the observations and the actions
     * @param hit Name of the object that the disk hits this step, or null
     * @param normal Contact normal of the hit
     * @return The observations collected this step
     */
    public static VectorSensor Step(RobotAgent agent, float left, float right, string hit, Vector3 normal)
    {
        GameObject.Find("Disk").SendMessage("FixedUpdate");
        if (hit != null)
        {
            Hit(hit, normal);
        }
        VectorSensor sensor = new VectorSensor();
        agent.CollectObservations(sensor);
        agent.OnActionReceived(new ActionBuffers(new float[] { left, right }));
        return sensor;
    }

    /**Method Main
     * Reads one step a line and prints the observations, the step's reward and the episodes completed
     * @param args "--no-train" first turns training off
     */
    public static void Main(string[] args)
    {
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        RobotAgent agent = BuildScene(args.Length == 0 || args[0] != "--no-train");
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                continue;
            }
            string hit = words.Length > 2 ? words[2] : null;
            Vector3 normal = hit == null ? new Vector3(0, 0, 0) : new Vector3(float.Parse(words[3]), 0, float.Parse(words[4]));
            VectorSensor sensor = Step(agent, float.Parse(words[0]), float.Parse(words[1]), hit, normal);
            Console.WriteLine(string.Join(" ", sensor.observations) + " " + agent.StepReward + " " + agent.CompletedEpisodes);
        }
    }
}
