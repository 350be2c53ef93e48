/*
 * Polls the Windows wininet connection state every half second, passes each change of its flag
 * bits to OnInternetActivityChange, and fades the target's CanvasGroup in while offline and out
 * while connected. A single coroutine does this work: Start launches it, OnDisable stops it and
 * OnEnable restarts it.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections;
using UnityEngine;
using DG.Tweening;

public class InternetActivityIndicator : MonoBehaviour
{

		/// <summary>
		/// Flag bits as set in the out value of InternetGetConnectedState; several may be combined.
		/// </summary>
		public enum InternetReachability
		{
				INTERNET_CONNECTION_CONFIGURED = 0x40,
				INTERNET_CONNECTION_LAN = 0x02,
				INTERNET_CONNECTION_MODEM = 0x01,
				INTERNET_CONNECTION_MODEM_BUSY = 0x08,
				INTERNET_CONNECTION_OFFLINE = 0x20,
				INTERNET_CONNECTION_PROXY = 0x04,
				INTERNET_RAS_INSTALLED = 0x10
		}

		public GameObject target;

		[DllImport ("wininet.dll")]
		private extern static bool InternetGetConnectedState (out int Description, int ReservedValue);

		public static bool IsConnectedToInternet (ref int state)
		{
				int _ret;              
				var _result = InternetGetConnectedState (out _ret, 0);
				state = _ret;
				return _result;
		}

		/// <summary>
		/// Flags from the last poll; starts at 32, the OFFLINE bit.
		/// </summary>
		int previewValueOfInternetReachability = 32;
		/// <summary>
		/// The empty default lets the loop invoke the delegate without a null check.
		/// </summary>
		public Action<int, bool> OnInternetActivityChange = (a, b) => {
		};

		private void Start ()
		{
				StartCoroutine (UpdateInternetActivityLoop ());
		}

		private bool disabled;

		private void OnDisable ()
		{
				disabled = true;
				StopAllCoroutines ();
		}

		private void OnEnable ()
		{
				// OnEnable also runs before Start on the first enable; this flag keeps that call
				// from starting a second loop.
				if (disabled) {
						disabled = false;
						StartCoroutine (UpdateInternetActivityLoop ());
				}
		}

		IEnumerator UpdateInternetActivityLoop ()
		{

				if (target == null) {
						yield break;
				}

				var _canvas = target.GetComponent<CanvasGroup> ();
				if (_canvas == null) {
						_canvas = target.AddComponent<CanvasGroup> ();
						// A newly added group starts at alpha 0, so the indicator begins hidden.
						_canvas.alpha = 0;
				}

				bool _startCoroutine = true;

				yield return null;
				while (true) {
						int _currentRechability = 32;
						var _isConnectedToInternet = IsConnectedToInternet (ref _currentRechability);
						// The first pass always reports, which gives subscribers an initial state
						// even when the flags are still 32.
						if (_currentRechability != previewValueOfInternetReachability || _startCoroutine) {
								Debug.Log (String.Format ("internetReachability was: {0} has become: {1} reachable: {2}", previewValueOfInternetReachability,
										   _currentRechability, _isConnectedToInternet ? "YES" : "NO"));
								_startCoroutine = false;
								previewValueOfInternetReachability = _currentRechability;
								try {
										OnInternetActivityChange (_currentRechability, _isConnectedToInternet);
								} catch (Exception e) {
										Debug.LogError ("InternetActivityIndicator updateInternetActivityLoop " + e.Message);
								}
						}
						// The exact alpha checks start a fade only from fully shown or fully
						// hidden, so a running fade is not restarted on every poll. After fading
						// out, the target is deactivated unless it is this object.
						if (_isConnectedToInternet && _canvas.alpha == 1) {
								_canvas.DOKill (false);
								_canvas.DOFade (0, 0.5f).SetEase (Ease.Linear).OnComplete (() => {
										if (_canvas.gameObject != this.gameObject) {
												_canvas.gameObject.SetActive (false);
										}
								});
						}
						if (!_isConnectedToInternet && _canvas.alpha == 0) {
								if (_canvas.gameObject != this.gameObject) {
										_canvas.gameObject.SetActive (true);
								}
								_canvas.DOKill (false);
								_canvas.DOFade (1, 0.5f).SetEase (Ease.Linear);
						}

						yield return new WaitForSeconds (0.5f);
				}
		}

}
