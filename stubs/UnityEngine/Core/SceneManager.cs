// Part of the stand-in for the Unity engine: SceneManager; a scene is loaded by the player creating its root object.
namespace UnityEngine.SceneManagement {
	public struct Scene {
		public string name { get; internal set; }
	}
	public static class SceneManager {
		static Scene active = new Scene { name = "" };
		public static Scene GetActiveScene() => active;
		public static void LoadScene(string sceneName) {
			EngineLoop.UnloadScene();
			active = new Scene { name = sceneName };
			EngineLoop.sceneLoader?.Invoke(sceneName);
		}
		/// <summary>The player names the scene it starts.</summary>
		public static void SetStartScene(string sceneName) => active = new Scene { name = sceneName };
	}
}
