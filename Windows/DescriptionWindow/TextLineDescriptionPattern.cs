/*
 * Builds the value text from the patternLine template. Each [#name#] placeholder is replaced with
 * the value of the sofa attribute called name. The names are pulled from patternLine once by regex
 * and cached in _parsedStrings. Visibility is decided by the last value processed: an integer of
 * zero or less hides the line, and any other value shows it.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using PelraTro.SelteVelCore.Data.Entry;
using FileExtension.sdk.Tools;
using NaughtyAttributes;
using TMPro;
using UnityEngine;


namespace Windows.DescriptionWindow
{
    public class TextLineDescriptionPattern : PriceComponentBase
    {
        [SerializeField]
        private TextMeshProUGUI valueText;

        [SerializeField]
        private string nameString;

        [SerializeField]
        private string patternLine;

        /// <summary>
        /// Group 1 captures the text between "[#" and the nearest "#]".
        /// </summary>
        [SerializeField]
        private string pattern = "\\[\\#(.*?)\\#\\]";

        [ReadOnly]
        private IEnumerable<string> _parsedStrings;

        public override void SetSofa(SofaEntry sofa)
        {
            ParsingStrings();
            bool detect = false;
            if (_parsedStrings != null)
            {
                nameText.text = nameString;
                var sofaAttributeDictionary = sofa.attributeDictionary;

                var result = patternLine;
                // Example: "[#W#] x [#D#] cm" with W=200 and D=90 gives "200 x 90 cm", shown. If D
                // is "0", the line is hidden, because D is processed last.
                foreach (var parsedString in _parsedStrings)
                {
                    var attribute = DictExtensions.GetValueOrDefault(sofaAttributeDictionary, parsedString);
                    // A missing attribute leaves its placeholder in the text and does not change
                    // detect.
                    if (attribute != null)
                    {
                        foreach (var value in attribute.Values)
                        {
                            if (int.TryParse(value.Value, out var valueInt))
                            {
                                if (valueInt <= 0)
                                    detect = false;
                                else
                                    detect = true;
                            }
                            else
                            {
                                detect = true;
                            }
                            // Only the first value of an attribute finds the placeholder; later
                            // values replace nothing but still overwrite detect.
                            result = result.Replace("[#" + parsedString + "#]", value.Value);
                        }
                    }
                }

                valueText.text = result;
            }

            gameObject.SetActive(detect);
        }

        public override string GetValueTextString()
        {
            return valueText.text;
        }

        void ParsingStrings()
        {
            // The names are cached after the first call, so later changes to patternLine or
            // pattern are ignored.
            if (_parsedStrings != null) return;
            List<string> parses = new List<string>();
            Regex regex = new Regex(pattern);
            var matches = regex.Matches(patternLine);
            foreach (Match match in matches)
            {
                if (match.Success && match.Groups.Count > 0)
                {
                    var parsedString = match.Groups[1].Value;
                    parses.Add(parsedString);
                }
            }

            _parsedStrings = parses;
        }
    }
}
