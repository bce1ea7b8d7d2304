/*
 * Shows the Android sprite and hides the iOS one on Awake, whatever the platform.
 */
using UnityEngine;

namespace ValedoHome
{
	public class PlatformSwitchSprite : MonoBehaviour
	{
		[SerializeField]
		UISprite androidSprite;
		[SerializeField]
		UISprite iOSSprite;

		void Awake()
		{
			androidSprite.gameObject.SetActive(true);
			iOSSprite.gameObject.SetActive(false);
		}
	}
}
