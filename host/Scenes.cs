// The start's scenes: the objects and editor values the scripts read and bind, as the engine's scenes would hold them.
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    public static void RegisterAll()
    {
        RegisterPrefabs();
        RegisterCars();
        RegisterMenu();
        RegisterRace();
        RegisterGacha();
    }

    // Helpers for building scenes.
    public static GameObject Node(string name, Transform parent)
    {
        GameObject go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent, false);
        return go;
    }

    public static GameObject UI(string name, Transform parent)
    {
        return UIObjects.New(name, parent);
    }

    public static T Add<T>(string name, Transform parent) where T : Component
    {
        return Node(name, parent).AddComponent<T>();
    }

    /// <summary>Gives each unset editor field of an engine type a blank object named after the field, under the component's object.</summary>
    public static T Blanks<T>(T component, bool active = true) where T : Component
    {
        foreach (FieldInfo f in component.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
        {
            if (f.IsInitOnly || f.GetValue(component) is UnityEngine.Object o && o != null) continue;
            if (f.GetCustomAttribute<NonSerializedAttribute>() != null) continue;
            Type t = f.FieldType;
            if (t.Assembly != typeof(GameObject).Assembly) continue;
            if (t == typeof(GameObject))
            {
                GameObject g = Node(f.Name, component.transform);
                g.SetActive(active);
                f.SetValue(component, g);
            }
            else if (typeof(Component).IsAssignableFrom(t) && !t.IsAbstract)
            {
                GameObject g = Node(f.Name, component.transform);
                f.SetValue(component, t == typeof(Transform) || t == typeof(RectTransform) ? g.transform : g.AddComponent(t));
                g.SetActive(active);
            }
        }
        return component;
    }
}
