using System.Collections.Generic;
using UnityEngine;

namespace BraraVan.Base
{
    /// <summary>
    /// Runs drawing actions added from code in its own OnGUI, for overlays that have no component
    /// of their own.
    /// </summary>
    public class QuickIMGUI : MonoBehaviour
    {
        public static Texture texWhite { get; private set; }

        private static QuickIMGUI inst;

        private readonly List<System.Action> actions = new List<System.Action>();

        public static void CreateInstance()
        {
            if (texWhite == null)
                texWhite = new Texture();
            if (inst == null)
                inst = new GameObject("QuickIMGUI").AddComponent<QuickIMGUI>();
        }

        public static void Add(System.Action action)
        {
            inst.actions.Add(action);
        }

        public static void Remove(System.Action action)
        {
            inst.actions.Remove(action);
        }

        private void OnGUI()
        {
            for (int i = 0; i < actions.Count; i++)
                actions[i]();
        }
    }
}
