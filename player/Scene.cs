// The host's part of the scene that Unity would load: SceneMain, the UI canvas with UIManager, the HUD canvas with
// its panels and the camera rig. Built the same way by the player and by the tests.
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public static class Scene
{
    static readonly string LayoutDir = Path.Combine(System.AppContext.BaseDirectory, "Layouts");

    static GameObject Load(string name, Transform parent)
    {
        var asset = LayoutLoader.Load(File.ReadAllText(Path.Combine(LayoutDir, name + ".json")), name);
        var go = parent == null ? Object.Instantiate(asset) : Object.Instantiate(asset, parent);
        go.name = name;
        return go;
    }

    public static void Build()
    {
        new GameObject("SceneMain").AddComponent<SceneMain>();

        var canvas = new GameObject("Canvas");
        canvas.AddComponent<RectTransform>();
        canvas.AddComponent<Canvas>();
        canvas.AddComponent<CanvasScaler>().referenceResolution = new Vector2(1080, 1920);
        var ui = canvas.AddComponent<UIManager>();

        var hud = new GameObject("HUD");
        ui.HUDRectTransform = hud.AddComponent<RectTransform>();
        hud.AddComponent<Canvas>();
        foreach (var name in new[] { "Panel_HUD", "Panel_Debug", "Panel_TestController", "Panel_AdjustCameraPosition" })
        {
            Load(name, hud.transform);
        }

        Load("CameraPivot", null);
    }
}
