// Stand-in for Il2CppInterop: the class injector records the types registered with the IL2CPP runtime;
// GameObject.AddComponent refuses an injected type that was never registered, as the game does.
namespace Il2CppInterop.Runtime.Injection
{
    public static class ClassInjector
    {
        private static readonly HashSet<Type> s_registered = new();

        public static void RegisterTypeInIl2Cpp<T>() where T : class => s_registered.Add(typeof(T));

        public static bool IsTypeRegisteredInIl2Cpp(Type type) => s_registered.Contains(type);
    }
}
