/*
 * Watches letter keys for typed code words: typing password shows every SecretUI object and typing
 * hidePassword hides them, each optionally with a sound. Letters go into a rolling buffer, which
 * is cleared after resetInputTime seconds pass without a new letter.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;
using PelraTro.SelteVelCore.Data.Entry;
using Crosstales.FB;
using FileExtension.sdk.Tools;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using UnityEngine.SceneManagement;

public class SecretUIManager : MonoBehaviour
{
		public string password = "iddqd";
		public string hidePassword = "dqddi";
		public float resetInputTime = 1;

		private float resetTime = 0;

		private string inputString = "";

		private List<KeyCode> keyCodes;

		/// <summary>
		/// Static, so one shared state covers all instances.
		/// </summary>
		public static bool displaySecretUI;

		public AudioClip showSound;
		public AudioClip hideSound;

		void Start ()
		{
				initKeyCodes ();
		}

		private void initKeyCodes ()
		{
				// Only A to Z are watched; digits and other keys never enter the buffer.
				keyCodes = new List<KeyCode> (128);
				for (var i = KeyCode.A; i <= KeyCode.Z; i++) {
						keyCodes.Add (i);
				}
		}
		
		void Update ()
		{
				if (Input.anyKeyDown) {
						updateInput ();
				}
				incremntTime ();
		}

		public void updateInput ()
		{
				KeyCode pressed = KeyCode.None;
				// Only the first matching letter in the list is taken per frame.
				for (int i = 0; i < keyCodes.Count; i++) {
						KeyCode key = keyCodes [i];
						if (Input.GetKeyDown (key)) {
								pressed = key;
								break;
				
						}
				}

				if (pressed != KeyCode.None) {
						var value = pressed.ToString ();
						inputString += value;
						// Keeps the buffer at password.Length letters by dropping the oldest: with
						// a five-letter password, six typed letters become the last five.
						// hidePassword is compared with the same buffer, so it can match only if
						// it is no longer than password.
						if (inputString.Length > password.Length) {
								inputString = inputString.Substring (1, password.Length);
						}
						if (validateInputString ()) {
								showUI (true);
						}
						if (validateInputStringForHide ()) {
								showUI (false);
						}
				
						// Resetting here means the timeout is measured from the last letter typed.
						resetTime = 0;
				}
		}

        public void incremntTime()
        {
                resetTime += Time.deltaTime;

                if (resetTime > resetInputTime)
                {
                        resetTime = 0;
                        inputString = "";
                }

        }
    
        /// <summary>
        /// KeyCode names are uppercase, so both sides are lowercased before comparing.
        /// </summary>
        public bool validateInputString ()
        {
                if(string.IsNullOrEmpty(inputString)) return false;
                if(string.IsNullOrEmpty(password)) return false;
                return inputString.ToLower() == password.ToLower();
        }

        public bool validateInputStringForHide()
        {
                if(string.IsNullOrEmpty(inputString)) return false;
                if(string.IsNullOrEmpty(hidePassword)) return false;
                return inputString.ToLower() == hidePassword.ToLower();
        }

		public void showUI (bool value, bool  withSound = true)
		{
				Debug.Log ("Secret UI is " + (value ? "displayed" : "hided"));
				displaySecretUI = value;
				// FindObjectsOfTypeAll also returns inactive objects, which FindObjectsOfType
				// would skip.
				Resources.FindObjectsOfTypeAll<SecretUI>().ToList().ForEach(f => f.gameObject.SetActive(value));
                if (withSound)
                {
					playSound (value);
				}

		}

		public void playSound (bool show)
		{
				// Sets the global listener volume to full and unpauses audio before playing.
				AudioListener.volume = 1f;
				AudioListener.pause = false;

				if (show) {
						if (showSound != null) {
								// Reuses this object's AudioSource or adds one that does not play
								// on awake.
								var audio = GetComponent<AudioSource> ();
								if (audio == null) {
										audio = gameObject.AddComponent<AudioSource> ();
										audio.playOnAwake = false;
								}

								audio.clip = showSound;
								audio.Play ();
						}
				} else {
						if (hideSound != null) {
								var audio = GetComponent<AudioSource> ();
								if (audio == null) {
										audio = gameObject.AddComponent<AudioSource> ();
										audio.playOnAwake = false;
								}

								audio.clip = hideSound;
								audio.Play ();
						}
				}

		}
}
