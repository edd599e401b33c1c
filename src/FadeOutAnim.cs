/*
 * Cycles through a list of sprites and spawns each one as a child Image that fades in, fades out
 * and is then destroyed. Start records this object's RectTransform size, or stops the cycle if
 * there is no RectTransform. Update spawns the next frame every spawnTime seconds and wraps the
 * index back to the start of the list. InstantiateAndFade builds the image, chains its two fades
 * and advances the index.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class FadeOutAnim : MonoBehaviour
{
    public List<Sprite> frames;
    private bool callAnim = true;
    Component targetScale;

    public float spawnTime;
    public float alphaFadeIn;
    private int index = 0;

    private float time;
    float parentWidth;
    float parentHeight;

    private void Start()
    {
        if (targetScale == null)
        {
            if (gameObject.GetComponent<RectTransform>())
            {
                targetScale = gameObject.GetComponent<RectTransform>();

                parentWidth = targetScale.gameObject.GetComponent<RectTransform>().sizeDelta.x;
                parentHeight = targetScale.gameObject.GetComponent<RectTransform>().sizeDelta.y;
            }
            else
            {
                callAnim = false;
            }
        }
    }

    public void Update()
    {
        if (callAnim == true && Time.time > time + spawnTime)
        {
            // Cleared here, then set true again through the out parameter, which writes this same
            // field.
            callAnim = false;
            if (index >= frames.Count)
            {
                index = 0;
            }

            InstantiateAndFade(frames[index], out callAnim);
            time = Time.time;
        }
    }

    public void InstantiateAndFade(Sprite sprite, out bool callAnim)
    {
        GameObject imageObject = new GameObject("InstantiatedImage");
        RectTransform rectTransform = imageObject.AddComponent<RectTransform>();
        rectTransform.sizeDelta = new Vector3(parentWidth, parentHeight, 1f);

        Image imageComponent = imageObject.AddComponent<Image>();
        imageComponent.sprite = sprite;

        imageObject.transform.position = targetScale.transform.position;
        imageObject.transform.rotation = Quaternion.identity;
        imageObject.transform.SetParent(gameObject.transform, true);
        rectTransform.localScale = new Vector3(1f, 1f, 1f);

        Color color = imageComponent.color;
        // The image starts fully transparent, so the first fade goes from alpha 0 up to
        // alphaFadeIn.
        color.a = 0f;
        imageComponent.color = color;

        // The fade-in takes 1.5 × spawnTime and the fade-out takes spawnTime. Example: with
        // spawnTime 2, each image lives 5 s, so up to three images overlap.
        imageComponent.DOFade(alphaFadeIn, spawnTime * 1.5f).OnComplete(() => {

            imageComponent.DOFade(0f, spawnTime).OnComplete(() =>
            {
                Destroy(imageObject);
            });
        });
        callAnim = true;
        index++;
    }

}
