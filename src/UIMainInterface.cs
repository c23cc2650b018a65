using System.Collections.Generic;
using Mimenia.SDK.GUI;
using UnityEngine;

/// <summary> The main screen (HUD); dragged icons move on its canvas </summary>
public class UIMainInterface : MonoBehaviour
{
    private static UIMainInterface instance;

    /// <summary> The HUD of the scene; made under the GUI when the scene has none </summary>
    public static UIMainInterface MainInterface
    {
        get
        {
            if (instance == null)
            {
                var go = new GameObject("UIMainInterface");
                if (GUIManager.Instance != null)
                    go.transform.SetParent(GUIManager.Instance.transform, false);
                instance = go.AddComponent<UIMainInterface>();
            }
            return instance;
        }
    }

    public Canvas myCanvas;

    private void Awake()
    {
        instance = this;
        if (myCanvas == null)
            myCanvas = GetComponentInParent<Canvas>() ?? GUIManager.Canvas;
    }
}

public enum MaterialType
{
    UINormal,
    Grayscale
}

/// <summary> The shared UI materials </summary>
public static class Materials
{
    private static readonly Dictionary<MaterialType, Material> materials = new Dictionary<MaterialType, Material>();

    public static Material Get(MaterialType _type)
    {
        if (!materials.TryGetValue(_type, out var material))
        {
            material = new Material {name = _type.ToString()};
            materials[_type] = material;
        }
        return material;
    }
}
