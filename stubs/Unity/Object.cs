// Stand-in for the Unity engine's object model: UnityEngine.Object (with its "destroyed equals
// null" comparison), GameObject, Component, Transform, Behaviour, MonoBehaviour and
// ScriptableObject. Host runs their lifecycle messages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum FindObjectsSortMode
    {
        None
    }

    public class Object
    {
        private string _name = "";
        internal bool destroyed;

        public Object()
        {
            Host.objects.Add(this);
        }

        public virtual string name
        {
            get => _name;
            set => _name = value;
        }

        public static void Destroy(Object obj)
        {
            Host.Destroy(obj);
        }

        /// <summary>
        /// Moves the object's root into the scene that no unload touches.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject gameObject = target as GameObject ?? (target as Component)?.gameObject;
            if (gameObject != null)
            {
                gameObject.scene = SceneManager.dontDestroyOnLoad;
            }
        }

        /// <summary>
        /// Objects of type T; components only while their GameObject is active.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object
        {
            return Host.objects.OfType<T>().Where(o => !(o is Component c) || c.gameObject.activeInHierarchy).ToArray();
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aIsNull = a is null || a.destroyed;
            bool bIsNull = b is null || b.destroyed;
            return aIsNull || bIsNull ? aIsNull && bIsNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return other is Object o ? this == o : other == null && destroyed;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return $"{name} ({GetType().Name})";
        }
    }

    public class ScriptableObject : Object
    {
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        /// <summary>
        /// activeInHierarchy as the components were last told of it.
        /// </summary>
        internal bool appliedActive;

        /// <summary>
        /// With typeof(RectTransform) among the components, the transform is a RectTransform.
        /// </summary>
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            activeSelf = true;
            scene = SceneManager.GetActiveScene();
            bool rect = components.Contains(typeof(RectTransform));
            transform = (Transform)Host.Add(this, rect ? typeof(RectTransform) : typeof(Transform), null);
            appliedActive = true;
            foreach (Type type in components.Where(t => t != typeof(RectTransform)))
            {
                AddComponent(type);
            }
        }

        public Transform transform { get; }
        public Scene scene { get; internal set; }
        public bool activeSelf { get; private set; }
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            activeSelf = value;
            Host.Refresh(this);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            return Host.Add(this, componentType, null);
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent { get; private set; }
        public Vector3 position { get; set; }
        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;

        /// <summary>
        /// A child follows its parent's active state, so moving it under an inactive parent disables
        /// it.
        /// </summary>
        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
            Host.Refresh(gameObject);
        }
    }

    public class RectTransform : Transform
    {
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;
        internal bool awoken;
        /// <summary>
        /// OnEnable has run and OnDisable has not run since.
        /// </summary>
        internal bool enabledApplied;

        public bool enabled
        {
            get => _enabled;
            set
            {
                _enabled = value;
                if (value && gameObject.appliedActive)
                {
                    Host.Activate(this);
                }
                else if (!value)
                {
                    Host.Deactivate(this, false);
                }
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Host.StartCoroutine(this, routine);
        }

        /// <summary>
        /// Runs the method, found by name as a message is, after time seconds of game time.
        /// </summary>
        public void Invoke(string methodName, float time)
        {
            StartCoroutine(Invoked(methodName, time));
        }

        private IEnumerator Invoked(string methodName, float time)
        {
            yield return new WaitForSeconds(time);
            Host.Send(this, methodName);
        }
    }
}
