/*
 * Scene-wide singleton that refreshes the HUD: the move count, the if and for item counts, and a
 * row of character slots that mirrors the controllable NPC list. Update pulls values from
 * GameManager, ItemManager and CharacterSwitchManager every frame, and Start also subscribes to
 * switch and list-change events from CharacterSwitchManager. It also forwards calls for compile
 * effects, the item popup and logged messages.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System.Collections.Generic;

public class UIManager : MonoBehaviour
{
    public static UIManager Instance { get; private set; }

    [Header("UI Text Elements")]
    [SerializeField] private TextMeshProUGUI moveCountText;
    [SerializeField] private TextMeshProUGUI forCountText;
    [SerializeField] private TextMeshProUGUI ifCountText;

    [Header("UI Buttons")]
    [SerializeField] private Button menuButton;

    [SerializeField] private List<CharacterUI> CharactersInfo;
    [SerializeField] private Sprite _CharacterUISprite;
    [SerializeField] private Sprite _IfNPCSprite;
    [SerializeField] private Sprite _ForNPCSprite;

    [SerializeField] private CompileEffect compileEffect;
    [SerializeField] private CompileErrorEffect compileErrorEffect;
    [SerializeField] private ItemPopup itemPopup;

    #region 생명주기 메서드
    private void Awake()
    {
        // A second instance destroys its whole GameObject, leaving the first one as Instance.
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private void Start()
    {
        if (menuButton != null)
        {
            menuButton.onClick.AddListener(OnMenuButtonClicked);
        }

        UpdateAllUI();

        UpdateCharacterList();

        // Requires CharacterSwitchManager.Instance to be set before this Start runs, unlike the
        // null-checked calls elsewhere.
        CharacterSwitchManager.Instance.OnCharacterSwitched += (index) => UpdateCurrentCharacter(index);
        CharacterSwitchManager.Instance.OnCharacterListChanged += () => UpdateCharacterList();
    }

    private void Update()
    {
        // Polling every frame keeps the texts current even for changes that raise no event.
        UpdateAllUI();
        UpdateCharacterList();
    }
    #endregion

    #region UI 업데이트 메서드
    public void UpdateAllUI()
    {
        UpdateMoveCount();
        UpdateInventory();
    }

    private void UpdateMoveCount()
    {
        if (moveCountText != null && GameManager.Instance != null)
        {
            moveCountText.text = $"Move Count: {GameManager.Instance.MoveCount}";
        }
    }

    private void UpdateInventory()
    {
        // A missing text or a missing ItemManager skips both counts.
        if (ifCountText != null && forCountText != null && ItemManager.Instance != null)
        {
            int ifCount = ItemManager.Instance.GetItemCount(ItemType.IfStatement);
            int forCount = ItemManager.Instance.GetItemCount(ItemType.ForStatement);

            ifCountText.text = $"{ifCount}";
            forCountText.text = $"{forCount}";
        }
    }
    #endregion

    #region 이벤트 핸들러
    private void OnMenuButtonClicked()
    {
        if (GameManager.Instance != null)
        {
            // The menu button plays the compile success effect when a GameManager exists.
            CompileSuccessEffect();
        }
    }

    public void UpdateCurrentCharacter(int idx)
    {
        if (CharacterSwitchManager.Instance != null)
        {
            // Only the slot at idx is marked selected; an idx outside the list deselects every
            // slot.
            for(int i = 0; i < CharactersInfo.Count; ++i)
            {
                CharactersInfo[i].SelectCharacterUI(i == idx);
            }
        }
    }

    public void UpdateCharacterList()
    {
        if (CharactersInfo == null || CharacterSwitchManager.Instance == null)
        {
            return;
        }

        List<NPC> npcs = CharacterSwitchManager.Instance.ControllableNPCs;

        // Slot 0 is never changed here; slot i shows NPC i-1. With four slots and two NPCs, slots
        // 1 and 2 get sprites by NPC type and slot 3 is hidden.
        for (int i = 1; i < CharactersInfo.Count; ++i)
        {
            int npcIndex = i - 1;
            if (npcIndex < npcs.Count)
            {
                if (NPC.NPCType.IfStatement == npcs[npcIndex].Type)
                {
                    CharactersInfo[i].SetCharacterInfo(_IfNPCSprite);
                }
                else if (NPC.NPCType.ForStatement == npcs[npcIndex].Type)
                {
                    CharactersInfo[i].SetCharacterInfo(_ForNPCSprite);
                }
                else
                {
                    // NPC types other than if and for use the generic character sprite.
                    CharactersInfo[i].SetCharacterInfo(_CharacterUISprite);
                }
                
                CharactersInfo[i].gameObject.SetActive(true);
            }
            else
            {
                CharactersInfo[i].gameObject.SetActive(false);
            }
        }
    }
    #endregion

    #region 메세지 표시 메서드
    /// <summary>
    /// Both message methods only write to the Unity console, using rich-text color tags.
    /// </summary>
    public void ShowMessage(string message, float duration = 2f)
    {
        Debug.Log($"<color=cyan>[UI Message]</color> {message}");
    }

    public void ShowErrorMessage(string error)
    {
        Debug.LogError($"<color=red>[UI 에러]</color> {error}");
    }

    /// <summary>
    /// The compile effect methods do nothing when their component isn't assigned.
    /// </summary>
    public void CompileErrorEffect()
    {
        if (compileErrorEffect != null)
        {
            compileErrorEffect.PlayEffect();
        }
    }

    public void CompileSuccessEffect()
    {
        if (compileEffect != null)
        {
            compileEffect.PlayEffect();
        }
    }

    public void ShowItemPopup(ItemType itemType)
    {
        // Unlike the effect methods, this call has no null check on itemPopup.
        itemPopup.Open(itemType);
    }
    #endregion
}
