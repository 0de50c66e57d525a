/*
 * Holds a popup's message label and sets its text.
 */
using UnityEngine;
using UnityEngine.UI;

public class Popup : MonoBehaviour 
{
	public Text TextMessage;

	public void	SetPopupMessage(string strMessage)
	{
		TextMessage.text = strMessage;
	}

}
