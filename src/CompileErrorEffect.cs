/*
 * Plays a timed fade, scale and shake animation for a compile error, using a DOTween sequence over
 * an image and a text label. Start and each PlayEffect call reset both to a hidden starting state,
 * and PlayEffect builds a fresh sequence, so replaying cuts off the previous run.
 */
using UnityEngine;
using TMPro;
using DG.Tweening;
using UnityEngine.UI;

public class CompileErrorEffect : MonoBehaviour
{
    public Image compileEffectImage;
    public TextMeshProUGUI compileErrorText;

    private Sequence effectSequence;

    private void Start()
    {
        InitState();
    }

    private void InitState()
    {
        if (compileEffectImage != null)
        {
            compileEffectImage.color = new Color(compileEffectImage.color.r, compileEffectImage.color.g, compileEffectImage.color.b, 0f);
            compileEffectImage.transform.localScale = Vector3.one;
        }

        if (compileErrorText != null)
        {
            compileErrorText.alpha = 0f;
            compileErrorText.transform.rotation = Quaternion.identity;
        }
    }

    public void PlayEffect()
    {
        // Kill(true) jumps the old sequence to its end values first, then InitState overwrites
        // them with the hidden state.
        effectSequence?.Kill(true);
        InitState();

        effectSequence = DOTween.Sequence();

        // The run takes about 3.6 s: 0.2 fade-in, 0.3 grow-and-fade, 0.1 text fade, 0.5 shake, 2
        // hold, 0.5 fade-out.
        effectSequence.Append(compileEffectImage.DOFade(1f, 0.2f));
        effectSequence.Append(compileEffectImage.transform.DOScale(1.5f, 0.3f).SetEase(Ease.OutQuad));
        effectSequence.Join(compileEffectImage.DOFade(0f, 0.3f));

        effectSequence.Append(compileErrorText.DOFade(1f, 0.1f));

        effectSequence.Append(compileErrorText.transform.DOPunchRotation(new Vector3(0, 0, 20f), 0.5f, 10, 1f));

        effectSequence.AppendInterval(2f);

        effectSequence.Append(compileErrorText.DOFade(0f, 0.5f));
    }
}
