/*
 * Extends the description line with a gif preview. SetSofa shows only the first non-empty
 * attribute value and passes it to ShowImage. ShowImage splits the value on backslashes, drops
 * parts equal to disableIfTextLabel ignoring case, and loads images for the rest. Each call
 * cancels the previous request and waits for the running load before starting its own. Only the
 * latest call starts a load.
 */
using System;
using PelraTro.SelteVelCore.Common.GifAnimation;
using PelraTro.SelteVelCore.Data.Entry;
using FileExtension.sdk.Tools;
using UniRx.Async;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Windows.DescriptionWindow
{
    public class TextLineDescriptionGifAnimation : TextLineDescription
    {
        [SerializeField]
        string disableIfTextLabel;

        [SerializeField]
        GifAnimationRawImage _gifAnimationRawImage;

        [SerializeField]
        GifImages _gifImages;

        private System.Threading.CancellationTokenSource _cancellation;
        private UniTask _loadTask;

        public override void SetSofa(SofaEntry sofa)
        {
            var attribute = DictExtensions.GetValueOrDefault(sofa.attributeDictionary, nameAttribute);

            bool detect = false;
            if (attribute != null)
            {
                if (nameText != null) nameText.text = attribute.Name;
                if (nameText != null && !string.IsNullOrEmpty(nameReplace))
                {
                    nameText.text = nameReplace;
                }

                // Without valueText, no text is set and the gif frames are unloaded.
                if (valueText != null)
                {
                    string valueString = "";
                    foreach (var attributeValue in attribute.Values)
                    {
                        if (!string.IsNullOrEmpty(attributeValue.Value))
                        {
                            valueString = attributeValue.Value;
                            detect = true;
                            // Only the first non-empty value is used, unlike the base class, which
                            // joins them all.
                            break;
                        }
                    }

                    valueText.text = UpdateString(valueString);
                    ShowImage(valueString);
                }
                else
                {
                    _gifAnimationRawImage.UnloadAllFrames();
                }
            }
            else
            {
                Debug.LogWarning("Dont find attribute " + nameAttribute);
            }

            gameObject.SetActive(detect);
        }

        private async void ShowImage(string nameTransformation)
        {
            // Example: "Corner \ Bed" with disableIfTextLabel "bed" gives ["Corner"].
            var transformations = nameTransformation
                .Split('\\').Select(x => x.Trim()).Where(x => !disableIfTextLabel.Equals(x, StringComparison.OrdinalIgnoreCase)).ToArray();
            // The older call is cancelled before the new source is stored, so any earlier call
            // still waiting below sees its own token cancelled.
            _cancellation?.Cancel();
            var cancellation = new System.Threading.CancellationTokenSource();
            _cancellation = cancellation;
            _gifImages.HideImages();
            // The default UniTask completes at once, so on the first call this does not wait.
            await _loadTask;
            // This call returns here if a newer ShowImage cancelled it while it waited, so two
            // loads never overlap.
            if (cancellation.IsCancellationRequested) return;
            _loadTask = _gifImages.SetImages(transformations, cancellation);
        }
    }
}
