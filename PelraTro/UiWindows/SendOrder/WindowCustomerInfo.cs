/*
 * Collects the customer's name, email, phone and comment for an order. The send button is enabled
 * only while name, email and phone are all non-empty; the comment is optional. Pressing send
 * passes a new order-info object to OnSend. Pressing close hides the form and then calls OnClose.
 */
using System;
using PelraTro.SelteVelCore.Common;
using PelraTro.SelteVelCore.Common.Lib.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PelraTro.UiWindows.SendOrder
{
	public class WindowCustomerInfo : MonoBehaviour
	{
		[SerializeField] private TMP_InputField _fullName;
		[SerializeField] private TMP_InputField _email;
		[SerializeField] private TMP_InputField _telephone;
		[SerializeField] private TMP_InputField _comment;
		[SerializeField] private Button _buttonSend;
		[SerializeField] private TextMeshProUGUI[] backgroundsInputFields;
		
		public Action<Windows.DescriptionWindow.CustomerOrderInfo> OnSend;
		public Action OnClose;


		/// <summary>
		/// The comment field is not watched because it does not affect validity. The final call
		/// sets the initial button state.
		/// </summary>
		private void Awake()
		{
			_fullName.onValueChanged.AddListener(OnChangeInput);
			_email.onValueChanged.AddListener(OnChangeInput);
			_telephone.onValueChanged.AddListener(OnChangeInput);
			
			UpdateButtonSend();
		}
		
		public void Start()
		{
			// In the editor the fields are prefilled with test values. Setting text raises
			// onValueChanged, so the send button becomes enabled.
			if (Application.isEditor)
			{
				_fullName.text = "Test Test";
				_email.text = "Test@email.com";
				_telephone.text = "+76543210";
				_comment.text = "Take sofa?";
			}
		}

		private void OnChangeInput(string change)
		{
			UpdateButtonSend();
		}

		private void UpdateButtonSend()
		{
			if (_buttonSend != null)
			{
				_buttonSend.interactable = IsValidInput();
			}
		}

		private bool IsValidInput()
		{
			// Checks for empty text only, with no format check on the email or phone.
			return !string.IsNullOrEmpty(_fullName.text) && !string.IsNullOrEmpty(_email.text) && !string.IsNullOrEmpty(_telephone.text);
		}

		/// <summary>
		/// The button's interactable state is the only guard here, so a direct call sends even with
		/// empty fields.
		/// </summary>
		public void OnPressSendOrder()
		{
			OnSend?.Invoke(new Windows.DescriptionWindow.CustomerOrderInfo
			{
				fullName = _fullName.text, 
				email = _email.text, 
				telephone = _telephone.text,
				comment = _comment.text
			});
		}
		
		public void OnPressClose()
		{
			HideWindow();
			OnClose?.Invoke();
		}

		private void HideWindow()
		{
			gameObject.Hide();
		}

		/// <summary>
		/// A null argument leaves the fields unchanged.
		/// </summary>
		public void SetUserInfo(Windows.DescriptionWindow.CustomerOrderInfo customerOrderInfo)
		{
			if (customerOrderInfo != null)
			{
				_fullName.text = customerOrderInfo.fullName;
				_telephone.text = customerOrderInfo.telephone;
				_email.text = customerOrderInfo.email;
				_comment.text = customerOrderInfo.comment;
			}
		}
	}
}
