/*
 * Runs the login form: two inputs, a send button, a tint on the field backgrounds and a control
 * group. Any edit resets the tint and re-checks the send button. Enter passes the typed
 * credentials and the window itself to OnPressLoginButton. The handler can then call
 * SetWrongLoginOrPasswordColor, SetInteractableControls or HideWindow on the window it receives.
 */
using System;
using PelraTro.SelteVelCore.Common.Lib.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PelraTro.UiWindows.AuthorizationWindow
{
	public class LoginWindow : MonoBehaviour
	{
		[SerializeField] private TMP_InputField _loginInput;
		[SerializeField] private TMP_InputField _passwordInput;
		[SerializeField] private Color defaultColor;
		[SerializeField] private Color wrongLoginOrPassword;
		[SerializeField] private TextMeshProUGUI[] backgroundsInputFields;
		[SerializeField] private Button _buttonSend;
		[SerializeField] private CanvasGroup _groupControls;

		/// <summary>
		/// Set by the owner of the window. The window reference lets the handler report the result
		/// back to this form.
		/// </summary>
		public Action<LoginPasswordData, LoginWindow> OnPressLoginButton;

		/// <summary>
		/// Both fields share one listener, so editing either one clears the error tint and
		/// re-evaluates the send button.
		/// </summary>
		private void Awake()
		{
			_loginInput.onValueChanged.AddListener(OnChangeInput);
			_passwordInput.onValueChanged.AddListener(OnChangeInput);
		}

		private void OnChangeInput(string input)
		{
			SetColorBackground(defaultColor);
			UpdateButtonSend();
		}

		/// <summary>
		/// Only the tint is reset here. The send button state is updated only when an input
		/// changes.
		/// </summary>
		private void OnEnable()
		{
			SetColorBackground(defaultColor);
		}

		private void UpdateButtonSend()
		{
			if (_buttonSend != null)
			{
				_buttonSend.interactable = IsValidInput();
			}
		}

		private void SetColorBackground(Color color)
		{
			if (backgroundsInputFields != null)
			{
				foreach (var textMeshProUGUI in backgroundsInputFields)
				{
					textMeshProUGUI.color = color;
				}
			}
		}

		/// <summary>
		/// Checks only for empty text. A login or password made of spaces counts as valid.
		/// </summary>
		private bool IsValidInput()
		{
			return !string.IsNullOrEmpty(_loginInput.text) && !string.IsNullOrEmpty(_passwordInput.text);
		}

		public void OnPressButtonEnter()
		{
			// Enter does nothing unless both fields have text, even if the button is triggered
			// some other way.
			if (IsValidInput())
			{
				OnPressLoginButton?.Invoke(new LoginPasswordData(_loginInput.text, _passwordInput.text), this);
			}
		}

		public void OnPressButtonCancel()
		{
			HideWindow();
		}
		
		public void SetWrongLoginOrPasswordColor()
		{
			SetColorBackground(wrongLoginOrPassword);
		}

		public void SetDefaultColor()
		{
			SetColorBackground(defaultColor);
		}

		public void SetInteractableControls(bool isInteractable)
		{
			_groupControls.interactable = isInteractable;
		}

		public void HideWindow()
		{
			gameObject.Hide();
		}

		public void SetLoginAndPassword(string login, string password)
		{
			_loginInput.text = login;
			_passwordInput.text = password;
		}
	}
}
