/*
 * Fades a CanvasGroup panel in or out with a coroutine, turning it on before a fade-in and off
 * after a fade-out.
 */
using System.Collections;
using UnityEngine;

public class FadeController : MonoBehaviour
{
    public CanvasGroup panel;

    public void FadeUP()
    {
        StopAllCoroutines();
        StartCoroutine(Up());
    }

    public void FadeDown()
    {
        StopAllCoroutines();
        StartCoroutine(Down());
    }

    private IEnumerator Up()
    {
        panel.gameObject.SetActive(true);

        while (panel.alpha != 1f)
        {
            // MoveTowards reaches exactly 1, so the loop ends; at 4 per second, a fade from 0
            // takes a quarter second.
            panel.alpha = Mathf.MoveTowards(panel.alpha, 1f, Time.deltaTime * 4);
            yield return null;
        }
    }

    private IEnumerator Down()
    {
        while (panel.alpha != 0f)
        {
            panel.alpha = Mathf.MoveTowards(panel.alpha, 0f, Time.deltaTime * 4);
            yield return null;
        }

        panel.gameObject.SetActive(false);
    }
}
