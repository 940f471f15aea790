/*
 * Starts Firebase one second after Start and reports readiness through two static events. When the
 * asynchronous dependency check succeeds, OnFirebaseInitialized fires and RemoteConfig begins
 * fetching. RemoteConfig later calls OnFirebaseRemoteConfigServiceReadyStatus, which raises the
 * second event that AdController listens for. The RemoteConfig on this object is exposed
 * statically for lookups.
 */
using System;
using Firebase;
using UnityEngine;

[RequireComponent(typeof(RemoteConfig))]
public class FirebaseController : Singleton<FirebaseController>
{
    //Inititalization bool
    [HideInInspector]
    public bool isFirebaseInitialized;
    Firebase.DependencyStatus dependencyStatus = Firebase.DependencyStatus.UnavailableOther;
    public static RemoteConfig remoteConfig;

    #region EVENT HANDLERS

    public static event Action OnFirebaseInitialized;
    public static event Action OnFirebaseRemoteConfigServiceReady;

    #endregion

    void Start()
    {
        remoteConfig = GetComponent<RemoteConfig>();

        // Initialize Firebase Services
        Invoke("InitializeFirebase", 1f);
    }

    void InitializeFirebase()
    {
        // ContinueWith runs without a scheduler, so the handlers and the flag update may run on a
        // thread-pool thread rather than Unity's main thread.
        Firebase.FirebaseApp.CheckAndFixDependenciesAsync().ContinueWith(task =>
        {
            dependencyStatus = task.Result;
            if (dependencyStatus == Firebase.DependencyStatus.Available)
            {
                if (OnFirebaseInitialized != null)
                {
                    OnFirebaseInitialized();
                }

                isFirebaseInitialized = true;
            }
            else
            {
                Debug.LogError(
                  "Could not resolve all Firebase dependencies: " + dependencyStatus);
            }
        });
    }

    public void OnFirebaseRemoteConfigServiceReadyStatus()
    {
        if (OnFirebaseRemoteConfigServiceReady != null)
        {
            OnFirebaseRemoteConfigServiceReady();
        }
    }
}
