/*
 * Collects static helpers for device and app information, toasts, XML settings files under a
 * per-platform Library folder, quaternion-to-Euler conversion, JSON deep copies, URL joining
 * against the stored base URL and visual tree searches. The XML helpers share GetBasePath and its
 * settings subfolder, and they log failures and swallow them.
 */
using System;
using System.IO;
using System.Numerics;
using System.Runtime.Serialization;
using System.Xml;
using Xamarin.Essentials;
using Xamarin.Forms;
using PelriMex.native;

namespace PelriMex.util
{
    public class AUtil
    {
        public static string GetAppVersion()
        {
            var appASseembly = DependencyService.Get<IAssemblyInfo>();
            // Gives version and build as "version[build]", for example "1.2.0[45]".
            return appASseembly.GetVersion() + "[" + appASseembly.GetBuild() + "]";
        }

        public static string GetOs()
        {
            // Joins model, platform and OS version with commas and no spaces.
            return DeviceInfo.Model + "," + DeviceInfo.Platform.ToString() + "," + DeviceInfo.VersionString;
        }

        public static void Toast(string message, bool isLong = false)
        {
            var toast = DependencyService.Get<IToast>();
            toast.Show(message, isLong);
        }

        public static string GetBasePath()
        {
            string basePath = "";
            // Android uses Library inside the documents folder, iOS uses a Library folder beside
            // it, and other platforms use the documents folder itself. The chosen folder is
            // created if it does not exist.
            if (Device.RuntimePlatform == "Android")
            {
                basePath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "Library");
            }
            else if (Device.RuntimePlatform == "iOS")
            {
                basePath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "..", "Library");
            }
            else
            {
                basePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
            }
            if (!Directory.Exists(basePath))
                Directory.CreateDirectory(basePath);
            return basePath;
        }

        public static T LoadXml<T>(string name)
        {
            T obj = default;
            try
            {
                // Reads name from the settings subfolder. A missing file or any read error leaves
                // the result as default(T).
                string loadPath = Path.Combine(Path.Combine(GetBasePath(), "settings"), name);
                if (File.Exists(loadPath))
                {
                    var ser = new DataContractSerializer(typeof(T));
                    // The reader is disposed also when ReadObject throws.
                    using var xr = XmlReader.Create(loadPath);
                    obj = (T)ser.ReadObject(xr);
                    // The reader is closed explicitly and then disposed again by the using
                    // statement.
                    xr.Close();
                }
            }
            catch (Exception e)
            {
                ALog.Error("LoadXml Exception::" + e.Message);
            }
            return obj;
        }

        /// <summary>
        /// Logs every file and directory under path recursively at Info level, depth first.
        /// </summary>
        private static void printDir(string path)
        {
            foreach (var p in Directory.GetFiles(path))
            {
                ALog.Info(p);
            }
            foreach (var p in Directory.GetDirectories(path))
            {
                ALog.Info(p);
                printDir(p);
            }
        }

        public static void WriteXml<T>(string name, T obj)
        {
            try
            {
                string folderPath = Path.Combine(GetBasePath(), "settings");
                string writePath = Path.Combine(folderPath, name);
                if (!Directory.Exists(folderPath))
                    Directory.CreateDirectory(folderPath);

                var ser = new DataContractSerializer(typeof(T));
                // XmlWriter.Create overwrites an existing file and writes tab-indented XML.
                using var xw = XmlWriter.Create(writePath,
                    new XmlWriterSettings { Indent = true, IndentChars = "\t" });
                ser.WriteObject(xw, obj);
                xw.Close();
            }
            catch (Exception e)
            {
                ALog.Error("WriteXml Exception::" + e.Message);
            }
        }

        private static bool IsVecEq(float a, float b)
        {
            // Values count as equal when they differ by less than one millionth.
            float EPSILON = 0.000001f;
            return Math.Abs(a - b) < EPSILON;
        }

        /// <summary>
        /// Converts a quaternion to roll, pitch and yaw in radians. The identity quaternion (0, 0,
        /// 0, 1) gives atan2(0, 1) and asin(0), so all three angles are 0.
        /// </summary>
        public static Vector3 ToEulerAngles(Quaternion q)
        {
            Vector3 angles;

            // roll (x-axis rotation)
            double sinr_cosp = 2 * (q.W * q.X + q.Y * q.Z);
            double cosr_cosp = 1 - 2 * (q.X * q.X + q.Y * q.Y);
            angles.X = (float)Math.Atan2(sinr_cosp, cosr_cosp);

            // pitch (y-axis rotation)
            double sinp = 2 * (q.W * q.Y - q.Z * q.X);
            // Rounding can push sinp slightly past ±1, where Asin would return NaN, so the pitch
            // is clamped to ±π/2.
            if (Math.Abs(sinp) >= 1)
            {
                angles.Y = (float)((Math.PI / 2) * (sinp >= 0 ? 1 : -1)); // use 90 degrees if out of range
            }
            else
            {
                angles.Y = (float)Math.Asin(sinp);
            }

            // yaw (z-axis rotation)
            double siny_cosp = 2 * (q.W * q.Z + q.X * q.Y);
            double cosy_cosp = 1 - 2 * (q.Y * q.Y + q.Z * q.Z);
            angles.Z = (float)Math.Atan2(siny_cosp, cosy_cosp);

            return angles;
        }

        public static T DeepCopy<T>(T obj)
        {
            // Copies by a JSON round trip, so only members System.Text.Json serializes by default,
            // public properties but not fields, survive. A failed round trip returns default(T).
            return AJson.JsonDeserialize<T>(AJson.JsonSerialize(obj));
        }

        public static string UriCombine(string absolutePath, bool isNoImage=true)
        {
            var baseUrl = AEnv.Self.getString("env_key_base_url");
            if (!string.IsNullOrEmpty(baseUrl) && !string.IsNullOrEmpty(absolutePath))
            {
                // A leading slash is dropped to avoid a doubled slash, so "/img/a.png" under base
                // B gives B followed by "img/a.png".
                if(absolutePath[0] == '/')
                {
                    return baseUrl + absolutePath.Substring(1);
                }
                return baseUrl + absolutePath;
            }
            // When the base URL or the path is empty, the placeholder path is appended to the
            // base, which may itself be empty.
            if (isNoImage)
                return baseUrl + "media/noimage.jpg";
            return string.Empty;
        }

        /// <summary>
        /// Searches depth first in child order for the first element whose runtime type is exactly
        /// T; subclasses of T do not match. It descends only through Layout children and returns
        /// null when nothing matches.
        /// </summary>
        public static T GetDescendantByType<T>(Element element)
            where T : Element
        {
            if (element == null)
            {
                return null;
            }
            else if (element.GetType() == typeof(T))
            {
                return element as T;
            }
            T retval = default(T);
            if (element is Layout layout)
            {
                for (var i = 0; i < layout.Children.Count; i++)
                {
                    retval = GetDescendantByType<T>(layout.Children[i]);
                    if (retval != null)
                        break;
                }
            }
            return retval;
        }
    }
}
