using System.Collections;
using UnityEngine;

public class CanvasGroupFade : MonoBehaviour
{
    [SerializeField]
    private CanvasGroup canvasGroup;

    [SerializeField]
    private float fadeDuration = 1f; // Duration of the fade-in effect

    // Awake is called when the script instance is being loaded.
    private void Awake()
    {
        // Initialize the Canvas Group from the attached GameObject.
        canvasGroup = GetComponent<CanvasGroup>();
    }

    private void OnEnable()
    {
        // Start the fade-in coroutine.
        StartCoroutine(FadeIn());
    }

    private IEnumerator FadeIn()
    {
        // Set the initial alpha value.
        canvasGroup.alpha = 0f;

        // Disable the Canvas Group raycast blocking during the fade-in.
        canvasGroup.interactable = false;
        canvasGroup.blocksRaycasts = false;

        // Elapsed time to track the progress of the fade-in.
        float elapsedTime = 0f;

        // Fade-in loop.
        while (elapsedTime < fadeDuration)
        {
            elapsedTime += Time.deltaTime;
            canvasGroup.alpha = Mathf.Clamp01(elapsedTime / fadeDuration);

            yield return null;
        }

        canvasGroup.alpha = 1f;

        // Enable the Canvas Group raycast blocking after the fade-in is complete.
        canvasGroup.interactable = true;
        canvasGroup.blocksRaycasts = true;
    }
}
