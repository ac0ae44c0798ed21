/*
 * Plays a one-shot DOTween animation for a compile error. The image flashes in, then grows to 1.8
 * scale while fading out. The text then fades in, punches in scale, holds and fades out. Awake
 * records the text's scale so InitState can restore it before each run. InitState also hides both
 * parts.
 */
using UnityEngine;
using DG.Tweening;
using TMPro;
using UnityEngine.UI;

public class CompileEffect : MonoBehaviour
{
    public Image compileEffectImage;
    public TextMeshProUGUI compileErrorText;
    
    private Sequence effectSequence;
    /// <summary>
    /// Captured once in Awake, so InitState resets the text to its scene scale rather than to one.
    /// </summary>
    private Vector3 textOriginalScale;

    private void Awake()
    {
        if (compileErrorText != null)
        {
            textOriginalScale = compileErrorText.transform.localScale;
        }
    }

    private void Start()
    {
        InitState();
    }

    private void InitState()
    {
        if (compileEffectImage != null)
        {
            var c = compileEffectImage.color;
            c.a = 0f;
            compileEffectImage.color = c;
            compileEffectImage.transform.localScale = Vector3.one;
        }

        if (compileErrorText != null)
        {
            compileErrorText.alpha = 0f;
            compileErrorText.transform.localScale = textOriginalScale;
        }
    }

    public void PlayEffect()
    {
        // Kill(true) first jumps the old sequence to its end, then InitState resets alpha and
        // scale, so replaying mid-effect starts cleanly.
        effectSequence?.Kill(true);
        InitState();

        // Total length is 0.1 + 0.2 + 0.05 + 0.4 + 2 + 0.5 = 3.25 seconds.
        effectSequence = DOTween.Sequence();

        // 1. 이미지 등장
        effectSequence.Append(compileEffectImage.DOFade(1f, 0.1f));

        // 2. 이미지 확대 + 퇴장
        effectSequence.Append(compileEffectImage.transform.DOScale(1.8f, 0.2f).SetEase(Ease.OutExpo));
        // Join runs this fade alongside the scale-up, so both take the same 0.2 seconds.
        effectSequence.Join(compileEffectImage.DOFade(0f, 0.2f));

        // 3. 텍스트 등장
        effectSequence.Append(compileErrorText.DOFade(1f, 0.05f));
        
        // 텍스트를 용수철처럼 펄럭이게 만듭니다.
        // Vector3(0.5f, 0.5f, 0.5f) -> 가로세로 0.5만큼 튀어오름 (크기에 맞게 조정)
        effectSequence.Append(
            compileErrorText.transform.DOPunchScale(new Vector3(0.5f, 0.5f, 0.5f), 0.4f, 5, 1f)
        );

        // 4. 대기
        effectSequence.AppendInterval(2f);

        // 5. 텍스트 퇴장
        effectSequence.Append(compileErrorText.DOFade(0f, 0.5f));
    }
}
