using UnityEngine;
using System;
using Unity.MLAgents.Actuators;
using Unity.MLAgents.Sensors;

/**
 * RobotManager
 * This class contains the main methods used to control the dynamics of the air hokcey game.
 */
public class RobotManager : MonoBehaviour
{
    public GameObject End_effector;     // End effector of the serial robot
    public GameObject disk;             // Disk of the game
    public GameObject Goal_1;           // Goal 1
    public GameObject Goal_2;           // Goal 2

    public GameObject Servo_motor_L;
    public GameObject Servo_motor_R;
    public bool train;                                      // True if training is on

    private bool should_end_episode;
    private float angle_left;
    private float angle_right;
    private float max;
    private float beta_disk_eff;

    private Vector3 init_pos_eff;

    /**Method Start
     * Sets the initial game parameters
     */
    void Start()
    {
        SetResetParameteres();
    }

    /**Function ComputeReward
     * Computes the reward at the current timestep for the robot
     */
    public float ComputeReward()
    {
        float reward_final = 0;     // Final reward per tiemstemp
        float r_aux_1 = 0;
        float r_aux_2 = 0;          // Penalty regarding the direction from the end effector to the disk
        float r_aux_3 = 0;          // Reward regarding the end effector moving towards the disk
        float r_aux_4 = 0;          // Normalized angle difference between the end effector and the disk
        float r_aux_5 = 0;          // Penalty regarding the displacement of the end effector from its initial position

        // COMPUTING THRESHOLDS FOR REWARD FUNCTION---------------------------------------------------------------
        Vector3 endeffector_pos;
        Vector3 disk_pos;
        Vector3 target_pos;
        Vector3 endeffector_vel;
        Vector3 endeffector_vel_norm;
        Vector3 endeffector_curr_norm;
        Vector3 v_disk_to_endef;

        float displacement_eff;

        float cos_theta;

        // Positions are taken relative to the ground object so they match the frame used by
        // init_pos_eff and by the observations.
        endeffector_pos = GameObject.Find("End-Effector").transform.position - GameObject.Find("ground").transform.position;
        disk_pos = GameObject.Find("Disk").transform.position - GameObject.Find("ground").transform.position;
        target_pos = GameObject.Find("Goal1").transform.position - GameObject.Find("ground").transform.position;

        displacement_eff = Vector3.Distance(endeffector_pos, init_pos_eff);

        endeffector_vel = End_effector.GetComponent<Rigidbody>().velocity;
        endeffector_vel_norm = endeffector_vel.normalized;
        v_disk_to_endef = disk_pos - endeffector_pos;
        endeffector_curr_norm = v_disk_to_endef.normalized;

        // The cosine lies in [-1, 1]. It is positive when the end effector moves toward the disk
        // and zero when the end effector is at rest, because normalized of a zero vector is zero.
        cos_theta = Vector3.Dot(endeffector_vel_norm, endeffector_curr_norm);
        float ref_to_target_disk = 180 - this.direction(disk_pos.x, disk_pos.z, target_pos.x, target_pos.z);
        float eff_to_disk = this.direction(endeffector_pos.x, endeffector_pos.z, disk_pos.x, disk_pos.z);

        // The arguments are passed as (z, x), so this angle is measured from the other axis.
        // Dividing by 180 scales it to [-1, 1], and it is cached for GetObservations.
        beta_disk_eff = this.direction(endeffector_pos.z, endeffector_pos.x, disk_pos.z, disk_pos.x) / 180f;

        // When the end effector is beyond the disk in z, the error is measured against the
        // disk-to-goal line. Otherwise only the absolute heading to the disk counts.
        if (endeffector_pos.z > disk_pos.z)
        {
            // Can reach 2, because ref_to_target_disk spans 90 to 270 and eff_to_disk spans -180
            // to 180.
            r_aux_4 = Mathf.Abs(ref_to_target_disk - eff_to_disk) / 180f;
        }
        else
        {
            r_aux_4 = Mathf.Abs(this.direction(endeffector_pos.z, endeffector_pos.x, disk_pos.z, disk_pos.x)) / 180f;
        }
       
        // ------------------------------------------------------------------------------------------------------
        if (train)
        {
            // REWARD COMPUTATION-------------------------------------------------------------------------------
            Vector3 pos_disk = GameObject.Find("Disk").transform.localPosition;
            // The approach bonus applies only while the disk is deep in the agent's half (local z
            // below -0.17).
            if (pos_disk.z < -0.17f)
            {
                r_aux_3 = 0.1f * cos_theta;
                r_aux_1 = 0f;
            }
            if (GameObject.Find("Disk").transform.localPosition.z > 0)
            {
                // With the disk in the far half, drift from the rest pose is penalized: 0.18 units
                // of drift costs -0.1.
                r_aux_5 = -0.1f*(displacement_eff / 0.18f);
            }
            else
            {
                r_aux_2 = -0.3f * r_aux_4;
            }

            // Getting the collision event happening at the current timestep
            float r_collision = disk.GetComponent<CheckColision>().reward;

            // The collision reward is used once and then cleared, so a hit is paid a single time
            // even if the disk rests on the contact.
            reward_final = r_collision + r_aux_2 + r_aux_1 + r_aux_3 + r_aux_5;

            Debug.Log(reward_final);
            disk.GetComponent<CheckColision>().reward = 0f;
        }
        else
        {
            // The local should_end_episode is never set true in this class, so outside training
            // this method returns 0.
            if (should_end_episode == true)
            {
                should_end_episode = false;
                return 1f;
            }
        }

        return reward_final;
    }

    /**Method SetResetParameteres
     * Sets the initial parameters of the interaction: Angle of both motors and velocity a position of the disk
     */
    public void SetResetParameteres()
    {
        float disk_x, disk_z;
    
        ////////  Setting the initial position of the disk /////////
        disk_x = UnityEngine.Random.Range(-0.27f, 0.27f);
        // Keeps the disk's height and randomizes only its position on the table plane.
        float disk_y = GameObject.Find("Disk").transform.localPosition.y;
        disk_z = UnityEngine.Random.Range(-0.2f, 0.3f);
        GameObject.Find("Disk").transform.localPosition = new Vector3(disk_x, disk_y, disk_z);

        ////////  Setting the Velocity of the disk  /////////
        float velocity_z=UnityEngine.Random.Range(0.8f, 1.5f);
        // Aims the disk along the line through Goal2's local position. For example, disk at (0.1,
        // z=0.1), Goal2 at (0, z=-0.5), and velocity_z of 1 give x_z_ratio 0.6 and velocity_x of
        // about 0.167. If disk_z equals Goal2's z, the ratio is zero and the division fails.
        float x_z_ratio = (disk_z- GameObject.Find("Goal2").transform.localPosition.z) / velocity_z;
        float velocity_x = (disk_x- GameObject.Find("Goal2").transform.localPosition.x) / x_z_ratio;
        disk.GetComponent<Rigidbody>().velocity = new Vector3(velocity_x, 0, velocity_z);

        // The robot pose must be set before init_pos_eff is captured, or the drift penalty would
        // be measured from the previous episode's pose.
        SetInitPoseRobot();

        this.init_pos_eff = GameObject.Find("End-Effector").transform.position - GameObject.Find("ground").transform.position;
    }

    /**Function map
     * Map from one interval to another
     * @param value The value that will be mapped
     * @param min1 Minimum value of the initial interval
     * @param max1 Maximum value of the initial interval
     * @param min2 Minimum value of the final interval
     * @param max2 Maximum value of the final interval
     */

    public static float map(float value, float min1, float max1, float min2, float max2)
    {
        // Linear and unclamped: values outside [min1, max1] map outside [min2, max2], and min1 ==
        // max1 divides by zero.
        return ((value - min1) / (max1 - min1)) * (max2 - min2) + min2;
    }

    /**Method SetInitPoseRobot
     * Sets the initial position and rotation of the parameters of the robot
     */
    public void SetInitPoseRobot()
    {
        ////////  Setting the initial pose of the bars in the structure /////////
        float x_pos=0.103714f;
        float y_pos=-0.0587575f;
        float z_pos=-0.432083f;
        // Every link is placed back at its fixed rest pose. Otherwise an arm left in a bent or
        // broken configuration would carry over into the next episode.
        GameObject.Find("S_l").transform.localPosition = new Vector3(x_pos,y_pos, z_pos);
        GameObject.Find("S_l").transform.localRotation = Quaternion.Euler(0f, 90f, 180f);
        
        x_pos=-0.0457863f;
        y_pos=-0.0587575f;
        z_pos=-0.432083f;
        GameObject.Find("S_r").transform.localPosition = new Vector3(x_pos,y_pos, z_pos);
        GameObject.Find("S_r").transform.localRotation = Quaternion.Euler(0f, 90f, 180f);

        ////////  Setting the initial pose of the servo motors bars /////////
        x_pos=0.127045f;
        y_pos=-0.109958f;
        z_pos=-0.361165f;
        GameObject.Find("servo_left").transform.localPosition = new Vector3(x_pos,y_pos, z_pos);
        GameObject.Find("servo_left").transform.localRotation = Quaternion.Euler(0f, -68.965f, -180f);
     
        x_pos=-0.0605273f;
        y_pos=-0.109958f;
        z_pos=-0.358527f;
        GameObject.Find("servo_right").transform.localPosition = new Vector3(x_pos,y_pos, z_pos);
        GameObject.Find("servo_right").transform.localRotation = Quaternion.Euler(-180f, 76.892f, 0f);

        ////////  Setting the initial pose of the robot arms left /////////
        x_pos=0.0947192f;
        y_pos=-0.0999575f;
        z_pos=-0.266921f;
        GameObject.Find("l3").transform.localPosition = new Vector3(x_pos,y_pos, z_pos);
        GameObject.Find("l3").transform.localRotation = Quaternion.Euler(0f, 31.101f, 180f);
     
        x_pos=-0.0181031f;
        y_pos=-0.0899575f;
        z_pos=-0.264283f;
        GameObject.Find("l4").transform.localPosition = new Vector3(x_pos,y_pos, z_pos);
        GameObject.Find("l4").transform.localRotation = Quaternion.Euler(0f, -28.422f, 0f);

        x_pos=0.0390623f;
        y_pos=-0.0699575f;
        z_pos=-0.233345f;
        GameObject.Find("End-Effector").transform.localPosition = new Vector3(x_pos,y_pos, z_pos);
        GameObject.Find("End-Effector").transform.localRotation = Quaternion.Euler(0f, 36.352f, 0f);

        ////////  Reseting the robot in case it went out of range /////////
        float targetPositionL_deg = map(0, -1, 1, -62,  88);

        float targetPositionR_deg = map(0, -1, 1, -80,  70);
        
        HingeJoint hinge = Servo_motor_L.GetComponent<HingeJoint>();
        // JointSpring is a struct, so it is copied, edited, and assigned back. Changing the copy
        // alone would have no effect.
        JointSpring spring = hinge.spring;
        spring.targetPosition = targetPositionL_deg;
        hinge.spring = spring;

        hinge = Servo_motor_R.GetComponent<HingeJoint>();
        JointSpring spring_r = hinge.spring;
        spring_r.targetPosition = targetPositionR_deg;
        hinge.spring = spring_r;
    }

    /**Function CheckTerminationConditions
     * Checks whether an episode should be terminated. Conditions to terminate an episode can be:
     *      -If the disk has almost stopped.
     *      -If the disk hits one of the goals.
     */
    public bool CheckTerminationConditions()
    {
        bool done = false;
        // The episode ends once the disk speed falls below 0.005, including when a reflection
        // leaves it with zero velocity.
        if (disk.GetComponent<Rigidbody>().velocity.magnitude < 0.005)
        {
            done = true;
        }
        if (disk.GetComponent<CheckColision>().should_end_episode == true)
        {
            // The flag is consumed here so the next episode does not end at once.
            disk.GetComponent<CheckColision>().should_end_episode = false;
            done = true;
        }

        return done;
    }

    /**Function Act
     * Makes the desired action by adjusting the angle of the robot's two motors.
     * @param actionBuffers Actions to be performed by the agent.
     */
    public void Act(ActionBuffers actionBuffers)
    {
        // Actions are clamped to [-1, 1] before mapping, which limits the left hinge target to
        // [-62, 88] and the right to [-80, 70].
        angle_left = Mathf.Clamp(actionBuffers.ContinuousActions[0], -1f, 1f);
        angle_right = Mathf.Clamp(actionBuffers.ContinuousActions[1], -1f, 1f);
        float targetPositionL_deg = map(angle_left, -1, 1, -62,  88);

        float targetPositionR_deg = map(angle_right, -1, 1, -80,  70);
 
        HingeJoint hinge = Servo_motor_L.GetComponent<HingeJoint>();
        JointSpring spring = hinge.spring;
        spring.targetPosition = targetPositionL_deg;
        hinge.spring = spring;

        hinge = Servo_motor_R.GetComponent<HingeJoint>();
        JointSpring spring_r = hinge.spring;
        spring_r.targetPosition = targetPositionR_deg;
        hinge.spring = spring_r;
    }

    /**Method GetObservations
     * Adds the state of the robot's motors, the disk and the end effector to the observations.
     * @param sensor Sensor that receives the observations.
     */
    public void GetObservations(VectorSensor sensor)
    {
        Vector3 endeffector_pos;
        Vector3 disk_pos;
        endeffector_pos = GameObject.Find("End-Effector").transform.position - GameObject.Find("ground").transform.position;
        disk_pos = GameObject.Find("Disk").transform.position - GameObject.Find("ground").transform.position;
        
        var theta_ref_l = Servo_motor_L.transform.eulerAngles.y;
        // The Euler y angle is in [0, 360). These ranges are not clamped, so readings outside them
        // yield observations beyond ±1.
        float theta_ref_l_norm = map(theta_ref_l, 189f, 320f, -1.0f, 1.0f);
        
        var theta_ref_r = Servo_motor_R.transform.eulerAngles.y;
        float theta_ref_r_norm = map(theta_ref_r, 213f,343f, -1.0f, 1.0f);

        float ang_vel_l = Servo_motor_L.GetComponent<Rigidbody>().angularVelocity.y;
        float ang_vel_r = Servo_motor_R.GetComponent<Rigidbody>().angularVelocity.y;


        // The order and count (13 values) make up the observation layout and must match the size
        // the agent's behavior parameters expect.
        sensor.AddObservation(theta_ref_l_norm);
        sensor.AddObservation(theta_ref_r_norm);
        sensor.AddObservation(ang_vel_l);
        sensor.AddObservation(ang_vel_r);
        sensor.AddObservation(disk_pos.x);
        sensor.AddObservation(disk_pos.z);
        sensor.AddObservation(disk.GetComponent<Rigidbody>().velocity.x);
        sensor.AddObservation(disk.GetComponent<Rigidbody>().velocity.z);
        sensor.AddObservation(endeffector_pos.x);
        sensor.AddObservation(endeffector_pos.z);
        sensor.AddObservation(End_effector.GetComponent<Rigidbody>().velocity.x);
        sensor.AddObservation(End_effector.GetComponent<Rigidbody>().velocity.z);

        // Holds the value from the last ComputeReward call, not the current state, and is not
        // updated at reset.
        sensor.AddObservation(beta_disk_eff);
    }

    /**Function direction
     * Computes the angle of the vector between the positions of the agent and the target with respect to the horizontal axis
     * @param disk_x X-coordinate of the disk
     * @param disk_z Z-coordinate of the disk
     * @param ref_x X-coordinate of the target
     * @param ref_z Z-coordinate of the target
     * @return final angle of the vector with respect to the horizontal axis.
     */
    private float direction(float disk_x, float disk_z, float ref_x, float ref_z)
    {
        // In degrees, in (-180, 180], for the vector from the reference point to the first point.
        return Mathf.Atan2(disk_z - ref_z, disk_x - ref_x) * Mathf.Rad2Deg;
    }
}
