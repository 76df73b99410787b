/*
 * Holds the tuning values for shot replay, for the following and putting cameras, and for the
 * per-surface rolling tables, all as static fields that other code reads directly. Save writes
 * each mutable value to PlayerPrefs under a key spelled like the field, with ".x"/".y"/".z" for
 * vector parts and "[i]" for array entries. Load reads those keys back and uses its own literal
 * fallback for any key not yet stored. Until Load runs, the field initializers apply. The readonly
 * fields and CheckDelay are left untouched by both Save and Load.
 */
using UnityEngine;

public class GlobalSettings
{
    /// <summary>
    /// This field, ZoomRatio and SamplingCount are readonly, so they cannot be reassigned at run
    /// time and keep their initializer values.
    /// </summary>
    public readonly static float LineAnimitionTimePerLine = 1.2f;
    public readonly static float ZoomRatio = 3;
    public readonly static float SamplingCount = 64;
    


    //공이 착지한 후 얼마나 재생할지
    public  static float PlayTimeOneShot = 8;
    //기준거리 설정
    public static float PlayTimeOneShot_DefaultDistance = 250;
    //100yard 이하에선 ?만큼 보여주도록 한다.
    public static float PlayTimeOneShot_Min = 4;
    //400yard 이상에선 ?만큼 보여주도록 한다.
    public static float PlayTimeOneShot_Max = 8;
    
    //공이 착지한 후 얼마나 재생할지
    public static float PlayTime_OnGreen_OneShot = 6;
    //기준거리 설정
    public static float PlayTime_OnGreen_OneShot_DefaultDistance = 250;
    //100yard 이하에선 ?만큼 보여주도록 한다.
    public static float PlayTime_OnGreen_OneShot_Min = 4;
    //400yard 이상에선 ?만큼 보여주도록 한다.
    public static float PlayTime_OnGreen_OneShot_Max = 6;

    /// <summary>
    /// Load changes only this field, and Vector3 is a value type, so any copy of it taken before
    /// Load runs keeps the initializer value.
    /// </summary>
    public static Vector3 default_camera_localposition = new Vector3( 0, 3, 9 );
    /// <summary>
    /// This vector and PuttingCamera_Smooth are stored as three floats under keys such as
    /// "FollowingCamera_Smooth.x". Renaming the field does not change the key. Changing a key
    /// string leaves the old saved value unread, and Load then falls back to its literal.
    /// </summary>
    public static Vector3 FollowingCamera_Smooth = new Vector3(  5, 4, 7 );
    public static Vector3 PuttingCamera_Smooth = new Vector3( 2, 4, 6 );
    /// <summary>
    /// When their keys are missing, Load falls back to 1 for all four delays, so on a device with
    /// nothing saved they each read 1 after Load.
    /// </summary>
    public static float   FollowingCameraDelay = 1;
    public static float   FollowingCameraDelay_onGreen = 0.5f;
    public static float   BatchShotDelay = 1.2f;
    public static float   BatchShotDelay_onGreen = 1f;

    /// <summary>
    /// Save and Load address these tables by fixed index (0-5, 0-4, 0-3 and 0-1), so the arrays
    /// must keep lengths 6, 5, 4 and 2. A shorter array makes Save throw IndexOutOfRangeException,
    /// and extra entries are neither saved nor loaded. Load writes into the existing arrays, so
    /// references to them held elsewhere see the loaded values.
    /// </summary>
    public static float[] BoundingRolling_Fairway_200 = new float[]{ 0.93f, 0.96f, 0.98f, 0.99f, 0.995f, 0f };
    public static float[] BoundingRolling_Fairway_125 = new float[]{ 0.93f, 0.96f, 0.98f, 0.99f, 0f };
    public static float[] BoundingRolling_Fairway     = new float[]{ 0.94f, 0.97f, 0.99f, 0f };
    public static float[] BoundingRolling_Rough       = new float[]{ 0.99f, 0.995f };

    /// <summary>
    /// Save does not write this value and Load does not read it, so a change to it lasts only for
    /// the current run.
    /// </summary>
    public static float CheckDelay = 20;

    /// <summary>
    /// Writes each mutable setting with PlayerPrefs.SetFloat, then calls PlayerPrefs.Save so the
    /// values reach disk now rather than at application quit. Each key string here must match the
    /// one in Load character for character, or the saved value is never read back.
    /// </summary>
    public static void Save()
    {
        PlayerPrefs.SetFloat( "FollowingCameraDelay", FollowingCameraDelay );
        PlayerPrefs.SetFloat( "FollowingCameraDelay_onGreen", FollowingCameraDelay_onGreen );
        PlayerPrefs.SetFloat( "BatchShotDelay", BatchShotDelay );
        PlayerPrefs.SetFloat( "BatchShotDelay_onGreen", BatchShotDelay_onGreen );
        PlayerPrefs.SetFloat( "default_camera_localposition.x", default_camera_localposition.x );
        PlayerPrefs.SetFloat( "default_camera_localposition.y", default_camera_localposition.y );
        PlayerPrefs.SetFloat( "default_camera_localposition.z", default_camera_localposition.z );
        PlayerPrefs.SetFloat( "FollowingCamera_Smooth.x", FollowingCamera_Smooth.x );
        PlayerPrefs.SetFloat( "FollowingCamera_Smooth.y", FollowingCamera_Smooth.y );
        PlayerPrefs.SetFloat( "FollowingCamera_Smooth.z", FollowingCamera_Smooth.z );
        PlayerPrefs.SetFloat( "PuttingCamera_Smooth.x", PuttingCamera_Smooth.x );
        PlayerPrefs.SetFloat( "PuttingCamera_Smooth.y", PuttingCamera_Smooth.y );
        PlayerPrefs.SetFloat( "PuttingCamera_Smooth.z", PuttingCamera_Smooth.z );
        PlayerPrefs.SetFloat( "PlayTimeOneShot", PlayTimeOneShot);
        PlayerPrefs.SetFloat( "PlayTimeOneShot_DefaultDistance", PlayTimeOneShot_DefaultDistance);
        PlayerPrefs.SetFloat( "PlayTimeOneShot_Min", PlayTimeOneShot_Min);
        PlayerPrefs.SetFloat( "PlayTimeOneShot_Max", PlayTimeOneShot_Max);
        PlayerPrefs.SetFloat( "PlayTime_OnGreen_OneShot", PlayTime_OnGreen_OneShot);
        PlayerPrefs.SetFloat( "PlayTime_OnGreen_OneShot_DefaultDistance", PlayTime_OnGreen_OneShot_DefaultDistance);
        PlayerPrefs.SetFloat( "PlayTime_OnGreen_OneShot_Min", PlayTime_OnGreen_OneShot_Min);
        PlayerPrefs.SetFloat( "PlayTime_OnGreen_OneShot_Max", PlayTime_OnGreen_OneShot_Max);
        PlayerPrefs.SetFloat( "BoundingRolling_Fairway_200[0]", BoundingRolling_Fairway_200[0] );
        PlayerPrefs.SetFloat( "BoundingRolling_Fairway_200[1]", BoundingRolling_Fairway_200[1] );
        PlayerPrefs.SetFloat( "BoundingRolling_Fairway_200[2]", BoundingRolling_Fairway_200[2] );
        PlayerPrefs.SetFloat( "BoundingRolling_Fairway_200[3]", BoundingRolling_Fairway_200[3] );
        PlayerPrefs.SetFloat( "BoundingRolling_Fairway_200[4]", BoundingRolling_Fairway_200[4] );
        PlayerPrefs.SetFloat( "BoundingRolling_Fairway_200[5]", BoundingRolling_Fairway_200[5] );
        PlayerPrefs.SetFloat( "BoundingRolling_Fairway_125[0]", BoundingRolling_Fairway_125[0] );
        PlayerPrefs.SetFloat( "BoundingRolling_Fairway_125[1]", BoundingRolling_Fairway_125[1] );
        PlayerPrefs.SetFloat( "BoundingRolling_Fairway_125[2]", BoundingRolling_Fairway_125[2] );
        PlayerPrefs.SetFloat( "BoundingRolling_Fairway_125[3]", BoundingRolling_Fairway_125[3] );
        PlayerPrefs.SetFloat( "BoundingRolling_Fairway_125[4]", BoundingRolling_Fairway_125[4] );
        PlayerPrefs.SetFloat( "BoundingRolling_Fairway[0]",     BoundingRolling_Fairway[0] );
        PlayerPrefs.SetFloat( "BoundingRolling_Fairway[1]",     BoundingRolling_Fairway[1] );
        PlayerPrefs.SetFloat( "BoundingRolling_Fairway[2]",     BoundingRolling_Fairway[2] );
        PlayerPrefs.SetFloat( "BoundingRolling_Fairway[3]",     BoundingRolling_Fairway[3] );
        PlayerPrefs.SetFloat( "BoundingRolling_Rough[0]",       BoundingRolling_Rough[0] );
        PlayerPrefs.SetFloat( "BoundingRolling_Rough[1]",       BoundingRolling_Rough[1] );
        PlayerPrefs.Save();
    }
    /// <summary>
    /// GetFloat returns its second argument when the key is absent. These literals, not the field
    /// initializers, are therefore what a fresh install gets once Load has run. A key already
    /// stored by Save always wins over the fallback.
    /// </summary>
    public static void Load()
    {
        FollowingCameraDelay = PlayerPrefs.GetFloat( "FollowingCameraDelay", 1f );
        FollowingCameraDelay_onGreen = PlayerPrefs.GetFloat( "FollowingCameraDelay_onGreen", 1f );
        BatchShotDelay = PlayerPrefs.GetFloat( "BatchShotDelay", 1f );
        BatchShotDelay_onGreen = PlayerPrefs.GetFloat( "BatchShotDelay_onGreen",  1f );
        // Component assignment compiles only because default_camera_localposition is a field. If
        // it became a property, these lines would have to build a new Vector3 and assign it whole.
        default_camera_localposition.x = PlayerPrefs.GetFloat( "default_camera_localposition.x", 0 );
        default_camera_localposition.y = PlayerPrefs.GetFloat( "default_camera_localposition.y", 3 );
        default_camera_localposition.z = PlayerPrefs.GetFloat( "default_camera_localposition.z", 7 );
        FollowingCamera_Smooth.x = PlayerPrefs.GetFloat( "FollowingCamera_Smooth.x", 5 );
        FollowingCamera_Smooth.y = PlayerPrefs.GetFloat( "FollowingCamera_Smooth.y", 4 );
        FollowingCamera_Smooth.z = PlayerPrefs.GetFloat( "FollowingCamera_Smooth.z", 6 );
        PuttingCamera_Smooth.x = PlayerPrefs.GetFloat( "PuttingCamera_Smooth.x", 5 );
        PuttingCamera_Smooth.y = PlayerPrefs.GetFloat( "PuttingCamera_Smooth.y", 4 );
        PuttingCamera_Smooth.z = PlayerPrefs.GetFloat( "PuttingCamera_Smooth.z", 6 );
        // Each play-time value is read on its own. Nothing here keeps _Min at or below _Max or
        // keeps the distance positive, so any range rule must live in the code that uses them.
        PlayTimeOneShot = PlayerPrefs.GetFloat( "PlayTimeOneShot", 8 );
        PlayTimeOneShot_DefaultDistance = PlayerPrefs.GetFloat( "PlayTimeOneShot_DefaultDistance", 250);
        PlayTimeOneShot_Min = PlayerPrefs.GetFloat( "PlayTimeOneShot_Min", 4);
        PlayTimeOneShot_Max = PlayerPrefs.GetFloat( "PlayTimeOneShot_Max", 8);

        PlayTime_OnGreen_OneShot = PlayerPrefs.GetFloat("PlayTime_OnGreen_OneShot", 8 );
        PlayTime_OnGreen_OneShot_DefaultDistance = PlayerPrefs.GetFloat("PlayTime_OnGreen_OneShot_DefaultDistance", 250);
        PlayTime_OnGreen_OneShot_Min = PlayerPrefs.GetFloat("PlayTime_OnGreen_OneShot_Min", 4);
        PlayTime_OnGreen_OneShot_Max = PlayerPrefs.GetFloat("PlayTime_OnGreen_OneShot_Max", 8);
        // Each table entry is a separate key, so a table is restored entry by entry, and an entry
        // never saved takes the fallback on its own line.
        BoundingRolling_Fairway_200[0] = PlayerPrefs.GetFloat( "BoundingRolling_Fairway_200[0]", 0.93f );
        BoundingRolling_Fairway_200[1] = PlayerPrefs.GetFloat( "BoundingRolling_Fairway_200[1]", 0.96f );
        BoundingRolling_Fairway_200[2] = PlayerPrefs.GetFloat( "BoundingRolling_Fairway_200[2]", 0.98f );
        BoundingRolling_Fairway_200[3] = PlayerPrefs.GetFloat( "BoundingRolling_Fairway_200[3]", 0.99f );
        BoundingRolling_Fairway_200[4] = PlayerPrefs.GetFloat( "BoundingRolling_Fairway_200[4]", 0.995f );
        BoundingRolling_Fairway_200[5] = PlayerPrefs.GetFloat( "BoundingRolling_Fairway_200[5]", 0.998f );
        BoundingRolling_Fairway_125[0] = PlayerPrefs.GetFloat( "BoundingRolling_Fairway_125[0]", 0.93f );
        BoundingRolling_Fairway_125[1] = PlayerPrefs.GetFloat( "BoundingRolling_Fairway_125[1]", 0.96f );
        BoundingRolling_Fairway_125[2] = PlayerPrefs.GetFloat( "BoundingRolling_Fairway_125[2]", 0.98f );
        BoundingRolling_Fairway_125[3] = PlayerPrefs.GetFloat( "BoundingRolling_Fairway_125[3]", 0.99f );
        BoundingRolling_Fairway_125[4] = PlayerPrefs.GetFloat( "BoundingRolling_Fairway_125[4]", 0.995f );
        BoundingRolling_Fairway[0]     = PlayerPrefs.GetFloat( "BoundingRolling_Fairway[0]",     0.94f );
        BoundingRolling_Fairway[1]     = PlayerPrefs.GetFloat( "BoundingRolling_Fairway[1]",     0.97f );
        BoundingRolling_Fairway[2]     = PlayerPrefs.GetFloat( "BoundingRolling_Fairway[2]",     0.99f );
        BoundingRolling_Fairway[3]     = PlayerPrefs.GetFloat( "BoundingRolling_Fairway[3]",     0.995f );
        BoundingRolling_Rough[0]       = PlayerPrefs.GetFloat( "BoundingRolling_Rough[0]",       0.99f );
        BoundingRolling_Rough[1]       = PlayerPrefs.GetFloat( "BoundingRolling_Rough[1]",       0.995f );
    }
}
