/*
 * Shows one character slot in the UI: SetCharacterInfo swaps the portrait sprite, and
 * SelectCharacterUI shows or hides the highlight object.
 */
using UnityEngine;
using UnityEngine.UI;

public class CharacterUI : MonoBehaviour
{
    [SerializeField] private Image characterImage;
    [SerializeField] private GameObject selectHighlight;

    public void SetCharacterInfo(Sprite sprite)
    {
        characterImage.sprite = sprite;
    }

    public void SelectCharacterUI(bool isSelected)
    {
        selectHighlight.SetActive(isSelected);
    }
}
