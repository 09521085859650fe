/*
 * Tracks whether wired and Bluetooth headsets are connected on Android and reads the music stream
 * volume, by calling the platform AudioManager through JNI. Awake looks up the audio service,
 * caches raw method IDs once and polls immediately. Update then polls every pollIntervalSeconds
 * and raises HeadsetStateChanged for each kind whose state differs from the previous poll. Any
 * failure goes through Error, which disables the component and makes IsFeatureSupported false for
 * good. The raw pointers come from jAudioService, which is held until OnDestroy disposes it.
 */
using System;
using UnityEngine;

public class AndroidHeadphoneDetector: MonoBehaviour
{
    public enum HeadsetKind
    {
        Wired,
        Bluetooth
    }

    public enum HeadsetState
    {
        Unknown,
        NotPlugged,
        Plugged
    }

    public delegate void HeadphonesStateChangeDelegate(HeadsetKind headsetKind, HeadsetState newState, bool isAnyHeadsetPlugged);

    public event HeadphonesStateChangeDelegate HeadsetStateChanged;

    /// <summary>
    /// Both start as Unknown, the enum default, and stay so if initialisation fails before the
    /// first poll.
    /// </summary>
    private HeadsetState wiredHeadsetState, bluetoothHeadsetState;
    /// <summary>
    /// Seconds accumulated since the last poll; Update subtracts the interval rather than
    /// resetting, so the remainder carries over.
    /// </summary>
    private float timer;
    /// <summary>
    /// Set only by Error and never cleared, so one failure stops detection for the component's
    /// lifetime.
    /// </summary>
    private bool error;

    public float pollIntervalSeconds = 0.5f;

    /// <summary>
    /// Kept for the component's lifetime because pjAudioService and the cached method IDs are taken
    /// from it.
    /// </summary>
    private AndroidJavaObject jAudioService;
    private IntPtr pjAudioService = IntPtr.Zero;

    private IntPtr pjmIsWiredHeadsetOn = IntPtr.Zero;
    private IntPtr pjmIsBluetoothHeadsetOn = IntPtr.Zero;
    private IntPtr pjmGetStreamVolume = IntPtr.Zero;


    private int cjAudioManagerStreamMusicConst = -1;
    private int cjStreamMaxVolume = -1;

    /// <summary>
    /// Argument arrays reused on every JNI call: an empty one for the parameterless headset queries
    /// and a single slot for the stream type.
    /// </summary>
    private jvalue[] jaEmpty = new jvalue[0];
    private jvalue[] jaOne = new jvalue[1];

    public HeadsetState WiredHeadsetState
    {
        get { return wiredHeadsetState; }
    }

    public HeadsetState BluetoothHeadsetState
    {
        get { return bluetoothHeadsetState; }
    }

    public bool AnyHeadsetPlugged
    {
        get { return wiredHeadsetState == HeadsetState.Plugged || bluetoothHeadsetState == HeadsetState.Plugged; }
    }

    public HeadsetState this[HeadsetKind kind]
    {
        get { return GetHeadsetState(kind); }
    }

    public float Volume
    {
        get { return GetVolume(); }
    }

    public bool IsFeatureSupported
    {
        get { return !error; }
    }

    private void Log(string fmt, params object[] prms)
    {
        string s = string.Format(fmt, prms);
        Debug.LogError(s);
    }

    private void LogInfo(string fmt, params object[] prms)
    {
        string s = string.Format(fmt, prms);
        Debug.LogWarning(s);
    }

    /// <summary>
    /// Walks UnityPlayer.currentActivity to the AUDIO_SERVICE system service, then caches that
    /// object's raw pointer, the method IDs used by polling, the STREAM_MUSIC constant and its
    /// maximum volume. Each failed step logs which lookup failed and returns false. The temporary
    /// Java wrappers are disposed by the using blocks, while jAudioService is kept.
    /// </summary>
    private bool InitJavaObjects()
    {
       
        using (var jUnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            if (jUnityPlayer == null)
            {
                Log("jUnityPlayer == null");
                return false;
            }
            
            using (var jCurrentActivity = jUnityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
            {
                if (jCurrentActivity == null)
                {
                    Log("jCurrentActivity == null");
                    return false;
                }
                
                using (var jContextClass = new AndroidJavaClass("android.content.Context"))
                {
                    if (jContextClass == null)
                    {
                        Log("jContextClass == null");
                        return false;
                    }
                    
                    var jContextAudioServiceConst = jContextClass.GetStatic<string>("AUDIO_SERVICE");
                    if (jContextAudioServiceConst == null)
                    {
                        Log("jContextAudioServiceConst == null");
                        return false;
                    }
                        
                    jAudioService = jCurrentActivity.Call<AndroidJavaObject>("getSystemService", jContextAudioServiceConst);
                    if (jAudioService == null)
                    {
                        Log("jAudioService == null");
                        return false;
                    }
                      
                    pjAudioService = jAudioService.GetRawObject();
                    if (pjAudioService == IntPtr.Zero)
                    {
                        Log("pjAudioService == null");
                        return false;
                    }
                            
                    pjmIsWiredHeadsetOn = AndroidJNIHelper.GetMethodID(jAudioService.GetRawClass(), "isWiredHeadsetOn");
                    if (pjmIsWiredHeadsetOn == IntPtr.Zero)
                    {
                        Log("pjmIsWiredHeadsetOn == IntPtr.Zero");
                        return false;
                    }
                            
                    // The Bluetooth state is taken from the AudioManager's isBluetoothA2dpOn
                    // query.
                    pjmIsBluetoothHeadsetOn = AndroidJNIHelper.GetMethodID(jAudioService.GetRawClass(), "isBluetoothA2dpOn");
                    if (pjmIsBluetoothHeadsetOn == IntPtr.Zero)
                    {
                        Log("pjmIsBluetoothHeadsetOn == IntPtr.Zero");
                        return false;
                    }
                }

                using (var jAudioManagerClass = new AndroidJavaClass("android.media.AudioManager"))
                {
                    if (jAudioManagerClass == null)
                    {
                        Log("jAudioManagerClass == null");
                        return false;
                    }
                    
                    cjAudioManagerStreamMusicConst = jAudioManagerClass.GetStatic<int>("STREAM_MUSIC");
                            
                    pjmGetStreamVolume = AndroidJNIHelper.GetMethodID(jAudioService.GetRawClass(), "getStreamVolume");
                    if (pjmGetStreamVolume == IntPtr.Zero)
                    {
                        Log("pjmGetStreamVolume == IntPtr.Zero");
                        return false;
                    }
                            
                    // A maximum of zero or less fails initialisation, which keeps GetVolume from
                    // dividing by it.
                    cjStreamMaxVolume = jAudioService.Call<int>("getStreamMaxVolume", cjAudioManagerStreamMusicConst);
                    if (cjStreamMaxVolume <= 0)
                    {
                        Log("cjStreamMaxVolume <= 0");
                        return false;
                    }
                    LogInfo("cjStreamMaxVolume = {0}", cjStreamMaxVolume);
                }
            }
        }
      
        return true;
    }

    private bool DetectHeadphonesPlugged()
    {
        if (pjAudioService == IntPtr.Zero || pjmIsWiredHeadsetOn == IntPtr.Zero || pjmIsBluetoothHeadsetOn == IntPtr.Zero)
        {
            Error();
            return false;
        }

        // Both queries run on every poll and overwrite the states, each mapping true to Plugged
        // and false to NotPlugged.
        bool result = AndroidJNI.CallBooleanMethod(pjAudioService, pjmIsWiredHeadsetOn, jaEmpty);
        wiredHeadsetState = result ? HeadsetState.Plugged : HeadsetState.NotPlugged;

        result = AndroidJNI.CallBooleanMethod(pjAudioService, pjmIsBluetoothHeadsetOn, jaEmpty);
        bluetoothHeadsetState = result ? HeadsetState.Plugged : HeadsetState.NotPlugged;

        return true;
    }

    /// <summary>
    /// Returns the music stream volume as a fraction of its maximum, or -1 when initialisation did
    /// not complete; for example a current volume of 6 with a maximum of 15 gives 0.4.
    /// </summary>
    private float GetVolume()
    {
        if (pjAudioService == IntPtr.Zero || pjmGetStreamVolume == IntPtr.Zero || cjStreamMaxVolume <= 0)
        {
            return -1f;
        }
        jaOne[0].i = cjAudioManagerStreamMusicConst;
        int val = AndroidJNI.CallIntMethod(pjAudioService, pjmGetStreamVolume, jaOne);
        return val / (float)cjStreamMaxVolume;
    }

    void OnDestroy()
    {
        // Releases the audio service and resets the cached handles and constants that GetVolume
        // checks, so later volume reads return -1.
        if (jAudioService != null)
        {
            jAudioService.Dispose();
            jAudioService = null;
            pjAudioService = IntPtr.Zero;
            pjmIsWiredHeadsetOn = IntPtr.Zero;
            pjmGetStreamVolume = IntPtr.Zero;
            cjStreamMaxVolume = -1;
            cjAudioManagerStreamMusicConst = -1;
        }
    }

    void Awake()
    {
        // A failed lookup disables the component; otherwise the first poll runs here, so the
        // states are known before the first Update.
        if (!InitJavaObjects())
        {
            Error();
        }
        else
        {
            Poll();
        }

        // Called with Unknown as the previous Bluetooth state whether or not initialisation
        // succeeded; Update later calls it with the old state whenever the Bluetooth state
        // changes.
        SetAudioSettings(HeadsetState.Unknown);
    }

    private void Poll()
    {
        if (error)
            return;

        if (!DetectHeadphonesPlugged())
        {
            Error();
        }
    }

    private void Error()
    {
        // Disabling the component stops Update, so polling and change events end here.
        enabled = false;
        Debug.Log("BluetoothHeadset enabled = false");
        error = true;
        LogInfo("Error detecting Headphones Plugged : platform does not support the feature");
    }

    void SetAudioSettings(HeadsetState prevBluetoothState)
    {

    }

    void Update()
    {
        if (error)
        {
            enabled = false;
            Debug.Log("BluetoothHeadset enabled = false");
            return;
        }
        timer += Time.deltaTime;
        // For example, with an interval of 0.5 a timer of 0.53 triggers a poll and leaves 0.03
        // toward the next one.
        if (timer >= pollIntervalSeconds)
        {
            timer -= pollIntervalSeconds;
            var prevWired = wiredHeadsetState;
            var prevBluetooth = bluetoothHeadsetState;
            try
            {
                Poll();
            }
            catch (Exception)
            {
                Error();
            }
            // Computed once after both states update, so both events from one poll report the same
            // value.
            var any = AnyHeadsetPlugged;
            if (prevWired != wiredHeadsetState && HeadsetStateChanged != null)
            {
                HeadsetStateChanged(HeadsetKind.Wired, wiredHeadsetState, any);
            }
            if (prevBluetooth != bluetoothHeadsetState)
            {
                // The audio settings hook runs on any Bluetooth change, even with no event
                // subscribers.
                SetAudioSettings(prevBluetooth);
                if (HeadsetStateChanged != null)
                {
                    HeadsetStateChanged(HeadsetKind.Bluetooth, bluetoothHeadsetState, any);
                }
            }
        }
    }

    public HeadsetState GetHeadsetState(HeadsetKind kind)
    {
        switch (kind)
        {
            case HeadsetKind.Wired:
                return wiredHeadsetState;
            case HeadsetKind.Bluetooth:
                return bluetoothHeadsetState;
            default:
                // Only the two defined kinds are valid; any other cast value throws.
                throw new IndexOutOfRangeException();
        }
    }
}
