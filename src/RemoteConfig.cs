/*
 * Fetches Firebase Remote Config after Firebase reports it is initialized, and serves typed
 * lookups with defaults supplied by the caller. Initialization sets an empty default set and
 * starts a fetch with a two-hour cache window. On a successful fetch, the values are activated,
 * every key is copied into allKeys, the ready flag is set and FirebaseController raises its ready
 * event. A lookup returns the remote value only for a key in allKeys and returns the caller's
 * default otherwise.
 */
using System;
using Firebase;
using UnityEngine;
using Firebase.RemoteConfig;
using System.Threading.Tasks;
using System.Collections.Generic;

public class RemoteConfig : MonoBehaviour
{
    [HideInInspector]
    public bool isSeviceReady;
    /// <summary>
    /// Empty until a fetch succeeds, so before then every getter returns its default.
    /// </summary>
    private List<string> allKeys = new List<string>();
    private TimeSpan DataFetchTimeSpan = new TimeSpan(2, 0, 0); // 2 Hours

    void OnEnable()
    {
        FirebaseController.OnFirebaseInitialized += OnFirebaseInitializedEvent;
    }

    void OnDisable()
    {
        FirebaseController.OnFirebaseInitialized -= OnFirebaseInitializedEvent;
    }

    void OnFirebaseInitializedEvent()
    {
        // Initialize Valiables and Fetch Data
        InitializeRemoteConfig();
    }

    void InitializeRemoteConfig()
    {
        // Populate Default Values
        Dictionary<string, object> RemoteConfigDefaults = new Dictionary<string, object>();

        FirebaseRemoteConfig.SetDefaults(RemoteConfigDefaults);

        // Initiate data fetch asynchronously
        FetchDataAsync();
    }

    public Task FetchDataAsync()
    {
        // Cached values younger than DataFetchTimeSpan can satisfy the fetch without contacting
        // the server.
        Task fetchTask = FirebaseRemoteConfig.FetchAsync(DataFetchTimeSpan);
        return fetchTask.ContinueWith(FetchComplete);
    }

    /// <summary>
    /// Any status other than Success leaves the service not ready and raises no event. This method
    /// does not retry.
    /// </summary>
    void FetchComplete(Task fetchTask)
    {
        var info = FirebaseRemoteConfig.Info;

        switch (info.LastFetchStatus)
        {
            case LastFetchStatus.Success:
                FirebaseRemoteConfig.ActivateFetched();

                // Populate all info keys
                FetchAllKeys();

                isSeviceReady = true;

                // Call external method on service is ready
                Singleton<FirebaseController>.Instance.OnFirebaseRemoteConfigServiceReadyStatus();
                break;
        }
    }

    void FetchAllKeys()
    {
        IEnumerable<string> keys = FirebaseRemoteConfig.Keys;
        // Keys are appended without clearing the list first.
        foreach (string key in keys)
        {
            allKeys.Add(key);
        }
    }

    #region GET VALUES

    public string GetString(string key, string defaultValue)
    {
        // Contains scans the key list in order on every lookup.
        if (allKeys.Contains(key))
        {
            return FirebaseRemoteConfig.GetValue(key).StringValue;
        }

        return defaultValue;
    }

    public long GetLong(string key, long defaultValue)
    {
        if (allKeys.Contains(key))
        {
            return FirebaseRemoteConfig.GetValue(key).LongValue;
        }

        return defaultValue;
    }

    public bool GetBoolean(string key, bool defaultValue)
    {
        if (allKeys.Contains(key))
        {
            return FirebaseRemoteConfig.GetValue(key).BooleanValue;
        }

        return defaultValue;
    }

    public double GetDouble(string key, double defaultValue)
    {
        if (allKeys.Contains(key))
        {
            return FirebaseRemoteConfig.GetValue(key).DoubleValue;
        }

        return defaultValue;
    }

    #endregion
}
