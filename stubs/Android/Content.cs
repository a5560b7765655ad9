// Stand-in for Mono.Android's Android.Content, Android.Content.Res, Android.Graphics and Android.OS: what the
// screens hand to the host, and the app's resources looked up by name in its Resource class.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Graphics.Drawables;

namespace Android.Content
{
    public class Context { }

    public class Intent
    {
        public Intent(Context packageContext, Type type) { Type = type; }

        public Type Type { get; }
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation { Portrait = 1 }
}

namespace Android.Content.Res
{
    public class Resources
    {
        private readonly Assembly app;

        public Resources(Assembly app) { this.app = app; }

        /// <summary>
        /// Android loads the image and applies the theme; this stub ignores the theme and returns a
        /// drawable that carries only the name of the resource's field.
        /// </summary>
        public Drawable GetDrawable(int id, object theme) => new Drawable(Name(app, "Drawable", id));

        private static Type Kind(Assembly app, string kind)
        {
            return app.GetTypes().Single(t => t.Name == "Resource" && !t.IsNested).GetNestedType(kind);
        }

        internal static string Name(Assembly app, string kind, int value)
        {
            return Kind(app, kind).GetFields().Single(f => (int)f.GetValue(null) == value).Name;
        }

        internal static int Value(Assembly app, string kind, string name) => (int)Kind(app, kind).GetField(name).GetValue(null);
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        public static readonly Color Transparent = new Color();
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable
    {
        public Drawable(string name) { Name = name; }

        public string Name { get; }

        public override string ToString() => Name;
    }
}

namespace Android.OS
{
    public class Bundle
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public void PutString(string key, string value) => values[key] = value;

        public string GetString(string key) => values.GetValueOrDefault(key) as string;

        public void PutBoolean(string key, bool value) => values[key] = value;

        public bool GetBoolean(string key) => values.GetValueOrDefault(key) is true;
    }
}
