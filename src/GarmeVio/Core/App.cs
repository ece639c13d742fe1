using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace GarmeVio.Core
{
    /// <summary>
    /// The framework's start: creates the modules, runs their Init coroutines in [Priority] order
    /// (lower first), then starts them and passes Update and Disable on.
    /// </summary>
    public class App : MonoBehaviour
    {
        public static App Instance { get; private set; }

        public AppConfig AppConfig = new AppConfig();

        private List<IModule> modules;
        private bool started;

        void Awake()
        {
            Instance = this;
            IModule[] created = { new ResourceModule(), new FsmModule(), new ProcedureModule() };
            // Ordered by the [Priority] on each Init, lower first; OrderBy keeps ties in this order.
            modules = created.OrderBy(m => m.GetType().GetMethod("Init").GetCustomAttribute<PriorityAttribute>()?.Priority ?? 0).ToList();
        }

        void Start()
        {
            StartCoroutine(DoStart());
        }

        IEnumerator DoStart()
        {
            foreach (IModule module in modules)
            {
                yield return module.Init();
            }
            foreach (IModule module in modules)
            {
                module.Start();
            }
            started = true;
        }

        void Update()
        {
            // Modules are updated only once all of them have started.
            if (started)
            {
                foreach (IModule module in modules)
                {
                    module.Update();
                }
            }
        }

        void OnDisable()
        {
            // Reverse order, so a module goes before the ones it was built on.
            for (int i = modules.Count - 1; i >= 0; i--)
            {
                modules[i].Disable();
            }
        }

        public T Get<T>()
        {
            foreach (IModule module in modules)
            {
                if (module is T)
                {
                    return (T)module;
                }
            }
            return default(T);
        }
    }

    /// <summary>
    /// Settings the scene sets on the App.
    /// </summary>
    [Serializable]
    public class AppConfig
    {
        public enum ResourceType
        {
            Local,
            Server
        }

        public string serverUrl;
        public ResourceType resourceType;
    }
}
