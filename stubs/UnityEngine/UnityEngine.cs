// A stand-in for Unity's engine, not the engine: only what the SDK calls, so that it builds and
// runs outside Unity. Engine.RunFrame plays the part of Unity's frame loop; a program calls it
// once a frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class GameObject
    {
        public GameObject(string name)
        {
        }

        /// <summary>
        /// Adds a component and sends it the Awake message, as the engine does.
        /// </summary>
        public MonoBehaviour AddComponent(Type componentType)
        {
            MonoBehaviour component = (MonoBehaviour)Activator.CreateInstance(componentType);
            MethodInfo awake = componentType.GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (awake != null)
                awake.Invoke(component, null);
            return component;
        }
    }

    public class MonoBehaviour
    {
        public void StartCoroutine(IEnumerator routine)
        {
            Engine.Start(routine);
        }
    }

    public static class Time
    {
        /// <summary>
        /// Seconds since the frame before.
        /// </summary>
        public static float deltaTime { get; internal set; }
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier
        {
            get { return Environment.MachineName; }
        }

        public static string operatingSystem
        {
            get { return Environment.OSVersion.ToString(); }
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine(message);
        }
    }

    /// <summary>
    /// An HTTP GET, or a form POST, run off the frame thread; poll isDone.
    /// </summary>
    public class WWW
    {
        private static readonly HttpClient client = new HttpClient();
        private volatile bool done;

        public WWW(string url)
            : this(url, null)
        {
        }

        public WWW(string url, WWWForm form)
        {
            Task.Run(() =>
            {
                try
                {
                    HttpResponseMessage response = form == null
                        ? client.GetAsync(url).Result
                        : client.PostAsync(url, new FormUrlEncodedContent(form.fields)).Result;
                    text = response.Content.ReadAsStringAsync().Result;
                    if (!response.IsSuccessStatusCode)
                        error = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
                catch (Exception e)
                {
                    error = e.GetBaseException().Message;
                }
                done = true;
            });
        }

        public bool isDone
        {
            get { return done; }
        }

        /// <summary>
        /// Null on success.
        /// </summary>
        public string error { get; private set; }

        public string text { get; private set; }
    }

    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value)
        {
            fields.Add(new KeyValuePair<string, string>(fieldName, value));
        }
    }

    /// <summary>
    /// The frame loop. A coroutine runs at once up to its first yield, then one step a frame; a
    /// coroutine that throws is logged and dropped.
    /// </summary>
    public static class Engine
    {
        private static readonly List<IEnumerator> running = new List<IEnumerator>();
        private static readonly Stopwatch clock = new Stopwatch();

        /// <summary>
        /// Runs one frame: Time.deltaTime becomes the real time since the last frame (0 on the
        /// first), and each running coroutine steps once.
        /// </summary>
        public static void RunFrame()
        {
            Time.deltaTime = (float)clock.Elapsed.TotalSeconds;
            clock.Restart();
            foreach (IEnumerator routine in running.ToArray())
            {
                if (!Step(routine))
                    running.Remove(routine);
            }
        }

        internal static void Start(IEnumerator routine)
        {
            if (Step(routine))
                running.Add(routine);
        }

        private static bool Step(IEnumerator routine)
        {
            try
            {
                return routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                return false;
            }
        }
    }
}
