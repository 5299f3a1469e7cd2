/*
 * Static helpers for an Android HMI client: storage paths, project zip extraction, font and bitmap
 * caching, theme image lookup, value typing and formatting, and parsing of comma-separated arrays.
 * Most members are stateless, but the font and bitmap caches and the cache directory are static
 * fields shared by every caller. The cache directory is computed once by a static field
 * initializer that reads Global.Context, so the context must be set before any member of the class
 * is first touched. GetThemeInfo produces the theme name and part type that FindImagePathForTheme
 * takes, and FormatText relies on GetDataType to decide whether FormatNumber scales the value.
 */
using System.Net;

namespace HMI.Utils
{
    using System;
    using System.IO;
    using Path = System.IO.Path;
    using Android.Graphics;
    using System.Diagnostics;
    using Core;
    using System.Net.NetworkInformation;
    using System.Collections.Generic;
    using System.Xml;
    using Java.Util;
    using DataHandling;
    using System.Text;

    public class Util
    {
        /// <summary>
        /// Fixed for the process lifetime once the type initializes; GetThumbnailFolder and every
        /// GetProjectFolder overload build on it, so a later change in storage state does not move
        /// these folders.
        /// </summary>
        private static string cacheDir                      = InitCacheDir();
        /// <summary>
        /// Filled lazily by GetPrivateApplicationFolder on first call and reused afterwards.
        /// </summary>
        private static string internalDir                   = null;
        /// <summary>
        /// Keyed by typeface name followed by the style's enum name, for example "ArialBold";
        /// ClearFontCache disposes every entry.
        /// </summary>
        private static Dictionary<String, Typeface> fontCache = new System.Collections.Generic.Dictionary<String, Typeface>();
        /// <summary>
        /// Holds bitmaps through weak references keyed by file path, so the garbage collector may
        /// still reclaim a bitmap; lookups must check that the target is alive and not recycled.
        /// </summary>
        private static Dictionary<String, WeakReference<Bitmap>> bitmapCache = new System.Collections.Generic.Dictionary<String, WeakReference<Bitmap>>();

        /// <summary>
        /// Replaces the caller's watermark view with a freshly built one; freeText is passed by ref
        /// so the caller's field ends up pointing at the new view.
        /// </summary>
        public static void PrepareFreeText(Android.App.Activity activity, Android.Views.ViewGroup freeTextLinearLayout, ref Views.WaterMark freeText, int backgroundId, int stringId, float angle = 0)
        {
            // The old view is only removed when it is actually a child of this layout; otherwise
            // the reference is just overwritten and the old view stays wherever it is.
            if (freeTextLinearLayout.IndexOfChild(freeText) != -1)
            {
                freeTextLinearLayout.RemoveView(freeText);
                freeText = null;
            }

            // A new view is built on every call, even when no old one existed.
            freeText = new Views.WaterMark(activity, 2f, true, unchecked((int)0x4B00FF00), angle);
            freeText.SetBackgroundResource(backgroundId);
            freeText.Text = activity.GetString(stringId);
            freeText.Gravity = Android.Views.GravityFlags.Center;
            // Alpha 150 of 255 draws the text as partly transparent black.
            freeText.SetTextColor(Android.Graphics.Color.Argb(150, 0, 0, 0));

            freeTextLinearLayout.AddView(freeText);
        }

        /// <summary>
        /// Runs during type initialization through the cacheDir initializer, so any exception here
        /// surfaces as a type initialization failure of Util.
        /// </summary>
        private static string InitCacheDir()
        {
            // These values should hopefully guarantee readibility by our application without any root privileges
            string state = Android.OS.Environment.ExternalStorageState;
            if ( Android.OS.Environment.MediaMounted.Equals (state) )
            {            
                // Even with media mounted, ExternalCacheDir can be null, so the internal cache
                // directory serves as the fallback.
                return (Global.Context.ExternalCacheDir ?? Global.Context.CacheDir).AbsolutePath;
            }

            return Global.Context.CacheDir.AbsolutePath;
        }

        public static String GetThumbnailFolder()
        {
            return cacheDir + "/thumb/";
        }
        
        public static String GetPrivateApplicationFolder()
        {
            // Read on the first call only; later calls return the stored path.
            if (internalDir == null) {
                internalDir = Global.Context.FilesDir.AbsolutePath;
            }
            return internalDir;
        }

        public static String GetProjectFolder()
        {
            return cacheDir + "/projects/";
        }

        /// <summary>
        /// Example: ("dev", "proj", "2") gives cacheDir + "/projects/dev/proj/2"; with the default
        /// empty version the last segment is left out; neither form ends with a slash.
        /// </summary>
        public static String GetProjectFolder(string deviceUuid, string projectUuid, string version = "")
        {
			if (version.Length > 0) {
				return string.Format ("{0}{1}/{2}/{3}", GetProjectFolder (), deviceUuid, projectUuid, version);
			} else {
				return string.Format ("{0}{1}/{2}", GetProjectFolder (), deviceUuid, projectUuid);
			}
        }

        public static String GetProjectFolder(AirPlusApplication app)
        {
            // Unlike the string overload, this result ends with a slash and uses the application's
            // directory name and UUID.
            return string.Format("{0}{1}/{2}/", Util.GetProjectFolder(), app.DeviceDirectoryName, app.ApplicationUuid.ToString());
        }

        /// <summary>
        /// Returns true only when the zip exists and every entry extracts under
        /// projects/hmifolder/projfolder; on any failure after the folder is created it is removed
        /// again and false is returned.
        /// </summary>
        public static bool Extract(string zippath, string hmifolder, string projfolder)
        {
            string targetPath = $"{GetProjectFolder()}/{hmifolder}/{projfolder}";

            // Remove already existing folder
            if (Directory.Exists(targetPath))
            {
                // Any previous extraction is wiped first, even when the zip turns out to be
                // missing below.
                Directory.Delete(targetPath, true);
            }

            // Check zip file existence
            if (!File.Exists(zippath))
            {
                // By this point an existing target folder has already been deleted, so a missing
                // zip leaves no folder behind.
                return false;
            }

            // Create folder structure
            Directory.CreateDirectory(targetPath);

            // Extract zip file using the DotNetZip library
            try
            {
                using Ionic.Zip.ZipFile zipfile = Ionic.Zip.ZipFile.Read(zippath);
                string basePath = Path.GetFullPath(targetPath);
                // The trailing separator keeps the prefix test below from accepting a sibling
                // folder whose name merely starts with the same characters.
                if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    basePath += Path.DirectorySeparatorChar;
                }
                foreach (Ionic.Zip.ZipEntry entry in zipfile)
                {
                    // Every entry name is resolved to a full path first, and all entries are
                    // checked before ExtractAll writes anything.
                    string entryPath = Path.GetFullPath(Path.Combine(basePath, entry.FileName));
                    if (!entryPath.StartsWith(basePath, StringComparison.Ordinal))
                    {
                        // The throw lands in the catch below, which deletes the target folder and
                        // returns false.
                        throw new IOException("Zip entry is outside of the target folder: " + entry.FileName);
                    }
                }
                zipfile.ExtractAll(targetPath);
            }
            catch (Exception)
            {
                // Removes whatever was partly written so a failed extraction leaves no half-filled
                // project folder.
                Directory.Delete(targetPath, true);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Disposes the shared typefaces, so any Typeface previously returned by CreateFont must
        /// not be used after this call.
        /// </summary>
        public static void ClearFontCache()
        {
            foreach (Typeface font in fontCache.Values)
            {
                font.Dispose();
            }
            fontCache.Clear();
        }

        /// <summary>
        /// Maps a typeface name and style to a bundled font asset under "fonts/", caching the
        /// result so repeated calls return the same Typeface instance.
        /// </summary>
        public static Typeface CreateFont(string typefaceName, FontStyle fontStyle)
        {
            string key = typefaceName + fontStyle.ToString();

            // A null cached entry is treated as a miss and the font is loaded again.
            if (fontCache.ContainsKey(key) && fontCache[key] != null)
			{
                return fontCache[key];
			}
                
            string fontName = null;
            switch (typefaceName)
            {
                case "Arial":
                    switch (fontStyle)
                    {
                        case FontStyle.Normal:
                            fontName = "Roboto-Regular.ttf";
                            break;
                        case FontStyle.Bold:
                            fontName = "Roboto-Bold.ttf";
                            break;
                        case FontStyle.Italic:
                            fontName = "Roboto-Italic.ttf";
                            break;
                        case FontStyle.BoldItalic:
                            fontName = "Roboto-BoldItalic.ttf";
                            break;
                        default:
                            fontName = "Roboto-Regular.ttf";
                            break;
                    }
                    break;
                // Bauhaus, Impact, MonotypeCorsiva and Nyala each map to a single file whatever
                // the style.
                case "Bauhaus":
                    // Bauhaus 93 - Retrahaus.ttf
                    fontName = "Retrahaus.ttf";
                    break;
                case "CourierNew":
                    switch (fontStyle)
                    {
                        case FontStyle.Normal:
                            fontName = "Courier Prime.ttf";
                            break;
                        case FontStyle.Bold:
                            fontName = "Courier Prime Bold.ttf";
                            break;
                        case FontStyle.Italic:
                            fontName = "Courier Prime Italic.ttf";
                            break;
                        case FontStyle.BoldItalic:
                            fontName = "Courier Prime Bold Italic.ttf";
                            break;
                        default:
                            fontName = "Courier Prime.ttf";
                            break;
                    }
                    break;
                case "Impact":
                    // Impact - Anton-Regular.ttf
                    fontName = "Anton-Regular.ttf";
                    break;
                case "IrisUPC":
                    // Iris UPC - SourceSansPro-Regular.ttf
                    switch (fontStyle)
                    {
                        case FontStyle.Normal:
                            fontName = "SourceSansPro-Regular.ttf";
                            break;
                        case FontStyle.Bold:
                            fontName = "SourceSansPro-Bold.ttf";
                            break;
                        case FontStyle.Italic:
                            fontName = "SourceSansPro-Italic.ttf";
                            break;
                        case FontStyle.BoldItalic:
                            fontName = "SourceSansPro-BoldItalic.ttf";
                            break;
                        default:
                            fontName = "SourceSansPro-Regular.ttf";
                            break;
                    }
                    break;
                case "LilyUPC":
                    // Lily UPC - Sansita-Regular.ttf
                    switch (fontStyle)
                    {
                        case FontStyle.Normal:
                            fontName = "Sansita-Regular.ttf";
                            break;
                        case FontStyle.Bold:
                            fontName = "Sansita-Bold.ttf";
                            break;
                        case FontStyle.Italic:
                            fontName = "Sansita-Italic.ttf";
                            break;
                        case FontStyle.BoldItalic:
                            fontName = "Sansita-BoldItalic.ttf";
                            break;
                        default:
                            fontName = "Sansita-Regular.ttf";
                            break;
                    }
                    break;
                case "MonotypeCorsiva":
                    // Monotype Corsiva - Felipa-Regular.ttf
                    fontName = "Felipa-Regular.ttf";
                    break;
                case "Nyala":
                    // Nyala - Fenix-Regular.ttf
                    fontName = "Fenix-Regular.ttf";
                    break;
                // Tahoma has no italic files here: Italic falls back to regular and BoldItalic to
                // bold.
                case "Tahoma":
                    switch (fontStyle)
                    {
                        case FontStyle.Normal:
                            fontName = "OpenSans-Regular.ttf";
                            break;
                        case FontStyle.Bold:
                            fontName = "OpenSans-Bold.ttf";
                            break;
                        case FontStyle.Italic:
                            fontName = "OpenSans-Regular.ttf";
                            break;
                        case FontStyle.BoldItalic:
                            fontName = "OpenSans-Bold.ttf";
                            break;
                        default:
                            fontName = "OpenSans-Regular.ttf";
                            break;
                    }
                    break;
                case "TimesNewRoman":
                    switch (fontStyle)
                    {
                        case FontStyle.Normal:
                            fontName = "FreeSerif.ttf";
                            break;
                        case FontStyle.Bold:
                            fontName = "FreeSerifBold.ttf";
                            break;
                        case FontStyle.Italic:
                            fontName = "FreeSerifItalic.ttf";
                            break;
                        case FontStyle.BoldItalic:
                            fontName = "FreeSerifBoldItalic.ttf";
                            break;
                        default:
                            fontName = "FreeSerif.ttf";
                            break;
                    }
                    break;
                // Unknown names leave fontName null, which selects Roboto-Regular below.
                default:
                    break;
            }

            Typeface typeface = null;
            if (fontName != null)
            {
                string fontPath = "fonts/" + fontName;
                typeface = Typeface.CreateFromAsset(Global.Assets, fontPath);
            }
            else
            {
                typeface = Typeface.CreateFromAsset(Global.Assets, "fonts/Roboto-Regular.ttf");
            }

            // The fallback font is cached under the unknown name's key too, so the fallback is
            // also taken from the cache on later calls.
            fontCache[key] = typeface;
            return typeface;
        }

        /// <summary>
        /// Ratio of the 160 dpi Android baseline density to the horizontal screen density; for
        /// example, 320 dpi gives 0.5.
        /// </summary>
        public static float GetFontDisplayMultiplier()
        {
            var metrics = new Android.Util.DisplayMetrics();
            Global.Activity.WindowManager.DefaultDisplay.GetMetrics(metrics);
            return 160.0f / metrics.Xdpi;
        }

        /// <summary>
        /// Only the fully mounted state counts as writable; read-only mounts and every other state
        /// give false.
        /// </summary>
        protected static bool IsExtenalStorageWritable()
        {
            bool result = false;
            string state = Android.OS.Environment.ExternalStorageState;
            switch (state)
            {
            case global::Android.OS.Environment.MediaMounted:
                result = true;
                break;
            case global::Android.OS.Environment.MediaMountedReadOnly:
                result = false;
                break;
            default:
                result = false;
                break;
            }
            return result;
        }

        /// <summary>
        /// Decodes a file scaled down to about the requested size, defaulting to the project screen
        /// size, and caches it weakly by path.
        /// </summary>
        public static Bitmap GetCachedBitmap(string path, float width = 0, float height = 0)
        {
            // A path ending in a slash names a folder, so null is returned without decoding.
            if (path.EndsWith("/"))
                return null;

            try
            {
                // Exceptions during the cache check are swallowed and treated as a miss, falling
                // through to a fresh decode.
                if (bitmapCache.ContainsKey(path) && bitmapCache[path] != null && bitmapCache[path].TryGetTarget(out var refBitmap) && !refBitmap.IsRecycled)
                    return refBitmap;
            }
            catch { }

            BitmapFactory.Options options = new BitmapFactory.Options();
            // The first decode reads only the image dimensions into options without allocating
            // pixels.
            options.InJustDecodeBounds = true;
            BitmapFactory.DecodeFile(path, options);
            // Only when both sizes are zero does the project screen size apply; one zero dimension
            // is kept as zero.
            if (width == 0 && height == 0)
            {
                width = Global.Project.ScreenWidth;
                height = Global.Project.ScreenHeight;
            }
            // The cache key is the path alone, so a later call with different sizes gets the
            // bitmap decoded by the first call while it is still alive.
            options.InSampleSize = CalculateInSampleSize(options, width, height);
            options.InJustDecodeBounds = false;
            var bitmap = BitmapFactory.DecodeFile(path, options);
            // Failed decodes are not cached, so they are retried on the next call.
            if (bitmap != null)
                bitmapCache[path] = new WeakReference<Bitmap>(bitmap);
            return bitmap;
        }

        /// <summary>
        /// Picks a power-of-two downscale factor. Example: a 4000x3000 image for 1000x750 gives
        /// halves 2000x1500; 1500/1 &gt; 750 and 2000/1 &gt; 1000 double it to 2, then 1500/2 = 750
        /// is not above 750, so 2 is returned and decoding yields 2000x1500.
        /// </summary>
        private static int CalculateInSampleSize(BitmapFactory.Options options, float reqWidth, float reqHeight)
        {
            // Raw height and width of image
            int height = options.OutHeight;
            int width = options.OutWidth;
            int inSampleSize = 1;

            // Images already within the requested size keep factor 1, so they are never upscaled
            // or reduced.
            if (height > reqHeight || width > reqWidth)
            {
                int halfHeight = height / 2;
                int halfWidth = width / 2;

                // Calculate the largest inSampleSize value that is a power of 2 and keeps both
                // height and width larger than the requested height and width.
                while ((halfHeight / inSampleSize) > reqHeight
                        && (halfWidth / inSampleSize) > reqWidth)
                {
                    inSampleSize *= 2;
                }
            }

            return inSampleSize;
        }

        /// <summary>
        /// Recycles and disposes every bitmap still alive, so bitmaps handed out earlier by
        /// GetCachedBitmap become unusable.
        /// </summary>
        public static void ClearBitmapCache()
        {
            foreach (WeakReference<Bitmap> refBitmap in bitmapCache.Values)
            {
                if (refBitmap.TryGetTarget(out var bitmap))
                {
                    bitmap.Recycle();
                    bitmap.Dispose();
                }
            }
            bitmapCache.Clear();
        }

        /// <summary>
        /// Decided on each call from the current storage state, unlike cacheDir, which was fixed at
        /// type initialization.
        /// </summary>
        public static DirectoryInfo GetRootCacheDirInfo()
        {
            if (IsExtenalStorageWritable())
            {
                return new DirectoryInfo(Global.Context.ExternalCacheDir.AbsolutePath);
            }
            else
            {
                return new DirectoryInfo(Global.Context.CacheDir.AbsolutePath);
            }
        }

        public static DirectoryInfo GetRootCacheProjectDirInfo()
        {
            if (IsExtenalStorageWritable())
            {
                return new DirectoryInfo(Global.Context.ExternalCacheDir.AbsolutePath + "/projects");
            }
            else
            {
                return new DirectoryInfo(Global.Context.CacheDir.AbsolutePath + "/projects");
            }
        }

        public static Bitmap LoadBitmap(string bitmapPath)
        {
            if (File.Exists(bitmapPath))
            {
                return BitmapFactory.DecodeFile(bitmapPath);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Deletes files recursively but keeps the folder and all its subfolders, which remain as
        /// empty directories; null is ignored.
        /// </summary>
        public static void EmptyFolder(DirectoryInfo folder)
        {
            if (folder != null)
            {
                foreach (FileInfo file in folder.GetFiles())
                {
                    file.Delete();
                }
                foreach (DirectoryInfo subdir in folder.GetDirectories())
                {
                    EmptyFolder(subdir);
                }
            }
        }

        public static System.Drawing.SizeF GetOrientationIndependentScreenSize(Android.Util.DisplayMetrics dm)
        {
            // Returns the metrics' pixel width and height exactly as given, without swapping them
            // for orientation.
            return new System.Drawing.SizeF((float)dm.WidthPixels, (float)dm.HeightPixels);
        }

        /// <summary>
        /// Searches from most specific to most general: theme/part/images, then theme/images, then
        /// the base images folder, returning the first existing file or null. Needs Global.Project
        /// loaded, since the root comes from its device, project and version.
        /// </summary>
        public static string FindImagePathForTheme(string imageRelativePath, string themeName, string partType)
        {
            if (imageRelativePath == null)
                return null;
            
            // Do a search through the theme directories
            string themeDir = Util.GetProjectFolder(Global.Project.DeviceUuid, Global.Project.ProjectUuid, Global.Project.Version) + "/images/Themes";
            string fullPath = null;
            if (themeName != null)
            {
                // Check the theme and type folder
                if (partType != null)
                {
                    fullPath = themeDir + "/" + themeName + "/" + partType + "/images/" + imageRelativePath;
                    if(File.Exists (fullPath))
                    {
                        return fullPath;
                    }
                }

                // Check the theme folder
                fullPath = themeDir + "/" + themeName + "/images/" + imageRelativePath;
                if (File.Exists(fullPath))
                {
                    return fullPath;
                }
            }

            // Check the base folder
            fullPath = themeDir + "/images/" + imageRelativePath;
            if (File.Exists(fullPath))
            {
                return fullPath;
            }

            // Didn't find it
            return null;
        }

        /// <summary>
        /// Walks up from coreStruct's parent to the nearest ancestor whose type is a part type and
        /// reads its "Theme" and "Base" members as strings.
        /// </summary>
        public static void GetThemeInfo(CoreStruct coreStruct, out string themeName, out string partType)
        {
            themeName = null;
            partType = null;

            // Get the appropriate theme and base values (search for a parent that is not an object type)
            CoreObject parent = coreStruct.Parent;
            // coreStruct must have a parent: the first check reads parent.Type before any null
            // test.
            while (!CoreObjectFactory.IsPartType(parent.Type))
            {
                // Move up another level
                parent = parent.Parent;
                // Reaching the top without finding a part type leaves both outputs null.
                if (parent == null)
                {
                    // Something has gone wrong
                    themeName = null;
                    partType = null;
                    return;
                }
            }

            // A part-type ancestor that is not a CoreStruct has no members to read, so both
            // outputs stay null.
            if (parent is CoreStruct)
            {
                CoreStruct parentStruct = parent as CoreStruct;
                CoreValue themeValue = parentStruct.GetMemberValue("Theme");
                if (themeValue != null)
                {
                    themeName = themeValue.ValueAsString(false);
                }
                CoreValue baseValue = parentStruct.GetMemberValue("Base");
                if (baseValue != null)
                {
                    partType = baseValue.ValueAsString(false);
                }
            }
        }

        /// <summary>
        /// Formats the text.
        /// </summary>
        /// <returns>The text.</returns>
        /// <param name="value">Value.</param>
        /// <param name="format">Format.</param>
        /// <param name="decimalDigits">Decimal digits.</param>
        /// <param name="groupDigits">Group digits.</param>
        public static string FormatText(CoreValue value, TextFormat format, int decimalDigits = 0, bool groupDigits = false)
        {
            // A null value gives null rather than an empty string.
            if (value == null)
                return null;

            switch (format)
            {
                case TextFormat.Number:
                    // The data type decides scaling: integer-like values are divided by
                    // 10^decimalDigits, REAL values are not.
                    return FormatNumber(value.ValueAsDouble(), decimalDigits, groupDigits, Util.GetDataType(value));
                case TextFormat.AllCaps:
                    // Upper-casing uses the current culture.
                    return value.ValueAsString(false).ToUpper();
                case TextFormat.None:
                default:
                    return value.ValueAsString(false);
            }
        }

        /// <summary>
        /// Gets the type of the CoreValue, looking through any references to variables or other values, and helping
        /// to determine what type of value we have.
        /// </summary>
        /// <returns>The data type.</returns>
        /// <param name="value">Value.</param>
        public static DataType GetDataType(CoreValue value)
        {
            // Maps concrete value classes onto the project data types; Int and Long both map to
            // INT, Float and Double to REAL.
            if (value is CoreValueInt || value is CoreValueLong)
            {
                return DataType.INT;
            }
            else if (value is CoreValueBool)
            {
                return DataType.BOOL;
            }
            else if (value is CoreValueFloat || value is CoreValueDouble)
            {
                return DataType.REAL;
            }
            else if (value is CoreValueString)
            {
                return DataType.STRING;
            }
            else if (value is CoreValueRef)
            {
                CoreValueRef refVal = (CoreValueRef)value;
                // A reference to a variable returns the variable's declared type rather than
                // inspecting its current value.
                if (refVal.ReferencedObject is Variables.Variable)
                {
                    return ((Variables.Variable)refVal.ReferencedObject).DataType;
                }
                else if (refVal.ReferencedObject is CoreValue)
                {
                    // References to other values are followed recursively until a concrete type or
                    // a variable is reached.
                    return GetDataType((CoreValue)refVal.ReferencedObject);
                }
            }
            // Anything unrecognized, including a reference to neither a variable nor a value, is
            // treated as INT.
            return DataType.INT;


        }


        /// <summary>
        /// Chooses the input keyboard for editing a value, following references the same way
        /// GetDataType does.
        /// </summary>
        public static KeyboardType GetKeyboardTypeForValue(CoreValue value)
        {
            if (value is CoreValueInt || value is CoreValueLong)
            {
                return KeyboardType.SignedInteger;
            }
            else if (value is CoreValueBool)
            {
                return KeyboardType.Boolean;
            }
            else if (value is CoreValueFloat || value is CoreValueDouble)
            {
                return KeyboardType.Decimal;
            }
            else if (value is CoreValueString)
            {
                return KeyboardType.String;
            }
            else if (value is CoreValueRef)
            {
                CoreValueRef refVal = (CoreValueRef)value;
                if (refVal.ReferencedObject is Variables.Variable)
                {
                    Variables.Variable variable = (Variables.Variable)refVal.ReferencedObject;
                    // Data types missing from this switch fall out of it and reach the final
                    // String keyboard.
                    switch (variable.DataType)
                    {
                        case DataType.INT:
                        case DataType.DINT:
                            return KeyboardType.SignedInteger;
                        case DataType.BOOL:
                            return KeyboardType.Boolean;
                        case DataType.UINT:
                        case DataType.UDINT:
                            return KeyboardType.UnsignedInteger;
                        case DataType.REAL:
                            return KeyboardType.Decimal;
                        case DataType.STRING:
                            return KeyboardType.String;
                        // The generic Integer type is only unsigned for remote variables whose
                        // sign format says so; every other case is signed.
                        case DataType.Integer:
                            if (variable is Variables.RemoteVariable)
                            {
                                if (((Variables.RemoteVariable)variable).SignFormat == DataHandling.SignFormat.Unsigned)
                                {
                                    return KeyboardType.UnsignedInteger;
                                }
                                else
                                {
                                    return KeyboardType.SignedInteger;
                                }
                            }
                            return KeyboardType.SignedInteger;
                    }
                }
                else if (refVal.ReferencedObject is CoreValue)
                {
                    return GetKeyboardTypeForValue((CoreValue)refVal.ReferencedObject);
                }
            }
            // Default for unrecognized values and for references that resolve to nothing usable.
            return KeyboardType.String;
        }

        /// <summary>
        /// Establishs the variable link. This is used by the target action code to set the variable value that is targeted.
        /// </summary>
        /// <param name="val">Value.</param>
        public static void EstablishVariableLink(IValue val)
        {
            if (val is CoreValueRef)
            {
                CoreValueRef refVal = val as CoreValueRef;
                // Only an invalid reference that still carries a referenced object is relinked;
                // the referenced object's string value becomes the new reference string, the type
                // is reset to unevaluated and ReReferenceValue resolves it again.
                if (refVal.RefType == CoreValueRefType.InvalidRef && refVal.ReferencedObject != null)
                {
                    refVal.refStr = refVal.ReferencedObject.ValueAsString(false);
                    refVal.RefType = CoreValueRefType.UnevaluatedRef;
                    refVal.ReReferenceValue();
                }
            }
        }

        /// <summary>
        /// Centres an arc of the given sweep about the bottom direction, then adds the rotation.
        /// Example: rotation 0, sweep 270 gives (90/2 + 90 + 0) % 360 = 135.
        /// </summary>
        public static double CalculateStartAngleFromSweepAndRotation(double rotationAngle, double sweepAngle)
        {
            // Adding 360 before the remainder keeps inputs from -360 upward non-negative, for
            // example -90 becomes 270, because C#'s % keeps the sign of the left operand.
            double newSweepAngle = (sweepAngle + 360) % 360;
            double newRotationAngle = (rotationAngle + 360) % 360;

            return ((360 - newSweepAngle) / 2 + 90 + newRotationAngle) % 360;
        }

        public static float ConvertToScreenSize(float canonicalValue)
        {
            return (canonicalValue * Global.ScreenScale);
        }

        /// <summary>
        /// Inverse of ConvertToScreenSize; a zero scale returns the input unchanged instead of
        /// dividing by zero.
        /// </summary>
        public static float ConvertFromScreenSize(float resizedValue)
        {
            if (Global.ScreenScale != 0)
            {
                return resizedValue / Global.ScreenScale;
            }
            return resizedValue;
        }

        /// <summary>
        /// Parses the double array.
        /// </summary>
        /// <returns>The double array.</returns>
        /// <param name="arrayStr">Array string.</param>
        public static double[] ParseDoubleArray(string arrayStr)
        {
            // Result length is always the number of commas plus one, so an empty string yields one
            // element.
            String[] strParts = arrayStr.Split(',');
            double[] newArray = new double[strParts.Length];
            for (int i = 0; i < strParts.Length; i++)
            {
                try
                {
                    newArray[i] = double.Parse(strParts[i], System.Globalization.NumberFormatInfo.InvariantInfo);
                }
                catch (Exception)
                {
                    // Unparseable parts become 0 instead of failing, for example "1.5,x,3" gives
                    // [1.5, 0, 3].
                    newArray[i] = 0;
                }
            }
            return newArray;
        }

        /// <summary>
        /// Parses the float array.
        /// </summary>
        /// <returns>The float array.</returns>
        /// <param name="arrayStr">Array string.</param>
        public static float[] ParseFloatArray(string arrayStr)
        {
            String[] strParts = arrayStr.Split(',');
            float[] newArray = new float[strParts.Length];
            for (int i = 0; i < strParts.Length; i++)
            {
                try
                {
                    newArray[i] = float.Parse(strParts[i], System.Globalization.NumberFormatInfo.InvariantInfo);
                }
                catch (Exception)
                {
                    newArray[i] = 0.0f;
                }
            }
            return newArray;
        }

        /// <summary>
        /// Parses the int array.
        /// </summary>
        /// <returns>The int array.</returns>
        /// <param name="arrayStr">Array string.</param>
        public static int[] ParseIntArray(string arrayStr)
        {
            String[] strParts = arrayStr.Split(',');
            int[] newArray = new int[strParts.Length];
            for (int i = 0; i < strParts.Length; i++)
            {
                try
                {
                    // Parsing here uses the current culture, unlike the double and float variants,
                    // which use the invariant culture.
                    newArray[i] = Int32.Parse(strParts[i]);
                }
                catch(Exception)
                {
                    newArray[i] = 0;
                }
            }
            return newArray;
        }

        /// <summary>
        /// Parses the long array.
        /// </summary>
        /// <returns>The long array.</returns>
        /// <param name="arrayStr">Array string.</param>
        public static long[] ParseLongArray(string arrayStr)
        {
            string[] strParts = arrayStr.Split(',');
            long[] newArray = new long[strParts.Length];
            for (int i = 0; i < strParts.Length; i++)
            {
                try
                {
                    newArray[i] = Int64.Parse(strParts[i]);
                }
                catch(Exception)
                {
                    newArray[i] = 0L;
                }
            }
            return newArray;
        }

        /// <summary>
        /// Accepts "true"/"false" in any case, then integers (non-zero is true), then any other
        /// number; "0.0" gives false.
        /// </summary>
        public static bool ParseBool(string boolStr)
        {
            bool result;
            if (Boolean.TryParse(boolStr, out result))
                return result;
            long longResult;
            if (long.TryParse(boolStr, out longResult))
            {
                return (longResult != 0);
            }
            // When nothing matches, Double.Parse throws, so unlike the numeric array parsers
            // ParseBoolArray fails on a bad element.
            return (Double.Parse(boolStr) != 0);
        }

        public static bool[] ParseBoolArray(string arrayStr)
        {
            string[] strParts = arrayStr.Split(',');
            bool[] newArray = new bool[strParts.Length];
            for (int i = 0; i < strParts.Length; i++)
            {
                newArray[i] = Util.ParseBool(strParts[i]);
            }
            return newArray;
        }

        /// <summary>
        /// Parses the int array hex.
        /// </summary>
        /// <returns>The int array hex.</returns>
        /// <param name="arrayStr">Array string.</param>
        public static int[] ParseHexIntArray(string arrayStr)
        {
            String[] strParts = arrayStr.Split(',');
            int[] newArray = new int[strParts.Length];
            for (int i = 0; i < strParts.Length; i++)
            {
                // Each part is read as base 16, for example "ff,10" gives [255, 16]; an invalid
                // part throws instead of becoming 0.
                newArray[i] = System.Convert.ToInt32(strParts[i], 16);
            }
            return newArray;
        }

        /// <summary>
        /// Parses the int hex.
        /// </summary>
        /// <returns>The int hex.</returns>
        /// <param name="str">String.</param>
        public static int ParseHexInt(string str)
        {
            return System.Convert.ToInt32(str, 16);
        }

        /// <summary>
        /// Gets the name for the node.
        /// </summary>
        /// <returns>The name for the node.</returns>
        /// <param name="node">Node.</param>
        public static string NameForNode(XmlNode node)
        {
            // Prefers the "name" attribute and falls back to the node's own name; null input gives
            // null.
            if (node != null) 
            {
                if (node.Attributes != null)
                {
                    XmlNode nameAttribute = node.Attributes.GetNamedItem("name");
                    if (nameAttribute != null)
                    {
                        return nameAttribute.Value;
                    }
                }
                return node.Name;
            }
            return null;
        }

        public static string Spaces(int numSpaces)
        {
            return new String(' ', numSpaces);
        }

        /// <summary>
        /// Indents the first line and every line after a newline, for example "a\nb" with 2 gives "
        /// a\n  b"; a trailing newline leaves an indented empty last line.
        /// </summary>
        public static string IndentLines(string str, int numSpaces)
        {
            string indent = Spaces(numSpaces);
            string replacement = '\n' + indent;
            str = str.Replace( "\n", replacement );
            return indent + str;
        }

        /// <summary>
        /// Byte length for data type.
        /// </summary>
        /// <returns>The byte length for data type.</returns>
        /// <param name="type">Type.</param>
        public static int ByteLengthForDataType(DataType type)
        {
            // Register sizes in bytes for the fixed-width types; every other type gives 0, so
            // BitLengthForDataType also gives 0 for them.
            switch (type)
            {
                case DataType.INT:
                    return 2;
                case DataType.UINT:
                    return 2;
                case DataType.DINT:
                    return 4;
                case DataType.UDINT:
                    return 4;
                case DataType.REAL:
                    return 4;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Bit length for data type.
        /// </summary>
        /// <returns>The bit length for data type.</returns>
        /// <param name="type">Type.</param>
        public static int BitLengthForDataType(DataType type)
        {
            return ByteLengthForDataType(type) * 8;
        }

        public static bool InvariantTryParseFloat(string s, out float f)
        {
            // NumberStyles.Any also accepts currency symbols, group separators, parentheses and
            // exponents, read with invariant symbols.
            if (Single.TryParse(s, System.Globalization.NumberStyles.Any, System.Globalization.NumberFormatInfo.InvariantInfo, out f)) {
                return true;
            }

            return false;
        }

        public static string GetServerUrl(string ip, int port, string filename)
        {
            return string.Format(@"http://{0}:{1}/tablet/{2}", ip, port, filename);
        }

        /// <summary>
        /// Integer-like values carry their decimals implicitly, for example 12345 with 2 digits
        /// becomes 123.45 and prints "123.45"; REAL values are printed as they are. The default
        /// type is Integer, so callers that omit it get scaling.
        /// </summary>
        public static string FormatNumber(double value, int decimalDigits = 0, bool groupDigits = false, DataType dataType = DataType.Integer)
        {
            double number = value;
            //Offset value by decimal digits
            if(dataType != DataType.REAL)
            {
                number = value / Math.Pow(10, decimalDigits);
            }

            char formatChar = 'F';

            if (groupDigits)
            {
                formatChar = 'N';
            }

            // "F" prints fixed digits and "N" adds group separators, both in the current culture.
            return string.Format("{0:" + formatChar + decimalDigits.ToString() + "}", number);
        }

        /// <summary>
        /// Reverses FormatNumber's scaling: "123.45" with 2 digits becomes 12345 and prints
        /// "12345.00"; unparseable input gives an empty string.
        /// </summary>
        public static string DeFormatNumber(string value, int decimalDigits = 0, bool groupDigits = false)
        {
            double number;

            bool success = Double.TryParse(value, System.Globalization.NumberStyles.Any, System.Globalization.NumberFormatInfo.InvariantInfo, out number);

            if (!success)
            {
                return "";
            }

            number = number * Math.Pow(10, decimalDigits);

            char formatChar = 'F';

            if (groupDigits)
            {
                formatChar = 'N';
            }

            return string.Format("{0:" + formatChar + decimalDigits.ToString() + "}", number);
        }

        /// <summary>
        /// Always uses "N" so the invariant decimal point applies; without grouping the separator
        /// is blanked on a copy.
        /// </summary>
        public static string FormatNumberInvariant(double value, int decimalDigits = 0, bool groupDigits = false)
        {
            if (groupDigits)
            {
                return value.ToString("N" + decimalDigits, System.Globalization.NumberFormatInfo.InvariantInfo);
            }
            else
            {
                // InvariantInfo is read-only, so it is cloned before the group separator can be
                // changed.
                var numformatinfo = (System.Globalization.NumberFormatInfo.InvariantInfo.Clone()) as System.Globalization.NumberFormatInfo;
                numformatinfo.NumberGroupSeparator = "";
                return value.ToString("N" + decimalDigits, numformatinfo);
            }
        }

        public static string GetServerUrl(RemoteApplication ra, string filename)
        {
            return string.Format(@"http://{0}:{1}/tablet/{2}", ra.HostString, ra.HttpPort, filename);
        }

        public static float DegreesToRadians(float degrees)
        {
            // Example: 180 degrees gives π.
            return (float)Math.PI * degrees / 180;
        }

        // If an angle is expressed in unit circle system (counter-clockwise, 0 degrees at the positive x axis),
        // this function will convert it to a clockwise system like Android uses.
        public static float AngleClockwiseToCounterClockwise(float angle)
        {
            // Mirrors the angle: 90 gives 270, 0 and 360 give 0, and -90 gives 90 since the first
            // remainder keeps the sign.
            return (360 - (angle % 360)) % 360;
        }

        /// <summary>
        /// Ordinal, character-by-character prefix test; a lookup longer than text gives false and
        /// an empty lookup gives true.
        /// </summary>
        public static bool StartsWithChars(string lookup, string text)
        {
            if (text.Length >= lookup.Length)
            {
                for (int i = 0; i < lookup.Length; i++)
                {
                    if (text[i] != lookup[i])
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        // Returns true if the host string is a valid IPv4 address or host name.
        public static bool IsValidHostString(string hostString)
        {
            // IPv6 literals and other host name kinds are rejected; only IPv4 and DNS names pass.
            UriHostNameType type = Uri.CheckHostName(hostString);
            return (type == UriHostNameType.IPv4 || type == UriHostNameType.Dns);
        }

        /// <summary>
        /// Parses a string to a ushort (UInt16), discarding the invalid value 0
        /// </summary>
        /// <returns>the UInt16 port number if port is a valid uint value, or null otherwise</returns>
        /// <param name="portNumber">the port number string</param>
        public static ushort? ParsePortNumber(string portNumber)
        {
            ushort parsedNum;
            bool success = UInt16.TryParse(portNumber, out parsedNum);
            // Non-numeric text, values above 65535 and 0 all give null.
            if (success && parsedNum != 0)
            {
                return parsedNum;
            }
            return null;

        }

    }
}
