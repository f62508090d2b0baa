// Plain stand-in for UnityEngine.SceneManagement: a fixed build list of three scenes, loading one
// (single mode) and unloading one; a scene's GameObjects are destroyed when it is unloaded.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement {
  public struct Scene {
    readonly int buildIndex;
    internal Scene(int buildIndex) => this.buildIndex = buildIndex;
    public bool isLoaded => SceneManager.loaded.Contains(buildIndex);
  }

  public static class SceneUtility {
    public static int GetBuildIndexByScenePath(string scenePath) => Array.IndexOf(SceneManager.paths, scenePath);
  }

  public static class SceneManager {
    internal static readonly string[] paths = { "Scenes/MainMenu", "Scenes/Town", "Scenes/Dungeon" };
    internal static readonly List<int> loaded = new();
    internal static int active = -1; // the scene new GameObjects belong to; -1: none (never unloaded)

    public static Scene GetSceneByBuildIndex(int buildIndex) => new(buildIndex);

    public static void LoadScene(string sceneName) {
      foreach (int s in loaded.ToArray()) Unload(s);
      loaded.Add(active = SceneUtility.GetBuildIndexByScenePath(sceneName));
      HostLoop.OnSceneLoaded(sceneName);
    }

    public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex) {
      Unload(sceneBuildIndex);
      return new AsyncOperation();
    }

    static void Unload(int scene) {
      loaded.Remove(scene);
      foreach (var g in GameObject.Live())
        if (g.scene == scene && g.transform.parent is null) Object.Destroy(g);
      if (active == scene) active = loaded.Count > 0 ? loaded[loaded.Count - 1] : -1;
    }
  }
}
