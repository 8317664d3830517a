/*
 * Keeps the game's saved values in one JSON object held in static fields. It is loaded once from
 * PlayerPrefs and written back on Save or on application quit. Each value is stored as an encoded
 * string under its key, and the whole serialized object is encoded again with m_dataSecureKey.
 * Typed Get calls return the default and record it when a key is missing, so that default is
 * persisted by the next save. Load must run, as Awake does, before any static Set or Get, since
 * those use the JSON object directly.
 */
using System;
using System.Text;
using System.IO;
using UnityEngine;


public class SaveSystem : Velralix.Common.Singleton<SaveSystem>
{
	private static TimeSpan m_elapsedTimeSpanLastSave;
	private static bool m_isLoaded;
	private static string m_localPath;
	private const string SAVE_NAME = "data";
	private const string SAVE_TIME_KEY = "save_data_time";
	private static Boomlagoon.JSON.JSONObject m_jsonData;
	public string m_dataSecureKey = string.Empty;

	public static event Action OnLoaded = delegate { };
	public static event Action OnWillSave = delegate { };

	private static Boomlagoon.JSON.JSONObject JsonData { get { return m_jsonData; } }
	public bool IsLoaded { get { return m_isLoaded; } }
	public double SecondsSinceLastSave { get { return m_elapsedTimeSpanLastSave.TotalSeconds; } }
	public double MinutesSinceLastSave { get { return m_elapsedTimeSpanLastSave.TotalMinutes; } }
	public double HoursSinceLastSave { get { return m_elapsedTimeSpanLastSave.TotalHours; } }
	public double DaysSinceLastSave { get { return m_elapsedTimeSpanLastSave.TotalDays; } }

	#region Mono Functions
	private void Awake()
	{
		m_localPath = Path.Combine(Application.persistentDataPath, "data.xml");

		Load();
	}
    #endregion

    #region Custom Functions
    public void Load()
	{
		if (m_isLoaded == false)
		{
			// The flag is static and is set before loading, so later calls from any instance skip
			// the work.
			m_isLoaded = true;


			string dataString = LoadDataString();
			m_jsonData = Boomlagoon.JSON.JSONObject.Parse(dataString);
			// Empty or unparseable data falls back to an empty object, so a first run starts with
			// no keys.
			if (m_jsonData == null)
				m_jsonData = new Boomlagoon.JSON.JSONObject();


			string savedDateTimeString = PlayerPrefs.GetString(SAVE_TIME_KEY, string.Empty);

			DateTime savedDateTime;

			TimeSpan elapsedTimeSpan = new TimeSpan(0, 0, 0, 0);

			// With no saved time, or one that fails to parse, the elapsed time stays zero. Saved
			// at 10:00 and loaded at 12:30 gives HoursSinceLastSave of 2.5.
			if (savedDateTimeString.Length > 0 && DateTime.TryParse(savedDateTimeString, out savedDateTime))
				elapsedTimeSpan = DateTime.Now.Subtract(savedDateTime);

			m_elapsedTimeSpanLastSave = elapsedTimeSpan;

			OnLoaded();
		}
	}

	/// <summary> Get save data string. </summary>
	public string LoadDataString()
	{
		return Velralix.Common.CryptString.Decode(PlayerPrefs.GetString(SAVE_NAME, string.Empty), m_dataSecureKey);
	}
	/// <summary> Set save data string. </summary>
	public void SaveDataString(string str)
	{
		PlayerPrefs.SetString(SAVE_NAME, Velralix.Common.CryptString.Encode(str, m_dataSecureKey));
	}

	private void OnApplicationPause(bool pauseState)
	{
	}
	private void OnApplicationQuit()
	{
		Save();

	}

	public void Save()
	{
		// Subscribers run first, so values they Set are included in the JSON serialized below.
		OnWillSave();

		PlayerPrefs.SetString(SAVE_TIME_KEY, DateTime.Now.ToString());

		SaveDataString(JsonData.ToString());
		// PlayerPrefs.Save writes both keys to disk now rather than leaving it to Unity.
		PlayerPrefs.Save();
	}

	#region SaveData Functions

	public static void Set(string key, string value)
	{
		JsonData.Add(key, Velralix.Common.CryptString.Encode(value, string.Empty));
	}
    public static void Set(string key, bool value)
    {
		// Bools are stored as "1" or "0", and Get(key, bool) reads them back as true when the
		// integer is greater than zero.
		string val = "0";
		if (value)
			val = "1";

        Set(key, val);
    }
	public static void Set(string key, int value)
	{
		Set(key, value.ToString());
	}
	public static void Set(string key, float value)
	{
		Set(key, value.ToString());
	}

	public static bool Get(string key, bool defaultValue)
	{
		bool result = defaultValue;

		if (JsonData.ContainsKey(key))
		{
			int val = Convert.ToInt32(GetStringFromJSON(key));
			if (val > 0)
				result = true;
			else
				result = false;
		}
		else
		{
			int val = 0;
			if (defaultValue == true)
				val = 1;
			Set(key, val);
		}

		return result;
	}
	public static string Get(string key, string defaultValue)
	{
		string result = defaultValue;

		if (JsonData.ContainsKey(key))
		{
			result = GetStringFromJSON(key);
		}
		else
		{
			Set(key, defaultValue);
		}

		return result;
	}
	public static int Get(string key, int defaultValue)
	{
		int result = defaultValue;

		if (JsonData.ContainsKey(key))
		{
			// Parsing through double accepts strings such as "3.0". Convert.ToInt32 then rounds to
			// the nearest even number, so "2.5" gives 2.
			result = Convert.ToInt32(Convert.ToDouble(GetStringFromJSON(key)));
		}
		else
		{
			Set(key, defaultValue.ToString());
		}

		return result;
	}
	public static float Get(string key, float defaultValue)
	{
		float result = defaultValue;

		if (JsonData.ContainsKey(key))
		{
			result = (float)Convert.ToDouble(GetStringFromJSON(key));
		}
		else
		{
			Set(key, defaultValue.ToString());
		}

		return result;
	}

	private static string GetStringFromJSON(string key)
    {
        // The indexer is used only after callers have checked ContainsKey, so the key is known to
        // exist here.
        return Velralix.Common.CryptString.Decode(JsonData[key].Str, string.Empty);
    }

    #endregion

    #endregion

}
