using UnityEngine;

/**
 * CheckColision
 * This class contains the code to manage the collisions of the disk in the air hockey game
 */
public class CheckColision : MonoBehaviour
{
    public bool should_end_episode; // Whether we should end this episode due to a goal.
    public float reward;            // The reward that might have resulted from the collision.
    public Rigidbody disk;          // A reference to the disk.
    private Vector3 lastVelocity;   // The velocity of the disk immediatly before a collision.

    void Start()
    {
        disk = disk.GetComponent<Rigidbody>();
    }

    /**Function FixedUpdate
     * Update the state of the disk at each physics step
     */
    void FixedUpdate()
    {
        // Sampled every physics step so the collision handler can reflect the velocity from before the
        // contact, since the physics step may already have changed it.
        lastVelocity = disk.velocity;
    }
    /**Function OnCollisionEnter
     * Update the state of the disk upon it entering in collision
     * @param collision
     */
    void OnCollisionEnter(Collision colision)
    {
        string col = colision.gameObject.name;

        if (col != "ground")
        {
            float speed = lastVelocity.magnitude;
            Vector3 reflectdir = Vector3.Reflect(lastVelocity.normalized, colision.contacts[0].normal);
            // Mirrors the incoming direction about the first contact normal while keeping the
            // speed, so walls and the arm bounce the disk without losing energy. A zero velocity
            // normalizes to zero and stays zero.
            disk.velocity = reflectdir * Mathf.Max(speed, 0);
        }

        // Events with the disk and the endpoint
        if (col == "End-Effector")
        {
            reward = 0.2f;
            return;
        }

        // Events with the disk and the goals
        if (col == "goal1")
        {
            // Goal 1 is the scoring goal (+1); goal 2 is the agent's own goal (-1). Both end the
            // episode.
            reward = 1f;
            should_end_episode = true;
            return;
        }

        if (col == "goal2")
        {
            reward = -1f;
            should_end_episode = true;
        }
    }
}
