using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows a random number of lightning frames at a random rate, then returns to a blank sprite and
/// waits a random interval.
/// </summary>
public class LightingBoltAnimation : MonoBehaviour
{
   
    public List<Sprite> frames;
    public Sprite blankImage;
    public float spawnTimeSecondsMinLimit, spawnTimeSecondsMaxLimit;
    public float framesRateMax;
    Image image;

    float time;
    float spawn;

    bool callAnim = true;

    // Start is called before the first frame update
    void Start()
    {
        image = GetComponent<Image>();
        time = Time.time;
        // The float overload of Random.Range includes the maximum, so the + 1f extends the wait up
        // to one second past the configured maximum.
        spawn = Random.Range(spawnTimeSecondsMinLimit, spawnTimeSecondsMaxLimit + 1f);

        image.sprite = blankImage;
    }

    // Update is called once per frame
    void Update()
    {
        if (callAnim == true && Time.time > time + spawn)
        {
            callAnim = false;
            StartCoroutine(Lighting());
            spawn = Random.Range(spawnTimeSecondsMinLimit, spawnTimeSecondsMaxLimit + 1f);
        }
    }

     public IEnumerator Lighting()
    {
        // The int overload excludes the maximum, so + 1 lets every frame show; zero frames gives
        // just the pause.
        int framesShown = Random.Range(0, frames.Count + 1);
        float framesRate = Random.Range(0.08f, framesRateMax);

        for (int i = 0; i < framesShown; i++)
        {
            image.sprite = frames[i];
            yield return new WaitForSeconds(framesRate);
        }

        yield return new WaitForSeconds(framesRate+0.5f);
        image.sprite = blankImage;
        callAnim = true;
        // The next wait is measured from the end of the flash, not from its start.
        time = Time.time;
    }
}
