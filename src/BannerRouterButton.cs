/*
 * Shows a rotating promo icon on a timer once the banner router is ready. After firstShowDelay
 * seconds it asks the router for a random icon, waits for its texture, scales it in, keeps it up
 * for rotationPeriod seconds, scales it out and schedules the next attempt after delayPeriod. If
 * the router returns no icon, it simply tries again after delayPeriod. A click reports the current
 * file back to the router.
 */
using Mimenia.SDK.BannerRouter;
using Mimenia.SDK.Tools;
using Mimenia.SDK.GUI;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

public class BannerRouterButton : BannerButton
{
	[SerializeField]
	protected TweenScale scaler;

	[SerializeField]
	protected int rotationPeriod = 8;

	[SerializeField]
	protected int firstShowDelay = 15;

	[SerializeField]
	protected int delayPeriod = 30;

	private void Awake()
	{
		// Kept hidden until WaitAndReset has an icon with a loaded texture.
		scaler.gameObject.SetActive(false);
		if (!BannerRouter.IsInitialized)
		{
			BannerRouter.OnInitialized += OnInitialized;
		}
		else
		{
			OnInitialized();
		}
	}

	private void OnDestroy()
	{
		BannerRouter.OnInitialized -= OnInitialized;
	    Clocks.Unsubscribe(this);
	}

	private void OnInitialized()
	{
		StartTimer(firstShowDelay);
	}

	private void StartTimer(int _time)
	{
		Clocks.Subscribe(this, Clocks.UnixTime + _time, ShowIcon);
	}

	private void ShowIcon()
	{
		StopAllCoroutines();
		// The current file's checksum, or an empty string before any icon has been shown, is
		// passed to the router along with the request.
		myFile = BannerRouter.GetRandomIcon(myFile == null ? string.Empty : myFile.Checksum);
		if(myFile != null)
		{
			GUIManager.Instance.CallInQueue(() =>
			{
				
					Clocks.Coroutine(WaitAndReset());

			});
		}
		else
		{
			StartTimer(delayPeriod);
		}
	}

	private IEnumerator WaitAndReset()
	{
		if(myFile != null)
		{
			var loader = myFile.GetTextureAsync();

			while(!loader.IsCompleted)
			{
				yield return null;
			}

			scaler.gameObject.SetActive(true);
			scaler.ResetToBeginning();
			scaler.PlayForward();
			base.Init(myFile);
			Mimenia.SDK.Statistics.SetEvent("ICON_SHOW", myFile.Checksum);
				
			yield return new WaitForSeconds(rotationPeriod);

			scaler.PlayReverse();
			// Polls each frame until the scale-out tween has stopped, so the object is not hidden
			// mid-animation.
			while(scaler.enabled)
			{
				yield return null;
			}
		}
		
		yield return null;
		StartTimer(delayPeriod);
		scaler.gameObject.SetActive(false);
	}

	public override void OnPointerClick(PointerEventData _eventData)
	{
		BannerRouter.ClickIcon(myFile);
	}
}
