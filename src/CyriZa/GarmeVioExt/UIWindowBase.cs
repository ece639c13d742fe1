using UnityEngine;

namespace CyriZa.GarmeVioExt
{
    /// <summary>
    /// Base of the UI windows: finds its parts by name and closes itself.
    /// </summary>
    public class UIWindowBase : MonoBehaviour
    {
        // The component on the child of that name (see GetUIObject); default when absent.
        public T GetUIComponent<T>(string name)
        {
            GameObject obj = GetUIObject(name);
            return (obj == null) ? default(T) : obj.GetComponent<T>();
        }

        // The child of that name at any depth, inactive ones included; null when absent.
        public GameObject GetUIObject(string name)
        {
            Transform found = FindChild(transform, name);
            return (found == null) ? null : found.gameObject;
        }

        static Transform FindChild(Transform parent, string name)
        {
            foreach (Transform child in parent)
            {
                if (child.name == name)
                {
                    return child;
                }
                Transform found = FindChild(child, name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        // Hides the window; OnDisable of its components runs.
        public void Close()
        {
            gameObject.SetActive(false);
        }
    }
}
