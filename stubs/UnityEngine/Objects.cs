// Stand-in for the Unity engine's scene objects: Object, GameObject, the component types, Transform
// (with a parent, no scale), Camera, Input, Mesh and MeshFilter. Only what the scripts and the host use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        // A destroyed object compares equal to null, as in Unity.
        static bool Gone(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static bool operator ==(Object a, Object b) => Gone(a) || Gone(b) ? Gone(a) && Gone(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !Gone(o);
        public override bool Equals(object o) => base.Equals(o);
        public override int GetHashCode() => base.GetHashCode();

        // An active copy of a prefab, whose fields that pointed into the prefab point into the copy.
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            // Only a GameObject can be copied here, and without its child objects. Unity also
            // accepts a component, returning the clone's matching one, and copies the whole
            // hierarchy.
            GameObject prefab = original as GameObject;
            // The copy is active even when the prefab is not. Unity's clone keeps the original's
            // active state.
            GameObject copy = new GameObject(prefab.name + "(Clone)") { tag = prefab.tag, layer = prefab.layer };
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            var map = new Dictionary<object, object> { [prefab] = copy, [prefab.transform] = copy.transform };
            foreach (Component c in prefab.components.Where(c => c is not Transform))
            {
                Component k = (Component)c.MemberwiseClone();
                k.gameObject = copy;
                copy.components.Add(k);
                map[c] = k;
            }
            foreach (Component k in copy.components)
            {
                foreach (FieldInfo f in k.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (f.GetValue(k) is Object v && map.TryGetValue(v, out object mapped))
                    {
                        f.SetValue(k, mapped);
                    }
                }
            }
            return copy as T;
        }

        public static void Destroy(Object obj, float t = 0) => Engine.doomed.Add((obj, Time.time + t));

        public static T FindObjectOfType<T>() where T : Object => Engine.Active<T>().FirstOrDefault();
    }

    public class GameObject : Object
    {
        public string tag = "Untagged";
        public int layer;
        public Transform transform;
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Engine.Objects.Add(this);
        }

        public bool activeSelf { get; private set; } = true;
        internal bool activeInHierarchy => activeSelf && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component, new()
        {
            // No Awake or OnEnable runs here when a component is added, unlike Unity.
            T c = new T { gameObject = this };
            components.Add(c);
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component
    {
        internal bool started;
    }

    public class MonoBehaviour : Behaviour
    {
        public static void print(object message) => Console.WriteLine(message);

        public void Invoke(string methodName, float time) => StartCoroutine(Later(methodName, time));

        IEnumerator Later(string methodName, float time)
        {
            yield return new WaitForSeconds(time);
            Engine.Call(this, methodName);
        }

        public void StartCoroutine(IEnumerator routine)
        {
            var r = new Engine.Routine { owner = this, steps = routine };
            if (Engine.Advance(r))
            {
                Engine.routines.Add(r);
            }
        }

        public void StartCoroutine(string methodName, object value) =>
            StartCoroutine((IEnumerator)Engine.Call(this, methodName, value));
    }

    public class WaitForSeconds
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class Transform : Component
    {
        Transform parentTransform;
        internal Vector3 localPosition;
        Quaternion localRotation = Quaternion.identity;

        public Transform parent
        {
            get => parentTransform;
            set { Vector3 p = position; Quaternion r = rotation; parentTransform = value; position = p; rotation = r; }
        }

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + parent.rotation * localPosition;
            set => localPosition = parent == null ? value : parent.rotation.inverse * (value - parent.position);
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : parent.rotation.inverse * value;
        }

        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 eulerAngles
        {
            get
            {
                Vector3 f = forward, right = rotation * new Vector3(1, 0, 0), up = rotation * Vector3.up;
                float Deg(float radians) => (radians / Mathf.Deg2Rad % 360 + 360) % 360;
                return new Vector3(Deg(MathF.Asin(Math.Clamp(-f.y, -1, 1))), Deg(MathF.Atan2(f.x, f.z)), Deg(MathF.Atan2(right.y, up.y)));
            }
        }

        public void Rotate(float x, float y, float z) => rotation = rotation * Quaternion.Euler(x, y, z);

        public void LookAt(Vector3 point)
        {
            Vector3 d = (point - position).normalized;
            if (d != Vector3.zero)
            {
                rotation = Quaternion.Euler(-MathF.Asin(d.y) / Mathf.Deg2Rad, MathF.Atan2(d.x, d.z) / Mathf.Deg2Rad, 0);
            }
        }

        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;
        public Vector3 InverseTransformPoint(Vector3 point) => rotation.inverse * (point - position);
    }

    public class Camera : Behaviour
    {
        public static Camera main => Engine.Active<Camera>().FirstOrDefault(c => c.gameObject.tag == "MainCamera");

        // An 800 x 600 screen, (0, 0) at the bottom left, with a 60 degree vertical field of view.
        public Ray ScreenPointToRay(Vector3 pos)
        {
            float perPixel = MathF.Tan(30 * Mathf.Deg2Rad) / 300;
            return new Ray(transform.position, transform.rotation * new Vector3((pos.x - 400) * perPixel, (pos.y - 300) * perPixel, 1));
        }
    }

    // Keyboard and mouse as the host sets them; presses last one frame.
    public static class Input
    {
        public static float Horizontal, Vertical;
        public static Vector3 mousePosition;
        public static bool LeftButtonDown;
        public static KeyCode? KeyDown;

        /// <summary>
        /// Unknown axis names give 0 here, while Unity throws an ArgumentException.
        /// </summary>
        public static float GetAxisRaw(string axisName) => axisName == "Horizontal" ? Horizontal : axisName == "Vertical" ? Vertical : 0;
        public static bool GetMouseButtonDown(int button) => button == 0 && LeftButtonDown;
        public static bool GetKeyDown(KeyCode key) => KeyDown == key;
    }

    public class Mesh : Object
    {
        /// <summary>
        /// Scripts get this array itself here, while Unity's vertices getter returns a copy.
        /// </summary>
        public Vector3[] vertices = new Vector3[0];
        public int[] triangles = new int[0];

        public void Clear()
        {
            vertices = new Vector3[0];
            triangles = new int[0];
        }

        // No renderer reads normals.
        public void RecalculateNormals() { }
    }

    public class MeshFilter : Component
    {
        /// <summary>
        /// Null until assigned here. Unity's mesh getter creates and assigns a new mesh when there
        /// is none.
        /// </summary>
        public Mesh mesh;
    }
}
