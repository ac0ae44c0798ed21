using System.Collections.Generic;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ExpressionTests
{
    [Fact]
    public void IfConditionFollowsTheExpressionRules()
    {
        var engine = new GameObject("CodeExecutionEngine").AddComponent<CodeExecutionEngine>();
        bool Eval(params string[] tokens) => engine.EvaluateFinalExpression(new List<string>(tokens));

        Assert.True(Eval("true"));
        Assert.False(Eval("false"));
        // Adjacent number tokens read as one number, so "1","1" is 11 and this compares 11 with
        // 11.
        Assert.True(Eval("1", "1", "==", "11"));
        Assert.False(Eval("1", "1", "==", "1"));
        Assert.True(Eval("false", "==", "false"));
        Assert.False(Eval("true", "==", "false"));
        // An empty token list, a sum and a number compared with a boolean all count as false.
        Assert.False(Eval());
        Assert.False(Eval("1", "+", "1"));
        Assert.False(Eval("1", "==", "true"));
        Object.Destroy(engine.gameObject);
    }
}
