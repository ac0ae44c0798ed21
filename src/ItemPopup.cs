/*
 * Shows a popup naming a collected item, animated in with a fade and an overshooting scale. It
 * closes itself two seconds after it finishes opening, or when Close is called. Every tween runs
 * on unscaled time via SetUpdate(true), so the popup still animates when Time.timeScale is zero.
 */
using UnityEngine;
using DG.Tweening;
using TMPro;

public enum ItemType { IfStatement, ForStatement }

public class ItemPopup : MonoBehaviour
{
    public CanvasGroup canvasGroup;
    public RectTransform popupWindow;

    [SerializeField] private UnityEngine.UI.Image image;
    [SerializeField] private TextMeshProUGUI itemNameText;
    [SerializeField] private Sprite _ifSprite;
    [SerializeField] private Sprite _forSprite;

    private string _ifItemName = "If Statement Item";
    private string _forItemName = "For Statement Item";

    private Tween autoCloseTimer;

    private void Awake()
    {
        // Starts inactive and collapsed, so the first Open animates from nothing.
        gameObject.SetActive(false);
        canvasGroup.alpha = 0;
        popupWindow.localScale = Vector3.zero;
    }

    public void Open(ItemType itemType)
    {
        gameObject.SetActive(true);
        switch (itemType)
        {
            case ItemType.IfStatement:
                image.sprite = _ifSprite;
                itemNameText.text = _ifItemName;
                break;
            case ItemType.ForStatement:
                image.sprite = _forSprite;
                itemNameText.text = _forItemName;
                break;
        }

        // Killing running tweens and the pending timer lets a repeated Open restart cleanly,
        // without an earlier timer closing the new popup.
        canvasGroup.DOKill();
        popupWindow.DOKill();
        autoCloseTimer?.Kill();

        canvasGroup.DOFade(1, 0.3f)
            .SetUpdate(true);
        // The close timer starts only after the scale-in completes, so the popup stays fully open
        // for two seconds.
        popupWindow.DOScale(1, 0.5f)
                 .SetEase(Ease.OutBack)
                 .SetUpdate(true)
                 .OnComplete(() =>
                 {
                     // 자동 닫기 타이머 시작
                     autoCloseTimer = DOVirtual.DelayedCall(2f, () =>
                     {
                         Close();
                     }, false)
                     .SetUpdate(true);
                 });
    }

    public void Close()
    {
        canvasGroup.DOKill();
        popupWindow.DOKill();
        canvasGroup.DOFade(0, 0.2f)
            .SetUpdate(true);
        // Deactivation waits for the shrink to finish; a later Open reactivates the object.
        popupWindow.DOScale(0, 0.2f).SetEase(Ease.InBack)
            .SetUpdate(true)
            .OnComplete(() => gameObject.SetActive(false));
    }
}
