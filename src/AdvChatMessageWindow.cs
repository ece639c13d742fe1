using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Message window that lists the log: each row, a child named "Row", holds a "Name" Text with the
/// character's name and a "Text" Text with what was said.
/// </summary>
public class AdvChatMessageWindow : MonoBehaviour
{
    // Adds a row under the window; isLoading (a row read back from a save) shows the same.
    public void AddRow(ChatData data, bool isLoading)
    {
        GameObject row = new GameObject("Row");
        row.transform.SetParent(transform, false);
        AddText(row.transform, "Name", data.MainCharacterNameText);
        AddText(row.transform, "Text", data.Text);
    }

    // Removes every row; they are gone at the end of the frame.
    public void ClearRows()
    {
        foreach (Transform row in transform)
        {
            Destroy(row.gameObject);
        }
    }

    static void AddText(Transform row, string name, string value)
    {
        GameObject obj = new GameObject(name);
        obj.transform.SetParent(row, false);
        obj.AddComponent<Text>().text = value;
    }
}
