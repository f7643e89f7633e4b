/*
 * Replaces the text of the assigned OutText label with the string ChangeText receives.
 */
using System;
using TMPro;
using UnityEngine;
using Object = System.Object;

public class TextUpdater : MonoBehaviour
{
    [SerializeField]
    private TMP_Text OutText;

    public void ChangeText(String text)
    {
        OutText.text = text;
    }
}
