/*
 * Block holding a value that the property clamps to 1–99 and that is drawn with digit sprites. It
 * also runs in edit mode, so the display updates while the scene is being edited.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class NumberBlock : Block
{
    [Header("Number Block Settings")] [SerializeField, Range(1, 99)]
    private int number = 1;
    
    [SerializeField]
    private List<Sprite> numberSprites ;

    [SerializeField]
    private List<SpriteRenderer>numberSpritesRenderers;
    
    public int Number
    {
        get { return number; }
        set { number = Mathf.Clamp(value, 1, 99); }
    }

    protected override void Start()
    {
        base.Start();

        blockType = BlockType.Number;
    }

    protected override void OnDrawGizmos()
    {
        base.OnDrawGizmos();
    }

    private void Update()
    {
        // One digit uses renderer 0, and two digits use renderers 1 and 2; e.g. 47 shows sprite 4
        // then sprite 7. numberSprites must therefore be indexed by digit value 0–9, and the
        // renderer list needs three entries.
        if (number <= 9)
        {
            numberSpritesRenderers[0].enabled = true;
            numberSpritesRenderers[0].sprite = numberSprites[number];
            numberSpritesRenderers[1].enabled = false;
            numberSpritesRenderers[2].enabled = false;
        }
        else
        {
            numberSpritesRenderers[0].enabled = false;
            numberSpritesRenderers[1].enabled = true;
            numberSpritesRenderers[1].sprite = numberSprites[number / 10];
            numberSpritesRenderers[2].enabled = true;
            numberSpritesRenderers[2].sprite = numberSprites[number % 10];
        }
    }
}
