/*
 * Editor context passed to custom editors: a search string, a string key-value store, drawing
 * helpers for properties, the scene view and default component editors, plus repaint and
 * notifications.
 */
using System.Collections.Generic;

namespace Seltalia.Shared {
    public interface ITokenDump {
        string Search{get;}

        string GetString(string key);
        void SetString(string key, string value);
        System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, string>> strings {get;}

        void Edit(IPropertyAccess property, bool drawLabel);
        
        T EditSimple<T>(T value);

        void EditNoContextMenu(IPropertyAccess property, bool drawLabel);
        
        void DrawSceneView(IChildAccess value);
        void Repaint();

        void DrawDefaultComponentEditor(IComponentAccess component);

        bool ShowHidden{get;}
        void ShowNotification(string text);
    }
}
