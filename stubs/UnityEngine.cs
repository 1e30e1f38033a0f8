// A plain stand-in for the Unity engine, written from this project's callers: only the members that
// the scripts in src/ and the host in example/ call. There is no physics and no rendering; nothing
// moves unless the host moves it.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /**
     * Vector3
     * A point or a direction in space.
     */
    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public float magnitude
        {
            get { return (float)Math.Sqrt(x * x + y * y + z * z); }
        }

        // The vector of length 1 in the same direction, or the zero vector where the magnitude is
        // at most 1e-5.
        public Vector3 normalized
        {
            get
            {
                float length = magnitude;
                return length > 1e-5f ? new Vector3(x / length, y / length, z / length) : new Vector3(0, 0, 0);
            }
        }

        public static Vector3 operator -(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        }

        public static Vector3 operator *(Vector3 v, float f)
        {
            return new Vector3(v.x * f, v.y * f, v.z * f);
        }

        /**Function Distance
         * Distance between two points
         */
        public static float Distance(Vector3 a, Vector3 b)
        {
            return (a - b).magnitude;
        }

        /**Function Dot
         * Dot product of two vectors
         */
        public static float Dot(Vector3 a, Vector3 b)
        {
            return a.x * b.x + a.y * b.y + a.z * b.z;
        }

        /**Function Reflect
         * Mirrors a direction about the plane of the given normal
         */
        public static Vector3 Reflect(Vector3 inDirection, Vector3 inNormal)
        {
            return inDirection - inNormal * (2f * Dot(inNormal, inDirection));
        }
    }

    /**
     * Quaternion
     * A rotation, kept as the Euler angles that Unity reports for it.
     */
    public struct Quaternion
    {
        internal Vector3 angles;

        /**Function Euler
         * Rotation from Euler angles in degrees, read back as Unity reports them: x in [0, 90] or
         * [270, 360), all three in [0, 360).
         */
        public static Quaternion Euler(float x, float y, float z)
        {
            x = Wrap(x);
            if (x > 180f)
            {
                x -= 360f;
            }
            if (Math.Abs(x) > 90f)
            {
                x = 180f - x;
                y += 180f;
                z += 180f;
            }
            Quaternion rotation = new Quaternion();
            rotation.angles = new Vector3(Wrap(x), Wrap(y), Wrap(z));
            return rotation;
        }

        /**Function Wrap
         * Wraps an angle in degrees into [0, 360)
         */
        private static float Wrap(float angle)
        {
            angle %= 360f;
            return angle < 0 ? angle + 360f : angle;
        }
    }

    /**
     * Transform
     * Position and rotation of an object. There is no parent hierarchy, so local and world
     * coordinates are one and the same.
     */
    public class Transform
    {
        public Vector3 position;
        public Quaternion localRotation;

        public Vector3 localPosition
        {
            get { return position; }
            set { position = value; }
        }

        public Vector3 eulerAngles
        {
            get { return localRotation.angles; }
        }
    }

    /**
     * GameObject
     * A named object of the scene that holds components.
     */
    public class GameObject
    {
        private static readonly List<GameObject> scene = new List<GameObject>();
        private readonly List<Component> components = new List<Component>();
        public string name;
        public readonly Transform transform = new Transform();

        public GameObject(string name)
        {
            this.name = name;
            scene.Add(this);
        }

        /**Function Find
         * The newest object of that name, or null where none
         */
        public static GameObject Find(string name)
        {
            return scene.FindLast(candidate => candidate.name == name);
        }

        /**Function AddComponent
         * Adds a new component of type T to this object
         */
        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        /**Function GetComponent
         * The first component of type T on this object, or null where none
         */
        public T GetComponent<T>() where T : Component
        {
            foreach (Component component in components)
            {
                if (component is T found)
                {
                    return found;
                }
            }
            return null;
        }

        /**Method SendMessage
         * Calls the method of that name, private ones too, on each component that has one
         */
        public void SendMessage(string methodName, object value = null)
        {
            foreach (Component component in components)
            {
                MethodInfo method = component.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (method != null)
                {
                    method.Invoke(component, value == null ? null : new object[] { value });
                }
            }
        }
    }

    /**
     * Component
     * A part of a GameObject.
     */
    public class Component
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        /**Function GetComponent
         * The first component of type T on the same object, or null where none
         */
        public T GetComponent<T>() where T : Component
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class MonoBehaviour : Component
    {
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public Vector3 angularVelocity;
    }

    public struct JointSpring
    {
        public float targetPosition;
    }

    public class HingeJoint : Component
    {
        public JointSpring spring;
    }

    public struct ContactPoint
    {
        public Vector3 normal;
    }

    /**
     * Collision
     * A contact with another object, made by the host from that object and the contact normal.
     */
    public class Collision
    {
        public GameObject gameObject;
        public ContactPoint[] contacts;

        public Collision(GameObject other, Vector3 normal)
        {
            gameObject = other;
            contacts = new ContactPoint[] { new ContactPoint { normal = normal } };
        }
    }

    public static class Mathf
    {
        public const float Rad2Deg = (float)(180.0 / Math.PI);

        /**Function Max
         * The larger of two values
         */
        public static float Max(float a, float b)
        {
            return Math.Max(a, b);
        }

        /**Function Abs
         * Absolute value
         */
        public static float Abs(float value)
        {
            return Math.Abs(value);
        }

        /**Function Clamp
         * The value held within [min, max]
         */
        public static float Clamp(float value, float min, float max)
        {
            return Math.Clamp(value, min, max);
        }

        /**Function Atan2
         * Angle in radians of the point (x, y)
         */
        public static float Atan2(float y, float x)
        {
            return (float)Math.Atan2(y, x);
        }
    }

    public static class Random
    {
        private static readonly System.Random generator = new System.Random();

        /**Function Range
         * A random value in [min, max]
         */
        public static float Range(float min, float max)
        {
            return min + (float)generator.NextDouble() * (max - min);
        }
    }

    public static class Debug
    {
        /**Method Log
         * Writes a message to standard output
         */
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }
}
