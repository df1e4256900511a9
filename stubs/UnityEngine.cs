// Stand-in for the Unity engine, which can't be had here: only the members that the scripts, the
// tests and the example call. Nothing is drawn; MonoBehaviour.RunFrame() plays one frame of Unity's loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using StbImageSharp;

namespace UnityEngine {
    public class Object {
        public string name;

        // Runs OnDestroy once on each component of a GameObject and its children, or on one component.
        public static void Destroy(Object obj) {
            if (obj is GameObject gameObject) {
                foreach (Transform child in gameObject.transform.children) {
                    Destroy(child.gameObject);
                }
                foreach (Component component in gameObject.components) {
                    Destroy(component);
                }
            }
            else if (obj is Component component && !component.destroyed) {
                component.destroyed = true;
                component.Call("OnDestroy");
            }
        }
    }

    public class GameObject : Object {
        internal readonly List<Component> components = new List<Component>();
        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;

        public GameObject(string name) {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        /// <summary>
        /// Only the flag is set: unlike Unity, no OnEnable or OnDisable runs, and children of an
        /// inactive object still get Update.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        // Fills the new component's empty [SerializeField] fields of a component type from this object
        // and its children, as a prefab's saved references would be, then runs Awake.
        public T AddComponent<T>() where T : Component, new() {
            T component = new T();
            component.gameObject = this;
            components.Add(component);
            foreach (FieldInfo field in typeof(T).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) {
                if (field.IsDefined(typeof(SerializeField)) && typeof(Component).IsAssignableFrom(field.FieldType) && field.GetValue(component) == null) {
                    field.SetValue(component, GetComponentInChildren(field.FieldType));
                }
            }
            if (component is MonoBehaviour behaviour) {
                MonoBehaviour.behaviours.Add(behaviour);
            }
            component.Call("Awake");
            return component;
        }

        public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();

        /// <summary>
        /// Unlike Unity's default, inactive objects are searched too.
        /// </summary>
        internal Component GetComponentInChildren(Type type) => components.FirstOrDefault(type.IsInstanceOfType)
            ?? transform.children.Select(child => child.gameObject.GetComponentInChildren(type)).FirstOrDefault(found => found != null);
    }

    public class Component : Object {
        internal bool destroyed;
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();

        public T GetComponentInChildren<T>() where T : Component => (T)gameObject.GetComponentInChildren(typeof(T));

        internal void Call(string method) => GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic)?.Invoke(this, null);
    }

    public class Transform : Component {
        internal readonly List<Transform> children = new List<Transform>();

        /// <summary>
        /// Unlike Unity, the old parent keeps this transform among its children.
        /// </summary>
        public void SetParent(Transform parent) => parent.children.Add(this);

        public Transform Find(string name) => children.FirstOrDefault(child => child.gameObject.name == name);
    }

    public class MonoBehaviour : Component {
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly List<IEnumerator> _routines = new List<IEnumerator>();

        // Runs to the first yield at once; each yield resumes on the next frame.
        public void StartCoroutine(IEnumerator routine) {
            // Unlike Unity, the routine is not tied to this behaviour, so it keeps running after
            // its object is destroyed or made inactive.
            if (routine.MoveNext()) {
                _routines.Add(routine);
            }
        }

        // One frame of Unity's loop: resumes the coroutines, then calls Update on live, active behaviours.
        public static void RunFrame() {
            foreach (IEnumerator routine in _routines.ToArray()) {
                if (!routine.MoveNext()) {
                    _routines.Remove(routine);
                }
            }
            foreach (MonoBehaviour behaviour in behaviours.ToArray()) {
                if (!behaviour.destroyed && behaviour.gameObject.activeSelf) {
                    behaviour.Call("Update");
                }
            }
        }
    }

    public class AudioSource : Component {
        public float volume = 1f;
        public Audio.AudioMixerGroup outputAudioMixerGroup;
    }

    public class Texture : Object {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    // Rows run bottom-up as in Unity: GetPixel(x, 0) is the picture's bottom row.
    public class Texture2D : Texture {
        private Color[] _pixels;

        public Texture2D(int width, int height) {
            Resize(width, height);
        }

        private void Resize(int width, int height) {
            this.width = width;
            this.height = height;
            _pixels = new Color[width * height];
        }

        public Color GetPixel(int x, int y) => _pixels[y * width + x];

        public void SetPixel(int x, int y, Color color) => _pixels[y * width + x] = color;

        /// <summary>
        /// Unity uploads pixel changes to the GPU here; this stub keeps pixels only in memory.
        /// </summary>
        public void Apply() {
        }

        // Decodes PNG or JPEG bytes.
        public bool LoadImage(byte[] bytes) {
            ImageResult image = ImageResult.FromMemory(bytes, ColorComponents.RedGreenBlueAlpha);
            Resize(image.Width, image.Height);
            byte[] data = image.Data;
            for (int i = 0; i < _pixels.Length; i++) {
                int s = ((height - 1 - i / width) * width + i % width) * 4;
                _pixels[i] = new Color(data[s] / 255f, data[s + 1] / 255f, data[s + 2] / 255f, data[s + 3] / 255f);
            }
            return true;
        }
    }

    public struct Color {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a) => (this.r, this.g, this.b, this.a) = (r, g, b, a);
    }

    public struct Vector2Int {
        public int x, y;

        public Vector2Int(int x, int y) => (this.x, this.y) = (x, y);
    }

    public static class Resources {
        // Reads <output folder>/Resources/<path>.png.
        public static T Load<T>(string path) where T : Object {
            Texture2D texture = new Texture2D(0, 0);
            // A missing file throws here, where Unity's Resources.Load gives null.
            texture.LoadImage(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "Resources", path + ".png")));
            return texture as T;
        }
    }

    public static class Application {
        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
    }

    public static class Debug {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public class SerializeField : Attribute {
    }
}

namespace UnityEngine.Audio {
    public class AudioMixerGroup : Object {
    }
}

namespace UnityEngine.Events {
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    // Runs over a copy of its listeners, so one may remove itself while the event runs.
    public class UnityEventBase<TAction> where TAction : Delegate {
        protected readonly List<TAction> listeners = new List<TAction>();

        public void AddListener(TAction call) => listeners.Add(call);

        public void RemoveListener(TAction call) => listeners.Remove(call);
    }

    public class UnityEvent<T0> : UnityEventBase<UnityAction<T0>> {
        public void Invoke(T0 arg0) {
            foreach (UnityAction<T0> call in listeners.ToArray()) {
                call(arg0);
            }
        }
    }

    public class UnityEvent<T0, T1, T2> : UnityEventBase<UnityAction<T0, T1, T2>> {
        public void Invoke(T0 arg0, T1 arg1, T2 arg2) {
            foreach (UnityAction<T0, T1, T2> call in listeners.ToArray()) {
                call(arg0, arg1, arg2);
            }
        }
    }
}
