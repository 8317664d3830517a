/*
 * When enabled, it goes straight to the transition in its own options container.
 */
using UnityEngine;
public class RestartState : IState
{
    public override void Enable(IState previousState)
    {
        base.Enable(previousState);

        ChangeState(GetComponent<ChangeStateOptionsContainer>());
    }
}
