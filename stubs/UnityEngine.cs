// Stand-in for UnityEngine: game objects holding components, behaviours that can be disabled, messages run by
// name (the host's frame), Destroy running OnDestroy, and the plain Color, Vector3 and Transform values.
using System.Reflection;
using Il2CppInterop.Runtime.Injection;

namespace UnityEngine
{
    public class Object
    {
        /// <summary>
        /// Removes the component and runs OnDestroy at once, unlike Unity, which destroys at the
        /// end of the frame. Any object that is not a component is left untouched here, while Unity
        /// destroys it.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is Component component)
            {
                component.gameObject.m_components.Remove(component);
                component.Run("OnDestroy");
            }
        }

        internal void Run(string methodName) =>
            GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; } = null!;

        public T? GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour { }

    public class GameObject : Object
    {
        internal readonly List<Component> m_components = new();

        public T AddComponent<T>() where T : Component, new()
        {
            if (typeof(T).Assembly != typeof(GameObject).Assembly && !ClassInjector.IsTypeRegisteredInIl2Cpp(typeof(T)))
            {
                throw new InvalidOperationException($"{typeof(T).FullName} is not registered in IL2CPP");
            }
            var component = new T { gameObject = this };
            m_components.Add(component);
            return component;
        }

        public T? GetComponent<T>() where T : Component => m_components.OfType<T>().FirstOrDefault();

        /// <summary>Runs the named method on every component, disabled behaviours left out.</summary>
        public void SendMessage(string methodName)
        {
            foreach (var component in m_components.ToArray())
            {
                if (component is not Behaviour { enabled: false }) component.Run(methodName);
            }
        }
    }

    public struct Color(float r, float g, float b, float a = 1f)
    {
        public float r = r, g = g, b = b, a = a;

        public static Color black => new(0f, 0f, 0f);

        public static Color operator *(Color c, float f) => new(c.r * f, c.g * f, c.b * f, c.a * f);

        public static Color Lerp(Color from, Color to, float t)
        {
            t = Math.Clamp(t, 0f, 1f);
            return new(from.r + (to.r - from.r) * t, from.g + (to.g - from.g) * t, from.b + (to.b - from.b) * t, from.a + (to.a - from.a) * t);
        }

        public override string ToString() => $"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})";
    }

    public struct Vector3
    {
        public float x, y, z;
    }

    public class Transform
    {
        public Vector3 position;
    }
}
