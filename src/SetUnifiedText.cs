/*
 * Each frame copies this object's Text into unifiedText, assigning only when the strings differ,
 * so unifiedText mirrors this object's text.
 */
using UnityEngine;
using UnityEngine.UI;
using Utage;

public class SetUnifiedText : MonoBehaviour
{
    public Text unifiedText;
    Text curText;

    void Awake()
    {
        curText = GetComponent<Text>();
    }

    void OnEnable()
    {

    }

    void OnDisable()
    {

    }

    void Update()
    {
        ChangeText();
    }

    void ChangeText() {
        if (!curText.text.Equals(unifiedText.text)) {
            unifiedText.text = curText.text;
        }
    }
}
