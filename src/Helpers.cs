/*
 * Static utilities for a Unity game, grouped by concern: converting between 2D and ground-plane 3D
 * vectors, Unix time and several text formats for durations and timers, loading remote avatar
 * images with a two-day file cache, random picks and weighted dice, screen and layer-mask queries,
 * direction sectors from angles, id and colour conversions, and localized hero names. Each time
 * formatter clears and refills the one shared timeString buffer before returning a new string. The
 * three avatar loaders follow the same path: a cache file named by GetUrlHash, then a network
 * request, then a default or bundled sprite. Almost every other method stands alone.
 */
using CodeStage.AntiCheat.Detectors;
using CodeStage.AntiCheat.ObscuredTypes;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Must stay static, non-generic and top-level because it declares the Shuffle extension method.
/// </summary>
public static class Helpers
{
    /// <summary>
    /// Cache for GetDefaultAvatar, filled on first use; Unity's overloaded null check also treats a
    /// destroyed sprite as null, so that case loads it again.
    /// </summary>
    public static Sprite DefaultAvatar;

    /// <summary>
    /// Shared buffer for all the time formatters: each sets Length to 0 before appending. Two calls
    /// running at once on different threads would therefore mix their output.
    /// </summary>
    static StringBuilder timeString = new StringBuilder(50);

    /// <summary>
    /// The 2D y becomes the 3D z and height is 0, e.g. (3, 4) gives (3, 0, 4).
    /// </summary>
    public static Vector3 Vector2ToVector3(Vector2 vector2)
    {
        return new Vector3(vector2.x, 0, vector2.y);
    }

    /// <summary>
    /// Drops the height, the inverse of Vector2ToVector3 on the ground plane, e.g. (3, 9, 4) gives
    /// (3, 4).
    /// </summary>
    public static Vector2 Vector3ToVector2(Vector3 vector3)
    {
        return new Vector2(vector3.x, vector3.z);
    }


    /// <summary>
    /// The DateTime's Kind is not looked at, so a local time is counted as if it were UTC. Integer
    /// division by TicksPerSecond drops part seconds, e.g. 1970-01-01 00:01:00.9 gives 60.
    /// </summary>
    public static int UnixTimestampFromDateTime(DateTime dateTime)
    {
        long unixTimestamp = dateTime.Ticks - new DateTime(1970, 1, 1).Ticks;
        unixTimestamp /= TimeSpan.TicksPerSecond;
        return (int)unixTimestamp;
    }

    public static DateTime TimeFromUnixTimestamp(int unixTimestamp)
    {
        DateTime unixYear0 = new DateTime(1970, 1, 1);
        // TicksPerSecond is a long, so the product is computed in 64 bits and cannot overflow the
        // int.
        long unixTimeStampInTicks = unixTimestamp * TimeSpan.TicksPerSecond;
        DateTime dtUnix = new DateTime(unixYear0.Ticks + unixTimeStampInTicks);
        return dtUnix;
    }

    /// <summary>
    /// TimeSpan's default format, e.g. 3725 gives "01:02:05" and 90000 gives "1.01:00:00".
    /// </summary>
    public static string GetDurationAsString(int sec)
    {
        TimeSpan t = new TimeSpan(0, 0, 0, sec);
        return t.ToString();
    }

    /// <summary>
    /// Shows the two largest units, with days carrying hours and hours carrying minutes, e.g. 90061
    /// gives "1d 1h" and 3725 gives "1h 2m". When showZeros is false a zero second unit is left out
    /// but the trailing space stays, e.g. 3600 gives "1h ".
    /// </summary>
    public static string GetTimeStringFromSeconds(int seconds, bool showZeros = true)
    {
        // All three units are whole counts taken from the unclamped input: 3725 gives min 62,
        // hours 1 and days 0.
        int min = Mathf.FloorToInt((seconds / 60f));
        int hours = (min / 60);
        int days = hours / 24;

        // Clamping happens after min was computed: -30 gives min -1 and hours 0. It then reaches
        // the last branch with seconds 0 and prints "0s".
        if (seconds < 0)
        {
            seconds = 0;
        }

        timeString.Length = 0;

        if (days > 0)
        {
            // The days branch shows only the hours left over after the whole days, e.g. 25 hours
            // gives "1d 1h".
            hours = hours % 24;
            timeString.Append(days);
            timeString.Append("d ");
            if ((hours != 0 || showZeros))
            {
                timeString.Append(hours);
                timeString.Append("h");
            }
            return timeString.ToString();
        }
        else if (hours > 0)
        {
            timeString.Append(hours);
            timeString.Append("h ");
            if ((Mathf.CeilToInt(min - (hours * 60)) != 0 || showZeros))
            {
                timeString.Append(Mathf.CeilToInt(min - (hours * 60)));
                timeString.Append("m");
            }
            return timeString.ToString();
        } else if (min > 0)
        {
            timeString.Append(min);
            timeString.Append("m ");
            if ((Mathf.FloorToInt(seconds - min * 60) != 0 || showZeros))
            {
                timeString.Append(Mathf.FloorToInt(seconds - min * 60));
                timeString.Append("s");
            }
            return timeString.ToString();
        }
        else
        {
            // Here min is 0 or less, so seconds is below 60 and the whole count of seconds is
            // printed, e.g. 45 gives "45s".
            if (seconds / 60 < 1)
            {
                timeString.Append(seconds);
                timeString.Append("s");
                return timeString.ToString();
            }
            else
            {
                timeString.Append(min);
                timeString.Append("m");
                return timeString.ToString();
            }
        }
    }

    /// <summary>
    /// Shows a single unit. Days and hours are printed one higher than the whole count, e.g. 90000
    /// s (25 h) gives "2d " and 3700 s gives "2h ". Minutes and seconds are printed as they are,
    /// e.g. 125 gives "2m ".
    /// </summary>
    public static string GetShortTimeStringFromSeconds(int seconds, bool showZeros = true)
    {
        var min = Mathf.FloorToInt(seconds / 60f);
        var hours = min / 60;
        var days = hours / 24;

        if (seconds < 0)
        {
            seconds = 0;
        }

        timeString.Length = 0;

        if (days > 0)
        {
            timeString.Append((days+1));
            timeString.Append("d ");
            return timeString.ToString();
        }
        else if (hours > 0)
        {
            timeString.Append((hours + 1));
            timeString.Append("h ");
            return timeString.ToString();
        }
        else if (min > 0)
        {
            timeString.Append(min);
            timeString.Append("m ");
            return timeString.ToString();
        }
        else
        {
            if (seconds / 60 < 1)
            {
                timeString.Append(seconds);
                timeString.Append("s");
                return timeString.ToString();
            }
            else
            {
                timeString.Append(min);
                timeString.Append("m");
                return timeString.ToString();
            }
        }
    }

    /// <summary>
    /// Clock style "mm:ss" with a two-digit minimum for minutes, e.g. 125 gives "02:05", 45 gives
    /// "00:45", 600 gives "10:00", and 6000 gives "100:00".
    /// </summary>
    public static string GetBattleTimeStringFromSeconds(int seconds)
    {
        var min = Mathf.FloorToInt((seconds / 60f));

        if (seconds < 0)
        {
            seconds = 0;
        }
        timeString.Length = 0;
        if (min > 0)
        {
            if (min < 10)
            {
                timeString.Append(0);
            }
            timeString.Append(min);
            timeString.Append(":");
            // A remainder of zero seconds takes the else branch and prints "00", so a whole minute
            // reads "01:00".
            if (Mathf.FloorToInt(seconds - min * 60) != 0)
            {
                var sec = Mathf.FloorToInt(seconds - min * 60);
                if (sec < 10)
                {
                    timeString.Append("0");
                }
                timeString.Append(sec);
            }
            else
            {
                timeString.Append("00");
            }
            return timeString.ToString();
        }
        else
        {
            // Reached with seconds already clamped, so a negative input prints "00:00".
            if (seconds / 60 < 1)
            {
                timeString.Append("00:");
                var sec = Mathf.FloorToInt(seconds - min * 60);
                if (sec < 10)
                {
                    timeString.Append("0");
                }
                timeString.Append(sec);
                return timeString.ToString();
            }
            else
            {
                timeString.Append(min);
                timeString.Append(":00");
                return timeString.ToString();
            }
        }
    }

    /// <summary>
    /// Straight line through (xMin, yMin) and (xMax, yMax), also used outside that range, e.g. x 5
    /// in 0..10 mapped to 100..200 gives 150. Equal xMin and xMax divide by zero, which in float
    /// gives infinity or NaN rather than an exception.
    /// </summary>
    public static float FXLinear(float x, float xMin, float xMax, float yMin, float yMax, bool clampBetweenAreaOfY = false)
    {
        var yValue = (yMax - yMin) / (xMax - xMin) * (x - xMin) + yMin;

        if (clampBetweenAreaOfY)
        {
            // Mathf.Clamp needs min before max, so a falling range (yMin > yMax) is clamped with
            // the bounds swapped.
            return yMin < yMax ? Mathf.Clamp(yValue, yMin, yMax) : Mathf.Clamp(yValue, yMax, yMin);
        }
        else
        {
            return yValue;
        }
    }



    /// <summary>
    /// Coroutine that puts an image on a material's texture slot and sets the material's
    /// "_AvatarActive" float to 1 on success or 0 otherwise. It must be run with StartCoroutine
    /// because it yields on each WWW request.
    /// </summary>
    public static IEnumerator LoadTexture(Material mat, string textureId, string url = "")
    {
        if (!string.IsNullOrEmpty(url))
        {
            var hash = Helpers.GetUrlHash(url);

            // The cache file sits in persistentDataPath under the URL's hash, so the same URL
            // always reuses the same file.
            var fi = new FileInfo(Application.persistentDataPath + Path.DirectorySeparatorChar + hash);

            // test if the cached sprite is not too old (2 days)
            if (fi.Exists && fi.CreationTime.AddDays(2) > DateTime.Now)
            {
                var loadImage = new WWW("file://" + Application.persistentDataPath + Path.DirectorySeparatorChar + hash);

                yield return loadImage;

                // A file of 100 bytes or fewer is not taken as an image. That case, or a load
                // error, falls through to the network download below.
                if (string.IsNullOrEmpty(loadImage.error) && loadImage.bytes.Count() > 100)
                {
                    mat.SetTexture(textureId, loadImage.texture);
                    mat.SetFloat("_AvatarActive", 1);
                    yield break;
                }
            }

            // Also reached when a cached file exists but is older than two days or unreadable. The
            // fresh download overwrites the cache file.
            var wwwRequestUserAvatar = new WWW(url);
            yield return wwwRequestUserAvatar;

            // Only URLs containing "http" are cached and shown. Anything else still waits for the
            // request but ends with the flag at 0.
            if (url.Contains("http"))
            {
                if (string.IsNullOrEmpty(wwwRequestUserAvatar.error) && wwwRequestUserAvatar.bytes.Count() > 100)
                {
                    var filePath = Application.persistentDataPath + Path.DirectorySeparatorChar + hash;
                    File.WriteAllBytes(filePath, wwwRequestUserAvatar.bytes);
                    mat.SetTexture(textureId, wwwRequestUserAvatar.texture);
                    mat.SetFloat("_AvatarActive", 1);
                }
                else
                {
                    mat.SetFloat("_AvatarActive", 0);
                }
            }
            else
            {
                mat.SetFloat("_AvatarActive", 0);
            }
        }
        else
        {
            mat.SetFloat("_AvatarActive", 0);
        }
    }

    /// <summary>
    /// Same cache-then-download path as LoadTexture, but it assigns a sprite with a centred pivot
    /// to a SpriteRenderer. It also falls back to the default avatar instead of clearing a flag.
    /// </summary>
    public static IEnumerator LoadImage(SpriteRenderer playerAvatarSprite, string url = "")
    {
        if (string.IsNullOrEmpty(url) == false)
        {
            var hash = Helpers.GetUrlHash(url);
            var fi = new FileInfo(Application.persistentDataPath + Path.DirectorySeparatorChar + hash);

            // test if the cached sprite is not too old (2 days)
            if (fi.Exists && fi.CreationTime.AddDays(2) > DateTime.Now)
            {
                var loadImage = new WWW("file://" + Application.persistentDataPath + Path.DirectorySeparatorChar + hash);

                yield return loadImage;

                if (string.IsNullOrEmpty(loadImage.error) && loadImage.bytes.Count() > 100)
                {
                    playerAvatarSprite.sprite = Sprite.Create(loadImage.texture, new Rect(0, 0, loadImage.texture.width, loadImage.texture.height), new Vector2(0.5f, 0.5f));
                    yield break;
                }

            }
            var wwwRequestUserAvatar = new WWW(url);
            yield return wwwRequestUserAvatar;

            if (url.Contains("http"))
            {
                if (string.IsNullOrEmpty(wwwRequestUserAvatar.error) && wwwRequestUserAvatar.bytes.Count() > 100)
                {
                    var filePath = Application.persistentDataPath + Path.DirectorySeparatorChar + hash;
                    File.WriteAllBytes(filePath, wwwRequestUserAvatar.bytes);
                    playerAvatarSprite.sprite = Sprite.Create(wwwRequestUserAvatar.texture, new Rect(0, 0, wwwRequestUserAvatar.texture.width, wwwRequestUserAvatar.texture.height), new Vector2(0.5f, 0.5f));

                }
                else
                {
                    playerAvatarSprite.sprite = GetDefaultAvatar();
                }
            }
            else
            {
                var bot = Resources.Load<Sprite>("Bots/" + url);
                if (bot == null)
                {
                    bot = GetDefaultAvatar();
                }
                playerAvatarSprite.sprite = bot;
            }
        }
        else
        {
            playerAvatarSprite.sprite = GetDefaultAvatar();
        }
    }

    /// <summary>
    /// Same as the SpriteRenderer overload, but it sets the sprite of a UI Image.
    /// </summary>
    public static IEnumerator LoadImage(Image playerAvatarSprite, string url = "")
    {
        if (string.IsNullOrEmpty(url) == false)
        {
            var hash = Helpers.GetUrlHash(url);
            var fi = new FileInfo(Application.persistentDataPath + Path.DirectorySeparatorChar + hash);

            // test if the cached sprite is not too old (2 days)
            if (fi.Exists && fi.CreationTime.AddDays(2) > DateTime.Now)
            {
                var loadImage = new WWW("file://" + Application.persistentDataPath + Path.DirectorySeparatorChar + hash);

                yield return loadImage;

                if (string.IsNullOrEmpty(loadImage.error) && loadImage.bytes.Count() > 100)
                {
                    playerAvatarSprite.sprite = Sprite.Create(loadImage.texture, new Rect(0, 0, loadImage.texture.width, loadImage.texture.height), new Vector2(0.5f, 0.5f));
                    yield break;
                }
            }

            var wwwRequestUserAvatar = new WWW(url);
            yield return wwwRequestUserAvatar;


            if (url.Contains("http"))
            {
                if (string.IsNullOrEmpty(wwwRequestUserAvatar.error) && wwwRequestUserAvatar.bytes.Count() > 100)
                {
                    var filePath = Application.persistentDataPath + Path.DirectorySeparatorChar + hash;
                    File.WriteAllBytes(filePath, wwwRequestUserAvatar.bytes);
                    playerAvatarSprite.sprite = Sprite.Create(wwwRequestUserAvatar.texture, new Rect(0, 0, wwwRequestUserAvatar.texture.width, wwwRequestUserAvatar.texture.height), new Vector2(0.5f, 0.5f));

                }
                else
                {
                    playerAvatarSprite.sprite = GetDefaultAvatar();
                }
            }
            else
            {
                var bot = Resources.Load<Sprite>("Bots/" + url);
                if (bot == null)
                {
                    bot = GetDefaultAvatar();
                }
                playerAvatarSprite.sprite = bot;
            }

        }
        else
        {
            playerAvatarSprite.sprite = GetDefaultAvatar();
        }
    }

    /// <summary>
    /// Takes a unique string and hashes it to 8 hex digits.
    /// </summary>
    /// <returns>The hash.</returns>
    /// <param name="url">URL.</param>
    public static string GetUrlHash(string url)
    {
        // "X8" prints the int's 32 bits as eight uppercase hex digits, so negative hash codes
        // appear in two's complement, e.g. -1 gives "FFFFFFFF". Different URLs can share a hash
        // and thus a cache file.
        return url.GetHashCode().ToString("X8");
    }


    /// <summary>
    /// Loads the sprite from Resources once and returns the cached one afterwards; returns null if
    /// the resource does not exist.
    /// </summary>
    public static Sprite GetDefaultAvatar()
    {

        if (DefaultAvatar == null)
        {
            DefaultAvatar = Resources.Load<Sprite>("Avatars/iconAvatarDefault");
        }
        return DefaultAvatar;

    }

    /// <summary>
    /// Destroy is deferred to the end of the frame, so the children are still in the hierarchy
    /// during the loop and until then. That is also why removing them while enumerating the
    /// transform does not disturb the loop.
    /// </summary>
    public static void ClearSlot(GameObject slot)
    {
        foreach (Transform child in slot.transform)
        {
            GameObject.Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// Returns a random number string that is stored in ObscuredPrefs, so it stays the same for as
    /// long as that pref survives.
    /// </summary>
    internal static string GetUniqueID()
    {
        string clearText;

        string key = string.Empty;
        if (ObscuredPrefs.HasKey("MaskedUdidHash"))
        {
            // A stored empty string counts as missing and is replaced by a new random value. The
            // new value is saved at once so a crash cannot lose it.
            if (ObscuredPrefs.GetString("MaskedUdidHash") == string.Empty)
            {
                // Random.Range with ints excludes the upper bound, so int.MaxValue itself is never
                // drawn.
                key = UnityEngine.Random.Range(int.MinValue, int.MaxValue).ToString();
                ObscuredPrefs.SetString("MaskedUdidHash", key);
                ObscuredPrefs.Save();
            }
            else
            {
                key = ObscuredPrefs.GetString("MaskedUdidHash");
            }
        }
        else
        {
            key = UnityEngine.Random.Range(int.MinValue, int.MaxValue).ToString();
            ObscuredPrefs.SetString("MaskedUdidHash", key);
            ObscuredPrefs.Save();
        }
        clearText = key;
        return clearText;
    }

    /// <summary>
    /// Compares the RuntimePlatform enum name. Only Android and iPhone players get a name; the
    /// editor and every other platform give "unknown".
    /// </summary>
    public static string GetDeviceType()
    {
        string type = "unknown";

        switch (Application.platform.ToString())
        {
            case "Android":
                type = "android";
                break;
            case "IPhonePlayer":
                type = "ios";
                break;
        }

        return type;
    }

    public static bool IsWidescreen()
    {
        // Aspect above 1.51, e.g. 1920x1080 (1.78) is wide, while 1024x768 (1.33) and 3:2 (1.5)
        // are not.
        return ((float)Screen.width / (float)Screen.height) > 1.51f;
    }

    /// <summary>
    /// Rescales a pixel position to an 800x480 reference screen when wide, otherwise to 800x600,
    /// e.g. x 960 on a 1920-wide screen gives 400.
    /// </summary>
    public static Vector2 AdjustPositionToScreenScale(Vector2 pos)
    {
        if (IsWidescreen())
        {
            return new Vector2(pos.x / Screen.width * 800, pos.y / Screen.height * 480);
        }
        else
        {
            return new Vector2(pos.x / Screen.width * 800, pos.y / Screen.height * 600);
        }
    }

    public static float GetScreenAspect()
    {
        return (float)Screen.width / (float)Screen.height;
    }

    public static bool IsTablet()
    {
        // Screen.width is an int and Screen.dpi a float, so the division is done in float.
        var wInches = Mathf.Pow(Screen.width / Screen.dpi, 2);
        var hInches = Mathf.Pow(Screen.height / Screen.dpi, 2);
        var screenInches = Mathf.Sqrt(wInches + hInches);
        // Diagonal in inches from the Pythagorean sum, e.g. 1080x1920 at 440 dpi is about 2.45 by
        // 4.36 inches, so about 5.0 inches, which is not a tablet.
        return (screenInches >= 6f);
    }

    public static string GetBundleVersion() {
        // The version string comes from TrackedBundleVersion's current entry.
        string ret = TrackedBundleVersion.Instance.current.version;
        return ret;
    }

    /// <summary>
    /// Hash of what the app is signed with, for the signature check against Balancing's Signature.
    /// There is no signed package here, so it hashes the game's own assembly file instead: SHA-256
    /// as 64 uppercase hex digits (of no bytes when the file can't be read).
    /// </summary>
    public static string GetSignatureHash()
    {
        string location = typeof(Helpers).Assembly.Location;
        // Assembly.Location is an empty string for an assembly loaded from bytes, so that case and
        // a missing file both hash an empty array.
        byte[] signedBytes = !string.IsNullOrEmpty(location) && File.Exists(location) ? File.ReadAllBytes(location) : new byte[0];

        using (SHA256 sha256 = SHA256.Create())
        {
            byte[] hash = sha256.ComputeHash(signedBytes);
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                sb.Append(hash[i].ToString("X2"));
            }
            return sb.ToString();
        }
    }


    /// <summary>
    /// Returns Android bundle version number as string
    /// </summary>
    /// <returns></returns>
    public static string GetBundleVersionCode()
    {
        // Android only: it calls through JNI into the current activity's PackageManager.
        var retValue = string.Empty;

        var UnityPlayerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        var currentActivity = UnityPlayerClass.GetStatic<AndroidJavaObject>("currentActivity");
        var PackageManager = currentActivity.Call<AndroidJavaObject>("getPackageManager");
        var PackageName = currentActivity.Call<string>("getPackageName");
        // Flags 0 ask for the basic PackageInfo, which includes the integer versionCode field read
        // below.
        var PackageInfo = PackageManager.Call<AndroidJavaObject>("getPackageInfo", PackageName, 0);
        retValue = PackageInfo.Get<int>("versionCode").ToString();

        return retValue;
    }


    public static float GetPhotonServerTime()
    {
        // ServerTimestamp is in milliseconds, so this gives seconds as a float, e.g. 12345 ms
        // gives 12.345.
        var timeStamp = PhotonNetwork.ServerTimestamp / 1000f;
        return timeStamp;
    }

    /// <summary>
    /// Returnes random members from top members. Memo: The result is not pure random, but will be the same as other PC results with the same seed.
    /// </summary>
    /// <param name="listSize"></param>
    /// <param name="amountToPick"></param>
    /// <param name="seed"></param>
    /// <returns></returns>
    public static int[] GetIndexOfNRandomMembers(int listSize, int amountToPick, int seed)
    {
        // Asking for more than there are gives null instead of an array.
        if (amountToPick > listSize)
            return null;

        int[] retVal = new int[amountToPick];
        List<int> ints = new List<int>();

        for (int i = 0; i < listSize; i++)
        {
            ints.Add(i);
        }

        int n = 0;
        // The same seed gives the same sequence of draws from System.Random on the same runtime,
        // which keeps the picks the same on each machine.
        System.Random rand = new System.Random(seed);
        do
        {
            int indexInList = rand.Next(0, ints.Count);
            retVal[n] = ints[indexInList];
            // Removing by value acts like removing at indexInList because every value in the list
            // is distinct. This keeps the picks distinct, e.g. listSize 5 and two picks can give
            // {3, 0} but never {3, 3}.
            ints.Remove(retVal[n]);
            n++;
        } while (n < amountToPick);

        return retVal;
    }

    /// <summary>
    /// amountToPick distinct indices below listSize in random order, from the engine's random
    /// numbers (so, unlike the seeded form, not the same on other PCs); null when more are asked
    /// for than there are.
    /// </summary>
    public static int[] GetIndexOfNRandomMembers(int listSize, int amountToPick)
    {
        if (amountToPick > listSize)
            return null;

        List<int> ints = new List<int>();
        for (int i = 0; i < listSize; i++)
        {
            ints.Add(i);
        }

        int[] retVal = new int[amountToPick];
        for (int n = 0; n < amountToPick; n++)
        {
            // Int Range excludes its maximum, so the draw always lands on a valid position in the
            // shrinking list.
            int indexInList = UnityEngine.Random.Range(0, ints.Count);
            retVal[n] = ints[indexInList];
            ints.RemoveAt(indexInList);
        }
        return retVal;
    }

    /// <summary>
    /// Weighted pick: probabilities are whole percentages that must sum to 100, one per member. It
    /// returns -1 with a warning when the counts differ or the sum is not 100.
    /// </summary>
    public static int PickRandomMemberIndexWithProbability<T>(List<T> members, List<int> probabilities)
    {
        List<int> normalizedProbabilities = new List<int>();

        foreach (var item in probabilities)
        {
            normalizedProbabilities.Add(item);
        }

        if (members.Count != probabilities.Count)
        {
            DebugController.LogWarning("Length of members and probabilities has to be equal!");
            return -1;
        }

        if (normalizedProbabilities.Sum() != 100)
        {
            DebugController.LogWarning("Sum of probabilities has to be 100!");
            return -1;
        }

        // When every weight is a multiple of 10, all of them are divided by 10. The pool then
        // holds 10 entries instead of 100 with the same ratios, e.g. [50, 30, 20] becomes [5, 3,
        // 2].
        var isDevidable = true;
        foreach (var item in normalizedProbabilities)
        {
            if (item % 10 != 0)
            {
                isDevidable = false;
            }
        }

        if (isDevidable)
        {
            for (int i = 0; i < normalizedProbabilities.Count; i++)
            {
                normalizedProbabilities[i] /= 10;
            }
        }

        // Each member index is repeated as often as its weight, so a uniform draw from this pool
        // follows the weights. With [5, 3, 2], index 0 fills 5 of 10 slots, a 50% chance.
        List<int> superMembers = new List<int>();

        for (int i = 0; i < normalizedProbabilities.Count; i++)
        {
            for (int j = 0; j < normalizedProbabilities[i]; j++)
            {
                superMembers.Add(i);
            }
        }

        Shuffle(superMembers);

        var index = superMembers[UnityEngine.Random.Range(0, superMembers.Count)];

        return index;
    }

    /// <summary>
    /// Fisher–Yates shuffle in place: each step swaps the last unshuffled slot with a random slot
    /// at or before it. Every order is equally likely, given a uniform Random.
    /// </summary>
    public static void Shuffle<T>(this IList<T> list)
    {
        System.Random rnd = new System.Random();
        var n = list.Count;
        while (n > 1)
        {
            n--;
            int k = rnd.Next(n + 1);
            T value = list[k];
            list[k] = list[n];
            list[n] = value;
        }
    }

    /// <summary>
    /// Tests only the XZ plane and ignores height. It compares squared distances to avoid a square
    /// root. A point exactly on the rim is outside, e.g. centre (0,0,0), radius 5 and point
    /// (3,10,4) give 25 &lt; 25, which is false.
    /// </summary>
    public static bool In2dCircle(Vector3 point, Vector3 circleCenter, float radius)
    {
        var distance = (circleCenter.x - point.x) * (circleCenter.x - point.x) + (circleCenter.z - point.z) * (circleCenter.z - point.z);

        // calculate the square of the radius only
        var squareRadius = radius * radius;

        // Check to see if the square of the distance 
        // between the center and the test point are 
        // less than the square of the radius 
        // return if inside or not
        return (distance < squareRadius);
    }

    /// <summary>
    /// Builds a window of width chanceForSideA around a random centre and shifts it back inside [0,
    /// 1] where it sticks out. It then tests a second random value against it, so for a chance
    /// between 0 and 1 the result is true with about that probability.
    /// </summary>
    public static bool RollTwoFaceDiceWithChance(float chanceForSideA)
    {
        var p = UnityEngine.Random.Range(0f, 1f);

        var high = p + chanceForSideA / 2;
        var low = p - chanceForSideA / 2;

        // E.g. chance 0.3 and p 0.9 give high 1.05, so the window becomes [0.7, 1], still 0.3
        // wide.
        if (high > 1)
        {
            high = 1;
            low = 1 - chanceForSideA;
        }

        if (low < 0)
        {
            high = 0 + chanceForSideA;
            low = 0;
        }

        var chance = UnityEngine.Random.Range(0f, 1f);

        return (low <= chance && chance <= high);
    }

    public static bool EventOnScreen(Vector3 origin)
    {
        // False when no SwarmIndicatorController instance exists.
        return SwarmIndicatorController.Instance != null && SwarmIndicatorController.Instance.IsWithingCameraBounds(origin);
    }

    /// <summary>
    /// The sum of two uniform values folded back at 1 has a density rising linearly toward 1. Used
    /// as a radius, that spreads points evenly over a disc's area rather than crowding the centre.
    /// </summary>
    public static Vector2 GetRandomPointInAnnulus(float rOut, float rIn)
    {
        float minFraction = rIn / rOut;
        float r;
        float a = UnityEngine.Random.value * 2 * Mathf.PI; // angular part (rad)
        float rnd1 = UnityEngine.Random.value; //Generates two random values
        float rnd2 = UnityEngine.Random.value;

        r = rnd1 + rnd2;
        r = (r > 1) ? 2 - r : r; //If the result exceeds 1, it is folded back from 2 to be a valid value

        r = (r < minFraction) ? minFraction + r * ((rOut - rIn) / rIn) : r; //Makes a new ranvelue between the minimumFraction and the maximum radius value
        return new Vector2(r * Mathf.Cos(a), r * Mathf.Sin(a));
    }

    public static LayerMask InvertLayerMask(LayerMask layerMask)
    {
        // Bitwise NOT flips every layer bit, e.g. a mask of only layer 8 becomes all layers but 8.
        var invertedMask = ~layerMask.value;
        return invertedMask;
    }

    /// <summary>
    /// The mask has only that layer's bit set, e.g. layer 8 gives 256.
    /// </summary>
    public static LayerMask MaskEverythingExceptTheLayer(int layerNoToMask)
    {
        return 1 << layerNoToMask;
    }

    /// <summary>
    /// LayerMask.NameToLayer gives -1 for an unknown name, and C# uses only the low five bits of an
    /// int shift count, so that case yields the bit for layer 31.
    /// </summary>
    public static LayerMask MaskEverythingExceptTheLayer(string layerName)
    {
        return 1 << LayerMask.NameToLayer(layerName);
    }

    /// <summary>
    /// 45-degree sectors centred on multiples of 45, with 0 as Up and 90 as Right, e.g. 100 gives
    /// Right and 200 gives Down. Angles from 337.5 up to 360, negative angles and angles of 360 or
    /// more all end as Up.
    /// </summary>
    public static Enums.Direction GetEightDirectionFromAngle(float angle)
    {
        if (angle >= 0 && angle < 22.5f) return Enums.Direction.Up;
        if (angle >= 22.5f && angle < 67.5f) return Enums.Direction.UpRight;
        if (angle >= 67.5f && angle < 112.5f) return Enums.Direction.Right;
        if (angle >= 112.5f && angle < 157.5f) return Enums.Direction.DownRight;
        if (angle >= 157.5f && angle < 202.5f) return Enums.Direction.Down;
        if (angle >= 202.5f && angle < 247.5f) return Enums.Direction.DownLeft;
        if (angle >= 247.5f && angle < 292.5f) return Enums.Direction.Left;
        if (angle >= 292.5f && angle < 337.5f) return Enums.Direction.UpLeft;
        return Enums.Direction.Up;
    }

    /// <summary>
    /// Sectors of unequal width: Up spans 320 to 40 (80 degrees), Right 40 to 140 (100), Down 140
    /// to 220 (80) and Left 220 to 320 (100). Values outside 0..360 also give Up.
    /// </summary>
    public static Enums.Direction GetFourDirectionFromAngle(float angle)
    {
        if (angle >= 0 && angle < 40) return Enums.Direction.Up;
        if (angle >= 40 && angle < 140) return Enums.Direction.Right;
        if (angle >= 140 && angle < 220) return Enums.Direction.Down;
        if (angle >= 220 && angle < 320) return Enums.Direction.Left;
        return Enums.Direction.Up;
    }


    public static bool IsTheNextDayOrLater(DateTime toBeVerified, DateTime referenceDate)
    {
        // Positive when toBeVerified is later than referenceDate.
        double differenceInTotalHours = (toBeVerified - referenceDate).TotalHours;

        // if it has been 24h from the last recorded login time
        if (differenceInTotalHours >= 24)
        {
            return true;
        }
        // if 24h has not passed, or the timestamp lies less than 48h back in time
        else if (-48 < differenceInTotalHours)
        {
            // Covers the range from 48 hours back up to 24 hours ahead, e.g. -30 or +10 hours.
            return false;
        }

        // the timestamp was recorded at least 48h in advance beyond the referenceDate
        return true;
    }

    /// <summary>
    /// MD5 of the input as 32 uppercase hex digits, e.g. for matching another system's hash of the
    /// same text.
    /// </summary>
    public static string CalculateMD5Hash(string input)
    {
        // step 1, calculate MD5 hash from input
        MD5 md5 = System.Security.Cryptography.MD5.Create();
        // ASCII encoding turns every non-ASCII character into '?', so two inputs that differ only
        // in such characters hash the same.
        byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(input);
        byte[] hash = md5.ComputeHash(inputBytes);

        // step 2, convert byte array to hex string
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < hash.Length; i++)
        {
            sb.Append(hash[i].ToString("X2"));
        }
        return sb.ToString();
    }

    /// <summary>
    /// Swaps a leading digit for a letter: 1 to 9 become a to i and 0 becomes j, e.g. "123" gives
    /// "a23". Any other first character, null and empty pass through unchanged.
    /// </summary>
    public static string CorrectIdForIrc(string id)
    {
        if (string.IsNullOrEmpty(id))
        {
            return id;
        }

        switch (id[0])
        {
            case '1':
                id = "a" + id.Substring(1);
                break;
            case '2':
                id = "b" + id.Substring(1);
                break;
            case '3':
                id = "c" + id.Substring(1);
                break;
            case '4':
                id = "d" + id.Substring(1);
                break;
            case '5':
                id = "e" + id.Substring(1);
                break;
            case '6':
                id = "f" + id.Substring(1);
                break;
            case '7':
                id = "g" + id.Substring(1);
                break;
            case '8':
                id = "h" + id.Substring(1);
                break;
            case '9':
                id = "i" + id.Substring(1);
                break;
            case '0':
                id = "j" + id.Substring(1);
                break;
        }
        return id;
    }

    /// <summary>
    /// Reverses CorrectIdForIrc, e.g. "a23" gives "123". It converts any leading a to j, so an id
    /// that already began with such a letter, e.g. "abc", comes back as "1bc".
    /// </summary>
    public static string ReturnCorrectIdForIrc(string id)
    {
        if (string.IsNullOrEmpty(id))
        {
            return id;
        }

        switch (id[0])
        {
            case 'a':
                id = "1" + id.Substring(1);
                break;
            case 'b':
                id = "2" + id.Substring(1);
                break;
            case 'c':
                id = "3" + id.Substring(1);
                break;
            case 'd':
                id = "4" + id.Substring(1);
                break;
            case 'e':
                id = "5" + id.Substring(1);
                break;
            case 'f':
                id = "6" + id.Substring(1);
                break;
            case 'g':
                id = "7" + id.Substring(1);
                break;
            case 'h':
                id = "8" + id.Substring(1);
                break;
            case 'i':
                id = "9" + id.Substring(1);
                break;
            case 'j':
                id = "0" + id.Substring(1);
                break;
        }
        return id;
    }

    /// <summary>
    /// True if any component is NaN; infinities do not count.
    /// </summary>
    public static bool IsVectorNaN(Vector3 vector)
    {
        if (float.IsNaN(vector.x))
        {
            return true;
        }
        if (float.IsNaN(vector.y))
        {
            return true;
        }
        if (float.IsNaN(vector.z))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Six uppercase hex digits for red, green and blue, with no '#' and no alpha, e.g. (255, 128,
    /// 0) gives "FF8000".
    /// </summary>
    public static string ColorToHex(Color32 color)
    {
        string hex = color.r.ToString("X2") + color.g.ToString("X2") + color.b.ToString("X2");
        return hex;
    }

    /// <summary>
    /// Reads the first six hex digits after removing every '#', so "#FF8000" and "FF8000CC" both
    /// give opaque orange. Null, empty or shorter input gives default(Color), transparent black.
    /// Non-hex characters make byte.Parse throw a FormatException.
    /// </summary>
    public static Color HexToColor(string hex)
    {
        if (string.IsNullOrEmpty(hex))
        {
            return default(Color);
        }
        if (hex.Contains('#'))
            hex = hex.Replace("#", string.Empty);

        if (hex.Length < 6)
        {
            return default(Color);
        }

        byte r = byte.Parse(hex.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
        byte g = byte.Parse(hex.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
        byte b = byte.Parse(hex.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
        // Alpha is always 255; the Color32 is converted to a float Color on return.
        return new Color32(r, g, b, 255);
    }

    /// <summary>
    /// Takes a TimeSpan despite its name. It shows the two largest non-zero-leading units and keeps
    /// the second even when it is zero, e.g. 1 day 0 hours gives "1d 0h". A negative span fails
    /// every &gt; 0 test and prints its seconds part, e.g. -65 s gives "-5s".
    /// </summary>
    public static string GetShortTimeSpanStringFromSeconds(TimeSpan timeSpan)
    {
        timeString.Length = 0;
        if (timeSpan.Days > 0)
        {
            timeString.Append(timeSpan.Days);
            timeString.Append("d ");
            timeString.Append(timeSpan.Hours);
            timeString.Append("h");
        }
        else if (timeSpan.Hours > 0)
        {
            timeString.Append(timeSpan.Hours);
            timeString.Append("h ");
            timeString.Append(timeSpan.Minutes);
            timeString.Append("m");

        }
        else if (timeSpan.Minutes > 0)
        {
            timeString.Append(timeSpan.Minutes);
            timeString.Append("m ");
            timeString.Append(timeSpan.Seconds);
            timeString.Append("s");
        }
        else
        {
            timeString.Append(timeSpan.Seconds);
            timeString.Append("s");
        }

        return timeString.ToString();
    }

    // produces: "dd:HH:mm:ss"
    public static string GetTimerFromTimeSpawn(TimeSpan timeSpan)
    {
        // Leading units that are zero are left out, so 5 min 7 s gives "05:07" and 7 s gives "07".
        timeString.Length = 0;
        if (timeSpan.Days > 0)
        {
            timeString.Append(AddLeadingZero(timeSpan.Days) + ":");
            timeString.Append(AddLeadingZero(timeSpan.Hours) + ":");
            timeString.Append(AddLeadingZero(timeSpan.Minutes) + ":");
            timeString.Append(AddLeadingZero(timeSpan.Seconds));

        }
        else if (timeSpan.Hours > 0)
        {
            timeString.Append(AddLeadingZero(timeSpan.Hours) + ":");
            timeString.Append(AddLeadingZero(timeSpan.Minutes) + ":");
            timeString.Append(AddLeadingZero(timeSpan.Seconds));

        }
        else if (timeSpan.Minutes > 0)
        {
            timeString.Append(AddLeadingZero(timeSpan.Minutes) + ":");
            timeString.Append(AddLeadingZero(timeSpan.Seconds));
        }
        else
        {
            timeString.Append(AddLeadingZero(timeSpan.Seconds));
        }

        return timeString.ToString();
    }

    /// <summary>
    /// Pads only to two digits, e.g. 7 gives "07" and 123 stays "123".
    /// </summary>
    static string AddLeadingZero(int number)
    {
        return number < 10 ? "0" + number : number.ToString();
    }

    public static string GetLocalizedString(string key)
    {
        var returnString = I2.Loc.ScriptLocalization.Get(key);
        // When the key has no translation, the key itself is shown, which makes missing entries
        // visible.
        return (string.IsNullOrEmpty(returnString)) ? key : returnString;
    }

    /// <summary>
    /// Compares calendar dates only, ignoring the time of day: 23:59 to 00:01 the next day is true,
    /// while 00:01 to 23:59 on the same day is false. Year is checked first, then month, then day.
    /// </summary>
    public static bool IsAtLeastOneDayLater(DateTime olderDate, DateTime newerDate)
    {
        if (newerDate.Year < olderDate.Year)
        {
            return false;
        }
        else if (newerDate.Year > olderDate.Year)
        {
            return true;
        }
        if (newerDate.Month < olderDate.Month)
        {
            return false;
        }
        else if (newerDate.Month > olderDate.Month)
        {
            return true;
        }
        return (newerDate.Day > olderDate.Day);
    }

    /// <summary>
    /// The point at that angle (degrees, counter-clockwise from +x) and distance around the origin,
    /// on the XZ ground plane. For example, 90 degrees and distance 2 give (0, 0, 2).
    /// </summary>
    public static Vector3 PolarToCartVec3(float angleInDegrees, float distance)
    {
        float radians = angleInDegrees * Mathf.Deg2Rad;
        return new Vector3(Mathf.Cos(radians) * distance, 0f, Mathf.Sin(radians) * distance);
    }

    /// <summary>
    /// Whether the multiplayer service can be reached at all: false without a network.
    /// </summary>
    public static bool CanConnectToPhoton()
    {
        return Application.internetReachability != NetworkReachability.NotReachable;
    }

    /// <summary>
    /// The sum of both, held at uint.MaxValue instead of wrapping around.
    /// </summary>
    public static uint ClampToUint(uint value, uint increase)
    {
        // Checking against MaxValue minus increase avoids computing the overflowing sum, e.g.
        // 4294967290 plus 10 gives 4294967295.
        return value > uint.MaxValue - increase ? uint.MaxValue : value + increase;
    }

    /// <summary>
    /// Values above int.MaxValue become int.MaxValue.
    /// </summary>
    public static int ConvertUintToInt(uint value)
    {
        return value > int.MaxValue ? int.MaxValue : (int)value;
    }

    /// <summary>
    /// Negative values become 0.
    /// </summary>
    public static uint ConvertIntToUint(int value)
    {
        return value < 0 ? 0u : (uint)value;
    }

    /// <summary>
    /// Whether date lies in [start, end): the start counts as inside, the end no longer does.
    /// </summary>
    public static bool DateInTimeFrame(DateTime date, DateTime start, DateTime end)
    {
        return date >= start && date < end;
    }

    /// <summary>
    /// Like GetTimeStringFromSeconds, for a time span; a negative span shows as zero.
    /// </summary>
    public static string GetTimeStringFromTimeSpan(TimeSpan timeSpan)
    {
        // The cast truncates part seconds, e.g. 59.9 s gives "59s".
        return GetTimeStringFromSeconds((int)Math.Max(0d, timeSpan.TotalSeconds));
    }

    /// <summary>
    /// "mm:ss" with the whole span counted in minutes, e.g. 1 h 2 min 5 s gives "62:05"; a negative
    /// span shows as "00:00".
    /// </summary>
    public static string GetMinutesAndSecondsStringFromTimeSpan(TimeSpan timeSpan)
    {
        int seconds = (int)Math.Max(0d, timeSpan.TotalSeconds);
        return AddLeadingZero(seconds / 60) + ":" + AddLeadingZero(seconds % 60);
    }

    /// <summary>
    /// "HH:mm:ss" with the whole span counted in hours, e.g. 1 day 2 h 3 min 4 s gives "26:03:04";
    /// a negative span shows as "00:00:00".
    /// </summary>
    public static string GetFullClockTimerFormSpawn(TimeSpan timeSpan)
    {
        int seconds = (int)Math.Max(0d, timeSpan.TotalSeconds);
        return AddLeadingZero(seconds / 3600) + ":" + AddLeadingZero(seconds / 60 % 60) + ":" + AddLeadingZero(seconds % 60);
    }

    /// <summary>
    /// Player and bot names carry an id after the first underscore; this keeps the part before it,
    /// e.g. "Frog_42" gives "Frog".
    /// </summary>
    public static string GetPlayerNameWithoutId(string playerName)
    {
        if (string.IsNullOrEmpty(playerName))
        {
            return string.Empty;
        }
        // A name without '_' is returned whole, and one starting with '_' gives an empty string.
        return playerName.Split('_')[0];
    }

    /// <summary>
    /// The hero's enum name, e.g. "Vikings_Nurgrim"; localization keys are built from it.
    /// </summary>
    public static string GetHeroEnumNameFromHeroId(Hero.HeroIds heroId)
    {
        // An int that matches no member prints as its digits, e.g. 999 gives "999".
        return heroId.ToString();
    }

    /// <summary>
    /// The hero's localized name, under the key "Hero." plus its enum name with dots for
    /// underscores, e.g. "Hero.Vikings.Nurgrim".
    /// </summary>
    public static string GetLocalizedHeroNameFormHeroId(Hero.HeroIds heroId)
    {
        return GetLocalizedString("Hero." + GetHeroEnumNameFromHeroId(heroId).Replace('_', '.'));
    }

    public static string GetLocalizedHeroNameFormHeroId(int heroId)
    {
        // The cast accepts any int, so an undefined id looks up "Hero.999" and, without a
        // translation, shows that key.
        return GetLocalizedHeroNameFormHeroId((Hero.HeroIds)heroId);
    }
}
