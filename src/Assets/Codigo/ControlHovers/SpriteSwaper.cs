/*
 * Shows the selected sprite on the target image while this component is enabled, and the normal
 * sprite when it is disabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class SpriteSwaper : MonoBehaviour
{
    public Image targetImage;
    public Sprite SelectecImage;
    public Sprite normalImage;

    void OnEnable()
    {
        targetImage.sprite = SelectecImage;
    }
    void OnDisable()
    {
        targetImage.sprite = normalImage;
    }
}
