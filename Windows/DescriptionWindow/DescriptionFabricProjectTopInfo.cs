/*
 * Shows a project's info text, logo and iOS and Android QR images, loading each image
 * asynchronously from the project's attachments. UpdateInfo is the entry point. It ignores repeat
 * calls for the same project id, clears the previous project's loading tasks, cancels the previous
 * run and starts SetInfoAsync with a new cancellation source. SetInfoAsync resets the images and
 * shows the loading indicators. It then awaits LoadSprite for each matching attachment and checks
 * cancellation before each attachment and after each await. A stale run therefore returns instead
 * of writing sprites over a newer project.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using PelraTro.SelteVelCore.Api2;
using PelraTro.SelteVelCore.Common.Lib.Extensions;
using PelraTro.SelteVelCore.Data.Entry;
using PelraTro.SelteVelCore.UI.DescriptionWindow;
using UniRx.Async;
using FileExtension.sdk.Tools;
using Ru.Seltevel.Data.V2;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Windows.DescriptionWindow
{
    public class DescriptionFabricProjectTopInfo : TabUpdateBase
    {
        [SerializeField]
        private TextMeshProUGUI _descriptionLabel;

        [SerializeField]
        private Image _logImage;

        [SerializeField]
        private Image _iosQrImage;

        [SerializeField]
        private Image _androidQrImage;

        [SerializeField]
        private Transform _content;

        /// <summary>
        /// Loading indicator for the logo. It is shown while the sprite is pending and hidden once
        /// the sprite arrives or the attachment loop ends, as are the iOS and Android indicators
        /// below.
        /// </summary>
        [SerializeField]
        private Transform _logAnimation;
        [SerializeField]
        private Transform _iosAnimation;
        [SerializeField]
        private Transform _androidAnimation;
        private  string saveFolderName = "projects";
        private List<TextureStorage> _lastTextureStorages = new List<TextureStorage>();
        /// <summary>
        /// Source for the load in progress. UpdateInfo cancels it and replaces it, so an older
        /// SetInfoAsync run stops assigning sprites once a newer project is requested.
        /// </summary>
        private CancellationTokenSource cancellationToken = null;
        /// <summary>
        /// Id of the project shown last. A later call with the same id is ignored.
        /// </summary>
        private int? _oldProject = null;

        private async void SetInfoAsync(SofaEntry sofa, ProjectDto projectDto,
            CancellationTokenSource cancellationTokenLocal)
        {
            foreach (var textureStorage in _lastTextureStorages)
            {
                textureStorage.Unload();
            }

            _lastTextureStorages.Clear();
            
            _iosQrImage.sprite = null;
            _androidQrImage.sprite = null;
            _logImage.sprite = null;
            _logAnimation.Show();
            _iosAnimation.Show();
            _androidAnimation.Show();
            
            var infoText = DictExtensions.GetValueOrDefault(projectDto.Attributes, ProjectAttributesKeys.Info);
            if (!String.IsNullOrEmpty(infoText))
            {
                _descriptionLabel.text = infoText;
            }

            // Names are lowercased and tested against the iOS, then Android, then logo name. A
            // name containing several of them fills only the first matching slot, and a later
            // matching attachment overwrites an earlier sprite.
            foreach (var productAttachmentDto in projectDto.Attachments)
            {
                if (cancellationTokenLocal.IsCancellationRequested)
                {
                    return;
                }
                var fileName = productAttachmentDto.Name.ToLower();
                if (fileName.Contains(ImagesNames.IosImage))
                {
                    var sprite = await LoadSprite(productAttachmentDto, projectDto);
                    // Checked again after the await because UpdateInfo may have started a newer
                    // run meanwhile. Returning here leaves the indicators and sprites to that run.
                    if (cancellationTokenLocal.IsCancellationRequested)
                    {
                        return;
                    }

                    this._iosQrImage.sprite = sprite;
                    _iosAnimation.Hide();
                }
                else if (fileName.Contains(ImagesNames.AndroidImage))
                {
                    var sprite = await LoadSprite(productAttachmentDto, projectDto);
                    if (cancellationTokenLocal.IsCancellationRequested)
                    {
                        return;
                    }
                    this._androidQrImage.sprite = sprite;
                    _androidAnimation.Hide();
                }
                else if (fileName.Contains(ImagesNames.LogoImage))
                {
                    var sprite = await LoadSprite(productAttachmentDto, projectDto);
                    if (cancellationTokenLocal.IsCancellationRequested)
                    {
                        return;
                    }
                    this._logImage.sprite = sprite;
                    _logAnimation.Hide();
                }
            }
            
            // Indicators are also hidden for slots with no matching attachment, so a missing image
            // leaves an empty slot.
            _logAnimation.Hide();
            _iosAnimation.Hide();
            _androidAnimation.Hide();
            // The content block is shown only when all three sprites loaded and the info text is
            // non-empty. A project lacking any of them shows no content at all.
            bool isNotNull = this._iosQrImage.sprite != null && this._androidQrImage.sprite != null && _logImage.sprite != null;
            _content.gameObject.SetActive(isNotNull && !String.IsNullOrEmpty(infoText));
        }

        /// <summary>
        /// Finds the project in the session collection and awaits its loading task for the
        /// attachment URL. Returns null when the project is not found, which keeps the content
        /// hidden.
        /// </summary>
        private async UniTask<Sprite> LoadSprite(
            ProductAttachmentDto attachmentDto,
            ProjectDto projectDto)
        {
            var projectById = Session.SessionInfo.ProjectsCollection.GetProjectById(projectDto.Id);
            if (projectById != null)
            {
                var sprite = (await projectById.GetLoadingTask(attachmentDto.Url)).Sprite;
                return sprite;
            }
            return null;
        }

        protected override void UpdateInfo(SofaEntry sofa, ProjectDto projectDto)
        {
            // Same project as last time, so its load is already done or in flight and nothing
            // restarts.
            if (_oldProject != null && _oldProject == projectDto.Id)
            {
                return;
            }

            if (_oldProject != null)
            {
                // The previous project's pending loading tasks are cleared before the new project
                // takes over.
                Session.SessionInfo.ProjectsCollection.GetProjectById(_oldProject.Value)?.ClearTasks();
            }
            _oldProject = projectDto?.Id;
            
            cancellationToken?.Cancel();
            cancellationToken = new CancellationTokenSource();
            SetInfoAsync(sofa, projectDto, cancellationToken);
        }
    }
}
