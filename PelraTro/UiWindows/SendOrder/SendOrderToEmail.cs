/*
 * Builds a sofa order from customer details and either emails it or only saves it. StartSend shows
 * the customer form and wires its send and close callbacks. FinalSend fills the order maker with
 * the customer info, renders the HTML, optionally sends it with images attached, and then saves
 * the file. SetOrderComponent must be called first, since FinalSend reads that order maker
 * directly.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using PelraTro.SelteVelCore.Common;
using PelraTro.SelteVelCore.Common.Lib.Extensions;
using UniRx.Async;
using Google.Protobuf;
using Ru.Seltevel.Data.V2;
using NetworkSender = PelraTro.SelteVelCore.API.NetworkSenderV2;
using PelraTro.UiWindows.AuthorizationWindow;
using UnityEngine;

namespace PelraTro.UiWindows.SendOrder
{
	public class SendOrderToEmail : MonoBehaviour
	{
		[SerializeField] private WindowCustomerInfo _windowCustomerInfo;
		[SerializeField] private CanvasGroup _canvasGroup;
		
		[SerializeField] private MessageWindow.MessageWindowSceneLoader _messageWindowScene;
		
		private Windows.DescriptionWindow.SofaHtmlOrderMaker _orderComponent;
		public Action<Windows.DescriptionWindow.CustomerOrderInfo> OnSend;

		public void SetUserInfo(Windows.DescriptionWindow.CustomerOrderInfo customerOrderInfo)
		{
			_windowCustomerInfo.SetUserInfo(customerOrderInfo);
		}
		
		
		/// <summary>
		/// Rewires the form callbacks on each call, so the latest onlySaveHtml value is used.
		/// Closing the form hides this whole window.
		/// </summary>
		public void StartSend(bool onlySaveHtml)
		{
			_windowCustomerInfo.OnSend = (info) =>
			{
				FinalSend(info, onlySaveHtml);
			};

			_windowCustomerInfo.OnClose = () =>
			{
				this.Hide();
			};
			
			_windowCustomerInfo.Show();
		}
		
		/// <summary>
		/// Locks the controls while working. On an exception it unlocks them and shows the error
		/// message, waiting for the user to close it.
		/// </summary>
		private async Task FinalSend(Windows.DescriptionWindow.CustomerOrderInfo info, bool onlySaveHtml)
		{
			try
			{
				_canvasGroup.interactable = false;

				_orderComponent.CustomerOrderInfo = info;
				
				var html = _orderComponent.CreateHtml();

				// When only saving, no email is sent and the window stays open.
				if (!onlySaveHtml)
				{
					await SendMail(html, info, _orderComponent);
				}

				// A server error inside SendMail does not throw, so the HTML is saved whether or
				// not the mail was accepted.
				_orderComponent.SaveFileToConfigFolder();
				_canvasGroup.interactable = true;
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				_canvasGroup.interactable = true;
				await _messageWindowScene.ShowWindowWaitCloseAsync("Ошибка: " + e.Message, "Ok");
			}
		}

		private EmailDto CreateEmailDto(string html, Windows.DescriptionWindow.CustomerOrderInfo info,
			Windows.DescriptionWindow.SofaHtmlOrderMaker orderComponent)
		{
			var paramEmail = new EmailDto
			{
				Body = html,
				Subject = "Order"
			};
			
			// The customer's address comes first, followed by any project addresses.
			paramEmail.To.Add(info.email);
			if (info.project_emails != null && info.project_emails.Any())
			{
				paramEmail.To.AddRange(info.project_emails);
			}
			
			InsertAttachedImage(paramEmail, orderComponent);
			
			return paramEmail;
		}

		/// <summary>
		/// Each texture present is JPEG-encoded and attached under its own fixed name. Missing
		/// textures are left out.
		/// </summary>
		private void InsertAttachedImage(EmailDto paramEmail, Windows.DescriptionWindow.SofaHtmlOrderMaker orderComponent)
		{
			var attachment = paramEmail.Attachments;
			if (orderComponent.ProjectTexture != null)
			{
				attachment.Add(new EmailAttachmentDto
				{
					Name = "image_project",
					Mimetype = "image/jpeg",
					Data = ByteString.CopyFrom(orderComponent.ProjectTexture.EncodeToJPG())
				});
			}

			if (orderComponent.SofaScreenCupTexture != null)
			{
				attachment.Add(new EmailAttachmentDto
				{
					Name = "image_sofa",
					Mimetype = "image/jpeg",
					Data = ByteString.CopyFrom(orderComponent.SofaScreenCupTexture.EncodeToJPG())
				});
			}

			if (orderComponent._logoImage != null)
			{
				attachment.Add(new EmailAttachmentDto
				{
					Name = "image_seltevel",
					Mimetype = "image/jpeg",
					Data = ByteString.CopyFrom(orderComponent._logoImage.EncodeToJPG())
				});
			}
		}

		private async UniTask SendMail(string html, Windows.DescriptionWindow.CustomerOrderInfo info, Windows.DescriptionWindow.SofaHtmlOrderMaker orderComponent)
		{
			var paramEmail = CreateEmailDto(html, info, orderComponent);

			// The outcome message is either a success text or the server's error message. The
			// window is hidden before the message is shown.
			var result = await SelteVelCore.API.NetworkSenderV2.SendAsync(FileExtension.SelteVelCore.ApiNew.Api_v2.ClientApiV2.Post.send_email, paramEmail);
			
			var message = "Заказ успешно отправлен.";
			if (result.HasError)
			{
				message = "Ошибка: " + result.ErrorFromServer.message;
			}

			this.Hide();
			
			await _messageWindowScene.ShowWindowWaitCloseAsync(message, "Ok");
		}

		public void SetOrderComponent(Windows.DescriptionWindow.SofaHtmlOrderMaker orderComponent)
		{
			_orderComponent = orderComponent;
		}
	}
}
