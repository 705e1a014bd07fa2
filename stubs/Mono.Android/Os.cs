// Stand-in for Xamarin.Android's Android.OS, Java.IO, Android.Media, Android.Graphics and
// Android.Runtime: the vibrator and tone generator record what the device would do, external
// storage is a folder in the stand-in device's data folder (see Phone.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using AndroidStandIn;

namespace Android.OS
{
    public class Bundle
    {
    }

    public class Vibrator
    {
        public void Vibrate(long milliseconds)
        {
            Phone.Record("vibration: " + milliseconds + " ms");
        }
    }

    public class Environment
    {
        public static string DirectoryDownloads
        {
            get { return "Download"; }
        }

        public static Java.IO.File GetExternalStoragePublicDirectory(string type)
        {
            return new Java.IO.File(Path.Combine(Phone.DataDir, "storage", type));
        }
    }
}

namespace Java.IO
{
    public class File
    {
        public File(string path)
        {
            AbsolutePath = Path.GetFullPath(path);
        }

        public string AbsolutePath { get; }
    }
}

namespace Android.Media
{
    public enum Stream
    {
        Alarm = 4
    }

    public enum Tone
    {
        SupIntercept = 22,
        CdmaAbbrAlert = 97
    }

    public class ToneGenerator
    {
        private readonly Stream m_stream;
        private readonly int m_volume;

        public ToneGenerator(Stream streamType, int volume)
        {
            m_stream = streamType;
            m_volume = volume;
        }

        /// <summary>
        /// Always returns true in this stub, because it only records the tone; Android returns
        /// false when the tone cannot be started.
        /// </summary>
        public bool StartTone(Tone toneType, int durationMs)
        {
            Phone.Record("tone: " + toneType + " " + durationMs + " ms (" + m_stream + ", " + m_volume + "%)");
            return true;
        }
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        private readonly uint m_argb;
        private readonly string m_name;

        private Color(uint argb, string name)
        {
            m_argb = argb;
            m_name = name;
        }

        public static Color White { get { return new Color(0xFFFFFFFF, "White"); } }
        public static Color Black { get { return new Color(0xFF000000, "Black"); } }
        public static Color AliceBlue { get { return new Color(0xFFF0F8FF, "AliceBlue"); } }
        public static Color Orange { get { return new Color(0xFFFFA500, "Orange"); } }
        public static Color Green { get { return new Color(0xFF008000, "Green"); } }
        public static Color Red { get { return new Color(0xFFFF0000, "Red"); } }

        public int ToArgb()
        {
            return unchecked((int)m_argb);
        }

        public override string ToString()
        {
            return m_name ?? "none";
        }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    /// <summary>
    /// Names the app's Resource class, whose nested constants are its resource ids.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName)
        {
            FullName = fullName;
        }

        public string FullName { get; }
        public bool IsApplication { get; set; }
    }

    public static class ResourceIdManager
    {
        internal static Dictionary<string, int> Ids = new Dictionary<string, int>();
        internal static Dictionary<string, int> Layouts = new Dictionary<string, int>();

        /// <summary>
        /// Reads the ids of the app's views and layouts from its Resource class.
        /// </summary>
        public static void UpdateIdValues()
        {
            // Unlike Xamarin.Android, which calls the UpdateIdValues method of the application's
            // Resource class, this stub copies the public constants of the nested Id and Layout
            // classes into name-to-id maps. First throws if no assembly attribute has
            // IsApplication set.
            var designer = Phone.App.GetCustomAttributes<ResourceDesignerAttribute>().First(a => a.IsApplication);
            var resource = Phone.App.GetType(designer.FullName, true);
            Ids = Constants(resource.GetNestedType("Id"));
            Layouts = Constants(resource.GetNestedType("Layout"));
        }

        private static Dictionary<string, int> Constants(Type holder)
        {
            return holder.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.IsLiteral).ToDictionary(f => f.Name, f => (int)f.GetRawConstantValue());
        }
    }
}
