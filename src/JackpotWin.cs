/*
 * Plays the jackpot celebration when the object is enabled. The win screen fades in over one
 * second, then the score panel scales up with the jackpot text and fireworks. At the same time,
 * the coin-rain audio fades in with confetti, and a coin particle burst plays halfway through the
 * first fade. OnEnable resets the screen to hidden and starts WinJackpot at most once every 15 s.
 * WinJackpot can also be run from the context menu.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Jackpot.UI;

public class JackpotWin : MonoBehaviour
{
    [SerializeField] private CanvasGroup winScreenCG;
    [SerializeField] private Transform scorePanel;
    [SerializeField] private FireworksController fireworksController;
    [SerializeField] private FireworksController confettiController;
    [SerializeField] private Jackpot.UI.SetValueWithExtraText jackpotText;
    [SerializeField] private ParticleSystem coinRewardPS;
    [Header("Sounds")]
    [SerializeField] private AudioSource coinRainAudio;
    [SerializeField] private AudioSource coinExplodeAudio;

    private Sequence coinRainSequence;
    private float jackpotValue;

    private float appearAnimationTime = 1f;
    private float time = 15f;
    private float currentTime;

    private void Awake()
    {
        jackpotValue = GameManager.jackpotPrizeValue;
        coinRainSequence = DOTween.Sequence();

    }

    private void OnEnable()
    {
        scorePanel.localScale = Vector3.zero;
        winScreenCG.alpha = 0;
        winScreenCG.interactable = winScreenCG.blocksRaycasts = false;
        coinRainAudio.volume = 0f;
        // currentTime starts at 0, so the first enable always plays; later enables play only once
        // 'time' seconds have passed since the last celebration.
        if (Time.time >= currentTime)
        {
            currentTime = Time.time + time;
            WinJackpot();
        }
    }

    [ContextMenu("Play WinJackpot")]
    public void WinJackpot()
    {
        // Kills the previous sequence; the new tween goes into a fresh one.
        coinRainSequence.Kill();
        coinRainSequence = DOTween.Sequence();
        scorePanel.localScale = Vector3.zero;
        coinRainAudio.volume = 0f;

        // Input is blocked until this fade finishes, at which point the canvas group becomes
        // interactable and blocks raycasts.
        winScreenCG.DOFade(1, appearAnimationTime).
            OnComplete(() => { winScreenCG.interactable = winScreenCG.blocksRaycasts = true; });

        // The delay equals the fade time, so the panel grows during the second second, and the
        // text and fireworks start as it begins.
        scorePanel.DOScale(1, appearAnimationTime).SetDelay(appearAnimationTime).
            OnPlay(() =>
            {
                jackpotText.SetValueToText();
                fireworksController.Play();
            });

        coinRainSequence.Append(coinRainAudio.DOFade(1, appearAnimationTime).
            SetDelay(appearAnimationTime).OnPlay(() =>
            {
                coinRainAudio.Play();
                confettiController.Play();
            }));

        coinRainSequence.Play();

        // Example: with appearAnimationTime 1, the coins burst at 0.5 s and the explosion sound
        // plays at 0.7 s.
        StartCoroutine(CoinAppearDelay(appearAnimationTime / 2));
    }

    private IEnumerator CoinAppearDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        coinRewardPS.Play();
        yield return new WaitForSeconds(0.2f);
        coinExplodeAudio.volume = 1;
        coinExplodeAudio.Play();
    }
}
