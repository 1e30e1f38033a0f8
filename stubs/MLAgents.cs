// A plain stand-in for the ML-Agents package, written from this project's callers: only the members
// that the scripts in src/ and the host in example/ call. There is no trainer and no model; the host
// makes each step by calling the agent.
using System.Collections.Generic;
using Unity.MLAgents.Actuators;
using Unity.MLAgents.Sensors;
using UnityEngine;

namespace Unity.MLAgents
{
    /**
     * Agent
     * The agent that the host calls: it observes, acts and is rewarded each step.
     */
    public class Agent : MonoBehaviour
    {
        public float StepReward { get; private set; }          // The reward of this step, for the host
        public int CompletedEpisodes { get; private set; }     // The episodes ended so far, for the host

        public virtual void Initialize()
        {
        }

        public virtual void OnEpisodeBegin()
        {
        }

        public virtual void CollectObservations(VectorSensor sensor)
        {
        }

        public virtual void OnActionReceived(ActionBuffers actionBuffers)
        {
        }

        /**Method SetReward
         * Replaces this step's reward
         */
        public void SetReward(float reward)
        {
            StepReward = reward;
        }

        /**Method EndEpisode
         * Counts the episode as completed and begins the next one at once
         */
        public void EndEpisode()
        {
            CompletedEpisodes++;
            OnEpisodeBegin();
        }
    }
}

namespace Unity.MLAgents.Actuators
{
    public struct ActionBuffers
    {
        public float[] ContinuousActions { get; }

        public ActionBuffers(float[] continuousActions)
        {
            ContinuousActions = continuousActions;
        }
    }
}

namespace Unity.MLAgents.Sensors
{
    public class VectorSensor
    {
        public readonly List<float> observations = new List<float>();   // What was added, for the host

        /**Method AddObservation
         * Appends one value to the observations
         */
        public void AddObservation(float observation)
        {
            observations.Add(observation);
        }
    }
}
