using Unity.MLAgents;
using Unity.MLAgents.Actuators;
using Unity.MLAgents.Sensors;
using UnityEngine;


/**
 * RobotAgent class
 * This class contains the methods used to accomplish the training phase of the RL agent.
 */
public class RobotAgent : Agent
{
    RobotManager manager;
   
    /**Method Initialize
     * Initializes this RL agent
     */
    public override void Initialize()
    {
        manager = GetComponent<RobotManager>();
        manager.SetResetParameteres();
    }
    /**Method OnEpisodeBegin
     * Sets default parameters for this RL agent at the beginning of the episode
     */
    public override void OnEpisodeBegin()
    {
        manager.SetResetParameteres();
    }

    /**Method CollectObservations
     * Collects the observation of the RL agent
     * @param sensor
     */
    public override void CollectObservations(VectorSensor sensor)
    {
        manager.GetObservations(sensor);
    }

    /**Method OnActionReceived
     * Applies the action of the RL agent and rewards it.
     * @param actionBuffers
     */
    public override void OnActionReceived(ActionBuffers actionBuffers)
    {
        // The action is applied before the reward is computed, so the reward reads the state left
        // by the previous physics step, not this action's result.
        manager.Act(actionBuffers);

        // SetReward replaces any reward already given this step instead of adding to it.
        SetReward(manager.ComputeReward());

        // Termination is checked after the reward, so the goal reward is delivered on the final
        // step.
        if (manager.CheckTerminationConditions())
        {
            EndEpisode();
        }
    }
}
