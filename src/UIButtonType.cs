/*
 * Component that only holds an enum naming two main menu button kinds.
 */
using UnityEngine;

public class UIButtonType : MonoBehaviour {

	public enum ButtonType
	{
		MainMenu_StartGame,
		MainMenu_JoinGame,
	}
}
