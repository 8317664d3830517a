/*
 * Reports which app store the build belongs to, as an enum or as a name string. Both methods first
 * check Application.platform, so Windows Store players, iPhone, Android and OSX players always get
 * a fixed store. Any other platform, such as the editor, falls back to the m_store field.
 */
using UnityEngine;

public class StoreDefiner : Velralix.Common.Singleton<StoreDefiner>
{
	public enum Store
	{
		Unknown,
		GooglePlay,
		AppleAppStore,
		AmazonApps,
		SamsungApps,
		MacAppStore,
		TizenStore,
		WindowsStore,
		MoolahAppStore,
		XiaomiMiPay,
	}
	public Store m_store;

	public string GetCurrStoreName()
	{
		string ret = string.Empty;
		switch (Application.platform)
		{
		case RuntimePlatform.WSAPlayerX64:
		case RuntimePlatform.WSAPlayerX86:
			ret = "WinRT";
			break;
		case RuntimePlatform.IPhonePlayer:
			ret = "AppleAppStore";
			break;
		case RuntimePlatform.Android:
			ret = "GooglePlay";
			break;
		case RuntimePlatform.OSXPlayer:
			ret = "MacAppStore";
			break;
		default:
			switch (m_store)
			{
			case Store.AppleAppStore:
				ret = "AppleAppStore";
				break;
			case Store.GooglePlay:
				ret = "GooglePlay";
				break;
			case Store.AmazonApps:
				ret = "AmazonApps";
				break;
			case Store.SamsungApps:
				ret = "SamsungApps";
				break;
			case Store.WindowsStore:
				ret = "WinRT";
				break;
			case Store.XiaomiMiPay:
				ret = "XiaomiMiPay";
				break;
			case Store.TizenStore:
				ret = "TizenStore";
				break;
			case Store.MoolahAppStore:
				ret = "MoolahAppStore";
				break;
			// Unknown and MacAppStore both land here. For example, with m_store set to MacAppStore
			// on a Windows player, this gives "GooglePlay", while GetCurrStore returns
			// MacAppStore.
			default:
				ret = "GooglePlay";
				break;
			}
			break;
		}
		return ret;
	}
	public Store GetCurrStore()
	{
		Store ret = Store.Unknown;
		switch (Application.platform)
		{
		case RuntimePlatform.WSAPlayerX64:
		case RuntimePlatform.WSAPlayerX86:
			ret = Store.WindowsStore;
			break;
		case RuntimePlatform.IPhonePlayer:
			ret = Store.AppleAppStore;
			break;
		case RuntimePlatform.Android:
			ret = Store.GooglePlay;
			break;
		case RuntimePlatform.OSXPlayer:
			ret = Store.MacAppStore;
			break;
		default:
			ret = m_store;
			break;
		}
		return ret;
	}
}
