/// <summary>
/// Declares a state that adds nothing to what IState provides.
/// </summary>
public class OptionsState : IState
{

}
