/*
 * Returns the absolute path of Android's shared public Downloads directory, asking
 * android.os.Environment through Unity's Java bridge for the folder constant and its File object.
 */
using System;
using UnityEngine;

public static class AndroidFolders
{
    public static string GetDownloadsFolder()
    {
        var clsEnvir = new AndroidJavaClass("android.os.Environment");
        string downloadsPath = clsEnvir.GetStatic<string>("DIRECTORY_DOWNLOADS");
        AndroidJavaObject path = clsEnvir.CallStatic<AndroidJavaObject>("getExternalStoragePublicDirectory", downloadsPath);
        string absolutePath = path.Call<string>("getAbsolutePath");
        return absolutePath;
    }
}
