/*
 * Runs code blocks placed on the grid by driving the doors and conveyor belts linked to them.
 * ExecuteCodeBlock and ExecuteAllCodeBlocks both go through ValidateAndExecute. It finds the NPC
 * at the block's first trigger offset and reads the other offsets as tokens. A ForStatement NPC
 * turns them into a repeat count, and an IfStatement NPC turns them into a condition. A block that
 * passes starts a coroutine that moves its linked objects. runLogic stays true while any such
 * coroutine runs, and Character.Update reads it to block keyboard movement.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 코드 블록 실행 엔진
/// - "실행" 버튼을 누르면 코드 블록에 연결된 NPC와 블록을 분석
/// - for NPC: 숫자 블록으로 만든 수만큼 연결된 문과 컨베이어 벨트를 반복 실행
/// - if NPC: 조건식이 참이면 1번만 실행
/// </summary>



public class CodeExecutionEngine : MonoBehaviour
{

    public static CodeExecutionEngine Instance { get; private set; }
    /// <summary>
    /// True while at least one ExecuteCodeBlockFunction coroutine is still running.
    /// </summary>
    public bool runLogic = false;
    /// <summary>
    /// Lets runLogic fall to false only when the last run finishes. With two blocks running, the
    /// count is 2, and after the first ends it is 1, so runLogic stays true.
    /// </summary>
    private int runningCount = 0;  // 실행 중인 코드 블록 수

    private void Awake()
    {
        // Keeps the first instance and destroys the GameObject of any later duplicate.
        if (Instance == null)
            Instance = this;
        else
            Destroy(gameObject);
    }

    /// <summary>
    /// 코드 블록 실행
    /// </summary>
    public bool ExecuteCodeBlock(CodeBlock codeBlock)
    {
        if (codeBlock == null)
        {
            Debug.Log("<color=red>코드 블록이 null입니다!</color>");
            UIManager.Instance.CompileErrorEffect();
            return false;
        }

        Debug.Log($"<color=yellow>=== 코드 블록 실행 시작: {codeBlock.GridPosition} ===</color>");

        // 코드 검증 및 실행
        bool success = ValidateAndExecute(codeBlock);

        // 성공화면
        if (success)
        {
            UIManager.Instance.CompileSuccessEffect();
            Debug.Log("<color=green>=== 코드 실행 성공! ===</color>");
            return success;
        }

        // 실패 화면
        UIManager.Instance.CompileErrorEffect();
        Debug.Log("<color=red>=== 코드 실행 실패! ===</color>");

        return success;
    }

    /// <summary>
    /// 모든 코드 블록 실행
    /// </summary>
    public bool ExecuteAllCodeBlocks()
    {
        Debug.Log("<color=yellow>=== 모든 코드 블록 실행 시작 ===</color>");

        CodeBlock[] codeBlocks = FindObjectsByType<CodeBlock>(FindObjectsSortMode.None);

        bool isSuccess = true;
        // A scene with no code blocks counts as a failure and shows the error effect.
        if (codeBlocks.Length == 0)
        {
            Debug.LogWarning("<color=orange>코드 블록이 없습니다!</color>");
            UIManager.Instance.CompileErrorEffect();
            return false;
        }

        foreach (var block in codeBlocks)
        {
            // Every block is validated even after one fails. Blocks that pass still start their
            // coroutines, but the overall result is false.
            if (ValidateAndExecute(block) == false) isSuccess = false;
        }

        if (isSuccess)
        {
            Debug.Log("<color=green>=== 모든 코드 실행 성공! ===</color>");
            UIManager.Instance.CompileSuccessEffect();
        }
        else
        {
            Debug.Log("<color=red>=== 코드 실행 중 에러 발생 ===</color>");
            UIManager.Instance.CompileErrorEffect();

        }
        return isSuccess;

    }

    /// <summary>
    /// 코드 블록 검증 및 실행
    /// - NPC 타입에 따라 2가지 케이스 처리
    /// </summary>
    bool ValidateAndExecute(CodeBlock codeBlock)
    {
        if (codeBlock == null)
        {
            return false;
        }

        // 연결된 게임 블록 검색
        NPC linkedNPC = null;

        // 1. triggerBlock에서 NPC 찾기
        if (codeBlock.triggerPos.Count > 0)
        {
            // triggerPos holds offsets relative to the code block, and index 0 must point at a
            // controllable NPC.
            Vector2Int npcPosition = codeBlock.GridPosition + codeBlock.triggerPos[0];
            linkedNPC = GetNPCAtPosition(npcPosition);

            // NPC가 제어 가능한지 확인
            if (linkedNPC == null || !linkedNPC.IsControllable)
            {
                return false;
            }
        }

        //3. NPC가 null이면 종료
        if (linkedNPC == null)
        {
            // Reached with a null NPC when triggerPos is empty, so such a block always fails.
            return false;
        }

        // 4. NPC 타입에 따라 분기
        if (linkedNPC.Type == NPC.NPCType.ForStatement)
        {

            int repeatCount = 0;
            string numberText = String.Empty;

            //문1: NumberBlock
            List<string> str = new List<string>();
            // Each remaining offset must be empty or a Number block, and any other block type
            // fails the compile. An empty cell is kept as an empty string so that gaps can be
            // found below.
            if (codeBlock.triggerPos.Count > 1)
            {
                for (int i = 1; i < codeBlock.triggerPos.Count; ++i)
                {
                    Vector2Int block1Position = codeBlock.GridPosition + codeBlock.triggerPos[i];
                    Block gameBlock1 = GridManager.Instance.GetBlockAtPosition(block1Position);
                    if(gameBlock1 == null)
                    {
                        str.Add(String.Empty);
                        continue;
                    }
                    if (gameBlock1.BlockTypeValue != Block.BlockType.Number)
                    {
                        return false;
                    }
                    NumberBlock numBlock1 = gameBlock1 as NumberBlock;
                    str.Add(numBlock1.Number.ToString());

                }

            }

            // An empty cell followed by a filled one is a gap and fails. For example, ["1","","2"]
            // fails, while ["1","2",""] passes.
            for (int i = 0; i < str.Count - 1; i++)
            {
                if (str[i] == String.Empty && str[i + 1] != String.Empty)
                    return false;
            }
            // Walks backwards so that RemoveAt does not shift the indexes still to be checked.
            for (int i = str.Count-1; i >= 0; i--)
            {

                if (str[i] == String.Empty)
                {
                    str.RemoveAt(i);
                }
            }
            // The digits are joined in order, so ["1","2"] gives "12" and 12 repetitions. If every
            // cell was empty, numberText stays empty, TryParse fails and the block fails.
            for (int i = 0; i < str.Count; ++i )
            {
                numberText += str[i];
            }

            // The && short-circuits, so the coroutine starts only when parsing succeeded. A count
            // of 0 still returns true but moves nothing.
            return int.TryParse(numberText, out repeatCount) && ExecuteForStatement(codeBlock, repeatCount);
        }
        else if (linkedNPC.Type == NPC.NPCType.IfStatement)
        {
            //<--CASE2: IfNPC로 실행 -->

            //--참거짓 판단용 문--
            List<string> str = new List<string>();
            if (codeBlock.triggerPos.Count > 1)
            {
                for (int i = 1; i < codeBlock.triggerPos.Count; ++i)
                {
                    Vector2Int block1Position = codeBlock.GridPosition + codeBlock.triggerPos[i];
                        Block gameBlock1 = GridManager.Instance.GetBlockAtPosition(block1Position);
                        if (gameBlock1 == null)
                        {
                            str.Add(String.Empty);
                            continue;
                        }

                    // Number, Equals, False and True blocks map to tokens, and any other block
                    // type fails the compile.
                    if (gameBlock1.BlockTypeValue == Block.BlockType.Number)
                    {
                        NumberBlock numBlock1 = gameBlock1 as NumberBlock;
                        str.Add(numBlock1.Number.ToString());
                        continue;
                    }
                    if (gameBlock1.BlockTypeValue == Block.BlockType.Equals)
                    {
                        str.Add("==");
                        continue;
                    }
                    if (gameBlock1.BlockTypeValue == Block.BlockType.False)
                    {
                        str.Add("false");
                        continue;
                    }
                    if (gameBlock1.BlockTypeValue == Block.BlockType.True)
                    {
                        str.Add("true");
                        continue;
                    }
                    return false;
                }

            }

            // The same gap rule and trailing-empty removal as the for branch.
            for(int i = 0; i < str.Count-1; ++i )
            {
                if (str[i] == String.Empty && str[i + 1] != String.Empty)
                    return false;
            }
            for (int i = str.Count - 1; i >= 0; i--)
            {

                if (str[i] == String.Empty)
                {
                    str.RemoveAt(i);
                }
            }

            // A false condition returns false, so it shows the compile error effect rather than
            // quietly doing nothing.
            return EvaluateFinalExpression(str) && ExecuteIfStatement(codeBlock);
        }

        Debug.LogError($"<color=red>컴파일 에러:</color> NPC 타입이 올바르지 않습니다! {linkedNPC.Type}");

        return false;
    }
    public bool EvaluateFinalExpression(List<string> inputs)
    {
        if (inputs == null || inputs.Count == 0)
        {
            return false;
        }

        // 1. 입력이 한 글자씩 들어오는 상황을 대비해 숫자/기호 재조립
        List<string> tokens = new List<string>();
        string accumulatedNumber = "";

        foreach (string s in inputs)
        {
            // 숫자인지 판단 (int.TryParse 대신 s가 숫자 문자인지 확인)
            if (int.TryParse(s, out _) && s.Length == 1)
            {
                // Only one-character numeric strings are merged. ["1","1","==","1","0"] becomes
                // ["11","==","10"]. A longer numeric string such as "12" goes through the else
                // branch as its own token.
                accumulatedNumber += s; // "1" + "1" -> "11"
            }
            else
            {
                if (!string.IsNullOrEmpty(accumulatedNumber))
                {
                    tokens.Add(accumulatedNumber);
                    accumulatedNumber = "";
                }
                tokens.Add(s.ToLower()); // true, false, ==
            }
        }
        // Flushes digits that come at the end of the input.
        if (!string.IsNullOrEmpty(accumulatedNumber)) tokens.Add(accumulatedNumber);

        // 2. 단일 토큰 처리 (예: ["true"])
        if (tokens.Count == 1)
        {
            // A lone token is true only if it parses as a boolean, so a lone number such as "5"
            // gives false.
            if (bool.TryParse(tokens[0], out bool val)) return val;
            return false;
        }

        // 3. 단순 비교 처리 (예: ["11", "==", "10"])
        if (tokens.Count == 3)
        {
            string L = tokens[0];
            string Op = tokens[1];
            string R = tokens[2];

            // Only a three-token "==" comparison is supported. Any other operator, and any token
            // count other than 1 or 3, gives false.
            if (Op != "==") {
                return false;
            }

            // CASE A: 숫자 비교 (==)
            if (long.TryParse(L, out long valL) && long.TryParse(R, out long valR))
            {
                // Both sides are compared as long when both parse as numbers.
                if (Op == "==") return valL == valR;
            }
            // CASE B: 불리언 비교 (true == false)
            else if (bool.TryParse(L, out bool boolL) && bool.TryParse(R, out bool boolR))
            {
                // Both sides are compared as booleans otherwise. Mixed sides such as "1 == true"
                // match neither case and fall through to false.
                if (Op == "==") return boolL == boolR;
            }
        }

        return false;
    }


    /// <summary>
    /// 조건이 참일 때 연결된 동작을 1번 실행
    /// </summary>
    private bool ExecuteIfStatement(CodeBlock codeBlock)
    {
        StartCoroutine(ExecuteCodeBlockFunction(codeBlock, 1));
        return true;
    }

    private bool ExecuteForStatement(CodeBlock codeBlock, int repeatCount)
    {
        StartCoroutine(ExecuteCodeBlockFunction(codeBlock, repeatCount));
        return true;
    }

    /// <summary>
    /// Each pass opens every non-null linked door and starts one MoveObjects(1) step on every
    /// non-null belt. Because the belts run at the same time, waiting on them in order ends when
    /// the slowest one finishes, and only then does the next pass begin.
    /// </summary>
    private System.Collections.IEnumerator ExecuteCodeBlockFunction(CodeBlock codeBlock, int cnt)
    {
        runningCount++;
        // Set before the first yield, so player input is blocked from the same frame.
        runLogic = true;
        for (int i = 0; i < cnt; i++)
        {
            List<Coroutine> co = new List<Coroutine>();
            foreach(DoorBlock door in codeBlock.linkedDoors)
            {
                if(door != null)
                {
                    door.Open();
                }
            }
            foreach (ConveyorBelt belt in codeBlock.linkedConveyors)
            {
                if (belt != null)
                {
                    co.Add(StartCoroutine(belt.MoveObjects(1)));
                }
            }
            foreach (Coroutine cb in co)
            {
                yield return cb;
            }

        }
        // Decrements the count before testing it, so runLogic becomes false only when no run is
        // left.
        runLogic = --runningCount > 0;
    }
    private NPC GetNPCAtPosition(Vector2Int pos)
    {
        // Scans every NPC in the scene on each call and returns the first one on the cell, or null
        // if none is there.
        NPC[] npcs = FindObjectsByType<NPC>(FindObjectsSortMode.None);

        foreach (NPC npc in npcs)
        {
            if (npc.GridPosition == pos)
            {
                return npc;
            }
        }

        return null;
    }
}
