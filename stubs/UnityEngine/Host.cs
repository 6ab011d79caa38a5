// Stand-in for the Unity engine (not Unity's code): the host's side of it. Unity's editor and
// player do these things (run frames, feed input, load scene builders, make prefabs); here the
// start (example/) and the tests call them. Nothing in src/ calls this file.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace EngineHost
{
    public static class Host
    {
        /// <summary>Destroys every object (scene, kept and prefab), forgets scenes, resources,
        /// input and in-memory PlayerPrefs, and sets the clock and timeScale back.</summary>
        public static void Reset() => Runtime.Reset();

        public static void Seed(int seed) => UnityEngine.Random.Seed(seed);

        /// <summary>The file PlayerPrefs are read from and written to; null keeps them in memory.</summary>
        public static string PlayerPrefsFile { get => PlayerPrefs.File; set => PlayerPrefs.Open(value); }

        public static void SetScreen(int width, int height) { Screen.width = width; Screen.height = height; }

        public static void RegisterScene(string name, Action build) => Runtime.Scenes[name] = build;

        /// <summary>Builds a registered scene now, as the player does at launch.</summary>
        public static void StartScene(string name) => Runtime.BuildScene(name);

        /// <summary>Objects created inside build are prefab objects: outside the scene, never sent
        /// messages, only copied by Instantiate.</summary>
        public static GameObject Prefab(string name, Action<GameObject> build)
        {
            Runtime.PrefabDepth++;
            try { var go = new GameObject(name); build(go); return go; }
            finally { Runtime.PrefabDepth--; }
        }

        public static void RegisterResource(string path, UnityEngine.Object asset) => Resources.Registered[path] = asset;

        public static AudioClip Clip(string name, float length) => new AudioClip { name = name, length = length };

        /// <summary>The contact the physics engine would report to the other body.</summary>
        public static Collision2D Collision(Collider2D other, Vector2 point) => new Collision2D(other, point);

        /// <summary>Errors and exceptions logged since the last Reset (the engine logs a script's
        /// exception and goes on, as Unity does).</summary>
        public static IReadOnlyList<string> Errors => Debug.Errors;

        public static void Frame() => Runtime.Frame();
        public static void Frames(int count) { for (int i = 0; i < count && !QuitRequested; i++) Runtime.Frame(); }
        public static int FrameCount => Runtime.FrameCount;
        public static bool QuitRequested => Runtime.QuitRequested;

        /// <summary>Holds or releases a button; a press counts as "down" during the next frame.</summary>
        public static void SetButton(string name, bool held) => Input.SetButton(name, held);
        public static void SetAxis(string name, float value) => Input.Axes[name] = value;
        /// <summary>The key counts as "down" during the next frame.</summary>
        public static void PressKey(KeyCode key) => Input.KeysDown.Add(key);
        public static void SetMouseButton(int button, bool held) => Input.SetMouseButton(button, held);
        public static void SetMousePosition(Vector3 screenPosition) => Input.mousePosition = screenPosition;
    }
}
