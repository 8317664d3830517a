/*
 * Moves the app from startup to the main menu once a PlayFab login attempt finishes. Init
 * subscribes to the controller's completion event and then initializes the controller. Enable
 * starts a coroutine that waits 0.2 seconds before authenticating. The completion handler
 * schedules the switch to MainMenu 0.05 seconds later.
 */
using System.Collections;
using PlayFab;
using Velralix.Common;

public class AuthenticationState : IState
{
    public bool m_isFakedAuthentication;

    #region Overrided functions
    
    public override void Init()
    {
        base.Init();
        m_isFakedAuthentication = false;
        PlayFabController.OnAutenticationCompleted += OnAutenticationCompleted;
        Singleton<PlayFabController>.Instance.Initialize();
    }

    public override void Enable(IState previousState)
    {
        base.Enable(previousState);
        StartCoroutine(Authenticate());
    }

    public override void Disable(IState nextState = null)
    {
        base.Disable(nextState);
    }

    #endregion

    #region Local functions

    private void NextStateWithDelay(float delay = 0.001f)
    {
        if (delay > 0)
        {
            // Invoke finds the method by its string name, so renaming NextState would break this
            // call without a compile error.
            Invoke("NextState", delay);
        }
        else
        {
            NextState();
        }
    }

    private void NextState()
    {
        ChangeState("MainMenu", false, false, AnimationMode.AnimateImmediately, AnimationMode.AnimateImmediately, false); 
    }

    private IEnumerator Authenticate()
    {
        yield return new UnityEngine.WaitForSeconds(0.2f);
        Singleton<PlayFabController>.Instance.Authenticate(m_isFakedAuthentication);
    }

    private void OnAutenticationCompleted(bool success, PlayFabError error)
    {
        // Neither success nor error is checked, so the menu follows any login outcome.
        NextStateWithDelay(0.05f);
    }
    #endregion
}
