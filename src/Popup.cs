using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

/// <summary>
/// Loads a popup prefab, sets its text and wires up to two buttons; any button press destroys the
/// whole popup.
/// </summary>
public class Popup : MonoBehaviour {
	
	private Text _message;
	
	private Button[] _buttons;
	
	private Text[] _buttonsTexts;
	
	private int _ai;

	/// <summary>
	/// popType values that callers name: a single button, or two choices.
	/// </summary>
	public static class Type
	{
		public const int Simple = 0;
	}

	public static class PopupType
	{
		public const int Bomb = 1;
	}

	/// <summary>
	/// Creates a popup
	/// </summary>
	/// <param name="message"> message in popup's panel </param>
	/// <param name="parent"> if the popup should be a child of some component </param>
	/// <param name="popType"> 0 - default with single button, 1 is with 2 buttons </param>
	public static Popup Create(string message, Transform parent = null, int popType = 0)
	{
		GameObject prefab;
		// With a parent, the "PopupPanel" prefab is always used and popType is ignored.
		if (parent == null)
		{
			if (popType == 1)
			{
				prefab = Resources.Load<GameObject>("Prefab/Popup2choose");
			}
			else
			{
				prefab = Resources.Load<GameObject>("Prefab/Popup");
			}
		}
		else
		{
			prefab = Resources.Load<GameObject>("Prefab/PopupPanel");
		}
		GameObject obj = Instantiate(prefab, parent);
		Popup pop = obj.GetComponent<Popup>();
		pop.SetMessage(message);
		return pop;
	}

	void Awake()
	{
		// The prefab must contain these child paths, or Find returns null and GetComponent throws.
		_message = transform.Find("Panel/Message").GetComponent<Text>();
		Button button1 = transform.Find("Panel/Buttons/Button1").GetComponent<Button>();
		Text button1Text = button1.transform.Find("Text").GetComponent<Text>();
		
		Button button2 = transform.Find("Panel/Buttons/Button2").GetComponent<Button>();
		Text button2Text = button2.transform.Find("Text").GetComponent<Text>();

		_buttons = new[] { button1, button2 };
		_buttonsTexts = new[] { button1Text, button2Text };

		button1.gameObject.SetActive(false);
		button2.gameObject.SetActive(false);

		// -1 means no button is assigned yet, so the first AddAction fills Button1.
		_ai = -1;
	}
	
	
	
	public void SetMessage(string message)
	{
		_message.text = message;
	}

	public void AddAction(string button, Action action = null)
	{
		_ai++;
		// A third call only logs and returns; _ai keeps growing, so every later call fails the
		// same way.
		if (_ai >= _buttons.Length)
		{
			Debug.LogError("There shouldn't be more than two actions for popup");
			return;
		}
		Button btn = _buttons[_ai];
		Text text = _buttonsTexts[_ai];
		btn.gameObject.SetActive(true);
		text.text = button;
		
		// Declared before assignment so the delegate can refer to itself to unsubscribe.
		UnityAction funcAction = null;
		funcAction = delegate
		{
			Debug.Log("Pop closed");
			btn.onClick.RemoveListener(funcAction);
			action?.Invoke();
			// Destroying the popup also discards the other button's listener.
			Destroy(gameObject);
		};
		btn.onClick.AddListener(funcAction);
	}
}
