/*
 * Writes an IntVariable's value into the TextMeshPro text every frame, including in edit mode,
 * formatted with group separators and no decimals.
 */
using TMPro;
using UnityAtoms;
using UnityAtoms.BaseAtoms;
using UnityEngine;

[RequireComponent(typeof(TextMeshProUGUI))]
[ExecuteAlways]
public class DisplayAtom : MonoBehaviour
{
    public IntVariable atom;
    TextMeshProUGUI text;

    void OnEnable(){
        text = GetComponent<TextMeshProUGUI>();
    }

    void Update(){
        text.text = atom.Value.ToString("N0");
    }
}
