using System;
using System.Collections.Generic;
using System.Reflection;
#if UNITY_EDITOR
using UnityEditor;
#endif // UNITY_EDITOR

using UnityEngine;

namespace Seltalia.Client
{
    public static class UnityEditorHooks
    {
#if UNITY_EDITOR
        /// <summary>
        /// Called when the SceneView OnGUI events are sent to each object in the scene view, before these events are
        /// passed to the scene GUI. Allows to intercept events.
        /// </summary>
        public static event SceneView.OnSceneFunc _SELTALIA_OnPreSceneGUI
        {
            add { RegisterOnHook(typeof(SceneView), "_SELTALIA_OnPreSceneGUI", value); }
            remove { UnRegisterOnHook(typeof(SceneView), "_SELTALIA_OnPreSceneGUI", value); }
        }
#else
        public static event Action<object> _SELTALIA_OnPreSceneGUI = delegate { };
#endif // UNITY_EDITOR

        static UnityEditorHooks()
        {
        }

        private static FieldInfo GetField(Type owner, string fieldName)
        {
            FieldInfo field = owner.GetField(fieldName, BindingFlags.Public | BindingFlags.Static);
            if (field == null)
            {
                OutputError();
                return null;
            }
            return field;
        }

        private static bool didOutputError;
        private static void OutputError()
        {
            if (didOutputError) return;
            didOutputError = true;
            if (!EvilSettings.WarnAboutLauncher) return;
            string message = "Du musst Unity über Dungeons2\\UnityHooks\\UnityLauncher.exe starten. Bitte tausche deine Shortcuts aus!";
            Debug.LogError(message);
#if UNITY_EDITOR
            SceneView.onSceneGUIDelegate += OutputErrorUpdate;
#endif // UNITY_EDITOR
        }
#if UNITY_EDITOR
        static void OutputErrorUpdate(SceneView sv)
        {
            string message = "Du musst Unity über Dungeons2\\UnityHooks\\UnityLauncher.exe starten. Bitte tausche deine Shortcuts aus!";
            sv.ShowNotification(new GUIContent(message));
        }
#endif // UNITY_EDITOR

        private static void RegisterOnHook(Type owner, string fieldName, Delegate value)
        {
            FieldInfo field = GetField(owner, fieldName);
            if (field == null) return;

            Delegate currentDelegate = field.GetValue(null) as Delegate;
            Delegate newDelegate = Delegate.Combine(currentDelegate, value);

            field.SetValue(null, newDelegate);
        }

        private static void UnRegisterOnHook(Type owner, string fieldName, Delegate value)
        {
            FieldInfo field = GetField(owner, fieldName);
            if (field == null) return;

            Delegate currentDelegate = field.GetValue(null) as Delegate;
            Delegate newDelegate = Delegate.Remove(currentDelegate, value);

            field.SetValue(null, newDelegate);
        }
    }
}
